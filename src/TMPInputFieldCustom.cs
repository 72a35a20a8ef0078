using TMPro;
using UnityEngine;


/// <summary>
/// Input field that moves the caret to the end when Tab is pressed, instead of leaving the text
/// highlighted.
/// </summary>
public class TMPInputFieldCustom : TMP_InputField
{
    protected override void LateUpdate()
    {
        base.LateUpdate();

        //This is really a work around as the tab does not work with the TEXT MESH PRO INPUT FIELD.
        if (Input.GetKeyUp (KeyCode.Tab))
        {
            return;
        }

        // Skipped while an IME composition is active, so Tab does not disturb text that has not
        // been committed.
        int compositionLength = Input.compositionString.Length;
        if (Input.GetKeyDown (KeyCode.Tab) && compositionLength <= 0)
        {
            //This basically override the text highlighting and sets the pointer at the end of the input field text.
            base.MoveTextEnd (false);
        }
    }
}
