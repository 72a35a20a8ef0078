/*
 * Hides the canvas on the object named DetailCanvas's sibling SheetCanvas when clicked.
 */
using UnityEngine;

public class ButtonCloseSheets : MonoBehaviour
{
    public void OnClick() {
        GameObject.Find("SheetCanvas").GetComponent<Canvas>().enabled = false;
    }
}
