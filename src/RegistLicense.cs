/*
 * Registers a license by serial code and releases a personally held license through the server
 * API. Each request loads an access token and posts a JSON body with one field. On success, the
 * returned data is written to the Licenses folder through the controller, the license list is
 * rebuilt, and the dialog's OK button returns to the login scene. Known error codes get specific
 * messages, and anything else goes to the failure handlers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Jaltalia;

/// <summary>
///     教材登録
/// </summary>
public class RegistLicense : MonoBehaviour
{

    [SerializeField]
    GameObject modal;
    [SerializeField]
    GameObject licenseContent;
    CommonDialog ca;
    GroupLicenseList gll;
    InputField inputFieldLicenseKey;
    GroupLicenseController c;

    void Start()
    {
        gll = FindObjectOfType<GroupLicenseList>();
        ca = FindObjectOfType<CommonDialog>();
        c = FindObjectOfType<GroupLicenseController>();
    }

    public void PressRegistLicenseButton()
    {   
        // The field is kept so OnAddLicenseSuccess can clear it. An empty entry stops here, before
        // any request is sent.
        inputFieldLicenseKey = GameObject.Find("InputLicenseKey/Input").GetComponent<InputField>();
        string licenseKey = inputFieldLicenseKey.text;
        if (string.IsNullOrEmpty(licenseKey))
        {
            ca.initialize("シリアルコードを入力してください。", "OK", null, null, null, true, TextAnchor.MiddleCenter);
            return;
        }

        var dic = new Dictionary<string, string>();
        dic.Add("license_key", licenseKey);

        var jsonText = MiniJSON.Json.Serialize(dic);


        var accessToken = new AccessToken();
        accessToken.load();

        var api = new Api();
        api.Call(ApiCode.REGIST_LICENSE, "POST", jsonText, OnAddLicenseSuccess, OnAddLicenseFailure, accessToken);
    }

    /// <summary>
    /// Codes 205001 and 205002 keep the user on this screen; only success triggers the return to
    /// login.
    /// </summary>
    public void OnAddLicenseSuccess(JsonNode node, string resText = null)
    {
        if (node["code"].GetInt() == Codes.SUCCESS)
        {
            c.UpdateFolder(node, "Licenses");
            gll.SetLicenseList();
            inputFieldLicenseKey.text = "";
            ca.initialize("教材を登録しました。\nログイン画面に戻り、教材情報を更新します。", "OK", ReturnLoginScene, null, null, true, TextAnchor.MiddleCenter);
        }
        else if (node["code"].GetInt() == 205001)
        {
            // 重複
            ca.initialize("すでに登録済のシリアルコードです。", "OK", null, null, null, true, TextAnchor.MiddleCenter);
        }
        else if (node["code"].GetInt() == 205002)
        {
            // id無効
            ca.initialize("入力されたシリアルコードは無効です。\n購入されたシリアルコードを\nご確認ください。", "OK", null, null, null, true, TextAnchor.MiddleCenter);
        }
        else
        {
            OnAddLicenseFailure(resText);
        }
    }

    public void OnAddLicenseFailure(string resText)
    {
        if (resText == null)
        {
            ca.initialize("登録に失敗しました。\nインターネットに接続して再度お試しください。", "OK", null, null, null, true, TextAnchor.MiddleCenter);
        }
        else
        {
            ca.initialize("登録に失敗しました。", "OK", null, null, null, true, TextAnchor.MiddleCenter);
        }
    }

    public void PressReleaseLicenseButton(string license_id)
    {
        var dic = new Dictionary<string, string>();
        dic.Add("user_license_id", license_id);

        var jsonText = MiniJSON.Json.Serialize(dic);

        var accessToken = new AccessToken();
        accessToken.load();

        var api = new Api();
        api.Call(ApiCode.RELEASE_LICENSE, "POST", jsonText, OnReleaseLicenseSuccess, OnReleaseLicenseFailure, accessToken);
    }

    public void OnReleaseLicenseSuccess(JsonNode node, string resText = null)
    {
        if (node["code"].GetInt() == Codes.SUCCESS)
        {
            c.UpdateFolder(node, "Licenses");
            gll.SetLicenseList();
            ca.initialize("シリアルコードを解除しました。\nログイン画面に戻り、教材情報を更新します。", "OK", ReturnLoginScene, null, null, true, TextAnchor.MiddleCenter);
        }
        else if (node["code"].GetInt() == 211001)
        {
            // Code 211001 leads back to login like success does, but the files and the list are
            // not updated before leaving.
            ca.initialize("すでに解除済のシリアルコードです。\nログイン画面に戻り、教材情報を更新します。", "OK", ReturnLoginScene, null, null, true, TextAnchor.MiddleCenter);
        }
        else
        {
            OnReleaseLicenseFailure(resText);
        }
    }

    /// <summary>
    /// Release failures show the same registration-failure texts as OnAddLicenseFailure, chosen by
    /// whether resText is null.
    /// </summary>
    public void OnReleaseLicenseFailure(string resText)
    {
        if (resText == null)
        {
            ca.initialize("登録に失敗しました。\nインターネットに接続して再度お試しください。", "OK", null, null, null, true, TextAnchor.MiddleCenter);
        }
        else
        {
            ca.initialize("登録に失敗しました。", "OK", null, null, null, true, TextAnchor.MiddleCenter);
        }
    }

    /// <summary>
    /// Same steps as in RegistGroup: destroy WorkbooksManager, then load LoginScene2 through
    /// FadeManager.
    /// </summary>
    private void ReturnLoginScene()
    {
        Destroy(GameObject.Find("WorkbooksManager"));
        FadeManager.Instance.LoadScene("LoginScene2", 0.25f);
    }
}
