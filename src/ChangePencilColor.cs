/*
 * Sets the Manager's current line color from the button argument, then saves that choice and
 * auto-saves.
 */
using UnityEngine;

public class ChangePencilColor : MonoBehaviour
{
    public void  OnClick(int argument)
    {
            Manager manager = FindObjectOfType<Manager>();
        manager.CurrentLineColor = argument;
        SaveSetting ss = FindObjectOfType<SaveSetting>();
        ss.SelectLineColorSave();
        ss.AutoSave();
    }
}
