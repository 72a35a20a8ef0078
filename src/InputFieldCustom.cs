/*
 * Input field that, on Tab with no IME composition in progress, moves the caret to the end of the
 * text without selecting.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputFieldCustom : InputField
{
    protected override void LateUpdate()
    {
        base.LateUpdate();

        var compositionString = Input.compositionString.Length;

        if (Input.GetKeyDown(KeyCode.Tab) && compositionString <= 0)
        {
            MoveTextEnd(false);
        }
    }
}
