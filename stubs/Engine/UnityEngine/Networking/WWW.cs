// Stands in for UnityEngine.WWW: only its static URL escaping helpers are used.
namespace UnityEngine
{
    public class WWW
    {
        public static string EscapeURL(string s) => Networking.UnityWebRequest.EscapeURL(s);
        public static string UnEscapeURL(string s) => Networking.UnityWebRequest.UnEscapeURL(s);
    }
}
