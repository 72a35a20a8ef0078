using UnityEngine;
using UnityEngine.SceneManagement;

namespace Jaltalia
{
    /// <summary>
    /// Sign-in values of an external (Apple/Google) login, kept for the registration request.
    /// </summary>
    public static class Firebase
    {
        // ID token sent as "idtoken" when an external user registers (RegistLink).
        public static string token;
        // Decoded Apple-login payload captured by the WebView: JSON with platform, uid, email, firstname, lastname, idtoken.
        public static string webViewDecoded;

        // After the web view's sign-in (Login.Start): the payload fills the registration's values, then its screen opens.
        public static void OpenRegistration()
        {
            JsonNode p = JsonNode.Parse(webViewDecoded);
            RegistLink.platform_tmp = p["platform"].GetString();
            RegistLink.uid_tmp = p["uid"].GetString();
            RegistLink.email_tmp = p["email"].GetString();
            RegistLink.name_tmp = (p["lastname"].GetString() + " " + p["firstname"].GetString()).Trim();
            token = p["idtoken"].GetString();
            PlayerPrefs.SetString("apple-id-login", RegistLink.uid_tmp);
            SceneManager.LoadScene("RegistLinkScene");
        }
    }
}
