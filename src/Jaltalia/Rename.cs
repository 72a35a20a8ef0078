/*
 * Drives the name-change flow across edit, confirm and complete canvases. Start fills the two
 * fields from the stored User. Update gives the edit canvas Tab and Enter navigation over four
 * controls. ButtonConfirm validates the input and copies it to the confirm canvas, and
 * ButtonComplete posts it with the stored token. On success the stored User is updated and saved
 * and two on-screen name labels are refreshed; failures show a CommonDialog. input_name and
 * input_name_kana carry the validated values from confirmation to completion.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using TMPro;

namespace Jaltalia
{
    public class Rename : MonoBehaviour
    {
        public GameObject canvasEdit;
        public GameObject canvasConfirm;
        public GameObject canvasComplete;
        public GameObject canvasWait;
        public InputField inputFieldName;
        public InputField inputFieldNameKana;
        public Text errorText;
        public Text errorText2;
        public Text textNameConfirm;
        public Text textNameKanaConfirm;
        private bool accountEditActive; // 万が一ボタンが押せてしまった場合のためのフラグ。このフラグで何度もリクエストをさせないようにする。
        private int last_focus; // 0: 名前inputField, 1: 名前ふりがなinputField, 2: 戻るボタン, 3: 確認ボタン
        public GameObject buttonRegist;
        public GameObject buttonReturn;
        private MessageGetMinutes messageGetMinutes;
        public GameObject wallCanvas;
        CommonDialog ca;
        private String input_name;
        private String input_name_kana;

        void Start ()
        {
            errorText.text = "";
            errorText2.text = "";
            canvasWait.GetComponent<Canvas>().enabled = false;
            User user = new User();
            user.load();
            inputFieldName.text = user.name;
            inputFieldNameKana.text = user.name_kana;
            accountEditActive = true;
            messageGetMinutes = GameObject.FindGameObjectWithTag("GetMessages").GetComponent<MessageGetMinutes>();
            // The dialog is found by object name. If it is missing, Find returns null and
            // GetComponent throws.
            ca = GameObject.Find("Canvas_CommonDialog").GetComponent<CommonDialog>();
        }

        void Update ()
        {
            if(canvasEdit != null && canvasEdit.activeSelf && accountEditActive)
            {
                // 現在選択している欄を取得する
                int current_focus =  -1; // nowFocus
                // -1 remains when neither field has focus. Only in that case are the buttons
                // checked, as 2 and 3.
                if(inputFieldName.isFocused) current_focus = 0;
                if(inputFieldNameKana.isFocused) current_focus = 1;
                if(current_focus == -1)
                {
                    if(buttonReturn.GetComponent<ButtonState>().isFocus) current_focus = 2;
                    if(buttonRegist.GetComponent<ButtonState>().isFocus) current_focus = 3;
                }
                
                // current_focus <= 1 also covers -1, so leaving every control clears both button
                // highlights.
                if(last_focus != current_focus)
                {
                    // 直前にinputFieldを操作していた場合の処理
                    if(current_focus <= 1)
                    {
                        buttonRegist.GetComponent<ButtonState>().unfocus();
                        buttonReturn.GetComponent<ButtonState>().unfocus();
                    }
                    last_focus = current_focus;
                }
                
                // select
                if (Input.GetKeyDown (KeyCode.Tab)) {
                    // The value wraps over 0 to 3. From -1, Shift+Tab gives -2, which wraps to 3.
                    if(Input.GetKey ("left shift") || Input.GetKey ("right shift"))
                    {
                        current_focus--;
                    }
                    else
                    {
                        current_focus++;
                    }
                    if (current_focus > 3) current_focus = 0;
                    if (current_focus < 0) current_focus = 3;
                    switch(current_focus)
                    {
                        case 0 :
                            inputFieldName.ActivateInputField();
                            buttonRegist.GetComponent<ButtonState>().unfocus();
                            break;
                        case 1 :
                            inputFieldNameKana.ActivateInputField();
                            break;
                        case 2 :
                            inputFieldNameKana.DeactivateInputField();
                            buttonRegist.GetComponent<ButtonState>().unfocus();
                            buttonReturn.GetComponent<ButtonState>().focus();
                            break;
                        case 3 :
                            inputFieldName.DeactivateInputField();
                            buttonRegist.GetComponent<ButtonState>().focus();
                            buttonReturn.GetComponent<ButtonState>().unfocus();
                            break;
                    }
                }
                
                // Enterキーを押したときの動作
                if (Input.GetKeyDown(KeyCode.Return)){
                    if(buttonRegist.GetComponent<ButtonState>().isFocus) {
                        ButtonConfirm();
                    }
                    if(buttonReturn.GetComponent<ButtonState>().isFocus){
                        ButtonReturn();
                    }
                }
            }
        }
        
        public void ButtonConfirm()
        {
            // Cleared up front, and any failed check sets it back to true. It is therefore still
            // false afterwards only when every check passed, which opens the confirm canvas.
            accountEditActive = false;

            // The name is checked only for being empty. The reading is checked for emptiness, for
            // more than 30 characters and for its character set.
            if (inputFieldName.text == ""){
                errorText.text = "名前を入力してください";
                accountEditActive = true;
            }
            if (inputFieldNameKana.text == ""){
                errorText2.text = "名前ふりがなを入力してください";
                accountEditActive = true;
            } else if (inputFieldNameKana.text.Length > 30) {
                errorText2.text = "※名前ふりがなは１～３０文字（利用可能文字：「ひらがな」「数字（全角、半角）」\r\n「スペース（全角、半角）」）で入力してください。";
                accountEditActive = true;
            } else if (!(new Regex(@"^[ぁ-ん0-9０-９ 　ー]+$")).IsMatch(inputFieldNameKana.text)) {
                errorText2.text = "※名前ふりがなは１～３０文字（利用可能文字：「ひらがな」「数字（全角、半角）」\r\n「スペース（全角、半角）」）で入力してください。";
                accountEditActive = true;
            }
            
            if (!accountEditActive)
            {
                // The values are captured here so that later edits in the fields do not change
                // what ButtonComplete sends.
                input_name = inputFieldName.text;
                textNameConfirm.text = input_name;
                input_name_kana = inputFieldNameKana.text;
                textNameKanaConfirm.text = input_name_kana;
                canvasEdit.SetActive(false);
                canvasConfirm.SetActive(true);
                canvasConfirm.GetComponent<Canvas>().sortingOrder = 200;
            }
        }
        
        public void ButtonComplete()
        {
            // Posts the values captured at confirmation, not the current field text.
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("name", input_name);
            param.Add("name_kana", input_name_kana);
            string data = MiniJSON.Json.Serialize(param);
            AccessToken token = new AccessToken();
            token.load();
            // The wait canvas is shown before the call. OnChangeNameComplete and
            // OnChangeNameFailure hide it on the paths that reach them.
            canvasWait.GetComponent<Canvas>().enabled = true;
            Api api = new Api();
            api.Call(ApiCode.SETTING_CHANGE_NAME, "POST", data, OnChangeNameComplete, OnChangeNameFailure, token, null);
        }

        public void OnChangeNameComplete(JsonNode node, string resText = null){
            // Any non-success code is routed to OnChangeNameFailure along with the response text.
            int code = node["code"].GetInt();
            if (code == Codes.SUCCESS){
                User user = new User();
                user.load();
                user.name = input_name;
                user.name_kana = input_name_kana;
                user.save();
                // Both labels are found by full hierarchy path. A missing object makes Find return
                // null and the chained calls throw.
                TextMeshProUGUI user_name1 = GameObject.Find("Base Canvas/InfomationPanel/Information Bar/UserName").gameObject.GetComponent<TextMeshProUGUI>();
                TextMeshProUGUI user_name2 = GameObject.Find("DetailCanvas/DetailBackgroundPanel/UserName").gameObject.GetComponent<TextMeshProUGUI>();
                // ?? "" shows an empty label instead of null when the saved name is null.
                user_name1.text = user.name ?? "";
                user_name2.text = user.name ?? "";
                canvasWait.GetComponent<Canvas>().enabled = false;
                canvasConfirm.SetActive(false);
                canvasConfirm.GetComponent<Canvas>().sortingOrder = 0;
                canvasComplete.SetActive(true);
                canvasComplete.GetComponent<Canvas>().sortingOrder = 200;
            } else {
                OnChangeNameFailure(resText);
            }
        }
        
        public void OnChangeNameFailure(string resText){
            canvasWait.GetComponent<Canvas>().enabled = false;
            // A null resText is treated as no connection. For a server failure, the dialog's
            // button runs ButtonReturn, which closes the whole flow.
            if (resText == null) {
                ca.initialize("インターネットに接続してください", "OK", null, null, null, true, TextAnchor.MiddleCenter);
            } else {
                ca.initialize("名前変更に失敗しました", "戻る", ButtonReturn, null, null, true, TextAnchor.MiddleCenter);
            }
        }
        
        public void ButtonModify()
        {
            canvasConfirm.SetActive(false);
            canvasConfirm.GetComponent<Canvas>().sortingOrder = 0;
            canvasEdit.SetActive(true);
            // Keyboard handling in Update resumes once the edit canvas is back.
            accountEditActive = true;
        }

        // 名前変更の初期化作業
        public void ButtonReturn()
        {
            PlayerPrefs.SetString("PREV_LIST_DISPLAY", "setting");
            // 書き込んだ情報を反映

            User user = new User();
            // Refilling from the stored User discards unconfirmed edits. After a successful change
            // it shows the new name.
            user.load();
            inputFieldName.text = user.name;
            inputFieldNameKana.text = user.name_kana;
            errorText.text = "";
            errorText2.text = "";
            wallCanvas.SetActive(false);
            canvasConfirm.SetActive(false);
            canvasConfirm.GetComponent<Canvas>().sortingOrder = 0;
            wallCanvas.GetComponent<Canvas>().sortingOrder = 0;
            // The input fields' own GameObjects are deactivated as well as the edit canvas.
            inputFieldName.gameObject.SetActive(false);
            inputFieldNameKana.gameObject.SetActive(false);
            canvasEdit.SetActive(false);
            canvasEdit.GetComponent<Canvas>().sortingOrder = 0;
            canvasComplete.SetActive(false);
            canvasComplete.GetComponent<Canvas>().sortingOrder = 0;
        }
    }
}
