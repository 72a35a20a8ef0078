using System;

namespace Jaltalia
{
    /// <summary>
    /// Environment settings. The base URL points at the server replacement on this machine; the host
    /// or a test may set another one, and the URLs built on it follow.
    /// </summary>
    public static class Setting
    {
        public static string API_URL_BASE = "http://127.0.0.1:5080/";

        private static string mojiConvertBaseUrl;
        // 文字認識APIのベースURL（+ "japanese" | "english" | "math"）
        public static string MOJI_CONVERT_BASE_URL
        {
            get { return mojiConvertBaseUrl ?? API_URL_BASE + "recognize/"; }
            set { mojiConvertBaseUrl = value; }
        }

        // 本登録手続きメールの送信URL（+ Base64のメールアドレス）
        public static string API_REGIST_MAIL { get { return API_URL_BASE + "regist/mail/"; } }
        public static string AUTH_APPLE_INAPP_URL { get { return API_URL_BASE + "auth/apple"; } }
        public static string URL_PASSWORD_FORGOT { get { return API_URL_BASE + "password/forgot"; } }
        public static string VERSION_UP_URL { get { return API_URL_BASE + "version_up"; } }
        // エラーログの送信先
        public static string LOG_URL { get { return API_URL_BASE + "log"; } }

        public static string MAINTENANCE_MESSAGE;

        // "MITABEX_ORIGINAL" | "MITABEX_MAP_MASTER" | "QUADEVO_LOWER" | "QUADEVO_UPPER"
        public static string DEVELOPMENT_DSIGHN = "MITABEX_ORIGINAL";
        public static bool IS_HIGH_SCHOOL_SAMPLE = false;
        public static bool WEBGL_MOBILE_PLATFORM = false;
        // 日時の表示は日本時間
        public static TimeSpan TimeSpanOffset = TimeSpan.FromHours(9);

        public static bool IsDrametia()
        {
            return DEVELOPMENT_DSIGHN == "QUADEVO_LOWER" || DEVELOPMENT_DSIGHN == "QUADEVO_UPPER";
        }

        public static string CheckUIType()
        {
            if (DEVELOPMENT_DSIGHN == "QUADEVO_LOWER") return "drametia_lower";
            if (DEVELOPMENT_DSIGHN == "QUADEVO_UPPER") return "drametia_upper";
            return "mitabex";
        }

        /// <summary>
        /// Applies __config/cf.json. Returns 2 when an update is forced, 1 in maintenance (also when
        /// the file says nothing, as for the "{}" that Login passes after a failed read), else 0.
        /// </summary>
        public static int InitConfig(JsonNode cfJson)
        {
            Api.latestVersion = cfJson["version"].GetString();
            MAINTENANCE_MESSAGE = cfJson["maintenance_message"].GetString();
            if (string.IsNullOrEmpty(MAINTENANCE_MESSAGE))
            {
                MAINTENANCE_MESSAGE = "ただいまメンテナンス中です。\nしばらく経ってから再度接続してください。";
            }
            if (cfJson["force_update"].GetString() == "True") return 2;
            if (cfJson["maintenance"].GetString() != "False") return 1;
            return 0;
        }
    }
}
