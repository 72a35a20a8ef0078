/*
 * When the object is selected and carries an InputField, moves its child named after the object
 * plus " Input Caret" to anchored position (0, 50).
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FixInputFieldCaret : MonoBehaviour, ISelectHandler
{
    public void OnSelect(BaseEventData eventData)
    {
        var inputField = this.gameObject.GetComponent<InputField>();

        if (inputField != null)
        {
            var inputCaret = (RectTransform)this.transform.Find(this.gameObject.name + " Input Caret");
            inputCaret.anchoredPosition = new Vector2(0, 50);
        }
    }
}
