/*
 * Shows terms text in a panel; Close calls SettingControl.EnableButtons, then hides this panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Jaltalia
{
public class SetingTermsControl : MonoBehaviour
{
    public Text textContents;

    public void Close()
    {
        SettingControl.EnableButtons();
        this.gameObject.SetActive(false);
    }

    public void SetText(string text)
    {
        textContents.text = text;
    }
}
}
