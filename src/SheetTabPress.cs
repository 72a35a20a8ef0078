/*
 * Exposes a public TabPress method whose body performs no action.
 */
using UnityEngine;

public class SheetTabPress : MonoBehaviour
{
    public void TabPress() {
    }
}
