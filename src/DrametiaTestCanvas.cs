/*
 * A test login screen fills three input fields (token, uuid, expiry) from PlayerPrefs on Start. On
 * button click it writes the fields back to PlayerPrefs, copies them onto Jaltalia.Login and loads
 * LoginScene2. saveKeys drives both the load and save loops, and GetTMPInputAssociatedWithKey maps
 * each key to its field.
 */
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Net;

public class DrametiaTestCanvas : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField TokenInput;
    [SerializeField]
    private TMP_InputField UuidInput;
    [SerializeField]
    private TMP_InputField ExpiredAtInput;
    [SerializeField]
    private Button MoveLoginButton;

    private void Start()
    {
        LoadDrametiaTestValueFromPlayerPrefs();

        MoveLoginButton.onClick.AddListener(MoveLoginButtonOnClick);
    }

    public void MoveLoginButtonOnClick()
    {
        // Saving comes first, so the typed values persist across the scene change and are shown
        // again the next time this screen starts.
        SaveDrametiaTestValueToPlayerPrefs();

        Jaltalia.Login.drametiaToken = TokenInput.text;
        Jaltalia.Login.drametiaUuid = UuidInput.text;
        // Only the expiry text is URL-decoded, so a pasted value such as "a%20b" becomes "a b".
        // Token and uuid are used exactly as typed.
        Jaltalia.Login.drametiaExpiredAt = WebUtility.UrlDecode(ExpiredAtInput.text);
        // Hands them on as the portal page's cookie check does, so LoginScene2 signs in with them.
        Jaltalia.Login.CookieCheckCallbackFunc(Jaltalia.Login.drametiaToken, Jaltalia.Login.drametiaUuid, Jaltalia.Login.drametiaExpiredAt);
        SceneManager.LoadScene("LoginScene2");
    }

    /// <summary>
    /// Every entry here must match a case in GetTMPInputAssociatedWithKey, or both the load and
    /// save loops throw.
    /// </summary>
    private string[] saveKeys = { "test_drametia_token_value", "test_drametia_uuid_value", "test_drametia_expired_at_value" };

    private void LoadDrametiaTestValueFromPlayerPrefs()
    {
        foreach (string saveKey in saveKeys)
        {
            var tmpInput = this.GetTMPInputAssociatedWithKey(saveKey);
            // A key that has never been saved leaves the field with whatever text it already had.
            if (PlayerPrefs.HasKey(saveKey))
            {
                tmpInput.text = PlayerPrefs.GetString(saveKey);
            }
        }
    }

    private void SaveDrametiaTestValueToPlayerPrefs()
    {
        foreach (string saveKey in saveKeys)
        {
            var tmpInput = this.GetTMPInputAssociatedWithKey(saveKey);
            PlayerPrefs.SetString(saveKey, tmpInput.text);
        }
    }

    private TMP_InputField GetTMPInputAssociatedWithKey(string _saveKey)
    {
        TMP_InputField tmpInput = null;
        switch (_saveKey)
        {
            case "test_drametia_token_value":
                tmpInput = TokenInput;
                break;
            case "test_drametia_uuid_value":
                tmpInput = UuidInput;
                break;
            case "test_drametia_expired_at_value":
                tmpInput = ExpiredAtInput;
                break;
            default:
                // This can only be reached if saveKeys gains a key without a matching case below.
                throw new System.Exception("invalid saveKey: " + _saveKey);
        }
        return tmpInput;
    }
}
