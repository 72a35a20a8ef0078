/*
 * Handles the password-change form. While the input canvas is active and no request is pending,
 * Update tracks which of five controls has focus, cycles through them with Tab or Shift+Tab, and
 * triggers the focused button on Enter. RenameExecute validates the three fields and, if all pass,
 * posts the old and new passwords with the stored access token; OnChangePasswordSuccess and
 * OnChangePasswordFailed handle the reply. passwordEditActive is false while a request is pending.
 * It is set again after a validation error, after a rejected current password, or when OK is
 * pressed on the failure dialog shown for a server response. ChangePasswordReturnSetting clears
 * the form and hides its canvases.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Jaltalia
{
    public class PasswordEdit : MonoBehaviour {
        public InputField inputField_CurrentPassword;    // 現在のパスワードの入力ウィンドウ(InputField)
        public InputField inputField_NewPassword;        // 新しいパスワードの入力ウィンドウ(InputField)
        public InputField inputField_NewPassword2;       // 新しいパスワードの入力ウィンドウ(InputField)
        public Text textError1;         // 現在のパスワードのエラー欄
        public Text textError3;         // 新しいパスワードのエラー欄
        public GameObject canvasWait;
        public GameObject canvasChangePasswordInput;     // パスワード変更入力のキャンバス
        public GameObject canvasChangePasswordComplete;  // パスワード変更完了のキャンバス
        public GameObject canvasCommonDialog;  // 共通ダイアログのキャンバス
        private bool passwordEditActive; // 万が一ボタンが押せてしまった場合のためのフラグ。このフラグで何度もリクエストをさせないようにする。
        private int last_focus; // 0: 現在のパスワードinputField, 1: 新しいパスワードinputField, 2: 新しいパスワード再入力inputField, 3: 戻るボタン, 4: 確認ボタン
        public GameObject buttonRegist;
        public GameObject buttonReturn;
        private MessageGetMinutes messageGetMinutes;
        public GameObject wallCanvas;
        CommonDialog ca;
        
        // パスワードバリデーション
        readonly Dictionary<string,int> passwordValidation = new Dictionary<string, int>()
        {
            { "lower", 8 },
            { "upper", 24 },
        };
        const string passwordErrorMessage = "※パスワードは８～２４文字（利用可能文字：半角英数 「@」「_」「.」「-」）\r\nで入力してください。";
        
        void Start ()
        {
            PlayerPrefs.Save();
            passwordEditActive = true;
            // FindGameObjectWithTag returns null when no object has the tag, and GetComponent then
            // throws.
            messageGetMinutes = GameObject.FindGameObjectWithTag("GetMessages").GetComponent<MessageGetMinutes>();
        }

        void Update ()
        {
            // 万が一パスワードエラーだった場合の対応で、正常に戻すための処理
            if(canvasChangePasswordInput != null && canvasChangePasswordInput.activeSelf && passwordEditActive)
            {
                // 現在選択している欄を取得する
                int current_focus =  -1; // nowFocus
                // Only one input field can hold focus, and -1 remains when none does. Only in that
                // case are the buttons checked, as 3 and 4.
                if(inputField_CurrentPassword.isFocused) current_focus = 0;
                if(inputField_NewPassword.isFocused) current_focus = 1;
                if(inputField_NewPassword2.isFocused) current_focus = 2;
                if(current_focus == -1)
                {
                    if(buttonReturn.GetComponent<ButtonState>().isFocus) current_focus = 3;
                    if(buttonRegist.GetComponent<ButtonState>().isFocus) current_focus = 4;
                }

                // Moving to an input field (0 to 2), or to no control (-1), clears both button
                // highlights.
                if(last_focus != current_focus)
                {
                    // 直前にinputFieldを操作していた場合の処理
                    if(current_focus <= 2)
                    {
                        buttonRegist.GetComponent<ButtonState>().unfocus();
                        buttonReturn.GetComponent<ButtonState>().unfocus();
                    }
                    last_focus = current_focus;
                }
                
                // select
                if (Input.GetKeyDown (KeyCode.Tab))
                {
                    // Shift+Tab steps back and the value wraps over 0 to 4. From -1, Tab gives 0,
                    // while Shift+Tab gives -2, which wraps to 4.
                    if(Input.GetKey ("left shift") || Input.GetKey ("right shift"))
                    {
                        current_focus--;
                    }
                    else
                    {
                        current_focus++;
                    }
                    if (current_focus > 4) current_focus = 0;
                    if (current_focus < 0) current_focus = 4;
                    switch(current_focus)
                    {
                        case 0 :
                            inputField_CurrentPassword.ActivateInputField();
                            buttonRegist.GetComponent<ButtonState>().unfocus();
                            break;
                        case 1 :
                            inputField_NewPassword.ActivateInputField();
                            break;
                        case 2 :
                            inputField_NewPassword2.ActivateInputField();
                            buttonReturn.GetComponent<ButtonState>().unfocus();
                            break;
                        case 3 :
                            // Going forward from 2 lands on 3, so the second new-password field is
                            // released. Going back from 0 lands on 4, so the current-password
                            // field is released.
                            inputField_NewPassword2.DeactivateInputField();
                            buttonRegist.GetComponent<ButtonState>().unfocus();
                            buttonReturn.GetComponent<ButtonState>().focus();
                            break;
                        case 4 :
                            inputField_CurrentPassword.DeactivateInputField();
                            buttonRegist.GetComponent<ButtonState>().focus();
                            buttonReturn.GetComponent<ButtonState>().unfocus();
                            break;
                    }
                }

                // Enterキーを押したときの動作
                if (Input.GetKeyDown(KeyCode.Return)){
                    if(buttonRegist.GetComponent<ButtonState>().isFocus)
                    {
                        RenameExecute();
                    }
                    if(buttonReturn.GetComponent<ButtonState>().isFocus)
                    {
                        ChangePasswordReturnSetting();
                    }
                }
            }
        }
        

        public void RenameExecute()
        {
            // Cleared first so that Update ignores keys while validating and while a request is in
            // flight.
            passwordEditActive = false;
            bool errorFlag = false;

            textError1.text = "";
            textError3.text = "";
            string oldPassword =  inputField_CurrentPassword.text;
            string newPassword =  inputField_NewPassword.text;
            string verificationPassword =  inputField_NewPassword2.text;
            // Every check runs so that both error lines can be filled in one pass. The empty check
            // comes before length, and length before allowed characters.
            if (oldPassword == "")
            {
                // 空欄エラーの場合
                textError1.text = "※現在のパスワードを入力してください";
                errorFlag = true;
            }
            if (newPassword == "")
            {
                // 空欄エラーの場合
                textError3.text = "※新しいパスワードを入力してください";
                errorFlag = true;
            } 
            else if (newPassword.Length < passwordValidation["lower"])
            {
                // 文字数の下限を満たしていない場合
                textError3.text = passwordErrorMessage;
                errorFlag = true;
            } 
            else if (newPassword.Length > passwordValidation["upper"])
            {
                // 文字数の上限を満たしていない場合
                textError3.text = passwordErrorMessage;
                errorFlag = true;
            }
            else if (!(new Regex(@"^[0-9a-zA-Z@_.-]+$")).IsMatch(newPassword))
            {
                // 利用不可文字が含まれている場合
                textError3.text = passwordErrorMessage;
                errorFlag = true;
            }
            // Runs last and overwrites any earlier new-password message. For example, "abc"
            // against "abd" shows only the mismatch text.
            if (newPassword != verificationPassword)
            {
                // 入力したパスワードが一致しない場合
                textError3.text = "※パスワードが一致しません";
                errorFlag = true;
            }

            // The request is sent only when no check failed. Otherwise the flag is restored so the
            // user can retry at once.
            if (!errorFlag)
            {
                canvasWait.GetComponent<Canvas>().enabled = true;
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("old_password", oldPassword);
                param.Add("new_password", newPassword);
                string data = MiniJSON.Json.Serialize(param);
                AccessToken token = new AccessToken();
                token.load();
                Api api = new Api();
                api.Call(ApiCode.SETTING_CHANGE_PASSWORD, "POST", data, OnChangePasswordSuccess, OnChangePasswordFailed, token, null);
            } else {
                passwordEditActive = true;
            }
        }

        public void OnChangePasswordSuccess(JsonNode node, string resText = null){
            canvasWait.GetComponent<Canvas>().enabled = false;
            int code = node["code"].GetInt();
            if (code == Codes.SUCCESS){
                canvasChangePasswordInput.SetActive(false);
                canvasChangePasswordComplete.SetActive(true);
                // Order 200 draws the completion canvas above canvases with lower order.
                // ChangePasswordReturnSetting resets it to 0.
                canvasChangePasswordComplete.GetComponent<Canvas>().sortingOrder = 200;
            } else if (code == 901001){
                // パスワードが違う
                passwordEditActive = true;
                textError1.text = "※パスワードが違います";
            } else {
                // Any other code reuses the failure path with the response text. If that text is
                // null, the connection message is shown.
                OnChangePasswordFailed(resText);
            }
        }
        
        public void OnChangePasswordFailed(string resText){
            canvasWait.GetComponent<Canvas>().enabled = false;

            CommonDialog ca = canvasCommonDialog.GetComponent<CommonDialog>();
            // A null resText is treated as no connection. That dialog passes no OK callback, so
            // passwordEditActive is left as it was.
            if (resText == null) {
                ca.initialize("インターネットに接続してください", "OK", null, null, null, true, TextAnchor.MiddleCenter);
            } else {
                ca.initialize("パスワード変更に失敗しました", "OK", OnChangePasswordFailedPushOk, null, null, true, TextAnchor.MiddleCenter);
            }
        }
        
        // 異常系メッセージ → OK
        public void OnChangePasswordFailedPushOk()
        {
            passwordEditActive = true;
        }
        
        // パスワード変更の初期化作業
        public void ChangePasswordReturnSetting()
        {
            PlayerPrefs.SetString("PREV_LIST_DISPLAY", "setting");
            // Fields and errors are cleared before the canvases are hidden, so reopening shows an
            // empty form.
            ResetTextValue();
            wallCanvas.SetActive(false);
            wallCanvas.GetComponent<Canvas>().sortingOrder = 0;
            canvasChangePasswordInput.SetActive(false);
            canvasChangePasswordInput.GetComponent<Canvas>().sortingOrder = 0;
            canvasChangePasswordComplete.SetActive(false);
            canvasChangePasswordComplete.GetComponent<Canvas>().sortingOrder = 0;
        }

        // 入力フィールド、エラーの初期化
        private void ResetTextValue()
        {
            inputField_CurrentPassword.text = "";
            inputField_NewPassword.text = "";
            inputField_NewPassword2.text = "";
            textError1.text = "";
            textError3.text = "";
        }
    }
}
