/*
 * Handles joining a group and cancelling a pending join request through the server API. Joining
 * takes two requests. PressRegistConfirmGroupButton checks the typed code and asks the server for
 * the group's details, OnConfirmGroupSuccess passes them to GroupLicenseList's modal, and the
 * modal's enter button calls PressRegistGroupButton to submit. Success handlers save the returned
 * data into the Groups folder through the controller, then rebuild the group list and layout.
 * Error codes and failures are shown through CommonDialog.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Jaltalia;

/// <summary>
///     グループ登録
/// </summary>
public class RegistGroup : MonoBehaviour
{
    [SerializeField]
    GameObject modal;
    [SerializeField]
    GameObject confirmModal;
    [SerializeField]
    GameObject groupContent;

    InputField inputFieldGroupID;
    CommonDialog ca;
    GroupLicenseList gll;
    string groupCode;
    GroupLicenseController c;

    void Start()
    {
        gll = FindObjectOfType<GroupLicenseList>();
        ca = FindObjectOfType<CommonDialog>();
        c = FindObjectOfType<GroupLicenseController>();
    }

    /// <summary>
    /// Stores the input field and the code in fields that OnConfirmGroupSuccess later reads to fill
    /// the modal and clear the input. A second press before the reply overwrites them.
    /// </summary>
    public void PressRegistConfirmGroupButton()
    {
        inputFieldGroupID = GameObject.Find("InputGroupCode/Input").GetComponent<InputField>();
        groupCode = inputFieldGroupID.text;
        if (string.IsNullOrEmpty(groupCode))
        {
            ca.initialize("グループIDを入力してください。", "OK", null, null, null, true, TextAnchor.MiddleCenter);
            return;
        }
        // すでに申請済または所属済のグループコードが入力されたらエラー
        if (c.AppliedGroups.Contains(groupCode))
        {
            ca.initialize("すでに申請済、または所属済の\nグループです。", "OK", null, null, null, true, TextAnchor.MiddleCenter);
            return;
        }

        var dic = new Dictionary<string, string>();
        dic.Add("display_id", groupCode);

        var jsonText = MiniJSON.Json.Serialize(dic);

        // A token is loaded for each request and passed to the API call together with the two
        // callbacks.
        var accessToken = new AccessToken();
        accessToken.load();

        var api = new Api();
        api.Call(ApiCode.REGIST_SETGROUP_CONFIRM, "POST", jsonText, OnConfirmGroupSuccess, OnConfirmGroupFailure, accessToken);
    }

    public void OnConfirmGroupSuccess(JsonNode node, string resText = null)
    {
        // Branches on the response code. Success opens the confirm modal, 202001 and 202002 show
        // their own messages, and any other code falls through to the failure handler with the raw
        // response text.
        if (node["code"].GetInt() == Codes.SUCCESS)
        {
            var data = MiniJSON.Json.Serialize(node["data"].obj);
            gll.GroupRegistConfirm(data, groupCode);
            inputFieldGroupID.text = "";
        }
        else if (node["code"].GetInt() == 202001)
        {
            // id無効
            ca.initialize("入力されたグループIDは無効です。\n学校から通知されたグループIDを\nご確認ください。", "OK", null, null, null, true, TextAnchor.MiddleCenter);
        }
        else if (node["code"].GetInt() == 202002)
        {
            // 違う学校のグループIDが入力された
            ca.initialize("所属中のグループの学校と異なる学校のグループIDが入力されました。\n異なる学校のグループに所属する場合は\n別のアカウントを利用してください。", "OK", null, null, null, true, TextAnchor.MiddleCenter);
        }
        else
        {
            OnConfirmGroupFailure(resText);
        }
    }

    /// <summary>
    /// A null resText selects the message asking the user to reconnect; any other text gets the
    /// generic failure message.
    /// </summary>
    public void OnConfirmGroupFailure(string resText)
    {
        if (resText == null)
        {
            ca.initialize("送信に失敗しました。\nインターネットに接続して再度お試しください。", "OK", null, null, null, true, TextAnchor.MiddleCenter);
        }
        else
        {
            ca.initialize("送信に失敗しました。", "OK", null, null, null, true, TextAnchor.MiddleCenter);
        }
    }

    public void PressRegistGroupButton(string g_code)
    {
      
        var dic = new Dictionary<string, string>();
        dic.Add("display_id", g_code);

        var jsonText = MiniJSON.Json.Serialize(dic);

      
        var accessToken = new AccessToken();
        accessToken.load();

        var api = new Api();
        api.Call(ApiCode.REGIST_SETGROUP_EXECUTE, "POST", jsonText, OnRegistGroupSuccess, OnRegistGroupFailure, accessToken);
    }

    public void OnRegistGroupSuccess(JsonNode node, string resText = null)
    {
        if (node["code"].GetInt() == Codes.SUCCESS)
        {
            // The order matters: the files must be updated before SetGroupList rereads them.
            // EditDisplay takes the group count from the response's data node and keeps the
            // license count from the last layout.
            c.UpdateFolder(node, "Groups");
            gll.SetGroupList();
            gll.EditDisplay(node["data"].Count);
            // CloseConfirmModal runs when OK is pressed and closes the confirmation modal through
            // the controller.
            ca.initialize("グループ所属申請が完了しました。", "OK", CloseConfirmModal, null, null, true, TextAnchor.MiddleCenter);
        }
        else if (node["code"].GetInt() == 203001)
        {
            // グループが削除されている
            ca.initialize("指定されたグループは利用できません。", "OK", null, null, null, true, TextAnchor.MiddleCenter);
        }
        else if(node["code"].GetInt() == 203002) {
            // グループへの申請 重複申請の場合
            ca.initialize("すでに申請済、または所属済の\nグループです。情報を更新します。", "OK", null, null, null, true, TextAnchor.MiddleCenter);
        }
        else if (node["code"].GetInt() == 203003)
        {
            // グループへの申請 違う学校のグループIDが入力された場合
            ca.initialize("所属中のグループの学校と異なる学校のグループIDが入力されました。\n異なる学校のグループに所属する場合は\n別のアカウントを利用してください。", "OK", null, null, null, true, TextAnchor.MiddleCenter);
        }
        else
        {
            OnRegistGroupFailure(resText);
        }
    }

    public void OnRegistGroupFailure(string resText)
    {
        if (resText == null)
        {
            ca.initialize("送信に失敗しました。\nインターネットに接続して再度お試しください。", "OK", null, null, null, true, TextAnchor.MiddleCenter);
        }
        else
        {
            ca.initialize("送信に失敗しました。", "OK", null, null, null, true, TextAnchor.MiddleCenter);
        }
    }

    public void PressCancelApplyButton(string group_id)
    {
        var dic = new Dictionary<string, string>();
        dic.Add("group_id", group_id);

        var jsonText = MiniJSON.Json.Serialize(dic);


        var accessToken = new AccessToken();
        accessToken.load();

        var api = new Api();
        api.Call(ApiCode.REGIST_SETGROUP_CANCEL, "POST", jsonText, OnCancelApplySuccess, OnCancelApplyFailure, accessToken);
    }

    public void OnCancelApplySuccess(JsonNode node, string resText = null)
    {
        if (node["code"].GetInt() == Codes.SUCCESS)
        {
            c.UpdateFolder(node, "Groups");
            gll.SetGroupList();
            gll.EditDisplay(node["data"].Count);
            ca.initialize("グループ所属申請の取消が\n完了しました。", "OK", CloseConfirmModal, null, null, true, TextAnchor.MiddleCenter);
        }
        else if (node["code"].GetInt() == 210001)
        {
            // On OK, this code sends the user back to the login scene instead of refreshing the
            // list here.
            ca.initialize("このグループへの申請は\nすでに承認されているか、\nもしくはグループが削除されています。\nOKボタンを押すと情報が更新されます。", "OK", ReturnLoginScene, null, null, true, TextAnchor.MiddleCenter);
        }
        else
        {
            // Unknown codes go to OnRegistGroupFailure, whose messages match those of
            // OnCancelApplyFailure.
            OnRegistGroupFailure(resText);
        }
    }

    public void OnCancelApplyFailure(string resText)
    {
        if (resText == null)
        {
            ca.initialize("送信に失敗しました。\nインターネットに接続して再度お試しください。", "OK", null, null, null, true, TextAnchor.MiddleCenter);
        }
        else
        {
            ca.initialize("送信に失敗しました。", "OK", null, null, null, true, TextAnchor.MiddleCenter);
        }
    }

    private void CloseConfirmModal()
    {
        c.ModalClose();
    }

    /// <summary>
    /// Destroys the WorkbooksManager object before loading LoginScene2 through FadeManager, so that
    /// object is gone when the login scene starts.
    /// </summary>
    private void ReturnLoginScene()
    {
        Destroy(GameObject.Find("WorkbooksManager"));
        FadeManager.Instance.LoadScene("LoginScene2", 0.25f);
    }
}
