/*
 * Resends the sign-up mail for the address in the static email field. A null address means the
 * login has expired: the dialog's OK deletes the stored token and opens LoginScene2. Otherwise the
 * button is locked for 600 physics steps, the address is sent Base64-encoded in the request URL,
 * and the shared dialog reports the result.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Text;
using UnityEngine.SceneManagement;
using MiniJSON;

namespace Jaltalia
{
public class Kari : MonoBehaviour
{

	public static string email;
	
	int cnt;

	public Button buttonMail;
	
	public GameObject canvasCommonDialog;


	void Start()
	{
		cnt = 0;

	}

	void FixedUpdate(){
		// ボタン連打禁止
		if(cnt > 0){
			// At Unity's default fixed step of 0.02 s the lock lasts about 12 seconds, and a
			// failed request does not end it early.
			cnt--;
			if (cnt == 0)
			{
				buttonMail.interactable = true;
			}
		}
	}

	public void PressMail(){

		if(email == null)
		{
			canvasCommonDialog.SetActive(true);
    		canvasCommonDialog.GetComponent<CommonDialog>().initialize(
                    "ログインの有効期限が切れました", "OK", PressLogin);
			return;
		}

		// ボタン連打禁止：押下後600回のFixedUpdateの間は押せない
		cnt = 600;
		buttonMail.interactable = false;

		// Example: abc is the UTF-8 bytes 61 62 63, which gives the Base64 text YWJj.
		string enc = Convert.ToBase64String(Encoding.UTF8.GetBytes(email));
		
		String url = Setting.API_REGIST_MAIL;
		url += WWW.EscapeURL(enc);

		Api w = new Api();
    	w.CallWapi(url, onSuccessMail, onFailMail);
	}

	public void onSuccessMail(JsonNode json, string resText=null){

		if(json["result"].GetString() == "OK"){
			// 登録メール送信完了
			canvasCommonDialog.SetActive(true);
    		canvasCommonDialog.GetComponent<CommonDialog>().initialize(
                    "本登録手続きメールを再送しました", "OK");
		}else{
			canvasCommonDialog.SetActive(true);
    		canvasCommonDialog.GetComponent<CommonDialog>().initialize(
                    "本登録手続きメール送信に失敗しました\nしばらく経ってから再度送信してください", "OK");
		}

	}

	public void onFailMail(string resText)
	{
		canvasCommonDialog.SetActive(true);
    	canvasCommonDialog.GetComponent<CommonDialog>().initialize(
                "本登録手続きメール送信に失敗しました\nしばらく経ってから再度送信してください", "OK");
	}
	
	public void PressLogin()
	{
		AccessToken t = new AccessToken();
		t.delete();
		
    	SceneManager.LoadScene("LoginScene2");		
	}
}
}
