/*
 * Close calls SettingControl.EnableButtons, then hides this panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Jaltalia
{
public class SettingCompanyControl : MonoBehaviour
{
    public Text textVersion;
    

    public void Close()
    {
        SettingControl.EnableButtons();
        this.gameObject.SetActive(false);
    }
}
}
