using UnityEngine;

/// <summary>
/// Holds no behaviour.
/// </summary>
public class WindowsTabletInput : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }
}
