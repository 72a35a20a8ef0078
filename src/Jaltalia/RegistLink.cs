/*
 * Runs the sign-up form for a user signed in through an external service. Start fills the form
 * from static fields set before this scene loads; PressRegistButton validates the input;
 * DispRegistConfirm copies the inputs to the confirm screen; PressRegistConfirmButton posts them
 * with the device id and token. OnRegistSuccess saves the access token and shows the completion
 * canvas, while error codes show the shared dialog. The static info flag decides whether the group
 * ID comes from the stored value or from the input field. The registActive flag gates the keyboard
 * handling in Update, so Tab and Return act only while the form is open for editing.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine;
using MiniJSON;
using System.Text.RegularExpressions;
using UnityEngine.SceneManagement;

namespace Jaltalia
{
public class RegistLink : MonoBehaviour
{

    //登録処理用//
    public static string platform_tmp = "";
    public static string uid_tmp = "";
    public static string email_tmp = "";
    public static string name_tmp = "";
    public static string name_kana_tmp = "";
    public static string group_id_tmp = "";
    public static string regist_token = "";
    /// <summary>
    /// When true, group_id_tmp is sent instead of the typed group ID, the group ID field is hidden,
    /// and keyboard focus skips it.
    /// </summary>
    public static bool info = false;      //情報の有無（true=ユーザー情報とグループIDがあるまたはログインエラー、的な）

    //登録画面で使用////
    public GameObject canvasCommonDialog;
    public GameObject canvasRegist;  //会員登録画面のキャンバス
    public GameObject canvasRegistConfirm;  //会員登録確認画面のキャンバス
    public GameObject canvasSetGroupComplete;
    public GameObject canvasWait;    //ローディング中のキャンバス

    public GameObject buttonRegist;  //会員登録画面上にある会員登録ボタン
    public GameObject buttonBack;
    public GameObject buttonConfirmRegist;   //会員登録確認の登録ボタン
    public GameObject buttonConfirmCancel;   //会員登録確認の登録取消ボタン
    /////////////////

    /////UI説明//////
    //会員登録・確認画面
    public Text textLoginId;
    public Text textGroupId;
    public Text textUserGroupId;
    public Text textCaution;
    //会員登録画面
    public InputField inputField_Name; //入力欄（氏名）
    public InputField inputField_NameKana; //入力欄（氏名）
    public InputField inputField_GroupId;  //入力欄（グループID）
    public Text textRegistError1; //エラーメッセージ（メールアドレス）
    public Text textRegistError4; //エラーメッセージ（氏名）
    public Text textRegistError5; //エラーメッセージ（グループID）
    public Text textRegistError6; //エラーメッセージ（氏名ふりがな）
    //会員登録確認画面
    public Text textRegistConfirm1;
    public Text textRegistConfirm3;
    public Text textRegistConfirm5;
    public Text textRegistConfirm6;
    //グループ部員が設定完了画面
    public Text textName;
    public Text textUserName;
    ////////////////

    ////////////////
    private string input_login_id;
    private string input_password;
    private string input_name;
    private string input_name_kana;
    private string input_group_id;

    private AccessToken token;
    private string device_id;

    ///////////入力欄に半角入力してしまうバグに向けて////////////
    private int last_focus = 0;
    /// <summary>
    /// False while a check is running or the confirm screen is shown, so Update ignores Tab and
    /// Return. It is set true by Start, by a failed check and by the cancel button.
    /// </summary>
    private bool registActive = false;

    /// 共通ダイアログのボタン押下時処理

    private delegate void CommonCallback();
    /// <summary>
    /// When set, PressCommonDialogClose runs it after hiding the dialog; null means the dialog just
    /// closes.
    /// </summary>
    private CommonCallback common_callback_func;
    ////////


    //戻るボタン処理
    public void PressBackButton()
    {
        // GameObject.Find returns only active objects, so an inactive WorkbooksManager is left in
        // place when WelcomeScene loads.
        GameObject obj = GameObject.Find("WorkbooksManager");
        if (obj != null)
        {
            Destroy(obj);
            obj = null;
        }
        SceneManager.LoadScene("WelcomeScene");
    }

    //会員登録処理開始
    private bool NameCheck(string str)
    {
        //「氏名」名前に全角３０文字以上入力されていないかチェック
        if (str.Length > 30)
        {
            return false;
        }
        return true;
    }

    private bool GroupIdCheck(string str)
    {
        //「グループID」8文字以内入力されているかどうか
        if (str.Length > 8)
        {
            return false;
        }
        return true;
    }


    //会員登録ボタン処理
    public void PressRegistButton()
    {
        // Cleared first and set back only on the error path, so after a passing check keyboard
        // input stays off while the confirm screen is up.
        registActive = false;

        //入力された値を取得
        string inputLoginId = textLoginId.text;
        string inputName = inputField_Name.text;
        string inputNameKana = inputField_NameKana.text;
        string inputGroupId = inputField_GroupId.text;

        //エラーメッセージを初期化
        textRegistError1.text = "";
        textRegistError4.text = "";
        textRegistError5.text = "";
        textRegistError6.text = "";
        //エラーの有無
        bool err_flag = false;

        //「氏名」名前に全角３０文字以上入力されていないかチェック
        if (inputName == "")
        {
            textRegistError4.text = "※名前を入力してください。";
            err_flag = true;
        }
        else
        {
            if (NameCheck(inputName) == false)
            {
                textRegistError4.text = "※名前は30文字以内全角で入力してください。";
                err_flag = true;
            }
        }

        if (inputNameKana == "")
        {
            textRegistError6.text = "※名前ふりがなを入力してください";
            err_flag = true;
        }
        else
        {
            if (NameCheck(inputNameKana) == false)
            {
                textRegistError6.text = "※名前ふりがなは１～３０文字（利用可能文字：「ひらがな」「数字（全角、半角）」「スペース（全角、半角）」）で入力してください。";
                err_flag = true;
            }
            else
            {
                // 正規表現によるひらがな・数字・スペースのチェック
                var result = new Regex("^[ぁ-ん0-9０-９ 　ー]+$").IsMatch(inputNameKana);
                if (result == false)
                {
                    textRegistError6.text = "※名前ふりがなは１～３０文字（利用可能文字：「ひらがな」「数字（全角、半角）」「スペース（全角、半角）」）で入力してください。";
                    err_flag = true;
                }
            }
        }

        if ((GroupIdCheck(inputGroupId)) == false)
        {
            textRegistError5.text = "※グループIDは、8文字以内で入力してください。";
            err_flag = true;
        }

        //エラーがないなら確認画面へ
        if (err_flag == false)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add("group_id", inputGroupId);
            string json = Json.Serialize(d);
            // The wait canvas is shown here and hidden again at the start of DispRegistConfirm
            // within the same call.
            canvasWait.SetActive(true);
            DispRegistConfirm();
        }
        else
        {
            // ここで終了を明確にしておく
            registActive = true;            
        }
    }


    //会員登録確認画面
    //入力確認画面を表示する
    public void DispRegistConfirm()
    {
        //入力済み情報を取得
        string inputLoginId = textLoginId.text;
        string inputName = inputField_Name.text;
        string inputNameKana = inputField_NameKana.text;
        string inputGroupId = inputField_GroupId.text;

        //接続中アニメーションを非表示
        canvasWait.SetActive(false);

        textRegistConfirm1.text = inputLoginId;
        textRegistConfirm3.text = inputName;
        textRegistConfirm6.text = inputNameKana;
        textRegistConfirm5.text = inputGroupId;

        input_login_id = inputLoginId;
        input_name = inputName;
        input_name_kana = inputNameKana;
        input_group_id = inputGroupId;

        // 入力チェック画面の表示非表示
        canvasRegist.SetActive(false);
        canvasRegistConfirm.SetActive(true);
    }

    public void ErrorPopup(string message)
	{
        CommonDialog cd = canvasCommonDialog.GetComponent<CommonDialog>();
        canvasCommonDialog.SetActive(true);
        cd.initialize(message, "OK");
    }

    //会員登録確認画面の登録ボタンを押したときの処理
    public void PressRegistConfirmButton()
    {

        
        device_id = DeviceId.Get();
        // An empty group ID becomes null, so the JSON carries null rather than an empty string;
        // the stored field stays null for a later press.
        if(input_group_id == ""){
            input_group_id = null;
        }
        string json;
        
        // Both branches call the same endpoint with the same callbacks. They differ only in where
        // the group ID comes from and in the signed_token field, which only the info branch adds.
        if(info){  //インフォ情報がある場合、認証情報を送る+入力されたグループIDは送信しない

            //「info」…true
            //「外部APIから返ってきた認証情報」
            //名前
            //名前ふりがな
            //グループID
            //端末ID
            //idtoken
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add("uid", uid_tmp);
            d.Add("email", email_tmp);
            d.Add("platform", platform_tmp);
            d.Add("name", input_name);
            d.Add("name_kana", input_name_kana);
            // With info set, the typed group ID is not used: group_id_tmp is sent, matching the
            // read-only text that Start showed.
            d.Add("group_id", group_id_tmp);
            d.Add("device_id", device_id);
            d.Add("signed_token", regist_token);  // Apple対応で追加
            d.Add("idtoken", Firebase.token);
            json = Json.Serialize(d);

            Api a = new Api();
            a.Call(ApiCode.REGIST_EXTERNAL_USER, "POST", json, new Api.OnSuccess(OnRegistSuccess), new Api.OnFailure(OnRegistFailure));
        }
        else
        {

            //「info」…false
            //「外部APIから返ってきた認証情報」
            //名前
            //名前ふりがな
            //グループID
            //端末ID
            //idtoken
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add("uid", uid_tmp);
            d.Add("email", email_tmp);
            d.Add("platform", platform_tmp);
            d.Add("name", input_name);
            d.Add("name_kana", input_name_kana);
            d.Add("group_id", input_group_id);
            d.Add("device_id", device_id);
            d.Add("idtoken", Firebase.token);
            json = Json.Serialize(d);

            Api a = new Api();
            a.Call(ApiCode.REGIST_EXTERNAL_USER, "POST", json, new Api.OnSuccess(OnRegistSuccess), new Api.OnFailure(OnRegistFailure));
        }
    }

    //会員登録確認画面の登録取消ボタンを押したときの処理
    public void PressRegistModifyButton()
    {
        // 入力チェック画面の表示非表示
        canvasRegistConfirm.SetActive(false);
        canvasRegist.SetActive(true);

        // ここで終了を明確にしておく
        registActive = true;               
    }

    //会員登録成功時の動作
    public void OnRegistSuccess(JsonNode node, string resText = null)
    {
        if (node["code"].GetInt() == Codes.SUCCESS)
        {
            // トークン取得
            string access_token = node["data"]["token"]["access_token"].GetString();
            string uuid = node["data"]["token"]["uuid"].GetString();
            string expired_at = node["data"]["token"]["expired_at"].GetString();
            
            token = new AccessToken();
            token.access_token = access_token;
            token.uuid = uuid;
            token.expired_at = expired_at;
            
            // Saved before the uuid compare below, which reads the uuid previously stored in
            // PlayerPrefs. A missing key reads as empty, so a first registration on the device
            // also runs CacheControl.Clear.
            token.save();
            // The registered user stays signed in on this device, as after a login: another user's cache goes.
            if (PlayerPrefs.GetString("uuid", "") != uuid) CacheControl.Clear(true, true, false);
            PlayerPrefs.SetString("uuid", uuid);

            // 外部利用者の新規登録時は1を保存
            PlayerPrefs.SetInt("external_user", 1);
            
            //ここで 会員登録画面を非表示にし、会員登録完了画面に飛ばす
            canvasRegistConfirm.SetActive(false);
            canvasSetGroupComplete.SetActive(true);
        }
        else if (node["code"].GetInt() == 204001){
            CommonDialog cd = canvasCommonDialog.GetComponent<CommonDialog>();
            canvasCommonDialog.SetActive(true);
            cd.initialize("すでに登録済のメールアドレスです。", "OK");
        }
		else if (node["code"].GetInt() == 204002)
		{
            CommonDialog cd = canvasCommonDialog.GetComponent<CommonDialog>();
            canvasCommonDialog.SetActive(true);
            cd.initialize("入力されたグループIDが存在しません。グループIDを再確認してください。", "OK");
        }
		else if(node["code"].GetInt() == 204003)
		{
            CommonDialog cd = canvasCommonDialog.GetComponent<CommonDialog>();
            canvasCommonDialog.SetActive(true);
            cd.initialize("登録に失敗しました", "OK", RegistError);
        }
        else
        {
            CommonDialog cd = canvasCommonDialog.GetComponent<CommonDialog>();
            canvasCommonDialog.SetActive(true);
            cd.initialize("登録に失敗しました", "OK", RegistError);
        }
    }

    //会員登録失敗時の動作
    public void OnRegistFailure(string resText)
    {
        // The dialog canvas is activated before the message is set.
        canvasCommonDialog.SetActive(true);
        // A transport failure only shows the dialog. The confirm screen stays, so pressing
        // register again sends the same inputs.
        canvasCommonDialog.GetComponent<CommonDialog>().initialize("会員登録に失敗しました", "OK");
    }


    //共通ダイアログのコールバック
    //会員登録に失敗した時
    public void RegistError()
    {
        SceneManager.LoadScene("RegistLinkScene");
    }


    //会員登録完了画面
    //（OK）ボタンで、自機能を終了させる
    public void RegistComplete()
    {
        // Only hides canvases; no scene change or token work happens here.
        canvasCommonDialog.SetActive(false);
        canvasRegistConfirm.SetActive(false);
    }



    /*
	 * グループ部員がマメクエ初回チェック完了画面
	 * でOKボタン処理
	 */
    public void OnSetGroupExecuteSuccess(JsonNode json, string resText=null)
    {
        canvasWait.SetActive(false);
        canvasSetGroupComplete.SetActive(true);
    }

    public void PressSetGroupCompleteButton()
    {
        // The same cleanup as PressBackButton, but it leads to LoginScene2 after a completed
        // registration.
        GameObject obj = GameObject.Find("WorkbooksManager");
        if (obj != null)
        {
            Destroy(obj);
            obj = null;
        }
        SceneManager.LoadScene("LoginScene2");
    }

    public void PressCommonDialogClose()
    {
        canvasCommonDialog.SetActive(false);
        if (common_callback_func != null)
        {
            common_callback_func();
        }
    }


    // Use this for initialization
    void Start()
    {
        // There are four cases, set by the apple-id-login key and info. With the key and no info,
        // the group ID is blank and editable, and the register button is moved, resized and given
        // an image from Resources. With info, with or without the key, the group ID field is
        // hidden but still holds group_id_tmp, so the checks and the confirm screen see it. With
        // neither the key nor info, the kana field is not prefilled.
        if (PlayerPrefs.HasKey("apple-id-login") && info == false)
        {
            textLoginId.text = email_tmp;
            inputField_Name.text = name_tmp;
            inputField_NameKana.text = name_kana_tmp;
            inputField_GroupId.text = "";
            // グループIDの注意書きが無いので、ボタンの位置とサイズを変えている
            buttonRegist.GetComponent<RectTransform>().anchoredPosition = new Vector2(250f, -393f);
            buttonRegist.GetComponent<RectTransform>().sizeDelta = new Vector2(361, 98);
            string path = "Images/Regist/regist_execute_button";
            // Resources.Load returns null when no sprite exists at this path, which leaves the
            // button without an image.
            buttonRegist.GetComponent<Image>().sprite = Resources.Load<Sprite>(path);
            buttonBack.SetActive(true);
        }
        else if (PlayerPrefs.HasKey("apple-id-login") && info == true) {
            //Appleログイン＋Group有り
            textLoginId.text = email_tmp;
            inputField_Name.text = name_tmp;
            inputField_NameKana.text = name_kana_tmp;
            textCaution.gameObject.SetActive(false);
            inputField_GroupId.text = group_id_tmp;
            inputField_GroupId.gameObject.SetActive(false);
            textGroupId.gameObject.SetActive(true);
            textUserGroupId.gameObject.SetActive(true);
            textUserGroupId.text = group_id_tmp;
        }
        else if (PlayerPrefs.HasKey("apple-id-login") == false && info == false){
            textLoginId.text = email_tmp;
            inputField_Name.text = name_tmp;
            inputField_GroupId.text = "";
        }
        else
        {
            textLoginId.text = email_tmp;
            inputField_Name.text = name_tmp;
            inputField_NameKana.text = name_kana_tmp;
            textCaution.gameObject.SetActive(false);
            inputField_GroupId.text = group_id_tmp;
            inputField_GroupId.gameObject.SetActive(false);
            textGroupId.gameObject.SetActive(true);
            textUserGroupId.gameObject.SetActive(true);
            textUserGroupId.text = group_id_tmp;
        }

        // ここで終了を明確にしておく
        registActive = true;
    }

    //追記：入力欄に半角文字入力をしたい場合は以下を追記
    private void Update()
    {
        // Skips all keyboard handling while the form canvas is hidden, as on the confirm screen,
        // or while registActive is off.
        if (canvasRegist == null || canvasRegist.activeSelf == false || registActive == false)
        {
            return;
        }
        
        // With info the group ID field is hidden, so focus cycles over three stops: 0 name, 1
        // kana, 2 register button; -1 means none of them.
        if (info == true)
        {
            int new_focus = -1;
            if (inputField_Name.isFocused) { new_focus = 0; }
            if (inputField_NameKana.isFocused) { new_focus = 1; }
            if (new_focus == -1) { if (buttonRegist.GetComponent<ButtonState>().isFocus) { new_focus = 2; } }
            // Any move away from the button, including to nothing (-1), clears the button's own
            // focus mark, so Return stops triggering it.
            if (last_focus != new_focus)
            {
                if (new_focus <= 1) { buttonRegist.GetComponent<ButtonState>().unfocus(); }
                last_focus = new_focus;
            }
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                // Tab steps from the current stop and wraps around. From 2, Tab gives 3, which
                // wraps to 0. With nothing focused (-1), Tab gives 0, and Shift+Tab gives -2,
                // which wraps to the button.
                if (Input.GetKey("left shift") || Input.GetKey("right shift")) { new_focus--; }
                else { new_focus++; }
                if (new_focus > 2) { new_focus = 0; }
                if (new_focus < 0) { new_focus = 2; }
                switch (new_focus)
                {
                    case 0:
                        inputField_Name.ActivateInputField();
                        buttonRegist.GetComponent<ButtonState>().unfocus();
                        break;
                    case 1:
                        inputField_NameKana.ActivateInputField();
                        break;
                    case 2:
                        inputField_NameKana.DeactivateInputField();
                        buttonRegist.GetComponent<ButtonState>().focus();
                        break;
                    default:
                        break;
                }
            }
            if (Input.GetKeyDown(KeyCode.Return) && buttonRegist.GetComponent<ButtonState>().isFocus)
            {
                PressRegistButton();
                // Return acts here only when the button holds focus. PressRegistButton then turns
                // registActive off, so later frames do nothing until it is set back.
                return;
            }
        }
        else
        {
            // Without info there are four stops: 0 name, 1 kana, 2 group ID, 3 register button.
            // Example: Tab in the group ID field gives 3, which deactivates the fields and focuses
            // the button, and a following Return runs the check.
            int new_focus = -1;
            if (inputField_Name.isFocused) { new_focus = 0; }
            if (inputField_NameKana.isFocused) { new_focus = 1; }
            if (inputField_GroupId.isFocused) { new_focus = 2; }
            if (new_focus == -1) { if (buttonRegist.GetComponent<ButtonState>().isFocus) { new_focus = 3; } }
            if (last_focus != new_focus)
            {
                if (new_focus <= 2) { buttonRegist.GetComponent<ButtonState>().unfocus(); }
                last_focus = new_focus;
            }
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                if (Input.GetKey("left shift") || Input.GetKey("right shift")) { new_focus--; }
                else { new_focus++; }
                if (new_focus > 3) { new_focus = 0; }
                if (new_focus < 0) { new_focus = 3; }
                switch (new_focus)
                {
                    case 0:
                        inputField_Name.ActivateInputField();
                        buttonRegist.GetComponent<ButtonState>().unfocus();
                        break;
                    case 1:
                        inputField_NameKana.ActivateInputField();
                        break;
                    case 2:
                        inputField_GroupId.ActivateInputField();
                        buttonRegist.GetComponent<ButtonState>().unfocus();
                        break;
                    case 3:
                        // The two fields that can come just before the button are the ones
                        // deactivated: group ID, reached by Tab, and name, reached by Shift+Tab.
                        inputField_GroupId.DeactivateInputField();
                        inputField_Name.DeactivateInputField();
                        buttonRegist.GetComponent<ButtonState>().focus();
                        break;
                    default:
                        break;
                }
            }
            if (Input.GetKeyDown(KeyCode.Return) && buttonRegist.GetComponent<ButtonState>().isFocus)
            {
                PressRegistButton();
            }
        }
    }
}
}
