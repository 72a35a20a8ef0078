namespace Jaltalia
{
    /// <summary>
    /// Sign-in values of an external (Apple/Google) login, kept for the registration request.
    /// </summary>
    public static class Firebase
    {
        // ID token sent as "idtoken" when an external user registers (RegistLink).
        public static string token;
        // Decoded Apple-login payload captured by the WebView.
        public static string webViewDecoded;
    }
}
