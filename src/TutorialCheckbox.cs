/*
 * Writes the attached Toggle's state to the PlayerPrefs key as 1 when on or 0 when off, and saves
 * it immediately.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialCheckbox : MonoBehaviour
{
    public void SaveToggleStatus()
    {
        if (base.gameObject.GetComponent<Toggle>().isOn)
        {
            PlayerPrefs.SetInt("IsCheckedDisableHelpDisplay", 1);
            PlayerPrefs.Save();
            return;
        }
        PlayerPrefs.SetInt("IsCheckedDisableHelpDisplay", 0);
        PlayerPrefs.Save();
    }
}
