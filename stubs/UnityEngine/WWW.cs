// Stand-in for Unity's UnityEngine.WWW: only the URL escaping src uses (form-style, space as '+', UTF-8 %XX); no downloads.
namespace UnityEngine
{
    public class WWW
    {
        public static string EscapeURL(string s) => s == null ? null : System.Net.WebUtility.UrlEncode(s);
    }
}
