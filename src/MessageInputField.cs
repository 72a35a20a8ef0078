/*
 * Keeps a send button's sprite, label colour and enabled state in step with whether the attached
 * InputField holds text. The field is cleared when this object is disabled, so each time it is
 * enabled it starts empty with an inactive button.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageInputField : MonoBehaviour
{

    [SerializeField]
    private GameObject sendButton;
    private Color32 white_color = new Color32(255, 255, 255, 255);

    private void OnDisable()
    {
        this.gameObject.GetComponent<InputField>().text = "";
    }
    private void OnEnable()
    {
        MessageInputDisplay();
    }
    /// <summary>
    /// Called on edits. Any non-empty text, including whitespace only, makes the button active.
    /// </summary>
    public void EditMessage()
    {
        MessageInputDisplay();
    }

    private void MessageInputDisplay()
    {
        if (!string.IsNullOrEmpty(gameObject.GetComponent<InputField>().text))
        {
            sendButton.GetComponent<Image>().sprite = Resources.Load<Sprite>("Images/Study/message-icon-active@2x");
            sendButton.GetComponentInChildren<Text>().color = GetColor("#3D8C54");
            sendButton.GetComponent<Button>().enabled = true;
        }
        else
        {
            sendButton.GetComponent<Image>().sprite = Resources.Load<Sprite>("Images/Study/message-icon-no-active@2x");
            sendButton.GetComponentInChildren<Text>().color = GetColor("#8E949B");
            sendButton.GetComponent<Button>().enabled = false;
        }
    }

    /// <summary>
    /// Parses an HTML colour code such as "#3D8C54". If parsing fails, opaque white is returned.
    /// </summary>
    private Color GetColor(string colorCode)
    {
        Color color;
        bool ret = ColorUtility.TryParseHtmlString(colorCode, out color);
        if (ret)
        {
            return color;
        }
        else
        {
            return white_color;
        }
    }
}
