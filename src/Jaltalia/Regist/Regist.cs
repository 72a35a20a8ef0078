/*
 * Runs the account registration screen and a follow-up group-setting flow as a Unity component.
 * PressRegistButton validates the six input fields, and DispRegistCheck copies the values into
 * private fields. PressRegistConfirmButton posts those values, and OnRegistSuccess saves the
 * returned token and calls a mail endpoint. The group calls send that saved token. The
 * registActive flag is shared by every step: clearing it hides the inputs and stops keyboard
 * navigation in Update, and validation failure, "modify" and "cancel" set it again. Update shows
 * or hides the fields and handles Tab, Shift+Tab and Return on each frame.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Jaltalia;
using MiniJSON;
using UnityEngine.SceneManagement;
using System.Text.RegularExpressions;
using System;

namespace Jaltalia.Regist
{
	public class Regist : MonoBehaviour
	{
		//表示切替
		public GameObject canvasCommonDialog;
		public GameObject canvasRegist;
		public GameObject canvasRegistConfirm;

		public GameObject canvasSetGroup;
		public GameObject canvasSetGroupConfirm;
		public GameObject canvasSetGroupComplete;

		public GameObject buttonReturn;

		public GameObject buttonRegist;

		//入力欄
		public InputField inputField_LoginId;
		public InputField inputField_Password;
		public InputField inputField_Password2;
		public InputField inputField_Name;
		public InputField inputField_NameKana;
		public InputField inputField_GroupId;

		public Text textRegistError1;
		public Text textRegistError2;
		public Text textRegistError3;
		public Text textRegistError4;
		public Text textRegistError5;
		public Text textRegistError6;

		public Text textRegistConfirm1;
		public Text textRegistConfirm2;
		public Text textRegistConfirm3;
		public Text textRegistConfirm4;
		public Text textRegistConfirm5;
		public Text textRegistConfirm6;
		public Text textRegistConfirm7;

		public Text textSetGroupConfirm1;
		public Text textSetGroupConfirm2;
		public Text textSetGroupConfirm3;

		public Text textCommonDialog;

		//入力情報
		public string inputGroupId;

		private string input_login_id;
		private string input_password;
		private string input_name;
		private string input_name_kana;
		private string input_group_id;

		private AccessToken token;

		private string device_id;

		private int last_focus;

		private bool registActive;

		/// <summary>
		/// Inclusive length bounds read by key in PressRegistButton: 8 and 24 characters pass,
		/// while 7 and 25 fail.
		/// </summary>
		private readonly Dictionary<string, int> passwordValidation = new Dictionary<string, int>()
		{
			{ "lower", 8 },
			{ "upper", 24 }
		};

		private const string passwordErrorMessage = "※パスワードは８～２４文字（利用可能文字：半角英数 「@」「_」「.」「-」）で入力してください。";
		private delegate void CommonCallback();
		/// <summary>
		/// Invoked by PressCommonDialogClose after the dialog is hidden, but only when it is
		/// non-null.
		/// </summary>
		private CommonCallback common_callback_func;

		public bool IsMailAddress(string input)
		{
			if (string.IsNullOrEmpty(input))
			{
				return false;
			}
			return Regex.IsMatch(input, @"^[A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,4}$"
				 , RegexOptions.IgnoreCase);
		}

		public bool NameCheck(string str)
		{
			// Counts UTF-16 characters, so 30 passes and 31 fails. An empty string passes, so
			// callers test for "" first. A null argument throws.
			if (str.Length > 30)
			{
				return false;
			}
			return true;
		}

		public bool GroupIdCheck(string str)
		{
			// Up to 8 characters pass, and an empty string passes too, so the group ID is optional
			// at registration.
			if (str.Length > 8)
			{
				return false;
			}
			return true;
		}

		//
		//登録ボタン押下
		//
		public void PressRegistButton()
		{
			// Hides the inputs from the next Update onward. The flag is set again only when
			// validation fails or the user later returns to editing.
			registActive = false;
			//入力欄取得
			string login_id = inputField_LoginId.text;
			string password = inputField_Password.text;
			string password2 = inputField_Password2.text;
			string name = inputField_Name.text;
			string name_kana = inputField_NameKana.text;
			string group_id = inputField_GroupId.text;

			//エラー表示リセット
			textRegistError1.text = "";
			textRegistError2.text = "";
			textRegistError3.text = "";
			textRegistError4.text = "";
			textRegistError5.text = "";
			textRegistError6.text = "";

			//エラーフラグ
			bool error = false;

			//ログインIDチェック
			if (login_id == "")
			{
				textRegistError1.text = "※アカウント名にはメールアドレスを入力してください。";
				error = true;
			}
			else if (login_id.Length > 256)
			{
				textRegistError1.text = "※アカウント名は256文字以内のメールアドレスを入力してください。";
				error = true;
			}
			else if (!IsMailAddress(login_id))
			{
				textRegistError1.text = "※アカウント名にはメールアドレスを入力してください。";
				error = true;
			}

			//パスワードチェック
			if (password == "")
			{
				textRegistError2.text = passwordErrorMessage; ;
				error = true;
			}
			else if (password.Length < passwordValidation["lower"])
			{
				textRegistError2.text = passwordErrorMessage; ;
				error = true;
			}
			else if (password.Length > passwordValidation["upper"])
			{
				textRegistError2.text = passwordErrorMessage; ;
				error = true;
			}
			else if (!new Regex(@"^[0-9a-zA-Z@_.-]+$").IsMatch(password))
			{
				textRegistError2.text = passwordErrorMessage; ;
				error = true;
			}

			//パスワード一致チェック
			if (password != password2)
			{
				textRegistError3.text = "※パスワードが一致しません。";
				error = true;
			}

			//名前チェック
			if (name == "")
			{
				textRegistError4.text = "※名前を入力してください。";
				error = true;
			}
			else if (!NameCheck(name))
			{
				textRegistError4.text = "※名前は30文字以内全角で入力してください。";
				error = true;
			}

			//名前かな
			if (name_kana == "")
			{
				textRegistError6.text = "※名前ふりがなを入力してください。";
				error = true;
			}
			else if (!NameCheck(name_kana))
			{
				textRegistError6.text = "※名前ふりがなは１～３０文字（利用可能文字：「ひらがな」「数字（全角、半角）」「スペース（全角、半角）」）で入力してください。";
				error = true;
			}

			//文字チェック
			else if (!new Regex(@"^[ぁ-ん0-9０-９ \u3000ー]+$").IsMatch(name_kana))
			{
				textRegistError6.text = "※名前ふりがなは１～３０文字（利用可能文字：「ひらがな」「数字（全角、半角）」「スペース（全角、半角）」）で入力してください。";
				error = true;
			}

			//グループIDチェック
			if (!GroupIdCheck(group_id))
			{
				textRegistError5.text = "※グループIDは、8文字以内で入力してください。";
				error = true;
			}

			if (!error)
			{
				Dictionary<string, string> json_dic = new Dictionary<string, string>();
				json_dic.Add("display_id", group_id);

				string json_text = Json.Serialize(json_dic);

				// registActive stays false here, so the inputs remain hidden while the
				// confirmation canvas is shown.
				DispRegistCheck();
			}
			else
			{
				registActive = true;
			}
		}

		/// <summary>
		/// Re-reads the fields and keeps them in the input_* fields, which PressRegistConfirmButton
		/// sends. The password is always shown as eight asterisks, whatever its real length, and
		/// labels 3 and 4 are not written.
		/// </summary>
		public void DispRegistCheck()
		{
			//入力欄取得
			string login_id = inputField_LoginId.text;
			string password = inputField_Password.text;
			string password2 = inputField_Password2.text;
			string name = inputField_Name.text;
			string name_kana = inputField_NameKana.text;
			string group_id = inputField_GroupId.text;

			textRegistConfirm1.text = login_id;
			textRegistConfirm2.text = "********";
			textRegistConfirm5.text = group_id;
			textRegistConfirm6.text = name;
			textRegistConfirm7.text = name_kana;

			//入力データ保持
			input_login_id = login_id;
			input_password = password;
			input_name = name;
			input_name_kana = name_kana;
			input_group_id = group_id;

			canvasRegist.SetActive(false);
			canvasRegistConfirm.SetActive(true);
		}
		//
		//エラー表示
		//
		public void ErrorPopup(string message)
		{
			//エラー用ポップアップ表示
			CommonDialog dialog = canvasCommonDialog.GetComponent<CommonDialog>();
			canvasCommonDialog.SetActive(true);
			dialog.initialize(message, "OK");
		}

		//
		//登録確定押下
		//
		public void PressRegistConfirmButton()
		{
			//デバイスID
			device_id = DeviceId.Get();

			//グループID
			if (input_group_id == "") input_group_id = null;

			Dictionary<string, string> json_dic = new Dictionary<string, string>();
			json_dic.Add("login_id", input_login_id);
			json_dic.Add("password", input_password);
			json_dic.Add("name", input_name);
			json_dic.Add("name_kana", input_name_kana);
			json_dic.Add("group_id", input_group_id);
			json_dic.Add("device_id", device_id);
			// Kept for OnRegistSuccess, which encodes this address into the mail URL.
			Kari.email = input_login_id;
			string json_text = Json.Serialize(json_dic);
			Api api = new Api();
			// Server replies are handled by OnRegistSuccess, and failed requests by
			// OnRegistFailed.
			api.Call(ApiCode.REGIST_EXECUTE, "POST", json_text, OnRegistSuccess, OnRegistFailed);
		}

		public void PressRegistModifyButton()
		{
			canvasRegistConfirm.SetActive(false);
			canvasRegist.SetActive(true);
			// Setting the flag shows the input fields again on the next Update.
			registActive = true;
		}

		public void OnRegistSuccess(JsonNode node, String resText = null)
		{
			// Branches on the response code. Codes.SUCCESS saves the token, 200001 means a
			// duplicate address and 200002 means an unknown group ID. Any other code shows a
			// dialog that carries RegistError as its callback.
			if (node["code"].GetInt() == Codes.SUCCESS)
			{
				//トークン保存
				string access_token = node["data"]["token"]["access_token"].GetString();
				string uuid = node["data"]["token"]["uuid"].GetString();
				string expired_at = node["data"]["token"]["expired_at"].GetString();
				token = new AccessToken();
				token.access_token = access_token;
				token.uuid = uuid;
				token.expired_at = expired_at;

				// The saved token is also kept in the field, because the group-setting calls send
				// it. external_user is set to 0.
				token.save();
				PlayerPrefs.SetInt("external_user", 0);

				string text_base_64 = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Kari.email));


				string url = Setting.API_REGIST_MAIL;
				url += UnityEngine.WWW.EscapeURL(text_base_64);
				Api api = new Api();
				// The success and error callbacks both load KariScene, so the scene changes
				// whatever the mail call returns.
				api.CallWapi(url, KariScene, KariError);
			}
			else if (node["code"].GetInt() == 200001)
			{
				//登録済ポップアップ表示
				CommonDialog dialog = canvasCommonDialog.GetComponent<CommonDialog>();
				canvasCommonDialog.SetActive(true);
				dialog.initialize("すでに登録済のメールアドレスです。", "OK");
			}
			else if (node["code"].GetInt() == 200002)
			{
				//登録済ポップアップ表示
				CommonDialog dialog = canvasCommonDialog.GetComponent<CommonDialog>();
				canvasCommonDialog.SetActive(true);
				dialog.initialize("入力されたグループIDが存在しません。グループIDを再確認してください。", "OK");
			}
			else
			{
				//登録できませんでしたポップアップ表示
				CommonDialog dialog = canvasCommonDialog.GetComponent<CommonDialog>();
				canvasCommonDialog.SetActive(true);
				dialog.initialize("登録に失敗しました", "OK", RegistError);
			}
		}

		public void KariScene(JsonNode node, String resText = null)
		{
			SceneManager.LoadScene("KariScene");
		}
		public void KariError(String resText)
		{
			SceneManager.LoadScene("KariScene");
		}

		public void RegistError()
		{
			SceneManager.LoadScene("LoginScene2");
		}

		//
		//登録成立
		//
		public void RegistComplete()
		{
			//ポップアップを閉じる
			canvasCommonDialog.SetActive(false);
			canvasRegistConfirm.SetActive(false);
			canvasSetGroup.SetActive(true);
		}

		public void OnRegistFailed(string resText)
		{
			//登録できませんでしたポップアップ表示
			CommonDialog dialog = canvasCommonDialog.GetComponent<CommonDialog>();
			canvasCommonDialog.SetActive(true);
			// A null response text is treated as no connection, and that dialog has no callback.
			// Any other failure gets RegistError as its callback.
			if (resText == null)
			{
				dialog.initialize("インターネットに接続してください", "OK");
			}
			else
			{
				dialog.initialize("登録に失敗しました", "OK", RegistError);
			}
		}



		//---------------------
		//グループ設定
		//

		//
		//グループ設定押下
		//
		public void PressSetGroupButton()
		{
			// Stored in the public inputGroupId so the later execute step sends the same value.
			inputGroupId = inputField_GroupId.text;

			if (inputGroupId == "")
			{
				ErrorPopup("グループIDを入力してください");
			}
			else
			{
				Dictionary<string, string> json_dic = new Dictionary<string, string>();
				json_dic.Add("display_id", inputGroupId);
				string json_text = Json.Serialize(json_dic);

				Api api = new Api();
				// Sends the token set by OnRegistSuccess, which stays null if registration has not
				// succeeded. No failure callback is given.
				api.Call(ApiCode.REGIST_SETGROUP_CONFIRM, "POST", json_text, OnSetGroupConfirmSuccess, null, token);
			}
		}

		//
		//グループ設定成功
		//
		public void OnSetGroupConfirmSuccess(JsonNode node, String resText = null)
		{
			//表示切替
			canvasSetGroup.SetActive(false);
			canvasSetGroupConfirm.SetActive(true);

			// The middle line is cleared, and only the organization and group names from data are
			// shown.
			textSetGroupConfirm1.text = "学校：" + node["data"]["organization_name"].GetString();
			textSetGroupConfirm2.text = "";
			textSetGroupConfirm3.text = "クラス：" + node["data"]["group_name"].GetString();
		}

		//
		//グループ設定確定ボタン押下
		//
		public void PressSetGroupConfirmButton()
		{
			Dictionary<string, string> json_dic = new Dictionary<string, string>();
			// Resends the value kept by PressSetGroupButton, not the current text of the field.
			json_dic.Add("display_id", inputGroupId);
			string json_text = Json.Serialize(json_dic);

			Api api = new Api();
			api.Call(ApiCode.REGIST_SETGROUP_EXECUTE, "POST", json_text, OnSetGroupExecuteSuccess, null, token);
		}

		public void OnSetGroupExecuteSuccess(JsonNode json, String resText = null)
		{
			canvasSetGroupComplete.SetActive(true);
			canvasSetGroupConfirm.SetActive(false);
		}


		//
		//完了画面で「ログインお戻る」押下
		//
		public void PressSetGroupCompleteButton()
		{
			SceneManager.LoadScene("LoginScene2");
		}

		//
		//エラー
		//
		public void PressCommonDialogClose()
		{
			canvasCommonDialog.SetActive(false);

			// Runs only when a callback has been assigned.
			if (common_callback_func != null)
			{
				common_callback_func.Invoke();
			}
		}


		// Start is called before the first frame update
		void Start()
		{
			registActive = true;

			//利用者状態取得
			int userStatus = 0;
			// Initializes "user_status" to 0 when missing. The value read here is kept only in a
			// local variable.
			if (!PlayerPrefs.HasKey("user_status"))
			{
				//初期値をセット
				PlayerPrefs.SetInt("user_status", 0);
				userStatus = 0;
			}
			else
			{
				userStatus = PlayerPrefs.GetInt("user_status");
			}
			PlayerPrefs.Save();
		}

		//
		//入力欄表示切り替え
		//
		private void InputFieldSetActive()
		{
			// The fields are visible only while canvasRegist is active and registActive is set, so
			// dialogs and the confirmation step hide them.
			if (canvasRegist != null && canvasRegist.activeSelf && registActive)
			{
				inputField_LoginId.gameObject.SetActive(true);
				inputField_Password.gameObject.SetActive(true);
				inputField_Password2.gameObject.SetActive(true);
				inputField_Name.gameObject.SetActive(true);
				inputField_NameKana.gameObject.SetActive(true);
				inputField_GroupId.gameObject.SetActive(true);
			}
			else
			{
				inputField_LoginId.gameObject.SetActive(false);
				inputField_Password.gameObject.SetActive(false);
				inputField_Password2.gameObject.SetActive(false);
				inputField_Name.gameObject.SetActive(false);
				inputField_NameKana.gameObject.SetActive(false);
				inputField_GroupId.gameObject.SetActive(false);
			}
		}

		// Update is called once per frame
		void Update()
		{
			// Visibility is updated before focus handling, so navigation sees this frame's state.
			InputFieldSetActive();
			RegistDisplayInputFocusMove();
		}


		private void RegistDisplayInputFocusMove()
		{
			if (canvasRegist != null && canvasRegist.activeSelf && registActive)
			{

				// Focus indexes: 0–5 are the input fields, 6 is the return button, 7 is the
				// register button and -1 means none. The buttons are checked only when no field
				// has focus.
				int focus = -1;

				if (inputField_LoginId.isFocused) focus = 0;
				if (inputField_Password.isFocused) focus = 1;
				if (inputField_Password2.isFocused) focus = 2;
				if (inputField_Name.isFocused) focus = 3;
				if (inputField_NameKana.isFocused) focus = 4;
				if (inputField_GroupId.isFocused) focus = 5;
				if (focus == -1)
				{
					if (buttonReturn.GetComponent<ButtonState>().isFocus) focus = 6;
					if (buttonRegist.GetComponent<ButtonState>().isFocus) focus = 7;
				}

				// A change to a field index, or to -1 (also ≤ 5), clears both button highlights.
				if (last_focus != focus)
				{
					if (focus <= 5)
					{
						buttonReturn.GetComponent<ButtonState>().unfocus();
						buttonRegist.GetComponent<ButtonState>().unfocus();
					}
					last_focus = focus;
				}

				// Tab moves the index forward and Shift+Tab moves it back, wrapping past either
				// end. For example, Tab from 7 gives 8, which wraps to 0. Shift+Tab from -1 gives
				// -2, which wraps to 7.
				if (Input.GetKeyDown(KeyCode.Tab))
				{
					if (Input.GetKey("left shift") || Input.GetKey("right shift"))
					{
						focus--;
					}
					else
					{
						focus++;
					}
					if (focus > 7) focus = 0;
					if (focus < 0) focus = 7;
					switch (focus)
					{
						//メールアドレス
						case 0:
							buttonRegist.GetComponent<ButtonState>().unfocus();
							inputField_LoginId.ActivateInputField();
							break;
						//パスワード
						case 1:
							inputField_Password.ActivateInputField();
							break;
						//パスワード（確認）
						case 2:
							inputField_Password2.ActivateInputField();
							break;
						//名前
						case 3:
							inputField_Name.ActivateInputField();
							break;
						//名前カナ
						case 4:
							inputField_NameKana.ActivateInputField();
							break;
						//グループID
						case 5:
							inputField_GroupId.ActivateInputField();
							buttonReturn.GetComponent<ButtonState>().unfocus();
							break;
						//戻る
						case 6:
							inputField_GroupId.DeactivateInputField();
							buttonReturn.GetComponent<ButtonState>().focus();
							buttonRegist.GetComponent<ButtonState>().unfocus();
							break;
						//登録
						case 7:
							inputField_LoginId.DeactivateInputField();
							buttonReturn.GetComponent<ButtonState>().unfocus();
							buttonRegist.GetComponent<ButtonState>().focus();
							break;
					}
				}

				// Return triggers whichever button currently holds ButtonState focus.
				if (Input.GetKeyDown(KeyCode.Return))
				{
					if (buttonRegist.GetComponent<ButtonState>().isFocus)
					{
						PressRegistButton();
					}

					if (buttonReturn.GetComponent<ButtonState>().isFocus)
					{
						ReturnToLogin();
					}
				}
			}
		}

		/// <summary>
		/// ログイン画面に戻る
		/// </summary>
		public void ReturnToLogin()
		{
			// Hides the inputs while the dialog is open. ReturnOk loads LoginScene2, and
			// ReturnCancel sets registActive again.
			registActive = false;

			CommonDialog dialog = canvasCommonDialog.GetComponent<CommonDialog>();
			canvasCommonDialog.SetActive(true);
			dialog.initialize("ログイン画面に戻ります", "OK", ReturnOk, "Cancel", ReturnCancel);
		}

		public void ReturnOk()
		{
			SceneManager.LoadScene("LoginScene2");
		}

		public void ReturnCancel()
		{
			registActive = true;
		}
	}
}
