/*
 * Version panel: shows a fixed version string on Start, and its close re-enables the settings
 * buttons before hiding itself.
 */
using UnityEngine;
using UnityEngine.UI;

// バージョン情報制御
namespace Jaltalia {
    public class SettingVersionControl : MonoBehaviour {
        public Text textVersion;

        //「閉じる」ボタンクリック
        public void Close()
        {
            SettingControl.EnableButtons();
            gameObject.SetActive(false);
        }
        // Use this for initialization
        void Start()
        {
            textVersion.text = "Version " + GetVersion();
        }
        public static string GetVersion()
        {
            return "4.0.1";
        }
    }
}
