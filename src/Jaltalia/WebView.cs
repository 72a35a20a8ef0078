/*
 * Shows an in-app web page for sign-in and watches its messages for the marker page name. When the
 * marker arrives, the text after it is base64-decoded and URL-unescaped, then stored in
 * Firebase.webViewDecoded with Login.webViewLogin set, and LoginScene2 is loaded. Start wires the
 * back, forward and reload buttons and creates the web view. OnGUI refreshes whether the back and
 * forward buttons can be pressed, based on the page history.
 */
using UnityEngine;

namespace Jaltalia
{
	public class WebView : MonoBehaviour {
		WebViewObject webViewObject;
		public GameObject canvasError;
		string currentPlatform;
		string currentUid;
		string currentEmail;
		string currentFirstname;
		string currentLastname;

		// loginSceneにある定義参照をここで再定義する
		public UnityEngine.UI.Button goButton;
		public UnityEngine.UI.Button backButton;
		public UnityEngine.UI.Button reloadButton;
		public GameObject loginObject;

		void Start() {

			goButton.onClick.AddListener(() => {
				GoForward();
			});
			backButton.onClick.AddListener(() => {
				GoBack();
			});
			reloadButton.onClick.AddListener(() => {
				GoReload();
			});

			webViewObject = (new GameObject("WebViewObject")).AddComponent<WebViewObject>();
			webViewObject.Init(
				null,
				false,
				"",
				null,
				null,
				(msg) =>
				{
					if (msg != null)
					{
						int urlPos = msg.IndexOf("apple3.html");
						if (urlPos >= 0)
						{
							// captured url
							// base64を取らないとエラーになるため
							byte[] data = System.Convert.FromBase64String(msg.Substring(urlPos + 14));
							string webViewDecoded = WWW.UnEscapeURL(System.Text.Encoding.UTF8.GetString(data));

							Login.webViewLogin = true;
							Firebase.webViewDecoded = webViewDecoded;			

							UnityEngine.SceneManagement.SceneManager.LoadScene("LoginScene2");
						}
					}
				},
				true,
				0,
				null,
				null
				);

			webViewObject.SetMargins(100, 200, 100, 200, false);
			webViewObject.SetVisibility(true);
			// The random query value makes each load a distinct URL, so a cached copy of the page
			// is not reused.
			webViewObject.LoadURL(Setting.AUTH_APPLE_INAPP_URL +"?r="+Random.Range( 0f, 1f ));
		}

		private void ErrorReturn() {
			UnityEngine.SceneManagement.SceneManager.LoadScene("LoginScene2");
		}

		void OnGUI() {
			GUI.enabled = true;
			// OnGUI runs on every GUI event, so the button states follow the history as the user
			// navigates.
			if (webViewObject.CanGoBack()) {	
				backButton.interactable = true;
			} else {
				backButton.interactable = false;
			}
			if (webViewObject.CanGoForward()) {
				goButton.interactable = true;
			} else {
				goButton.interactable = false;
			}
		}

		/// <summary>
		/// Back does not move back within the page; when history exists it leaves for LoginScene2
		/// through ErrorReturn.
		/// </summary>
		public void GoBack() {
			if (webViewObject.CanGoBack()) {	
				ErrorReturn();
			}
		}

		public void GoForward() {
			if (webViewObject.CanGoForward()) {
				webViewObject.GoForward();
			}
		}

		/// <summary>
		/// Reload restarts the whole active scene, and Start then creates a fresh web view that
		/// loads the page again.
		/// </summary>
		public void GoReload() {
			UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		}
	}
}
