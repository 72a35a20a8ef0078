/*
 * Runs the entry screen: it reads remote configuration, picks a login route, then downloads and
 * uploads the user's data before loading WelcomeScene. Start normally requests cf.json, and Start2
 * or StartFailure turn the config result and any saved token into the password form, an automatic
 * login, or the WebView route that Update starts once IS_DRAMETIA_AUTH is set and the config check
 * is done. loadingWorkbookStart fires the data jobs, whose Api callbacks write files under
 * Application.persistentDataPath and set success or failure entries in loadingFinishDict. Update
 * polls those entries each frame for the progress bar and, once every job has finished, loads
 * WelcomeScene or shows the dialog of the first failed job.
 */
using AOT;
using ImaginationOverflow.UniversalDeepLinking;
using Jaltalia.Model;
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Jaltalia
{
    /// <summary>
    /// Unity drives this component through Awake, Start, Update and OnDestroy; everything else runs
    /// from UI events or as delegates handed to Api, so most fields are written by network
    /// callbacks and read by Update on a later frame. Static fields keep deep-link data, WebView
    /// token data, the term set and several process flags alive across scene loads.
    /// </summary>
    public class Login : MonoBehaviour
    {
        static private Login thisInstance;
        /// <summary>
        /// Prefab cloned in Awake; the clone is held only in a local variable there, and OnDestroy
        /// drops the reference to the prefab.
        /// </summary>
        [SerializeField] private GameObject loggerPrefab;

        public static int browserConfirmProcessCount = 0;
        /// <summary>
        /// Query parameters of the most recent deep link, replaced as a whole by
        /// Instance_LinkActivated. Being static, it keeps its contents when this scene is unloaded.
        /// </summary>
        public static Dictionary<string, string> textLinkInfo;
        /// <summary>
        /// Raised by Start only when textLinkInfo already holds all five location keys right after
        /// subscribing; nothing in this class lowers it again.
        /// </summary>
        public static bool isExistTextLinkQuestion = false;
        /// <summary>
        /// Start sets up deep-link handling and resets textLinkInfo only while this count is below
        /// 1; this class reads it but does not change it.
        /// </summary>
        public static int textLinkProcessCount = 0;

        /// <summary>
        /// Header values per workbook id, filled by OnReadWorkBookSuccess.
        /// OnReadOriginalWorkbookSuccess reads them back from this and the next five dictionaries
        /// to rebuild the list file with the same header, so each must hold the id before that
        /// handler runs.
        /// </summary>
        Dictionary<string, string> workBooksCreatedAt;
        Dictionary<string, string> workBooksUpdatedAt;
        Dictionary<string, string> workBooksName;
        Dictionary<string, string> workBooksSortOrder;
        Dictionary<string, string> workBooksAnswerInputMethod;
        Dictionary<string, string> workBooksHasMemo;
        /// <summary>
        /// Blocks per workbook id. Base blocks are stored first and original-question blocks are
        /// appended afterwards, so a rebuilt list file lists base blocks ahead of original ones.
        /// </summary>
        Dictionary<string, List<Block>> blocks;
        public GameObject canvasLogin;							/// ログイン画面
        public GameObject canvasError;							/// エラー画面
        public GameObject canvasLoading;						/// ローディング画面
        public GameObject canvasLoading2;
        public GameObject canvasSplash;							/// スプラッシュ画面
        public GameObject canvasTrialLogin;						/// お試しログイン画面
        public InputField inputFieldId;							/// 「ID」入力フィールド
        public InputField inputFieldPassword;					/// 「パスワード」入力フィールド
        public Image imageLoadingTitle;							/// ローディング画面「ロゴ」画像
        public Image imageProgress;								/// ローディング画面「プログレスバー」
        public Image imageProgressBg;							/// ローディング画面「プログレスバー 背景」
        public Text imageProgressText;							/// ローディング画面「プログレスバー 達成度」
        public GameObject buttonLogin;							/// ログインボタン
        public GameObject buttonSetting;						/// 設定ボタン
        GameObject trialPanelWait;
        /// <summary>
        /// Token sent with every data request after login. Start2 loads it from storage, SaveToken
        /// replaces it after a password or WebView login, and RenderKariScene deletes it for
        /// provisional users.
        /// </summary>
        public AccessToken token;
        private string prevSince;								/// The since mark before the latest message request, put back if it fails
        public int loadingWorkbookRequest = 0;					/// 教材の全DL数
        public int loadingWorkbookComplete = 0;					/// 教材のDL成功済数
        public int loadingOriginalWorkbookRequest = 0;			/// 独自教材の全DL数
        public int loadingOriginalWorkbookComplete = 0;			/// 独自教材のDL成功済数
        public int loadingWorkbookEvaluationAxesRequest = 0;			/// 教材の見通し設定の全DL数
        public int loadingWorkbookEvaluationAxesComplete = 0;			/// 教材の見通し設定のDL成功済数
        public int loadingPublishRequest = 0;					/// 教材の公開設定の全DL数
        public int loadingPublishComplete = 0;					/// 教材の公開設定のDL成功済数
        public int sendAnswerRequest = 0;						/// 未送信解答の送信数
        /// <summary>
        /// Also the index of the next unsent answer file, because answers are sent one after
        /// another rather than in parallel.
        /// </summary>
        public int sendAnswerComplete = 0;						/// 未送信解答の送信成功数
        public int sendMessageRequest = 0;						/// メッセージ投稿数
        /// <summary>
        /// Also the index of the next unsent message file, for the same one-at-a-time reason as
        /// sendAnswerComplete.
        /// </summary>
        public int sendMessageComplete = 0;						/// メッセージ投稿成功
        float secondsUntilSettingButtonShowing;                    /// 設定ボタンを押せるようになるまでの秒数
        /// <summary>
        /// Filled in loadingWorkbookStart and filled again from the same list string in
        /// loadingWorkbookEvaluationAxesStart. Both fills produce the same ids in list order, so
        /// index i names the same workbook for nextLoadWorkBook and nextLoadWorkbookEvaluationAxes.
        /// </summary>
        public string[] loadingWorkbooks;						/// 現在ロード中の教材ID
        public string[] sendAnswerFiles;						/// 未送信の解答データファイル名を格納するリスト
        /// <summary>
        /// Holds one path at a time, which matches the strictly sequential sending;
        /// OnSendAnswerSuccess and ShowSendAnswerErrorDialog delete whatever path it holds at that
        /// moment.
        /// </summary>
        string sendAnswerPath;									/// 送信中の未送信解答のファイルパス
        public string[] sendMessageFiles;						/// 未送信のメッセージを格納するリスト
        /// <summary>
        /// Same single-slot rule as sendAnswerPath; the success handler and
        /// ShowSendMessageErrorDialog delete the file it names.
        /// </summary>
        string sendMessagePath;									/// 送信中の未送信メッセージのファイルパス
        /// <summary>
        /// Same ids as loadingWorkbooks. Publish requests index into it, and SetPrevListDisplay
        /// chooses the list view from its length, so it must be filled before WelcomeScene runs.
        /// </summary>
        public string[] userWorkbooks;							/// ユーザーが持っている教材のidのリスト
        /// <summary>
        /// Searched in OnReadWorkBookSuccess: a workbook id found here triggers the follow-up
        /// request for that workbook's original questions.
        /// </summary>
        public string[] originalUserWorkbooks;					/// ユーザーが持っている独自教材のidのリスト
        /// <summary>
        /// Read from DeviceId.Get in Start2 once both config checks pass, and sent in the login
        /// body by OnButtonClick.
        /// </summary>
        string device_id;
        /// <summary>
        /// Local copy of the uuid stored in PlayerPrefs. Comparing it with token.uuid detects that
        /// a different user is on this device, which leads to a cache clear.
        /// </summary>
        string current_uuid;
        /// <summary>
        /// JSON array text of the user's workbooks, each element carrying workbook_id. Set by the
        /// user-info or login handlers and parsed again by loadingWorkbookStart and
        /// loadingWorkbookEvaluationAxesStart.
        /// </summary>
        public string workbookListString;
        public string originalWorkbookListString;
        /// <summary>
        /// True while this run was started from the update button. Most error dialogs then show the
        /// generic update error and send OK to WelcomeScene instead of back to the login, keeping
        /// the data already on the device.
        /// </summary>
        bool reloadButtonFlg = false;							/// 更新ボタンから来たかどうかのフラグ
        /// <summary>
        /// Read and cleared by Start: when set, the splash is skipped and reloadButtonFlg is raised
        /// for the rest of this run.
        /// </summary>
        public static bool pressReloadButton = false;

        /// 教材-ブロック-章-節-単元の組
        private static HashSet<(string, string, string, string, string)> TermsSet;

        // キーボード操作用
        bool onLoginScreen = false;
        /// <summary>
        /// Keyboard focus slot on the login form. Tab moves it 0, 1, 2 and back to 0, Shift+Tab the
        /// other way, and a click into a field resyncs it in Update.
        /// </summary>
        int focusOrder = 0;
        // webviewログイン後かどうかを保持するフラグ
        public static bool webViewLogin = false;
        // 認証プロセスで受け取ったトークン情報
        public static string drametiaToken;
        /// <summary>
        /// These three values come from CookieCheckCallbackFunc and are passed to SaveToken by
        /// ProcessDrametiaLogin; RedirectDrametia falls back to drametiaToken when no access token
        /// is saved.
        /// </summary>
        public static string drametiaUuid;
        public static string drametiaExpiredAt;
        /// <summary>
        /// Raised by CookieCheckCallbackFunc. While it is true, Start2 returns early and leaves the
        /// login to Update.
        /// </summary>
        public static bool IS_DRAMETIA_AUTH = false;
        /// <summary>
        /// Update increments it just before calling ProcessDrametiaLogin, which caps that call at
        /// one per process.
        /// </summary>
        public static int drametiaAuthProcessCount = 0;

        // cf.json API実行完了か
        public static bool isCallCfJsonApiFinished = false;
        // CBTアイコン画像のFilePath
        private string cbtIconPath = "Images/List/cbt_logo_2";
        //DrillPlanet有効フラグ
        private static bool drillPlanetEnabled = false;
        /// <summary>
        /// Read-only view of the flag parsed from drill_planet_enabled by OnUserInfoSuccess or
        /// OnDrametiaLoginSuccess; it stays false until one of them parses a true value.
        /// </summary>
        public static bool DrillPlanetEnabled => drillPlanetEnabled;

        // 認証確認処理後にコールバックされたトークン情報を格納
        [MonoPInvokeCallback(typeof(Action<string, string, string>))]
        public static void CookieCheckCallbackFunc(string drametiaTokenStr, string drametiaUuidStr, string drametiaExpiredAtStr)
        {
            // The attribute lets native code call this static method in an AOT build. The three
            // values are stored even when missing, and a value equal to the text null counts as
            // missing.
            drametiaToken = drametiaTokenStr;
            drametiaUuid = drametiaUuidStr;
            drametiaExpiredAt = drametiaExpiredAtStr;
            // All three values must be present for the flag to be raised at all; any missing one
            // lowers it whatever the count is.
            if (drametiaToken != "null" && drametiaUuid != "null" && drametiaExpiredAt != "null")
            {
                // Once drametiaAuthProcessCount reaches 1, later callbacks clear the flag so
                // Update() does not start a second login.
                if (drametiaAuthProcessCount < 1)
                {
                    IS_DRAMETIA_AUTH = true;
                }
                else if (drametiaAuthProcessCount >= 1)
                {
                    IS_DRAMETIA_AUTH = false;
                }
            }
            else
            {
                IS_DRAMETIA_AUTH = false;
            }
        }

        //認証プロセス
        public void ProcessDrametiaLogin()
        {
            //ログイン画面以降の操作処理を無効化する
            onLoginScreen = false;
            //クライアント側にトークン保存
            SaveToken(drametiaToken, drametiaUuid, drametiaExpiredAt);

            //トークンのアクセス情報をセットする
            AccessToken token = new AccessToken();
            // Reloads from storage what SaveToken just wrote, so this local token carries the new
            // values into the USER request; SaveToken has already put the same values in the token
            // field for the data requests that follow.
            token.load();
            string[] queries = { };
            Api.OnSuccess success = OnDrametiaLoginSuccess;
            Api.OnFailure failure = OnDrametiaLoginFailure;
            Api api = new Api();
            // The USER response goes to OnDrametiaLoginSuccess, which starts loading, or to
            // OnDrametiaLoginFailure.
            api.CallGet(ApiCode.USER, "GET", queries, success, failure, token);
        }

        /// <summary>
        /// Returns every counter and all 17 job entries to their starting state so a retry through
        /// StartLogin begins from zero. Clearing the entries also makes CheckLoadingFinish false
        /// again, so Update stops reacting to the failed run. The keys must match the field
        /// initializer, because CheckLoadingFinish, CheckAllSuccess and the handlers look each key
        /// up by name.
        /// </summary>
        private void ResetLoadingProperties()
        {
            loadingWorkbookRequest = 0;
            loadingWorkbookComplete = 0;
            loadingOriginalWorkbookRequest = 0;
            loadingOriginalWorkbookComplete = 0;
            loadingWorkbookEvaluationAxesRequest = 0;
            loadingWorkbookEvaluationAxesComplete = 0;
            loadingPublishRequest = 0;
            loadingPublishComplete = 0;
            sendAnswerRequest = 0;
            sendAnswerComplete = 0;
            sendMessageRequest = 0;
            sendMessageComplete = 0;
            // The image counters are reset here too, because OnLicenseSuccess adds to
            // WorkbookImageNumber instead of assigning it.
            loadingWorkbookImagePackComplete = 0;
            WorkbookImageNumber = 0;
            loadingFinishDict = new Dictionary<string, Dictionary<string, bool>>
            {
                { "workbook", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
                { "original", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
                { "evaluation_axes", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
                { "publish", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
                { "sheet_send", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
                { "sheet", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
                { "answer_send", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
                { "message_send", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
                { "message", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
                { "annouce", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
                { "homework", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
                { "last_learned_question", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
                { "best_score", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
                { "answer", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
                { "group", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
                { "license", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
                { "workbook_image", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
            };
        }

        // クエリ文字列からkeyとvalueを取得する
        public static Dictionary<string, string> getURLParameter(string queryString)
        {
            // Splits on ampersands and keeps only pieces with exactly one equals sign; values stay
            // as written, with no unescaping. Example: a=1&b=2&c gives {a: 1, b: 2}, and a=b=c is
            // dropped. The same key twice makes ToDictionary throw.
            return queryString.Split('&')
                    .Select(x => x.Split('='))
                    .Where(x => x.Length == 2)
                    .ToDictionary(x => x[0], x => x[1]);
        }

        // ドメインから環境を切り替える
        public static void ChangeEnvironmentByDomain(Uri uri)
        {
            // Uri.Host leaves out the port, and the host must equal one of the listed names
            // exactly. Each branch also replaces SentenceController.sentence, which Start set to
            // MitabexSentence.
            string host = uri.Host;
            // Hosts not listed here fall through to the same MITABEX_ORIGINAL defaults.
            if (host == "portal.example" || host == "testapi.example")
            {
                Setting.DEVELOPMENT_DSIGHN = "MITABEX_ORIGINAL";
                SentenceController.sentence = new SentenceController.MitabexSentence();
                return;
            }
            // This pair of hosts switches the design key, Setting.API_URL_BASE and
            // Setting.MOJI_CONVERT_BASE_URL together; anything built from API_URL_BASE afterwards,
            // such as the cf.json URL, uses the new base.
            if (host == "student.school.example" || host == "testapi-school.example")
            {
                Setting.DEVELOPMENT_DSIGHN = "QUADEVO_LOWER";
                Setting.API_URL_BASE = "https://student-api.school.example/";
                Setting.MOJI_CONVERT_BASE_URL = "https://text-recog-api.school.example/";
                SentenceController.sentence = new SentenceController.DrametiaLowerSentence();
                return;
            }
            Setting.DEVELOPMENT_DSIGHN = "MITABEX_ORIGINAL";
            SentenceController.sentence = new SentenceController.MitabexSentence();
        }

        // URLパラメータ「d」から環境を切り替える。無ければドメインで判定する
        public static void ChangeEnvironment(Uri uri, Dictionary<string, string> _urlParam)
        {
            // design stays empty when d is absent, and an empty or unrecognized value reaches the
            // default case, which decides by host. Example: d=k_h selects QUADEVO_UPPER and the
            // DrametiaUpperSentence text set without looking at the host.
            string design = "";
            string value;
            if (_urlParam.TryGetValue("d", out value))
            {
                design = value;
            }
            switch (design)
            {
                case "n_n":
                    Setting.DEVELOPMENT_DSIGHN = "MITABEX_ORIGINAL";
                    SentenceController.sentence = new SentenceController.MitabexSentence();
                    break;
                case "n_m":
                    Setting.DEVELOPMENT_DSIGHN = "MITABEX_MAP_MASTER";
                    SentenceController.sentence = new SentenceController.MapMasterSentence();
                    break;
                case "k_l":
                    Setting.DEVELOPMENT_DSIGHN = "QUADEVO_LOWER";
                    Setting.API_URL_BASE = "https://student-api.school.example/";
                    SentenceController.sentence = new SentenceController.DrametiaLowerSentence();
                    break;
                case "k_h":
                    Setting.DEVELOPMENT_DSIGHN = "QUADEVO_UPPER";
                    Setting.API_URL_BASE = "https://student-api.school.example/";
                    SentenceController.sentence = new SentenceController.DrametiaUpperSentence();
                    break;
                default:
                    ChangeEnvironmentByDomain(uri);
                    break;
            }
        }

        /// <summary>
        /// Acts only when Setting.IsDrametia() is true. It finds a child named logo_2 under
        /// canvasSplash by name, so that child must exist with a SpriteRenderer, and the loading
        /// title takes the same sprite with a fixed size.
        /// </summary>
        private void CustomLogoCBT()
        {
            // 環境がCBTの場合、CBTロゴ画像に変更する
            //CBTロゴ画像(背景ありandなし)サイズが異なっていて、つなぎ合わせると差異が発生するため、サイズを調整する
            if (Setting.IsDrametia())
            {
                canvasSplash.transform.Find("logo_2").GetComponent<SpriteRenderer>().sprite =
                        Resources.Load<Sprite>(cbtIconPath);
                imageLoadingTitle.sprite =
                        Resources.Load<Sprite>(cbtIconPath);
                imageLoadingTitle.GetComponent<RectTransform>().sizeDelta =
                        new Vector2(182.8f, 45.1f);
            }
        }

        //Webviewログイン用Logoutのためのリダイレクト処理
        public static void RedirectDrametia(string _logoutRedirectUrl)
        {
            // Prefers the saved access token; when none is saved, the drametiaToken received from
            // the WebView callback is put in the query instead.
            AccessToken token = new AccessToken();
            token.load();

            string _token;

            //AccessTokenの有無を確認する：access_tokenなしなら、drametiaTokenを格納する
            if (string.IsNullOrEmpty(token.access_token))
            {
                _token = _logoutRedirectUrl + "?token=" + drametiaToken;
            }
            else
            {
                _token = _logoutRedirectUrl + "?token=" + token.access_token;
            }
            // The stored token and user entries are removed before the browser is opened.
            PlayerPrefs.DeleteKey("token");
            PlayerPrefs.DeleteKey("user");
            //webのStudentログアウトページに遷移
            Application.OpenURL(_token);
        }

        /// <summary>
        /// Replaces textLinkInfo as a whole, so keys from an earlier link are dropped; a link whose
        /// query lacks some of the five location keys leaves them absent, unlike the blank defaults
        /// Start installs.
        /// </summary>
        void Instance_LinkActivated(LinkActivation s)
        {
            // TextLinkから取得したkey&valueを保存
            Login.textLinkInfo = Login.getURLParameter(s.RawQueryString);
        }

        /// <summary>
        /// Unsubscribing keeps the static DeepLinkManager event from calling into this destroyed
        /// component. Removing a handler that was never added, as when Start skipped the
        /// subscription, does nothing. The nulling that follows releases references held by the
        /// destroyed object.
        /// </summary>
        private void OnDestroy()
        {
            DeepLinkManager.Instance.LinkActivated -= Instance_LinkActivated;

            // アセット
            loggerPrefab = null;
            // データ保持
            workBooksCreatedAt = null;
            workBooksUpdatedAt = null;
            workBooksName = null;
            workBooksSortOrder = null;
            workBooksAnswerInputMethod = null;
            workBooksHasMemo = null;
            blocks = null;
            // UI画面
            canvasLogin = null;
            canvasError = null;
            canvasLoading = null;
            canvasLoading2 = null;
            canvasSplash = null;
            canvasTrialLogin = null;
            // 後記
            inputFieldId = null;
            inputFieldPassword = null;
            imageLoadingTitle = null;
            imageProgress = null;
            imageProgressBg = null;
            imageProgressText = null;
            buttonLogin = null;
            buttonSetting = null;
            trialPanelWait = null;
            // etc
            token = null;
            loadingWorkbooks = null;
            sendAnswerFiles = null;
            sendAnswerPath = null;
            sendMessageFiles = null;
            sendMessagePath = null;
            userWorkbooks = null;
            originalUserWorkbooks = null;
            // etc
            device_id = null;
            current_uuid = null;
            workbookListString = null;
            originalWorkbookListString = null;
            // メッセージ
            messageResponseText = null;
            // 画像
            loadingWorkbookImages = null;
            loadingWorkbookImageUrls = null;
        }
        // 初期化処理はAwake()で実施
        void Awake()
        {
            // TermsSet is static and recreated on every Awake, so terms gathered by an earlier
            // Login instance are discarded before this run's workbook loading adds its own.
            TermsSet = new HashSet<(string, string, string, string, string)>();

            // ロガー作成
            var logger = Instantiate(loggerPrefab);
        }

        void Start()
        {
            // Each start of this scene begins from the MitabexSentence text set.
            SentenceController.sentence = new SentenceController.MitabexSentence();

            // Written now and flushed to disk by the PlayerPrefs.Save call further down.
            PlayerPrefs.SetString("PrevSceneName", SceneManager.GetActiveScene().name);

            if (textLinkProcessCount < 1)
            {
                // rawqueryからkeyと値を取得する、無い場合、空のkey valueを格納する
                textLinkInfo = new Dictionary<string, string>();
                // The empty dictionary must exist before subscribing, because the handler can run
                // inside this += and replace it.
                DeepLinkManager.Instance.LinkActivated += Instance_LinkActivated;

                // Subscribing hands on at once the link the app was started with, which fills the
                // dictionary; without one it gets the five blank keys. A later link replaces it.
                if (!textLinkInfo.ContainsKey("workbook_id") || !textLinkInfo.ContainsKey("block_id") ||
                    !textLinkInfo.ContainsKey("chapter_id") || !textLinkInfo.ContainsKey("section_id") ||
                    !textLinkInfo.ContainsKey("term_id"))
                {
                    textLinkInfo = new Dictionary<string, string>
                    {
                        { "workbook_id", "" }, { "block_id", "" }, { "chapter_id", "" }, { "section_id", "" },
                        { "term_id", "" }
                    };
                }
                else
                {
                    // Set only when the launch link supplied all five keys.
                    isExistTextLinkQuestion = true;
                }
            }

            PlayerPrefs.Save();

            // webログイン判定は、webview単体で出来ない
            if (webViewLogin)
            {
                // After a WebView login both screens are hidden and the flag is cleared so the
                // next Start takes the normal path. Start returns before cf.json is requested, so
                // isCallCfJsonApiFinished keeps whatever value it had.
                canvasSplash.SetActive(false);
                canvasLogin.SetActive(false);
                webViewLogin = false;
                Firebase.OpenRegistration();
                return;
            }
            // A reload from the update button skips the splash and marks this run as a reload; any
            // other start shows the splash while cf.json is read.
            reloadButtonFlg = false;
            if (pressReloadButton)
            {
                canvasSplash.SetActive(false);
                pressReloadButton = false;
                reloadButtonFlg = true;
            }
            else
            {
                canvasSplash.SetActive(true);
            }

            CallCfJsonApiProc();
        }

        /// <summary>
        /// 体験版アプリをバージョンアップしたかのチェック処理
        /// trueならバージョンアップした
        /// </summary>
        /// <returns></returns>
        public bool TrialApplicationVersionDiffCheck()
        {
            var appDiff = false;
            // Example: a stored CurrentTRIALVersion that differs from this constant makes the
            // method store the constant and return true; the next call finds them equal and
            // returns false. With no stored key it also returns true.
            var trialVersion = "TRIAL_VERSION_4_0_1"; // キャッシュをリセットするので、バージョンアップ時に値を変更する
            if (PlayerPrefs.HasKey("CurrentTRIALVersion"))
            {
                if (PlayerPrefs.GetString("CurrentTRIALVersion") != trialVersion)
                {
                    PlayerPrefs.SetString("CurrentTRIALVersion", trialVersion);
                    appDiff = true; //CurrentTRIALVersionとtrialVersionが異なった場合（trialアプリのバージョンアップ実行直後の場合）
                }
            }
            else
            {
                PlayerPrefs.SetString("CurrentTRIALVersion", trialVersion);
                appDiff = true; //CurrentTRIALVersionのkeyが無い場合（trialアプリのバージョンアップ実行直後の場合）
            }

            return appDiff;
        }

        /// <summary>
        /// cf.json api call処理
        /// </summary>
        public void CallCfJsonApiProc()
        {
            //cf.jsonを読みに行く
            isCallCfJsonApiFinished = false;
            // The URL is built from Setting.API_URL_BASE at call time, so an environment switch
            // must happen before this call to take effect. The request reports to Start2 with the
            // parsed body or to StartFailure with the response text, which is null when no
            // response came.
            string url = Setting.API_URL_BASE + "__config/cf.json";
            Api api = new Api();
            api.CallWapi(url, Start2, StartFailure);
        }

        /// <summary>
        /// 失敗時 メンテナンス状態を装ってごまかす
        /// </summary>
        /// <param name="resText"></param>
        void StartFailure(string resText)
        {
            // A null text means no response: with a saved token the OK button opens WelcomeScene
            // offline, without one the OK button has no callback. A non-null text is handled as a
            // response carrying an empty config.
            if (resText == null)
            {
                var token = new AccessToken();
                if (token.exists())
                {
                    canvasError.GetComponent<CommonDialog>().initialize("インターネットに接続してください", "OK", OfflineWelcomeScene, null);
                }
                else
                {
                    canvasError.GetComponent<CommonDialog>().initialize("インターネットに接続してください", "OK", null, null);
                }
            }
            else
            {
                // 取得失敗、メンテナンス状態を偽装
                JsonNode node = JsonNode.Parse("{}");
                Start2(node);
            }

            // Set here whichever branch ran, including when Start2 stopped at a version-up or
            // maintenance dialog.
            isCallCfJsonApiFinished = true;
        }

        void OfflineWelcomeScene()
        {
            // Sets WorkbooksManager.isStartOffline and destroys any existing WorkbooksManager
            // object before fading to WelcomeScene, as WelcomeScene does on the online path.
            WorkbooksManager.isStartOffline = true;
            var wbm = GameObject.Find("WorkbooksManager");
            if (wbm != null)
            {
                Destroy(wbm);
                wbm = null;
            }
            FadeManager.Instance.LoadScene("WelcomeScene", 0.25f);
        }

        /// <summary>
        /// Applies the config, then stops at a dialog when InitConfig returns 2 or 1; otherwise it
        /// picks the login route. Those two returns happen before isCallCfJsonApiFinished is set,
        /// so on the direct success path Update does not start a pending IS_DRAMETIA_AUTH login
        /// behind either dialog. The other routes set it at the end.
        /// </summary>
        void Start2(JsonNode node, string responseText = null)
        {
            Initializer.AppInitialize();
            int result = Setting.InitConfig(node);
            if (result == 2)
            {
                canvasError.GetComponent<CommonDialog>().initialize("バージョンアップが必要です", "OK", forceVersionUp, null);
                return;
            }
            if (result == 1)
            {
                canvasError.GetComponent<CommonDialog>().initialize(Setting.MAINTENANCE_MESSAGE, "OK", reloadLogin, null);
                return;
            }
            // The device id is only read once both config checks have passed; OnButtonClick sends
            // it with the login body.
            device_id = DeviceId.Get();
            //保存したトークンがあり現在の端末と同じユーザーならメインメニュー画面に遷移させる。トークンが無ければログイン画面
            token = new AccessToken();

            // 認証確認成功時はそのまま処理続行
            if (IS_DRAMETIA_AUTH == true)
            {
                // Returns before token.load(), leaving the token field empty; ProcessDrametiaLogin
                // fills it through SaveToken when Update calls it.
                isCallCfJsonApiFinished = true;
                return;
            }

            // A true result means a saved token was found and loaded into the field.
            if (token.load())
            {
                if (PlayerPrefs.HasKey("uuid"))
                {
                    current_uuid = PlayerPrefs.GetString("uuid");
                }
                // No stored uuid, or one that differs from the token's, means another or unknown
                // user: the cache is cleared without asking, the stored uuid removed and the login
                // form shown, and RenderKariScene records the new uuid after login. Example:
                // stored u1 with token uuid u2 takes this branch.
                if (current_uuid == null || current_uuid != token.uuid)
                {
                    //違うユーザーログインでは削除確認を行わない：自動ログインでは確認させない
                    CacheControl.Clear(true, false, false);
                    PlayerPrefs.DeleteKey("uuid");
                    current_uuid = null;
                    StartLogin();
                }
                else
                {
                    // Same user as last time: the form is skipped and the saved token is checked
                    // by a USER request.
                    StartAlreadyLogin();
                }
            }
            else
            {
                StartLogin();
            }

            isCallCfJsonApiFinished = true;
        }

        /// <summary>
        /// OK handler of the version-up dialog; it opens Setting.VERSION_UP_URL and does not move
        /// on from this screen.
        /// </summary>
        public void forceVersionUp()
        {
            Application.OpenURL(Setting.VERSION_UP_URL);
        }

        /// <summary>
        /// OK handler of the maintenance dialog; loading LoginScene2 fresh gives a new run of the
        /// scene's startup.
        /// </summary>
        public void reloadLogin()
        {
            SceneManager.LoadScene("LoginScene2");
        }

        void Update()
        {
            // Runs the WebView-auth user lookup at most once. drametiaAuthProcessCount is
            // incremented before the call, and the lookup waits until the cf.json check has
            // finished, so that version and maintenance checks run before the login proceeds.
            if (IS_DRAMETIA_AUTH == true && drametiaAuthProcessCount < 1 && isCallCfJsonApiFinished == true)
            {
                drametiaAuthProcessCount++;
                ProcessDrametiaLogin();
            }

            // ロード中画像のプログレスバー更新
            UpdateLoadingWidth();

            // 全てのプロセスが終了したら、遷移かエラーダイアログ
            if (CheckLoadingFinish())
            {
                // Before loadingWorkbookStart every entry is false and nothing happens here. Once
                // each job has one of its flags set, this branch runs on each frame until the
                // scene changes or the entries are reset.
                if (CheckAllSuccess())
                {
                    RemoveInvalidData();
                    // A full bar is forced before leaving, since 17 successes times 0.0625 give
                    // 1.0625 rather than 1.
                    SetLoadingWidth(1f);
                    WelcomeScene();
                }
                else
                {
                    // Loading has finished without full success, so at least one job has its
                    // failure flag set and errorName is never left empty. Only the first failed
                    // job the loop meets gets a dialog, even when several failed.
                    var errorName = "";
                    foreach (var loadingFinishPair in loadingFinishDict)
                    {
                        if (loadingFinishPair.Value["failure"])
                        {
                            errorName = loadingFinishPair.Key;
                            break;
                        }
                    }
                    ShowErrorCanvas(errorName);
                }
            }

            // Keys are handled only while the form is active. The login starts clear onLoginScreen
            // so keys are ignored while a request is in flight, and SetStartLoginDisp and
            // OnLoginFailureOk turn it back on.
            if (onLoginScreen)
            {
                //focusOrderは0:id入力、1:pass入力、2:ログインボタン
                if (Input.GetKeyDown(KeyCode.Tab))
                {
                    // Shift+Tab walks backwards: button to password, password to id, and id wraps
                    // round to the button.
                    if ((Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)))
                    {
                        switch (focusOrder)
                        {
                            // Leaving a field for the button deactivates both fields so typed keys
                            // no longer go into either, and marks the button as focused through
                            // ButtonState.
                            case 0:
                                focusOrder = 2;
                                inputFieldId.DeactivateInputField();
                                inputFieldPassword.DeactivateInputField();
                                buttonLogin.GetComponent<ButtonState>().focus();
                                break;
                            case 1:
                                focusOrder = 0;
                                inputFieldId.ActivateInputField();
                                break;
                            case 2:
                                focusOrder = 1;
                                buttonLogin.GetComponent<ButtonState>().unfocus();
                                inputFieldPassword.ActivateInputField();
                                break;
                        }

                    }
                    else
                    {
                        switch (focusOrder)
                        {
                            case 0:
                                focusOrder = 1;
                                inputFieldPassword.ActivateInputField();
                                break;
                            case 1:
                                focusOrder = 2;
                                inputFieldId.DeactivateInputField();
                                inputFieldPassword.DeactivateInputField();
                                buttonLogin.GetComponent<ButtonState>().focus();
                                break;
                            case 2:
                                focusOrder = 0;
                                inputFieldId.ActivateInputField();
                                buttonLogin.GetComponent<ButtonState>().unfocus();
                                break;
                        }
                    }
                }
                else if (Input.GetKeyDown(KeyCode.Return))
                {
                    // Enter submits only when the button holds focus from Tab navigation; Enter
                    // pressed inside a field does nothing here.
                    if (buttonLogin.GetComponent<ButtonState>().isFocus)
                    {
                        OnButtonClick();
                    }
                }
                else
                {
                    // A click or tap into a field resyncs focusOrder and clears the button
                    // highlight, so the next Tab continues from the clicked field. Example:
                    // clicking the password field while focusOrder is 2 sets it to 1.
                    if (inputFieldId.isFocused && focusOrder != 0)
                    {
                        focusOrder = 0;
                        buttonLogin.GetComponent<ButtonState>().unfocus();
                    }
                    else if (inputFieldPassword.isFocused && focusOrder != 1)
                    {
                        focusOrder = 1;
                        buttonLogin.GetComponent<ButtonState>().unfocus();
                    }
                }
            }

            if (Input.GetMouseButtonDown(0))
            {
                // Every primary click spawns the lighteffect prefab at the pointer, placed on the
                // camera's near clip plane; Camera.main must exist, and the prefab is loaded from
                // Resources on each click.
                var camera = Camera.main;
                var pos = camera.ScreenToWorldPoint(
                        new Vector3(Input.mousePosition.x, Input.mousePosition.y, camera.nearClipPlane));
                var star = Instantiate(Resources.Load("Prefabs/Common/lighteffect") as GameObject, pos,
                        Quaternion.identity);
            }
        }

        /// <summary>
        /// Counts jobs with their success flag set and scales by PROGRESS_ADD. Example: 5 successes
        /// give 0.3125, a bar 462.5 units wide.
        /// </summary>
        private void UpdateLoadingWidth()
        {
            int completeCount = 0;
            foreach (var failPair in loadingFinishDict)
            {
                if (failPair.Value["success"])
                {
                    completeCount++;
                }
            }
            SetLoadingWidth(completeCount * PROGRESS_ADD);
        }

        /// <summary>
        /// True only when every one of the 17 jobs has success or failure set; the nesting is a
        /// plain AND, so a single job with neither flag keeps the loading screen up.
        /// </summary>
        private bool CheckLoadingFinish()
        {
            bool isLoadingFinish = false;
            if (loadingFinishDict["workbook"]["success"] || loadingFinishDict["workbook"]["failure"])
            {
                if (loadingFinishDict["original"]["success"] || loadingFinishDict["original"]["failure"])
                {
                    if (loadingFinishDict["evaluation_axes"]["success"] || loadingFinishDict["evaluation_axes"]["failure"])
                    {
                        if (loadingFinishDict["publish"]["success"] || loadingFinishDict["publish"]["failure"])
                        {
                            if (loadingFinishDict["sheet_send"]["success"] || loadingFinishDict["sheet_send"]["failure"])
                            {
                                if (loadingFinishDict["sheet"]["success"] || loadingFinishDict["sheet"]["failure"])
                                {
                                    if (loadingFinishDict["answer_send"]["success"] || loadingFinishDict["answer_send"]["failure"])
                                    {
                                        if (loadingFinishDict["message_send"]["success"] || loadingFinishDict["message_send"]["failure"])
                                        {
                                            if (loadingFinishDict["message"]["success"] || loadingFinishDict["message"]["failure"])
                                            {
                                                if (loadingFinishDict["annouce"]["success"] || loadingFinishDict["annouce"]["failure"])
                                                {
                                                    if (loadingFinishDict["homework"]["success"] || loadingFinishDict["homework"]["failure"])
                                                    {
                                                        if (loadingFinishDict["last_learned_question"]["success"] || loadingFinishDict["last_learned_question"]["failure"])
                                                        {
                                                            if (loadingFinishDict["best_score"]["success"] || loadingFinishDict["best_score"]["failure"])
                                                            {
                                                                if (loadingFinishDict["answer"]["success"] || loadingFinishDict["answer"]["failure"])
                                                                {
                                                                    if (loadingFinishDict["group"]["success"] || loadingFinishDict["group"]["failure"])
                                                                    {
                                                                        if (loadingFinishDict["license"]["success"] || loadingFinishDict["license"]["failure"])
                                                                        {
                                                                            if (loadingFinishDict["workbook_image"]["success"] || loadingFinishDict["workbook_image"]["failure"])
                                                                            {
                                                                                isLoadingFinish = true;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return isLoadingFinish;
        }

        /// <summary>
        /// Reads only the success flags, so a job with both flags set still counts as successful
        /// here.
        /// </summary>
        private bool CheckAllSuccess()
        {
            bool isAllSuccess = false;
            if (loadingFinishDict["workbook"]["success"] &&
                loadingFinishDict["original"]["success"] &&
                loadingFinishDict["evaluation_axes"]["success"] &&
                loadingFinishDict["publish"]["success"] &&
                loadingFinishDict["sheet_send"]["success"] &&
                loadingFinishDict["sheet"]["success"] &&
                loadingFinishDict["answer_send"]["success"] &&
                loadingFinishDict["message_send"]["success"] &&
                loadingFinishDict["message"]["success"] &&
                loadingFinishDict["annouce"]["success"] &&
                loadingFinishDict["homework"]["success"] &&
                loadingFinishDict["last_learned_question"]["success"] &&
                loadingFinishDict["best_score"]["success"] &&
                loadingFinishDict["answer"]["success"] &&
                loadingFinishDict["group"]["success"] &&
                loadingFinishDict["license"]["success"] &&
                loadingFinishDict["workbook_image"]["success"])
            {
                isAllSuccess = true;
            }
            return isAllSuccess;
        }

        /// <summary>
        /// Maps the failed job to its dialog. The four workbook download jobs share one dialog, and
        /// workbook_image is the only key left for the final branch.
        /// </summary>
        private void ShowErrorCanvas(string errorName)
        {
            if (errorName == "workbook" || errorName == "original" ||
                errorName == "evaluation_axes" || errorName == "publish")
            {
                ShowDownloadErrorDialog();
            }
            else if (errorName == "sheet_send")
            {
                ShowSendSheetErrorDialog();
            }
            else if (errorName == "sheet")
            {
                ShowReadSheetErrorDialog();
            }
            else if (errorName == "answer_send")
            {
                ShowSendAnswerErrorDialog();
            }
            else if (errorName == "message_send")
            {
                // messageResponseText was kept by OnSendMessageFailure; the dialog uses it to tell
                // a missing response from a server reply.
                ShowSendMessageErrorDialog(messageResponseText);
            }
            else if (errorName == "message")
            {
                ShowReadMessageErrorDialog();
            }
            else if (errorName == "annouce")
            {
                ShowReadAnnounceErrorDialog();
            }
            else if (errorName == "homework")
            {
                ShowHomeworksErrorDialog();
            }
            else if (errorName == "last_learned_question")
            {
                ShowLastLearnedQuestionsErrorDialog();
            }
            else if (errorName == "best_score")
            {
                ShowBestScoreErrorDialog();
            }
            else if (errorName == "answer")
            {
                ShowAnswerErrorDialog();
            }
            else if (errorName == "group")
            {
                ShowGroupErrorDialog();
            }
            else if (errorName == "license")
            {
                ShowLicenseErrorDialog();
            }
            else
            {
                ShowWinImageDownloadFailedDialog();
            }
        }

        /// <summary>
        /// Automatic login with the saved token: keyboard handling is turned off and the USER
        /// request decides, with OnUserInfoSuccess starting the data load from the lists in that
        /// response.
        /// </summary>
        private void StartAlreadyLogin()
        {
            //ログイン画面以降の操作処理を無効化する
            onLoginScreen = false;
            var token = new AccessToken();
            token.load();

            string[] queries = { };
            Api.OnSuccess success = OnUserInfoSuccess;
            Api.OnFailure failure = OnUserInfoFailure;

            Api api = new Api();
            api.CallGet(ApiCode.USER, "GET", queries, success, failure, token);
        }

        void ShowDownloadErrorDialog()
        {
            // During a reload, OK returns to WelcomeScene with the data already on the device. On
            // a first load the cache is cleared and the entries reset, and OK starts the login
            // again.
            if (reloadButtonFlg)
            {
                canvasError.GetComponent<CommonDialog>().initialize("更新処理中にエラーが発生しました。通信環境を確認の上、再度、更新してください。", "OK", WelcomeScene, null);
            }
            else
            {
                // Clearing and resetting before the dialog means OK leads to a clean login, and
                // the reset also ends the Update polling that led here.
                CacheControl.Clear();
                ResetLoadingProperties();
                canvasError.GetComponent<CommonDialog>().initialize("教材読み込み中にエラーが発生しました。通信環境を確認の上、再度、試行してください。", "OK", StartLogin, null);
            }
        }

        // ユーザー情報取得成功時の処理
        void OnUserInfoSuccess(JsonNode node, string resText = null)
        {
            // Reads permitted_workbooks here, whereas OnLoginSuccess reads workbook_list; either
            // way the text reaches loadingWorkbookStart through workbookListString.
            if (node["code"].GetInt() == Codes.SUCCESS)
            {
                workbookListString = Json.Serialize(node["data"]["permitted_workbooks"].obj);
                originalWorkbookListString = Json.Serialize(node["data"]["groups_original_questions"].obj);
                // bool.TryParse ignores letter case, so True and true both enable the flag; an
                // unparseable value writes false.
                bool.TryParse(node["data"]["drill_planet_enabled"].GetString(), out drillPlanetEnabled);
                loadingStart();
            }
            else
            {
                // A reply with an error code sends OK back to StartLogin.
                canvasError.GetComponent<CommonDialog>().initialize("ログイン情報が取得できません", "OK", StartLogin, null);
            }
        }

        // ユーザー情報取得に失敗した場合
        void OnUserInfoFailure(string resText)
        {
            // Null means no response. If an earlier run reached WelcomeScene, which writes Welcome
            // as 1, the dialog lets the user continue offline; otherwise no dialog appears and the
            // splash stays on screen.
            if (resText == null)
            {
                int welcomeCnt = 0;
                if (PlayerPrefs.HasKey("Welcome"))
                {
                    welcomeCnt = PlayerPrefs.GetInt("Welcome");
                }
                if (welcomeCnt == 1)
                {
                    canvasError.GetComponent<CommonDialog>().initialize("更新された問題とメッセージを取得するため、インターネットに接続して、更新ボタンを押してください", "OK", WelcomeScene, null);
                }
                return;
            }
            // A reply from the server that is not a success only offers the way on to
            // WelcomeScene.
            canvasError.GetComponent<CommonDialog>().initialize("サーバに接続できません。\nしばらく経ってから再度接続してください。", "OK", WelcomeScene, null);
        }

        /// <summary>
        /// Chooses how credentials are asked for: in the IsDrametia environment the user is sent to
        /// the web logout page through RedirectDrametia, elsewhere the in-app form is shown.
        /// </summary>
        void StartLogin()
        {
            if (Setting.IsDrametia())
            {
                //ログアウトページにリダイレクトしてログインさせる
                if (!string.IsNullOrEmpty("https://student.school.example/logout/index.html"))
                {
                    RedirectDrametia("https://student.school.example/logout/index.html");
                }
                else
                {
                    SetStartLoginDisp();
                }
            }
            else
            {
                SetStartLoginDisp();
            }
        }

        void SetStartLoginDisp()
        {
            // Clears reloadButtonFlg so errors in the coming login are handled as a first load,
            // enables keyboard handling and leaves only the login canvas visible.
            reloadButtonFlg = false;
            onLoginScreen = true;
            canvasSplash.SetActive(false);
            canvasLoading.SetActive(false);
            canvasLogin.SetActive(true);
        }

        public void OnButtonClick()
        {
            // Resets the focus slot and stops key handling until a result arrives; the body pairs
            // the typed id and password with the device id read in Start2.
            focusOrder = 0;
            onLoginScreen = false;
            Api api = new Api();
            string login_id = this.inputFieldId.text;
            string password = this.inputFieldPassword.text;
            var bodyObj = new Dictionary<string, string>
        {
            {"login_id", login_id},
            {"password", password},
            {"device_id", device_id}
        };
            var body = Json.Serialize(bodyObj);
            // The typed id is stored in Kari.email before the request is sent, whatever its
            // outcome.
            Kari.email = login_id;
            // A password login removes the apple-id-login entry from PlayerPrefs.
            if (PlayerPrefs.HasKey("apple-id-login"))
            {
                PlayerPrefs.DeleteKey("apple-id-login");
            }
            // This call passes no token; OnLoginSuccess0 adapts the success delegate shape to
            // OnLoginSuccess.
            api.Call(ApiCode.USER_LOGIN, "POST", body, OnLoginSuccess0, OnLoginFailure);
        }

        public void OnSignupButtonClick()
        {
            FadeManager.Instance.LoadScene("RegistScene", 0.1f);
        }

        /// <summary>
        /// Called as soon as a login succeeds, so the form and the trial screen disappear before
        /// the data load starts.
        /// </summary>
        public void OnLoadingCanvasSetting()
        {
            canvasLoading.SetActive(true);
            canvasLogin.SetActive(false);
            canvasTrialLogin.SetActive(false);
        }

        /// <summary>
        /// Replaces the token field with a new AccessToken built from the three strings and
        /// persists it; RenderKariScene and every later data request use this field.
        /// </summary>
        public void SaveToken(string _access_token, string _uuid, string _expired_at)
        {
            //ユーザーPrefsにToken情報を格納・保存する
            var access_token = _access_token;
            var uuid = _uuid;
            var expired_at = _expired_at;
            token = new AccessToken();
            token.access_token = access_token;
            token.uuid = uuid;
            token.expired_at = expired_at;
            token.save();
        }

        /// <summary>
        /// Builds and saves a new User from the user node. A null organization or group name
        /// becomes an empty string, grade is set to 0, and provisional is true only for the exact
        /// text True, so lower-case true counts as false.
        /// </summary>
        public void SetUserInfo(JsonNode userNode)
        {
            User user = new User();
            user.name = userNode["name"].GetString();
            user.name_kana = userNode["name_kana"].GetString();
            user.school = userNode["organization_name"].IsNull() ? "" : userNode["organization_name"].GetString();
            user.grade = 0;
            user.classroom = userNode["group_name"].IsNull() ? "" : userNode["group_name"].GetString();
            // provisional:仮登録ユーザー(ゲスト)かどうか
            if (userNode["provisional"].GetString() == "True")
            {
                user.provisional = true;
            }
            else
            {
                user.provisional = false;
            }
            user.save();
        }

        // 仮ユーザーならKariシーンへ、それ以外はローディングを開始する
        public void RenderKariScene(bool isProvisional, object _work_book_list, object _groups_original_questions, int ext)
        {
            // A provisional user loses the token just saved and goes to KariScene; nothing is
            // downloaded for them.
            if (isProvisional)
            {
                token.delete();
                SceneManager.LoadScene("KariScene");
            }
            else
            {
                if (PlayerPrefs.HasKey("uuid"))
                {
                    current_uuid = PlayerPrefs.GetString("uuid");
                }
                // A user other than the stored one triggers CacheControl.Clear(true, true, false)
                // and then records the token's uuid. After Start2 removed the stored uuid for a
                // different user, this is where the new one is written.
                if (current_uuid == null || current_uuid != token.uuid)
                {
                    //削除、送信、公開する
                    CacheControl.Clear(true, true, false);
                    current_uuid = token.uuid;
                    PlayerPrefs.SetString("uuid", current_uuid);
                }

                reloadButtonFlg = false;
                workbookListString = Json.Serialize(_work_book_list);
                originalWorkbookListString = Json.Serialize(_groups_original_questions);
                // ext is stored as external_user; calls through OnLoginSuccess0 leave it at 0.
                PlayerPrefs.SetInt("external_user", ext);
                loadingStart();
            }
        }

        /// <summary>
        /// Matches the Api.OnSuccess shape of node plus response text and forwards to
        /// OnLoginSuccess with ext left at 0; the response text is not passed on.
        /// </summary>
        public void OnLoginSuccess0(JsonNode node, string resText = null)
        {
            OnLoginSuccess(node);
        }

        // Login API 呼び出し成功時  
        public void OnLoginSuccess(JsonNode node, int ext = 0)
        {
            // Order matters: the token is saved before SetUserInfo and RenderKariScene, because
            // RenderKariScene reads token.uuid and may delete the token.
            if (node["code"].GetInt() == Codes.SUCCESS)
            {
                OnLoadingCanvasSetting();
                var access_token = node["data"]["token"]["access_token"].GetString();
                var uuid = node["data"]["token"]["uuid"].GetString();
                var expired_at = node["data"]["token"]["expired_at"].GetString();

                SaveToken(access_token, uuid, expired_at);
                SetUserInfo(node["data"]["user"]);
                var isProvisional = node["data"]["user"]["provisional"].GetString() == "True";
                var workbookList = node["data"]["workbook_list"].obj;
                var originalList = node["data"]["groups_original_questions"].obj;
                // 仮ユーザーかどうかでシーン遷移処理を分ける
                RenderKariScene(isProvisional, workbookList, originalList, ext);
            }
            else
            {
                // On an error code the dialog's OK only re-enables keyboard handling on the form
                // that is still shown.
                canvasError.GetComponent<CommonDialog>().initialize("ログインに失敗しました", "OK", OnLoginFailureOk);
            }
        }

        /// <summary>
        /// Null text means no response; both dialogs return to the form through OnLoginFailureOk.
        /// </summary>
        public void OnLoginFailure(string resText)
        {
            if (resText == null)
            {
                canvasError.GetComponent<CommonDialog>().initialize("インターネットに接続してください", "OK",
                        OnLoginFailureOk);
                return;
            }
            canvasError.GetComponent<CommonDialog>().initialize("ログインに失敗しました", "OK", OnLoginFailureOk);
        }

        public void OnLoginFailureOk()
        {
            // Keyboard handling resumes with focusOrder at 0, where OnButtonClick left it.
            onLoginScreen = true;
        }

        /// <summary>
        /// Shows the loading canvas and saves user data from data.user before the result code is
        /// checked; on success it follows the same steps as OnUserInfoSuccess, ending in
        /// loadingStart.
        /// </summary>
        public void OnDrametiaLoginSuccess(JsonNode node, string resText = null)
        {
            OnLoadingCanvasSetting();
            SetUserInfo(node["data"]["user"]);

            if (node["code"].GetInt() == Codes.SUCCESS)
            {
                workbookListString = Json.Serialize(node["data"]["permitted_workbooks"].obj);
                originalWorkbookListString = Json.Serialize(node["data"]["groups_original_questions"].obj);
                bool.TryParse(node["data"]["drill_planet_enabled"].GetString(), out drillPlanetEnabled);
                loadingStart();
            }
            else
            {
                canvasError.GetComponent<CommonDialog>().initialize("ログイン情報が取得できません", "OK", StartLogin, null);
            }
        }

        //認証後のユーザー情報取得に失敗した場合
        public void OnDrametiaLoginFailure(string resText)
        {
            // Same handling as OnUserInfoFailure: no response offers offline entry only after an
            // earlier run reached WelcomeScene, and a server reply offers WelcomeScene.
            if (resText == null)
            {
                int welcomeCnt = 0;
                if (PlayerPrefs.HasKey("Welcome"))
                {
                    welcomeCnt = PlayerPrefs.GetInt("Welcome");
                }
                if (welcomeCnt == 1)
                {
                    canvasError.GetComponent<CommonDialog>().initialize("更新された問題とメッセージを取得するため、インターネットに接続して、更新ボタンを押してください", "OK", WelcomeScene, null);
                }
                return;
            }
            canvasError.GetComponent<CommonDialog>().initialize("サーバに接続できません。\nしばらく経ってから再度接続してください。", "OK", WelcomeScene, null);
        }

        // ローディング処理開始
        public void loadingStart()
        {

            // 新しいバージョンがあれば、更新確認を表示する
            if (Api.latestVersion != null && !(PlayerPrefs.GetString("last_check_latest_version", "") == (Api.latestVersion))
                            && Api.versionCompare(SettingVersionControl.GetVersion(), Api.latestVersion))
            {
                // The prompt shows when a latest version is known, differs from the one last asked
                // about, and Api.versionCompare returns true for the current and latest versions.
                // Both buttons record that version, so each latest version is offered once.
                // Example: last asked about the same version as now known, so loading starts
                // directly.
                canvasError.GetComponent<CommonDialog>().initialize("アプリの新しいバージョンがあります\n更新しますか？", "更新", versionUp, "キャンセル", versionUpCancel);
            }
            else
            {
                // No prompt needed, so loading starts at once.
                loadingStart2();
            }
        }

        // アップデート
        public void versionUp()
        {
            // Records the version, opens Setting.VERSION_UP_URL and returns to the login canvas;
            // the data load does not start on this path.
            PlayerPrefs.SetString("last_check_latest_version", Api.latestVersion);
            Application.OpenURL(Setting.VERSION_UP_URL);
            canvasLoading.SetActive(false);
            canvasSplash.SetActive(false);
            canvasLogin.SetActive(true);
        }

        // アップデートキャンセル
        public void versionUpCancel()
        {
            // Records the version so the prompt is not shown again for it, then continues the
            // load.
            PlayerPrefs.SetString("last_check_latest_version", Api.latestVersion);
            loadingStart2();
        }

        /// <summary>
        /// Shows the loading canvas with its title, bar and percentage text, then starts every job;
        /// Update redraws the bar from then on.
        /// </summary>
        public void loadingStart2()
        {
            // ローディングキャンバスを表示、その背景で教材DLが動く
            canvasLoading.SetActive(true);
            canvasSplash.SetActive(false);
            imageLoadingTitle.gameObject.SetActive(true);
            imageProgress.gameObject.SetActive(true);
            imageProgressBg.gameObject.SetActive(true);
            imageProgressText.gameObject.SetActive(true);
            loadingWorkbookStart();
        }

        public void InitJsonVariable()
        {
        }

        // 学習教材をロードする
        public void loadingWorkbookStart()
        {
            // Header and block dictionaries are recreated for each run, so a retry does not keep
            // blocks from a failed run.
            workBooksCreatedAt = new Dictionary<string, string>();
            workBooksUpdatedAt = new Dictionary<string, string>();
            workBooksName = new Dictionary<string, string>();
            workBooksSortOrder = new Dictionary<string, string>();
            workBooksAnswerInputMethod = new Dictionary<string, string>();
            workBooksHasMemo = new Dictionary<string, string>();
            blocks = new Dictionary<string, List<Block>>();
            InitJsonVariable();
            //文字列からデータ取得
            JsonNode node = JsonNode.Parse(workbookListString);
            List<string> loop = new List<string>();
            List<string> loop2 = new List<string>();
            foreach (JsonNode workbook in node)
            {
                string workbook_id = workbook["workbook_id"].GetString();
                loop2.Add(workbook_id);
                string listpath = Application.persistentDataPath + "/List/" + workbook["workbook_id"].GetString() + ".json";
                loop.Add(workbook["workbook_id"].GetString());
            }
            string readpath2 = Application.persistentDataPath + "/List/";

            // Deletes cached list files for workbooks no longer in the user's list. A file name
            // with a leading underscore is compared without it: with ids A and B, the files
            // _A.json, B.json and C.json leave only C.json deleted. The List folder must already
            // exist here.
            foreach (string fileName in System.IO.Directory.GetFiles(readpath2, "*.json"))
            {
                string readwb = System.IO.Path.GetFileNameWithoutExtension(fileName);
                if (readwb.Substring(0, 1) == "_")
                {
                    readwb = readwb.Substring(1);
                    int readindex = loop2.IndexOf(readwb);
                    if (readindex == -1)
                    {
                        //eラーニングに登録されていない可能性があるもの
                        string deletefile = readpath2 + "_" + readwb + ".json";
                        System.IO.File.Delete(deletefile);
                    }
                }
                else
                {
                    int readindex = loop2.IndexOf(readwb);
                    if (readindex == -1)
                    {
                        //eラーニングに登録されていない可能性があるもの
                        string deletefile = readpath2 + readwb + ".json";
                        System.IO.File.Delete(deletefile);
                    }
                }
            }

            string[] tempLoadingWorkbooks = loop.ToArray();
            string[] tempUserWorkbooks = loop2.ToArray();
            loop = null;
            loop2 = null;
            this.loadingWorkbooks = tempLoadingWorkbooks;
            this.userWorkbooks = tempUserWorkbooks;
            loadingWorkbookRequest = loadingWorkbooks.Length;
            // With no workbooks no callback would ever set the entry, so success is set at once.
            if (loadingWorkbookRequest > 0)
            {
                loadingWorkbookComplete = 0;
            }
            else
            {
                loadingFinishDict["workbook"]["success"] = true;
            }
            // The original-question list must be parsed before any workbook request, because
            // OnReadWorkBookSuccess looks in originalUserWorkbooks to decide whether to ask for
            // original questions.
            this.loadingOriginalWorkbookStart();
            this.loadingAnswerStart();
            // One request per workbook, all in flight together; OnReadWorkBookSuccess counts the
            // replies and sets success when the count reaches loadingWorkbookRequest.
            for (int i = 0; i < loadingWorkbookRequest; i++)
            {
                nextLoadWorkBook(i);
            }
            this.loadingWorkbookEvaluationAxesStart();
            for (int i = 0; i < loadingWorkbookEvaluationAxesRequest; i++)
            {
                nextLoadWorkbookEvaluationAxes(i);
            }
            this.loadingPublishStart();
            for (int i = 0; i < loadingPublishRequest; i++)
            {
                nextLoadPublish(i);
            }
            // In the IsDrametia environment, sheets, messages and both unsent queues are marked
            // successful without any request; the other jobs run in every environment.
            if (Setting.IsDrametia())
            {
                loadingFinishDict["sheet"]["success"] = true;
                loadingFinishDict["message"]["success"] = true;
                loadingFinishDict["sheet_send"]["success"] = true;
                loadingFinishDict["answer_send"]["success"] = true;
                loadingFinishDict["message_send"]["success"] = true;
            }
            else
            {
                // 見通し振り返りシート、メッセージの取得
                loadingSheetStart();
                loadingMessageStart();
                //未送信データ送信処理
                sendSheetStart();
                sendAnswerStart();
                // Unsent answers start at index 0 and each success sends the next, so only one
                // answer request is in flight at a time.
                if (sendAnswerRequest > 0)
                {
                    nextSendAnswer(0);
                }
                else
                {
                    loadingFinishDict["answer_send"]["success"] = true;
                }
                sendMessagerStart();
                if (sendMessageRequest > 0)
                {
                    nextSendMessage(0);
                }
                else
                {
                    loadingFinishDict["message_send"]["success"] = true;
                }
            }
            // These six jobs run in every environment, each reporting to its own entry in
            // loadingFinishDict.
            loadingAnnouceStart();
            loadingHomeworksStart();
            loadingLastLearnedQuestionsStart();
            loadingBestScoreStart();
            loadingGroupStart();
            loadingLicenseStart();
        }

        /// <summary>
        /// 指定した番号の教材の詳細を取得する
        /// </summary>
        /// <param name="n"></param>
        public void nextLoadWorkBook(int n)
        {
            string wbi = loadingWorkbooks[n];
            // The workbook id is the only query value, and the request uses the token field.
            string[] queries = { wbi };
            Api.OnSuccess success = OnReadWorkBookSuccess;
            Api.OnFailure failure = OnReadWorkBookFailure;
            Api api = new Api(false);
            api.CallGet(ApiCode.WORKBOOKS, "GET", queries, success, failure, token);
        }

        /// <summary>
        /// Stores the header values and blocks of the workbook named in the response, adds each
        /// term to TermsSet, writes the response data to List/&lt;id&gt;.json and counts the reply.
        /// The original-question request for this workbook is sent only from here, because its
        /// handler appends to the blocks entry created here.
        /// </summary>
        private void OnReadWorkBookSuccess(JsonNode node, string resText = null)
        {
            if (node["code"].GetInt() == Codes.SUCCESS)
            {
                string workbook_id = node["data"]["workbook_id"].GetString();
                workBooksCreatedAt[workbook_id] = node["data"]["created_at"].GetString();
                workBooksUpdatedAt[workbook_id] = node["data"]["updated_at"].GetString();
                workBooksName[workbook_id] = node["data"]["workbook_name"].GetString();
                workBooksSortOrder[workbook_id] = node["data"]["workbook_sort_order"].GetString();
                workBooksAnswerInputMethod[workbook_id] = node["data"]["answer_input_method"].GetString();
                workBooksHasMemo[workbook_id] = node["data"]["has_memo"].GetString();

                var json = Json.Serialize(node["data"].obj);
                List<Block> tempBlock = new List<Block>();
                foreach (Block block in JsonUtility.FromJson<Workbook>(json).blocks)
                {
                    tempBlock.Add(block);
                    AddTermsSet(workbook_id, block);
                }

                blocks[workbook_id] = tempBlock;
                tempBlock = null;
                System.IO.File.WriteAllText(Application.persistentDataPath + "/List/" + workbook_id + ".json", json);
                loadingWorkbookComplete++;

                // Success is set when the replies reach the request count. After a failed reply
                // the count can no longer get there, so CheckLoadingFinish relies on the failure
                // flag for that job.
                if (loadingWorkbookRequest == loadingWorkbookComplete)
                {
                    loadingFinishDict["workbook"]["success"] = true;
                }
                // Enumerable.Contains scans the id array in order.
                if (System.Linq.Enumerable.Contains(originalUserWorkbooks, workbook_id))
                {
                    nextLoadOriginalWorkbook(workbook_id);
                }
            }
            else
            {
                loadingFinishDict["workbook"]["failure"] = true;
            }
        }

        private void OnReadWorkBookFailure(string resText)
        {
            /* 取得失敗したらそのままではなくて、可能なら再試行させたい。ここではまず失敗をプロパティに示しておいて、
               ローディング画面表示側で適切に再試行を促す */
            loadingFinishDict["workbook"]["failure"] = true;
        }

        /// <summary>
        /// Parses originalWorkbookListString into originalUserWorkbooks and sets the expected reply
        /// count; it sends nothing itself. With an empty list the job is marked done at once.
        /// </summary>
        private void loadingOriginalWorkbookStart()
        {
            //文字列からデータ取得
            JsonNode node = JsonNode.Parse(originalWorkbookListString);
            List<string> loop = new List<string>();
            foreach (JsonNode workbook in node)
            {
                loop.Add(workbook["workbook_id"].GetString());
            }
            this.originalUserWorkbooks = loop.ToArray();
            this.loadingOriginalWorkbookRequest = originalUserWorkbooks.Length;
            this.loadingOriginalWorkbookComplete = 0;
            if (loadingOriginalWorkbookRequest == 0)
            {
                loadingFinishDict["original"]["success"] = true;
            }

            loop = null;
        }

        public void nextLoadOriginalWorkbook(string workbookId)
        {
            string wbi = workbookId;
            // The query is the id followed by /original_questions, and the id is also passed as
            // the extra argument so the success handler receives it as current_workbook_id.
            string[] queries = { wbi + "/original_questions" };
            Api.OnSuccess success = OnReadOriginalWorkbookSuccess;
            Api.OnFailure failure = OnReadOriginalWorkbookFailure;
            Api api = new Api(false);
            api.CallGet(ApiCode.USER_WORKBOOK_ORIGINAL, "GET", queries, success, failure, token, wbi);
        }


        /// <summary>
        /// Appends the original blocks to the workbook's base blocks and rewrites the list file
        /// from the saved header values. When no base entry exists for the id, the file is left
        /// alone but the reply is still counted.
        /// </summary>
        public void OnReadOriginalWorkbookSuccess(JsonNode node, string current_workbook_id = null)
        {
            if (node["code"].GetInt() == Codes.SUCCESS)
            {
                var json = Json.Serialize(node.obj);
                Workbook workbook = JsonUtility.FromJson<Workbook>(json);
                if (blocks.ContainsKey(current_workbook_id))
                {
                    foreach (Block block in workbook.blocks)
                    {
                        blocks[current_workbook_id].Add(block);
                        AddTermsSet(current_workbook_id, block);
                    }
                    string created_at = workBooksCreatedAt[current_workbook_id];
                    string updated_at = workBooksUpdatedAt[current_workbook_id];
                    string workbook_name = workBooksName[current_workbook_id];
                    string workbook_sort_order = workBooksSortOrder[current_workbook_id];
                    string answer_input_method = workBooksAnswerInputMethod[current_workbook_id];
                    string has_memo = workBooksHasMemo[current_workbook_id];

                    StringBuilder blocksText = new StringBuilder();
                    int i = 0;
                    foreach (Block block in blocks[current_workbook_id])
                    {
                        blocksText.Append(JsonUtility.ToJson(block));
                        // A comma follows every block except the last: three blocks give b0,b1,b2.
                        if (blocks[current_workbook_id].Count - 1 != i)
                        {
                            blocksText.Append(",");
                        }
                        i++;
                    }

                    // Writes the list file by hand using the fields kept from the base workbook
                    // response. Each value but has_memo (a bool: its JSON literal) goes between
                    // quotes exactly as stored, and this file replaces the one written in
                    // OnReadWorkBookSuccess.
                    StringBuilder result = new StringBuilder();
                    result.Append("{\"created_at\":").Append("\"").Append(created_at).Append("\",")
                            .Append("\"updated_at\":").Append("\"").Append(updated_at).Append("\",")
                            .Append("\"workbook_name\":").Append("\"").Append(workbook_name).Append("\",")
                            .Append("\"workbook_sort_order\":").Append("\"").Append(workbook_sort_order).Append("\",")
                            .Append("\"answer_input_method\":").Append("\"").Append(answer_input_method).Append("\",")
                            .Append("\"has_memo\":").Append(has_memo.ToLower()).Append(",")
                            .Append("\"workbook_id\":").Append("\"").Append(current_workbook_id).Append("\",")
                            .Append("\"blocks\":[").Append(blocksText + "]}");
                    System.IO.File.WriteAllText(Application.persistentDataPath + "/List/" + current_workbook_id + ".json", result.ToString());
                }
                loadingOriginalWorkbookComplete++;
                // Success is set once every original-question reply has been counted.
                if (loadingOriginalWorkbookComplete == loadingOriginalWorkbookRequest)
                {
                    loadingFinishDict["original"]["success"] = true;
                }
                workbook = null;
            }
            else
            {
                loadingFinishDict["original"]["failure"] = true;
            }
        }

        public void OnReadOriginalWorkbookFailure(string resText)
        {
            /* 取得失敗したらそのままではなくて、可能なら再試行させたい。ここではまず失敗をプロパティに示しておいて、
               ローディング画面表示側で適切に再試行を促す */
            loadingFinishDict["original"]["failure"] = true;
        }

        /// <summary>
        /// Reads the workbook ids into loadingWorkbooks again, sets the reply count and creates the
        /// target folder before any reply can be written there.
        /// </summary>
        private void loadingWorkbookEvaluationAxesStart()
        {
            var workbooksNode = JsonNode.Parse(workbookListString);
            loadingWorkbooks = workbooksNode.Select(workbook => workbook["workbook_id"].GetString()).ToArray();
            this.loadingWorkbookEvaluationAxesRequest = loadingWorkbooks.Length;

            if (loadingWorkbookEvaluationAxesRequest == 0)
            {
                loadingFinishDict["evaluation_axes"]["success"] = true;
            }

            if (!System.IO.Directory.Exists(JaltaliaPath.WorkbookEvaluationAxesPath()))
            {
                System.IO.Directory.CreateDirectory(JaltaliaPath.WorkbookEvaluationAxesPath());
            }
        }

        /// <summary>
        /// 指定したidの見通し振り返りの評価軸設定を取得する
        /// </summary>
        /// <param name="idx"></param>
        private void nextLoadWorkbookEvaluationAxes(int idx)
        {
            var id = loadingWorkbooks[idx];
            Api.OnSuccess success = OnReadWorkbookEvaluationAxesSuccess;
            Api.OnFailure failure = OnReadWorkbookEvaluationAxesFailure;
            Api api = new Api(false);
            // The id goes into a workbook_id query string and is also passed as the extra argument
            // that reaches the success handler as current_workbook_id.
            string[] queries = { "?workbook_id=" + id };
            api.CallGet(ApiCode.WORKBOOK_EVALUATION_AXES, "GET", queries, success, failure, token, id);
        }

        /// <summary>
        /// 見通しセンサーの評価軸設定取得成功時
        /// </summary>
        /// <param name="node"></param>
        /// <param name="current_workbook_id"> nextLoadWorkbookEvaluationAxes()参照 </param>
        private void OnReadWorkbookEvaluationAxesSuccess(JsonNode node, string current_workbook_id = null)
        {
            // The evaluation_axes member of the reply is written as JSON to <id>.json in the
            // evaluation-axes folder.
            string json = Json.Serialize(((IDictionary)node.obj)["evaluation_axes"]);
            System.IO.File.WriteAllText(
                    JaltaliaPath.WorkbookEvaluationAxesPath() + current_workbook_id + ".json", json);

            loadingWorkbookEvaluationAxesComplete++;
            // Success is set when every workbook's reply has been counted.
            if (loadingWorkbookEvaluationAxesComplete == loadingWorkbookEvaluationAxesRequest)
            {
                loadingFinishDict["evaluation_axes"]["success"] = true;
            }
        }

        /// <summary>
        /// 見通しセンサーの評価軸設定取得失敗時
        /// </summary>
        /// <param name="resText"></param>
        private void OnReadWorkbookEvaluationAxesFailure(string resText)
        {
            // 取得失敗したらそのままではなくて、可能なら再試行させたい。ここではまず失敗をプロパティに示しておいて、ローディング画面表示側で適切に再試行を促す　
            loadingFinishDict["evaluation_axes"]["failure"] = true;
        }

        //教材の公開情報json取得
        private void loadingPublishStart()
        {
            loadingPublishComplete = 0;
            // One publish request per workbook id in userWorkbooks; an empty list marks the job
            // done at once.
            this.loadingPublishRequest = this.userWorkbooks.Length;
            if (loadingPublishRequest == 0)
            {
                loadingFinishDict["publish"]["success"] = true;
            }
        }

        public void nextLoadPublish(int n)
        {
            string wbi = userWorkbooks[n];
            string[] queries = { wbi };
            Api.OnSuccess success = OnReadPublishSuccess;
            Api.OnFailure failure = OnReadPublishFailure;
            Api api = new Api(false);
            // The workbook id is both the query value and the extra argument passed back as
            // current_workbook_id.
            api.CallGet(ApiCode.USER_WORKBOOK_PUBLISH, "GET", queries, success, failure, token, wbi);
        }

        public void OnReadPublishSuccess(JsonNode node, string current_workbook_id = null)
        {
            if (node["code"].GetInt() == Codes.SUCCESS)
            {
                // Only the publish_settings member is written, to ListPublish/<id>.json; the
                // folder is created on first use.
                string json = Json.Serialize(((IDictionary)node.obj)["publish_settings"]);
                string readpath = Application.persistentDataPath;
                string listpath = readpath + "/ListPublish/" + current_workbook_id + ".json";

                if (!System.IO.Directory.Exists(readpath + "/ListPublish/"))
                {
                    System.IO.Directory.CreateDirectory(readpath + "/ListPublish/");
                }
                System.IO.File.WriteAllText(listpath, json);
                loadingPublishComplete++;
                if (loadingPublishComplete == loadingPublishRequest)
                {
                    // WorkbookPublish.Read runs once, after the last publish file is written, so
                    // it sees the files of the whole run.
                    WorkbookPublish.Read();
                    loadingFinishDict["publish"]["success"] = true;
                }
            }
            else
            {
                loadingFinishDict["publish"]["failure"] = true;
            }
        }

        private void OnReadPublishFailure(string resText)
        {
            /* 取得失敗したらそのままではなくて、可能なら再試行させたい。ここではまず失敗をプロパティに示しておいて、ローディング画面表示側で適切に再試行を促す */
            loadingFinishDict["publish"]["failure"] = true;
        }

        /// <summary>
        /// Sends the whole unsent-sheets file as one request when its sheets array is not empty; a
        /// missing file or an empty array counts as done.
        /// </summary>
        private void sendSheetStart()
        {
            //未送信シートがあるかチェック
            if (System.IO.File.Exists(Application.persistentDataPath + "/Sheets/unsendsheets.json"))
            {
                string body = System.IO.File.ReadAllText(Application.persistentDataPath + "/Sheets/unsendsheets.json");
                JsonNode node = JsonNode.Parse(body);
                int number = node["sheets"].Count;
                if (number > 0)
                {
                    //あるので送信する
                    Api.OnSuccess success = OnSendSheetSuccess;
                    Api.OnFailure failure = OnSendSheetError;
                    Api api = new Api();
                    api.Call(ApiCode.SHEETS_SEND, "POST", body, success, failure, token);
                }
                else
                {
                    loadingFinishDict["sheet_send"]["success"] = true;
                }
            }
            else
            {
                //送信する必要なしのためsuccess
                loadingFinishDict["sheet_send"]["success"] = true;
            }
        }

        //送信成功
        public void OnSendSheetSuccess(JsonNode node, string responseText = null)
        {
            // The file is deleted only after the server accepts it; an error code goes to
            // OnSendSheetError with the response text, so it is treated as a reply.
            if (node["code"].GetInt() == Codes.SUCCESS)
            {
                System.IO.File.Delete(Application.persistentDataPath + "/Sheets/unsendsheets.json");

                loadingFinishDict["sheet_send"]["success"] = true;
            }
            else
            {
                OnSendSheetError(responseText);
            }
        }

        //送信失敗
        public void OnSendSheetError(string responseText)
        {
            // Records whether the server answered; ShowSendSheetErrorDialog uses this to decide
            // whether the unsent file is kept.
            if (responseText == null)
            {
                sheetSendHasResponse = false;
            }
            else
            {
                sheetSendHasResponse = true;
            }
            loadingFinishDict["sheet_send"]["failure"] = true;
        }

        /// <summary>
        /// Without a reply the unsent file is kept so the next run sends it again; with a reply it
        /// is deleted after the dialog is set up, so sheets the server rejected are not resent.
        /// </summary>
        private void ShowSendSheetErrorDialog()
        {
            if (!sheetSendHasResponse)
            {
                if (reloadButtonFlg)
                {
                    canvasError.GetComponent<CommonDialog>().initialize("更新処理中にエラーが発生しました", "OK", WelcomeScene, null);
                }
                else
                {
                    canvasError.GetComponent<CommonDialog>().initialize("見通し振り返りシートの送信に失敗しました\n情報を更新するため、インターネットに接続し、\n更新ボタンを押してください", "OK", WelcomeScene, null);
                }
            }
            else
            {
                if (reloadButtonFlg)
                {
                    canvasError.GetComponent<CommonDialog>().initialize("更新処理中にエラーが発生しました", "OK", WelcomeScene, null);
                }
                else
                {
                    canvasError.GetComponent<CommonDialog>().initialize("見通し振り返りシートの送信に失敗しました", "OK", WelcomeScene, null);
                }
                System.IO.File.Delete(Application.persistentDataPath + "/Sheets/unsendsheets.json");
            }
        }

        private void loadingSheetStart()
        {
            Api.OnSuccess success = OnReadSheetSuccess;
            Api.OnFailure failure = OnReadSheetError;
            Api api = new Api(false);
            string[] queries = { };
            // No query values; OnReadSheetSuccess writes the data to Sheets/sheets.json.
            api.CallGet(ApiCode.SHEETS, "GET", queries, success, failure, token);
        }

        public void OnReadSheetSuccess(JsonNode node, string responseText = null)
        {
            if (node["code"].GetInt() == Codes.SUCCESS)
            {
                string json = Json.Serialize(node["data"].obj);
                string listpath = Application.persistentDataPath + "/Sheets/";
                if (!System.IO.Directory.Exists(listpath))
                {
                    System.IO.Directory.CreateDirectory(listpath);
                }
                System.IO.File.WriteAllText(listpath + "sheets.json", json);
                loadingFinishDict["sheet"]["success"] = true;
            }
            else
            {
                loadingFinishDict["sheet"]["failure"] = true;
            }
        }

        public void OnReadSheetError(string responseText)
        {
            /* 取得失敗したらそのままではなくて、可能なら再試行させたい。ここではまず失敗をプロパティに示しておいて、
               ローディング画面表示側で適切に再試行を促す */
            loadingFinishDict["sheet"]["failure"] = true;
        }

        /// <summary>
        /// Outside a reload, a missing local sheets.json stops the user: the cache is cleared, the
        /// entries reset and OK goes back to the login. If an earlier sheets.json exists, OK
        /// continues to WelcomeScene with it.
        /// </summary>
        private void ShowReadSheetErrorDialog()
        {
            if (reloadButtonFlg)
            {
                canvasError.GetComponent<CommonDialog>().initialize("更新処理中にエラーが発生しました", "OK", WelcomeScene, null);
            }
            else
            {
                var readpath = Application.persistentDataPath + "/Sheets/";
                var listpath = readpath + "sheets.json";
                if (!System.IO.File.Exists(listpath))
                {
                    //localにファイルがない場合はログイン不可
                    CacheControl.Clear();
                    ResetLoadingProperties();
                    canvasError.GetComponent<CommonDialog>().initialize("教材読み込み中にエラーが発生しました", "OK", StartLogin, null);
                    return;
                }
                canvasError.GetComponent<CommonDialog>().initialize("見通し振り返りシートの更新に失敗しました\n情報を更新するため、インターネットに接続し、\n更新ボタンを押してください", "OK", WelcomeScene, null);
            }
        }

        /// <summary>
        /// Lists every .json file under AnswerUnsent, subfolders included; Directory.GetFiles
        /// throws when that folder is missing, so it must exist.
        /// </summary>
        private void sendAnswerStart()
        {
            //未送信解答あるかチェック
            var directoryPath = Application.persistentDataPath + "/AnswerUnsent";
            sendAnswerFiles = System.IO.Directory.GetFiles(directoryPath, "*.json", System.IO.SearchOption.AllDirectories);

            sendAnswerRequest = sendAnswerFiles.Length;
            sendAnswerComplete = 0;
        }

        //未送信解答ファイルを送信する
        public void nextSendAnswer(int n)
        {
            // Reads file n as the raw POST body and records its path for the success handler and
            // the error dialog.
            string file = sendAnswerFiles[n];
            sendAnswerPath = file;
            string postData = System.IO.File.ReadAllText(file);
            Api.OnSuccess success = OnSendAnswerSuccess;
            Api.OnFailure failure = OnSendAnswerFailure;
            Api api = new Api(false);
            api.Call(ApiCode.ANSWER, "POST", postData, success, failure, token);
        }

        public void OnSendAnswerSuccess(JsonNode node, string resText = null)
        {
            //送信成功
            if (node["code"].GetInt() == Codes.SUCCESS)
            {
                // Delete, count, then send the next index. With three files, indexes 0, 1 and 2 go
                // out in turn and the third success sets the flag.
                System.IO.File.Delete(sendAnswerPath);
                sendAnswerComplete++;
                if (sendAnswerComplete < sendAnswerRequest)
                {
                    nextSendAnswer(sendAnswerComplete);
                }
                else
                {
                    loadingFinishDict["answer_send"]["success"] = true;
                }
            }
            else
            {
                // A reply with an error code is treated as a failure with a response.
                OnSendAnswerFailure(resText);
            }
        }

        public void OnSendAnswerFailure(string resText)
        {
            if (resText == null)
            {
                answerSendHasResponse = false;
            }
            else
            {
                answerSendHasResponse = true;
            }
            /* 取得失敗したらそのままではなくて、可能なら再試行させたい。ここではまず失敗をプロパティに示しておいて、
               ローディング画面表示側で適切に再試行を促す */
            loadingFinishDict["answer_send"]["failure"] = true;
        }

        private void ShowSendAnswerErrorDialog()
        {
            // When the server replied, the file being sent is deleted, while files after it stay
            // for a later run; without a reply nothing is deleted.
            if (answerSendHasResponse)
            {
                if (System.IO.File.Exists(sendAnswerPath))
                { // ローディング中に削除されない場合がある対応
                    System.IO.File.Delete(sendAnswerPath);
                }
                canvasError.GetComponent<CommonDialog>().initialize("解答送信に失敗しました\n情報を更新するため、インターネットに接続し、\n更新ボタンを押してください", "OK", WelcomeScene, null);
            }
            else
            {
                canvasError.GetComponent<CommonDialog>().initialize("解答送信に失敗しました\n未送信解答を送信するため、インターネットに接続し、\n更新ボタンを押してください", "OK", WelcomeScene, null);
            }
        }

        /// <summary>
        /// Lists every .json file under MessageUnsent, subfolders included; as with answers, the
        /// folder must exist.
        /// </summary>
        private void sendMessagerStart()
        {
            //未送信メッセージあるかチェック
            var directoryPath = Application.persistentDataPath + "/MessageUnsent";
            this.sendMessageFiles = System.IO.Directory.GetFiles(directoryPath, "*.json", System.IO.SearchOption.AllDirectories);

            this.sendMessageRequest = sendMessageFiles.Length;
            this.sendMessageComplete = 0;
        }

        //未送信メッセージファイルを送信する
        public void nextSendMessage(int n)
        {
            string file = sendMessageFiles[n];
            sendMessagePath = file;
            string postData = System.IO.File.ReadAllText(file);
            Api.OnSuccess success = OnSendMessageSuccess;
            Api.OnFailure failure = OnSendMessageFailure;
            Api api = new Api(false);
            api.Call(ApiCode.MESSAGE_SEND, "POST", postData, success, failure, token);
        }

        //送信成功
        public void OnSendMessageSuccess(JsonNode node, string resText = null)
        {
            // Stores each message the server returns as Message/<id>.json, marking messages whose
            // sender_id equals the stored uuid as opened, then deletes the sent file and sends the
            // next one.
            if (node["code"].GetInt() == Codes.SUCCESS)
            {
                JsonNode messageNodsArray = node["data"]["messages"];
                foreach (JsonNode messageNode in messageNodsArray)
                {
                    Message message = JsonUtility.FromJson<Message>(Json.Serialize(messageNode.obj));
                    //送信相手によってopenedの表示を変える
                    if (message.sender_id == PlayerPrefs.GetString("uuid"))
                    {
                        message.opened = true;
                    }
                    string scriptJson = JsonUtility.ToJson(message);
                    string writepath = Application.persistentDataPath + "/Message/";
                    if (!System.IO.Directory.Exists(writepath))
                    {
                        System.IO.Directory.CreateDirectory(writepath);
                    }
                    string message_id = message.id;
                    System.IO.File.WriteAllText(writepath + message_id + ".json", scriptJson);
                }
                System.IO.File.Delete(sendMessagePath);
                sendMessageComplete++;
                if (sendMessageComplete < sendMessageRequest)
                {
                    nextSendMessage(sendMessageComplete);
                }
                else
                {
                    loadingFinishDict["message_send"]["success"] = true;
                }
            }
            else
            {
                OnSendMessageFailure(resText);
            }
        }
        private string messageResponseText = null;

        /// <summary>
        /// The text is kept so the dialog can tell no response, which is null, from a server reply.
        /// </summary>
        public void OnSendMessageFailure(string resText)
        {
            messageResponseText = resText;
            loadingFinishDict["message_send"]["failure"] = true;
        }

        /// <summary>
        /// Any reply deletes the current unsent message file; the trimmed text error: group not
        /// exists selects the dialog about not belonging to a group. Without a reply the file stays
        /// for the next attempt.
        /// </summary>
        private void ShowSendMessageErrorDialog(string resText)
        {
            if (resText == null)
            {
                canvasError.GetComponent<CommonDialog>().initialize("メッセージ送信に失敗しました\n未送信メッセージを送信するため、インターネットに接続し、更新ボタンを押してください", "OK", WelcomeScene, null);
            }
            else
            {
                if (resText.Trim() == "error: group not exists")
                {
                    System.IO.File.Delete(sendMessagePath);
                    canvasError.GetComponent<CommonDialog>().GetComponent<CommonDialog>().initialize("グループに所属していないため、\nメッセージ送信に失敗しました", "OK", WelcomeScene, null);
                }
                else
                {
                    System.IO.File.Delete(sendMessagePath);
                    canvasError.GetComponent<CommonDialog>().GetComponent<CommonDialog>().initialize("メッセージ送信に失敗しました。", "OK", WelcomeScene, null);
                }
            }
        }

        // メッセージを読み込む処理
        public void loadingMessageStart()
        {
            //サンプル教材のメッセージは36個あるため負荷軽減のため、ダウンロード処理を省く
            if (PlayerPrefs.GetInt("sampleDownloadFlg", 0) == 1)
            {
                // loadSample sets sampleDownloadFlg to 1, so once sample data is installed this
                // download is skipped and the job counts as done.
                loadingFinishDict["message"]["success"] = true;
                return;
            }
            string[] queries;
            if (PlayerPrefs.HasKey("since"))
            {
                queries = new string[1];
                string tmpEscaped = PlayerPrefs.GetString("since");
                // The stored value is URL-escaped before it becomes the since query.
                queries[0] = "?since=" + UnityWebRequest.EscapeURL(tmpEscaped);
            }
            else
            {
                queries = new string[0];
            }
            // The next "since" value is saved before this request is sent; a failed request puts
            // the previous one back.
            prevSince = PlayerPrefs.HasKey("since") ? PlayerPrefs.GetString("since") : null;
            // Stored in UTC with a literal T and Z around the time.
            PlayerPrefs.SetString("since", System.DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"));
            Api.OnSuccess success = OnReadMessageSuccess;
            Api.OnFailure failure = OnReadMessageError;
            Api api = new Api(false);
            api.CallGet(ApiCode.MESSAGE_LIST, "GET", queries, success, failure, token);
        }

        //メッセージ一覧取得成功時の処理
        public void OnReadMessageSuccess(JsonNode node, string responseText = null)
        {
            // Only messages without a file are written, so a message already saved locally keeps
            // its existing file.
            if (node["code"].GetInt() == Codes.SUCCESS)
            {
                string massage_id;
                string readpath = Application.persistentDataPath + "/Message/";
                if (!System.IO.Directory.Exists(readpath))
                {
                    //フォルダ作成
                    System.IO.Directory.CreateDirectory(readpath);
                }
                JsonNode messageNodeArray = node["data"]["messages"];
                foreach (JsonNode messageNode in messageNodeArray)
                {
                    massage_id = messageNode["id"].GetString();
                    string json = Json.Serialize(messageNode.obj);
                    var script = JsonUtility.FromJson<Message>(json);
                    string listPath = readpath + massage_id + ".json";
                    //メッセージのIDで保存
                    if (!System.IO.File.Exists(listPath))
                    {
                        System.IO.File.WriteAllText(listPath, json);
                    }
                }
                loadingFinishDict["message"]["success"] = true;
            }
            else
            {
                // A reply with an error code also restores the previous since value, as a failed
                // request does.
                MessageGetMinutes.RestoreSince(prevSince);
                loadingFinishDict["message"]["failure"] = true;
            }
        }

        public void OnReadMessageError(string responseText)
        {
            MessageGetMinutes.RestoreSince(prevSince);
            /* 取得失敗したらそのままではなくて、可能なら再試行させたい。ここではまず失敗をプロパティに示しておいて、
               ローディング画面表示側で適切に再試行を促す */
            loadingFinishDict["message"]["failure"] = true;
        }

        private void ShowReadMessageErrorDialog()
        {
            if (reloadButtonFlg)
            {
                canvasError.GetComponent<CommonDialog>().initialize("更新処理中にエラーが発生しました", "OK", WelcomeScene, null);
            }
            else
            {
                canvasError.GetComponent<CommonDialog>().initialize("メッセージ更新に失敗しました\n情報を更新するため、インターネットに接続し、\n更新ボタンを押してください", "OK", WelcomeScene, null);
            }
        }

        //お知らせのローディング
        private void loadingAnnouceStart()
        {
            string[] queries;
            // Follows the same incremental pattern as messages with announce_updated_at, but the
            // new stamp is stored before the request and stays stored whatever the outcome.
            if (PlayerPrefs.HasKey("announce_updated_at"))
            {
                queries = new string[1];
                string tmpEscaped = PlayerPrefs.GetString("announce_updated_at");
                queries[0] = "?updated_at=" + UnityWebRequest.EscapeURL(tmpEscaped);
            }
            else
            {
                queries = new string[0];
            }
            PlayerPrefs.SetString("announce_updated_at", System.DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"));
            Api.OnSuccess success = OnReadAnnounceSuccess;
            Api.OnFailure failure = OnReadAnnounceError;
            Api api = new Api(false);
            api.CallGet(ApiCode.ANNOUNCE_LIST, "GET", queries, success, failure, token);
        }

        //アナウンス成功時の処理
        public void OnReadAnnounceSuccess(JsonNode node, string responseText = null)
        {
            // Each announcement is written by announce_id, overwriting any earlier copy with the
            // same id.
            if (node["code"].GetInt() == Codes.SUCCESS)
            {
                string annouce_id;
                string scriptJson;

                JsonNode announceArray = node["data"]["announce"];
                string readpath = Application.persistentDataPath + "/Announce/";
                if (!System.IO.Directory.Exists(readpath))
                {
                    //フォルダ作成
                    System.IO.Directory.CreateDirectory(readpath);
                }
                foreach (JsonNode announceNode in announceArray)
                {
                    annouce_id = announceNode["announce_id"].GetString();
                    scriptJson = Json.Serialize(announceNode.obj);
                    System.IO.File.WriteAllText(readpath + annouce_id + ".json", scriptJson);
                }
                loadingFinishDict["annouce"]["success"] = true;
            }
            else
            {
                loadingFinishDict["annouce"]["failure"] = true;
            }
        }

        //アナウンス失敗時の処理
        public void OnReadAnnounceError(string responseText)
        {
            /* 取得失敗したらそのままではなくて、可能なら再試行させたい。ここではまず失敗をプロパティに示しておいて、
               ローディング画面表示側で適切に再試行を促す */
            loadingFinishDict["annouce"]["failure"] = true;
        }

        private void ShowReadAnnounceErrorDialog()
        {
            if (reloadButtonFlg)
            {
                canvasError.GetComponent<CommonDialog>().initialize("更新処理中にエラーが発生しました", "OK", WelcomeScene, null);
            }
            else
            {
                canvasError.GetComponent<CommonDialog>().initialize("お知らせの更新に失敗しました\n情報を更新するため、インターネットに接続し、\n更新ボタンを押してください", "OK", WelcomeScene, null);
            }
        }

        /// <summary>
        /// Common exit of this screen. It stores isBelongingToGroup, which is 0 unless
        /// OnGroupSuccess found an applying group, and Welcome as 1, which later lets the user-info
        /// failure handlers offer offline entry; then it picks the list view, destroys
        /// WorkbooksManager and loads WelcomeScene.
        /// </summary>
        public void WelcomeScene()
        {
            PlayerPrefs.SetInt("IsBelongingToGroup", isBelongingToGroup);
            PlayerPrefs.SetInt("FirstLoading", 1);
            PlayerPrefs.SetInt("Welcome", 1);

            // ログインから遷移するのでWorkbooksManagerをDestroy
            SetPrevListDisplay();
            var obj = GameObject.Find("WorkbooksManager");
            if (obj != null)
            {
                Destroy(obj);
                obj = null;
            }
            SceneManager.LoadScene("WelcomeScene");
        }

        public void SetPrevListDisplay()
        {
            // userWorkbooks must already be set; it is filled in loadingWorkbookStart. No
            // workbooks selects personal-sales, any workbook selects dashboard.
            if (userWorkbooks.Length == 0)
            {
                PlayerPrefs.SetString("PREV_LIST_DISPLAY", "personal-sales");
            }
            else
            {
                PlayerPrefs.SetString("PREV_LIST_DISPLAY", "dashboard");
            }
        }

        public void PressForgot()
        {
            //ブラウザで確認画面に遷移
            Application.OpenURL(Setting.URL_PASSWORD_FORGOT);
        }

        /// <summary>
        /// Installs the bundled sample data without network access: list files, evaluation axes,
        /// question images, the shared sheets file for the non-high-school set, and licenses with
        /// workbook images. It ends by setting sampleDownloadFlg, which later makes
        /// loadingMessageStart skip its download.
        /// </summary>
        public void loadSample()
        {
            // trialアプリをアップデートしたかどうかのフラグ
            if (TrialApplicationVersionDiffCheck())
            {
                // After a trial version change, the cache folders and saved answer prefs are wiped
                // before the samples are copied again.
                CacheControl.ClearDirs(); //キャッシュリセット処理
                CacheControl.DeleteAnswerSaveDataPrefs();
            }

            string picturePath = Application.persistentDataPath;
            string savePath = picturePath + "/Image/";
            string saveImagePath = Application.persistentDataPath + "/ImageInfo/";
            string savePath3 = Application.persistentDataPath + "/QuestionBundle/";
            string savePath2 = Application.persistentDataPath + "/Question/";

            if (!System.IO.Directory.Exists(savePath))
            {
                System.IO.Directory.CreateDirectory(savePath);
            }

            if (!System.IO.Directory.Exists(saveImagePath))
            {
                System.IO.Directory.CreateDirectory(saveImagePath);
            }

            if (!System.IO.Directory.Exists(savePath3))
            {
                System.IO.Directory.CreateDirectory(savePath3);
            }

            if (!System.IO.Directory.Exists(savePath2))
            {
                System.IO.Directory.CreateDirectory(savePath2);
            }
            // The high-school set has six ids, the other set three; loadSampleLicenses repeats the
            // same two lists, so they must stay in step.
            string[] sampleHsForIos = { "01", "02", "03", "04", "05", "06" };
            string[] sampleForIos = { "01", "02", "03" };
            string[] sampleRfids;
            if (Setting.IS_HIGH_SCHOOL_SAMPLE)
            {
                sampleRfids = sampleHsForIos;
            }
            else
            {
                sampleRfids = sampleForIos;
            }

            foreach (string fileName in sampleRfids)
            {
                // Resources.Load returns null for a missing asset, and that id is then skipped.
                var file = LoadSampleTextAsset("List", fileName);
                if (file != null)
                {
                    string jsonAssets = file.text;
                    JsonNode node = JsonNode.Parse(jsonAssets);
                    string listpath = Application.persistentDataPath + "/List/" + fileName + ".json";
                    if (!System.IO.Directory.Exists(Application.persistentDataPath + "/List/"))
                    {
                        System.IO.Directory.CreateDirectory(Application.persistentDataPath + "/List/");
                    }
                    System.IO.File.WriteAllText(listpath, jsonAssets);

                    //サンプルのみの見通し評価軸設定の保存データを作成
                    loadSampleEvaluationAxes(node["workbook_id"].GetString());

                    // Walks blocks, chapters, sections, terms and questions, skipping null
                    // entries, and copies every image a question refers to.
                    foreach (JsonNode blockNode in node["blocks"])
                    {
                        if (blockNode != null)
                        {
                            foreach (JsonNode chapterNode in blockNode["chapters"])
                            {
                                if (chapterNode != null)
                                {
                                    foreach (JsonNode sectionNode in chapterNode["sections"])
                                    {
                                        if (sectionNode != null)
                                        {
                                            foreach (JsonNode termNode in sectionNode["terms"])
                                            {
                                                if (termNode != null)
                                                {
                                                    foreach (JsonNode questionNode in termNode["questions"])
                                                    {
                                                        string imageId;
                                                        if (questionNode != null)
                                                        {
                                                            string question_id = questionNode["id"].GetString();
                                                            string type = questionNode["type"].GetString();
                                                            // Only these six question types carry a main image.
                                                            if (type == "A" || type == "B" || type == "C" || type == "AB" || type == "AC" || type == "BC")
                                                            {
                                                                imageId = questionNode["image"].GetString();
                                                                SaveSampleFiles(imageId, savePath, saveImagePath);
                                                            }


                                                            // Every question's explanation image and footer
                                                            // images are copied; an empty id is ignored by
                                                            // SaveSampleFiles.
                                                            imageId = questionNode["explanation_image"].GetString();
                                                            SaveSampleFiles(imageId, savePath, saveImagePath);

                                                            foreach (JsonNode imageNode in questionNode["footer_images"])
                                                            {
                                                                if (imageNode != null)
                                                                {
                                                                    imageId = imageNode["id"].GetString();
                                                                    SaveSampleFiles(imageId, savePath, saveImagePath);
                                                                }
                                                            }

                                                            foreach (JsonNode answerFieldNode in questionNode["answer_fields"])
                                                            {
                                                                // Answer field types E and F have one image; G has
                                                                // an image plus panels whose data is an image id
                                                                // when their type is image; H applies that panel
                                                                // rule to its upper and lower lists.
                                                                if (answerFieldNode["type"].GetString() == "E" || answerFieldNode["type"].GetString() == "F")
                                                                {
                                                                    imageId = answerFieldNode["image"].GetString();
                                                                    SaveSampleFiles(imageId, savePath, saveImagePath);
                                                                }
                                                                else if (answerFieldNode["type"].GetString() == "G")
                                                                {
                                                                    imageId = answerFieldNode["image"].GetString();
                                                                    SaveSampleFiles(imageId, savePath, saveImagePath);
                                                                    foreach (JsonNode panelNode in answerFieldNode["panels"])
                                                                    {
                                                                        if (panelNode["type"].GetString() == "image")
                                                                        {
                                                                            imageId = panelNode["data"].GetString();
                                                                            SaveSampleFiles(imageId, savePath, saveImagePath);
                                                                        }
                                                                    }
                                                                }
                                                                else if (answerFieldNode["type"].GetString() == "H")
                                                                {
                                                                    foreach (JsonNode upperNode in answerFieldNode["upper"])
                                                                    {
                                                                        if (upperNode["type"].GetString() == "image")
                                                                        {
                                                                            imageId = upperNode["data"].GetString();
                                                                            SaveSampleFiles(imageId, savePath, saveImagePath);
                                                                        }
                                                                    }
                                                                    foreach (JsonNode lowerNode in answerFieldNode["lower"])
                                                                    {
                                                                        if (lowerNode["type"].GetString() == "image")
                                                                        {
                                                                            imageId = lowerNode["data"].GetString();
                                                                            SaveSampleFiles(imageId, savePath, saveImagePath);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }


            // Only the non-high-school set copies the single sheets file shared by all sample
            // workbooks.
            if (!Setting.IS_HIGH_SCHOOL_SAMPLE)
            {
                // 全教材で一つの見通し振り返りシートを作成する
                string sheetsid = "sheets";
                string savePath4 = Application.persistentDataPath + "/Sheets/";
                string saveSheetsPath = savePath4 + sheetsid + ".json";
                if (!System.IO.Directory.Exists(savePath4))
                {
                    System.IO.Directory.CreateDirectory(savePath4);
                }
                string sheetsJson = LoadSampleTextAsset("List", sheetsid).text;
                System.IO.File.WriteAllText(saveSheetsPath, sheetsJson);
            }

            loadSampleLicenses();
            PlayerPrefs.SetInt("sampleDownloadFlg", 1);
        }

        /// <summary>
        /// The call sites pass the /Image/ folder as saveImagePath and /ImageInfo/ as
        /// saveImageInfoPath. Both the info file and the image file are written only when absent,
        /// and an info record without a url writes nothing.
        /// </summary>
        private void SaveSampleFiles(string id, string saveImagePath, string saveImageInfoPath)
        {
            //file読み込み
            if (!string.IsNullOrEmpty(id))
            {
                var jsonInfo = LoadSampleTextAsset("ImageInfo", id);
                if (jsonInfo != null)
                {
                    string imageInfoJson = jsonInfo.text;
                    if (!string.IsNullOrEmpty(imageInfoJson))
                    {
                        Media mediaInfo = JsonUtility.FromJson<Media>(imageInfoJson);
                        if (mediaInfo != null)
                        {
                            string url = mediaInfo.url;
                            string name = mediaInfo.name;
                            if (!string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(id))
                            {
                                //ファイル情報保存
                                string savePath = saveImageInfoPath + id + ".json";
                                if (!System.IO.File.Exists(savePath))
                                {
                                    System.IO.File.WriteAllText(savePath, imageInfoJson);
                                }
                                //画像保存
                                string imageInfoPath = saveImagePath + name;
                                if (!System.IO.File.Exists(imageInfoPath))
                                {
                                    // The image asset is looked up by its name without extension,
                                    // while the file on disk keeps the full name from the info
                                    // record.
                                    var jsonImage = LoadSampleTextAsset("Image", System.IO.Path.GetFileNameWithoutExtension(name));
                                    if (jsonImage != null)
                                    {
                                        byte[] imageData = jsonImage.bytes;
                                        System.IO.File.WriteAllBytes(imageInfoPath, imageData);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The resource path is HighSchool/&lt;folder&gt;/&lt;name&gt; or
        /// JuniorHighSchool/&lt;folder&gt;/&lt;name&gt; depending on Setting.IS_HIGH_SCHOOL_SAMPLE;
        /// Resources.Load returns null when nothing matches.
        /// </summary>
        private TextAsset LoadSampleTextAsset(string path, string name)
        {
            var path_ = "";
            if (Setting.IS_HIGH_SCHOOL_SAMPLE)
            {
                path_ = "HighSchool/" + path + "/" + name;
            }
            else
            {
                path_ = "JuniorHighSchool/" + path + "/" + name;
            }

            var jsonInfo = Resources.Load(path_, typeof(TextAsset)) as TextAsset;
            return jsonInfo;
        }

        private Sprite ByteConvertSprite(byte[] data)
        {
            //引数で渡したバイト配列をTexture2Dに変換
            Texture2D tex;

            //画像ヘッダから幅と高さを読み取る
            int ln = 16;
            // Reads width and height as big-endian 32-bit values at byte offsets 16 and 20, so the
            // array needs at least 24 bytes. Example: bytes 0, 0, 2, 0 give 512.
            int xRes = 0;
            for (int i = 0; i < 4; i++)
            {
                xRes = xRes * 256 + (int)data[ln++];
            }
            int yRes = 0;
            for (int i = 0; i < 4; i++)
            {
                yRes = yRes * 256 + (int)data[ln++];
            }
            tex = new Texture2D(xRes, yRes);

            // LoadImage sizes the texture from the decoded data, and the values read above set the
            // sprite rectangle.
            tex.LoadImage(data);
            var sprite = Sprite.Create(tex, new Rect(0, 0, xRes, yRes), Vector2.zero);
            tex.wrapMode = TextureWrapMode.Repeat;
            return sprite;
        }

        #region 見通し振り返り関連

        /// <summary>
        /// サンプル教材の評価軸設定をローカルに保存する
        /// </summary>
        /// <param name="wb">教材のID</param>
        public void loadSampleEvaluationAxes(string wb)
        {
            // The evaluation-axes asset named by the workbook id is written to
            // EvaluationAxes/<id>.json, creating the folder on first use.
            var json = LoadSampleTextAsset("EvaluationAxes", wb).text;
            var path = Application.persistentDataPath + "/EvaluationAxes/";
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            System.IO.File.WriteAllText(path + wb + ".json", json);
        }

        #endregion

        /// <summary>
        /// すべてのLicenseDataを保存する
        /// </summary>
        public void loadSampleLicenses()
        {
            string[] sampleHsForIos = { "01", "02", "03", "04", "05", "06" };
            string[] sampleForIos = { "01", "02", "03" };
            string[] sampleRfids;
            if (Setting.IS_HIGH_SCHOOL_SAMPLE)
            {
                sampleRfids = sampleHsForIos;
            }
            else
            {
                sampleRfids = sampleForIos;
            }
            foreach (string index in sampleRfids)
            {
                var license = LoadSampleTextAsset("Licenses", index).text;
                var path = Application.persistentDataPath + "/Licenses/";
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
                LicenseListData licenseData =
                    JsonUtility.FromJson<LicenseListData>(license);

                // The license file is named by the workbook_id inside the license, not by the
                // sample index, and that id also picks the workbook image.
                System.IO.File.WriteAllText(path + licenseData.workbook_id + ".json", license);

                loadSampleWorkbookImage(licenseData.workbook_id);
            }
        }

        /// <summary>
        /// workbookのbyteファイル保存
        /// </summary>
        /// <param name="workbookId"></param>
        public void loadSampleWorkbookImage(string workbookId)
        {
            // The asset bytes are written as they are, using the workbook id as the file name with
            // no extension; a missing asset writes nothing.
            string savePath = Application.persistentDataPath + "/WorkbookImage/";
            if (!System.IO.Directory.Exists(savePath))
            {
                System.IO.Directory.CreateDirectory(savePath);
            }
            string assetPath = savePath + workbookId;
            var jsonImage = LoadSampleTextAsset("WorkbookImage", workbookId);
            if (jsonImage != null)
            {
                byte[] imageData = jsonImage.bytes;
                System.IO.File.WriteAllBytes(assetPath, imageData);
            }
        }

        /// <summary>
        /// ロード中画像幅セット　
        /// </summary>
        /// <param name="f"></param>
        private void SetLoadingWidth(float f)
        {
            // f is a fraction of a 1480-unit width with the height fixed at 70: f = 0.5 gives 740.
            imageProgress.GetComponent<RectTransform>().sizeDelta = new Vector2(1480 * f, 70);
        }

        private void loadingHomeworksStart()
        {
            string[] queries = { };
            Api.OnSuccess success = OnHomeworksSuccess;
            Api.OnFailure failure = OnHomeworksError;
            Api api = new Api(false);
            api.CallGet(ApiCode.HOMEWORKS, "GET", queries, success, failure, token);
        }

        //ホームワーク成功時の処理
        public void OnHomeworksSuccess(JsonNode node, string responseText = null)
        {
            // The repository is cleared before saving, so the server list replaces the local one;
            // the submitted count is replaced the same way.
            if (node["code"].GetInt() == Codes.SUCCESS)
            {
                var homeworks = new List<Homework>();
                JsonNode homeworkArray = node["data"]["homeworks"];
                foreach (JsonNode homeworkNode in homeworkArray)
                {
                    string json = Json.Serialize(homeworkNode.obj);
                    var homework = JsonUtility.FromJson<Homework>(json);
                    homeworks.Add(homework);
                }
                HomeworkRepository repo = new HomeworkRepository();
                repo.Clear();
                repo.SaveAll(homeworks);

                repo.ClearSubmittedAllNumber();
                int submittedAllNumber = node["data"]["submitted_all_number"].GetInt();
                repo.SaveSubmittedAllNumber(submittedAllNumber);

                homeworks = null;
                loadingFinishDict["homework"]["success"] = true;
            }
            else
            {
                loadingFinishDict["homework"]["failure"] = true;
            }
        }

        //ホームワーク失敗時の処理
        public void OnHomeworksError(string responseText)
        {
            /* 取得失敗したらそのままではなくて、可能なら再試行させたい。ここではまず失敗をプロパティに示しておいて、
               ローディング画面表示側で適切に再試行を促す */
            loadingFinishDict["homework"]["failure"] = true;
        }

        private void ShowHomeworksErrorDialog()
        {
            if (reloadButtonFlg)
            {
                canvasError.GetComponent<CommonDialog>().initialize("更新処理中にエラーが発生しました", "OK", WelcomeScene, null);
            }
            else
            {
                canvasError.GetComponent<CommonDialog>().initialize("宿題の更新に失敗しました\n情報を更新するため、インターネットに接続し、\n更新ボタンを押してください", "OK", WelcomeScene, null);
            }
        }

        //最後に学んだ問題のロード
        private void loadingLastLearnedQuestionsStart()
        {
            string[] queries = { };
            Api.OnSuccess success = OnLastLearnedQuestionsSuccess;
            Api.OnFailure failure = OnLastLearnedQuestionsError;
            Api api = new Api(false);
            api.CallGet(ApiCode.LAST_LEARNED_QUESTIONS, "GET", queries, success, failure, token);
        }

        //最後に学んだ問題の成功
        public void OnLastLearnedQuestionsSuccess(JsonNode node, string responseText = null)
        {
            // The last-learned list replaces the stored one through a clear and then a full save.
            if (node["code"].GetInt() == Codes.SUCCESS)
            {
                var lastLearnedQuestions = new List<LastLearnedQuestion>();
                JsonNode lastLearnedQuestionNodes = node["data"]["last_learned_questions"];
                foreach (JsonNode lastLearnedQuestionNode in lastLearnedQuestionNodes)
                {
                    string json = Json.Serialize(lastLearnedQuestionNode.obj);
                    var lastLearnedQuestion = JsonUtility.FromJson<LastLearnedQuestion>(json);
                    lastLearnedQuestions.Add(lastLearnedQuestion);
                }
                LastLearnedQuestionRepository repo = new LastLearnedQuestionRepository();
                repo.Clear();
                repo.SaveAll(lastLearnedQuestions);
                lastLearnedQuestions = null;
                loadingFinishDict["last_learned_question"]["success"] = true;
            }
            else
            {
                loadingFinishDict["last_learned_question"]["failure"] = true;
            }
        }

        //最後に学んだ問題の失敗
        public void OnLastLearnedQuestionsError(string responseText)
        {
            /* 取得失敗したらそのままではなくて、可能なら再試行させたい。ここではまず失敗をプロパティに示しておいて、
               ローディング画面表示側で適切に再試行を促す */
            loadingFinishDict["last_learned_question"]["failure"] = true;
        }

        private void ShowLastLearnedQuestionsErrorDialog()
        {
            if (reloadButtonFlg)
            {
                canvasError.GetComponent<CommonDialog>().initialize("更新処理中にエラーが発生しました", "OK", WelcomeScene, null);
            }
            else
            {
                canvasError.GetComponent<CommonDialog>().initialize("最後に学習した問題の更新に失敗しました\n情報を更新するため、インターネットに接続し、\n更新ボタンを押してください", "OK", WelcomeScene, null);
            }
        }

        //ベストスコアの取得
        private void loadingBestScoreStart()
        {
            // Same endpoint as loadingAnswerStart, narrowed by best=true.
            string[] queries = { "?best=true" };
            Api.OnSuccess success = OnBestScoreSuccess;
            Api.OnFailure failure = OnBestScoreError;
            Api api = new Api(false);
            api.CallGet(ApiCode.ANSWER_GET, "GET", queries, success, failure, token);
        }

        //ベストスコア取得成功
        public void OnBestScoreSuccess(JsonNode node, string responseText = null)
        {
            if (node["code"].GetInt() == Codes.SUCCESS)
            {
                CacheControl.ClearTargetDir("BestScore");
                var studylogpath = JaltaliaPath.StudyLogPath();
                var bestpath = JaltaliaPath.BestScorePath();
                if (!System.IO.Directory.Exists(studylogpath))
                {
                    System.IO.Directory.CreateDirectory(studylogpath);
                }
                if (!System.IO.Directory.Exists(bestpath))
                {
                    System.IO.Directory.CreateDirectory(bestpath);
                }

                JsonNode latestAnswerNodes = node["data"]["answers"];

                foreach (JsonNode latestAnswerNode in latestAnswerNodes)
                {
                    string question_bundle_id = latestAnswerNode["question_bundle_id"].GetString();
                    string name = latestAnswerNode["file_name"].GetString();
                    string json = Json.Serialize(latestAnswerNode.obj);
                    string studypath = studylogpath + question_bundle_id + "/";
                    if (!System.IO.Directory.Exists(studypath))
                    {
                        System.IO.Directory.CreateDirectory(studypath);
                    }
                    string filepath = studypath + name + ".json";
                    if (!System.IO.File.Exists(filepath))
                    {
                        System.IO.File.WriteAllText(filepath, json);
                    }

                    string bestpath2 = bestpath + question_bundle_id + ".json";
                    if (!System.IO.File.Exists(bestpath2))
                    {
                        System.IO.File.WriteAllText(bestpath2, json);
                    }
                }
                loadingFinishDict["best_score"]["success"] = true;
            }
            else
            {
                loadingFinishDict["best_score"]["failure"] = true;
            }
        }

        //ベストスコア取得失敗
        public void OnBestScoreError(string responseText)
        {
            /* 取得失敗したらそのままではなくて、可能なら再試行させたい。ここではまず失敗をプロパティに示しておいて、
               ローディング画面表示側で適切に再試行を促す */
            loadingFinishDict["best_score"]["failure"] = true;
        }

        private void ShowBestScoreErrorDialog()
        {
            if (reloadButtonFlg)
            {
                canvasError.GetComponent<CommonDialog>().initialize("更新処理中にエラーが発生しました", "OK", WelcomeScene, null);
            }
            else
            {
                canvasError.GetComponent<CommonDialog>().initialize("ベストスコアの更新に失敗しました\n情報を更新するため、インターネットに接続し、\n更新ボタンを押してください", "OK", WelcomeScene, null);
            }
        }

        //解答一覧の取得
        private void loadingAnswerStart()
        {
            string[] queries = { };
            Api.OnSuccess success = OnAnswerSuccess;
            Api.OnFailure failure = OnAnswerError;
            Api api = new Api(false);
            api.CallGet(ApiCode.ANSWER_GET, "GET", queries, success, failure, token);
        }

        //解答一覧の取得、成功時の処理
        public void OnAnswerSuccess(JsonNode node, string responseText = null)
        {
            // The Study folder is cleared first, then every answer is saved as
            // Study/<bundle>/<file_name>.json; a repeated name within one bundle keeps the first
            // answer.
            if (node["code"].GetInt() == Codes.SUCCESS)
            {
                var file_name = "";
                var question_bundle_id = "";
                string path = "";
                var jsonPath = ""; //ファイル名combine

                CacheControl.ClearTargetDir("Study");
                string studypath = Application.persistentDataPath + "/Study/";
                if (!System.IO.Directory.Exists(studypath))
                {
                    System.IO.Directory.CreateDirectory(studypath);
                }
                JsonNode answerArray = node["data"]["answers"];

                foreach (JsonNode answerNode in answerArray)
                {
                    file_name = answerNode["file_name"].GetString();
                    question_bundle_id = answerNode["question_bundle_id"].GetString();
                    path = studypath + question_bundle_id + "/";

                    if (!System.IO.Directory.Exists(path))
                    {
                        System.IO.Directory.CreateDirectory(path);
                    }

                    // jsonファイル保存
                    string json = Json.Serialize(answerNode.obj);
                    jsonPath = path + file_name + ".json";

                    if (!System.IO.File.Exists(jsonPath))
                    {
                        System.IO.File.WriteAllText(jsonPath, json);
                    }
                }
                loadingFinishDict["answer"]["success"] = true;
            }
            else
            {
                loadingFinishDict["answer"]["failure"] = true;
            }
        }

        //解答一覧取得失敗
        public void OnAnswerError(string responseText)
        {
            /* 取得失敗したらそのままではなくて、可能なら再試行させたい。ここではまず失敗をプロパティに示しておいて、
               ローディング画面表示側で適切に再試行を促す */
            loadingFinishDict["answer"]["failure"] = true;
        }

        private void ShowAnswerErrorDialog()
        {
            if (reloadButtonFlg)
            {
                canvasError.GetComponent<CommonDialog>().initialize("更新処理中にエラーが発生しました", "OK", WelcomeScene, null);
            }
            else
            {
                canvasError.GetComponent<CommonDialog>().initialize("解答履歴の更新に失敗しました\n情報を更新するため、インターネットに接続し、\n更新ボタンを押してください", "OK", WelcomeScene, null);
            }
        }

        /// <summary>
        /// Set to 1 by OnGroupSuccess when an applying group is found and written to PlayerPrefs by
        /// WelcomeScene; otherwise it stays 0.
        /// </summary>
        private int isBelongingToGroup;
        /**  所属グループの取得 **/

        public void loadingGroupStart()
        {
            string[] queries = { };
            Api.OnSuccess success = OnGroupSuccess;
            Api.OnFailure failure = OnGroupError;
            Api api = new Api(false);
            api.CallGet(ApiCode.GROUPS, "GET", queries, success, failure, token);
        }

        /// <summary>
        /// Deletes every group file first, so groups the user left disappear, then writes each
        /// group under its id. The first group with applying equal to 1 updates the saved user's
        /// school from its organization_name and sets isBelongingToGroup.
        /// </summary>
        public void OnGroupSuccess(JsonNode node, string responseText = null)
        {
            if (node["code"].GetInt() == Codes.SUCCESS)
            {
                string readpath = Application.persistentDataPath + "/Groups/";
                if (!System.IO.Directory.Exists(readpath))
                {
                    System.IO.Directory.CreateDirectory(readpath);
                }
                foreach (string fileName in System.IO.Directory.GetFiles(readpath, "*.json", System.IO.SearchOption.AllDirectories))
                {
                    System.IO.File.Delete(fileName);
                }

                bool first = true;
                JsonNode groupNodes = node["data"];
                foreach (JsonNode groupNode in groupNodes)
                {
                    if (groupNode["applying"].GetInt() == 1 & first)
                    {
                        //ユーザー情報を一度ロードし直し、そこから校舎名を格納、保存する
                        User userdata = new User();
                        userdata.load();
                        userdata.school = groupNode["organization_name"].GetString();
                        userdata.save();
                        isBelongingToGroup = 1;
                        first = false;
                    }
                    string group_id = groupNode["id"].GetString();
                    string json = Json.Serialize(groupNode.obj);
                    System.IO.File.WriteAllText(readpath + group_id + ".json", json);
                }
                loadingFinishDict["group"]["success"] = true;
            }
            else
            {
                loadingFinishDict["group"]["failure"] = true;
            }
        }

        public void OnGroupError(string responseText)
        {
            /* 取得失敗したらそのままではなくて、可能なら再試行させたい。ここではまず失敗をプロパティに示しておいて、
               ローディング画面表示側で適切に再試行を促す */
            loadingFinishDict["group"]["failure"] = true;
        }

        private void ShowGroupErrorDialog()
        {
            if (reloadButtonFlg)
            {
                canvasError.GetComponent<CommonDialog>().initialize("更新処理中にエラーが発生しました", "OK", WelcomeScene, null);
            }
            else
            {
                canvasError.GetComponent<CommonDialog>().initialize("所属グループの更新に失敗しました\n情報を更新するため、インターネットに接続し、\n更新ボタンを押してください", "OK", WelcomeScene, null);
            }
        }

        //利用ライセンスのロード
        public void loadingLicenseStart()
        {
            string[] queries = { };
            Api.OnSuccess success = OnLicenseSuccess;
            Api.OnFailure failure = OnLicenseError;
            Api api = new Api(false);
            api.CallGet(ApiCode.GET_LICENSE, "GET", queries, success, failure, token);
        }

        //success時の処理
        public void OnLicenseSuccess(JsonNode node, string responseText = null)
        {
            // Replaces every license file and starts one image download per license entry; the
            // image job's counters depend on the entries counted here.
            if (node["code"].GetInt() == Codes.SUCCESS)
            {
                string licenseFolderPath = Application.persistentDataPath + "/Licenses/";
                if (!System.IO.Directory.Exists(licenseFolderPath))
                {
                    System.IO.Directory.CreateDirectory(licenseFolderPath);
                }
                foreach (string licenseFilePath in
                         System.IO.Directory.GetFiles(licenseFolderPath, "*.json", System.IO.SearchOption.AllDirectories))
                {
                    System.IO.File.Delete(licenseFilePath);
                }

                loadingWorkbookImagStart();

                // WorkbookImageNumber grows by one per license entry, so two licenses for the same
                // workbook mean two downloads of its image, and both must complete.
                foreach (JsonNode licenseNode in node["data"])
                {
                    WorkbookImageNumber++;
                }
                List<string> workbookImages = new List<string>();
                Dictionary<string, string> workbookImageUrls = new Dictionary<string, string>();
                JsonNode licenseNodes = node["data"];
                foreach (JsonNode licenseNode in licenseNodes)
                {
                    string workbook_id = licenseNode["workbook_id"].GetString();
                    string package_id = licenseNode["package_id"].GetString();
                    string user_license_id = licenseNode["user_license_id"].GetString();
                    string json = Json.Serialize(licenseNode.obj);
                    string file_name = "";

                    // Example: workbook W, package P and an empty user_license_id give
                    // W-P-organization.json; user license U gives W-P-U.json.
                    if (string.IsNullOrEmpty(user_license_id))
                    {
                        file_name = licenseFolderPath + workbook_id + "-"
                                                                     + package_id + "-organization" + ".json";
                    }
                    else
                    {
                        file_name = licenseFolderPath + workbook_id + "-"
                                                                     + package_id + "-" + user_license_id + ".json";
                    }

                    System.IO.File.WriteAllText(file_name, json);
                    string id = licenseNode["workbook_id"].GetString();
                    string uri = licenseNode["workbook_image_url"].GetString();
                    workbookImages.Add(id);
                    // Only the first URL seen for a workbook id is kept, so later licenses for
                    // that id download the same URL.
                    if (!workbookImageUrls.ContainsKey(id))
                    {
                        workbookImageUrls.Add(id, uri);
                    }
                }

                loadingWorkbookImages = workbookImages.ToArray();
                loadingWorkbookImageUrls = workbookImageUrls;

                // With no license entries no download starts, so the image job is marked done at
                // once.
                if (WorkbookImageNumber > 0)
                {
                    for (int i = 0; i < WorkbookImageNumber; i++)
                    {
                        GetWorkbookImage(i);
                    }
                }
                else
                {
                    loadingFinishDict["workbook_image"]["success"] = true;
                }

                licenseNodes = null;
                loadingFinishDict["license"]["success"] = true;
            }
            else
            {
                // Both entries fail together: without the license list no image request is made,
                // so workbook_image could never finish on its own.
                loadingFinishDict["license"]["failure"] = true;
                loadingFinishDict["workbook_image"]["failure"] = true;
            }
        }

        //failure時の処理
        public void OnLicenseError(string responseText)
        {
            /* 取得失敗したらそのままではなくて、可能なら再試行させたい。ここではまず失敗をプロパティに示しておいて、
               ローディング画面表示側で適切に再試行を促す */
            loadingFinishDict["license"]["failure"] = true;
            loadingFinishDict["workbook_image"]["failure"] = true;
        }

        private void ShowLicenseErrorDialog()
        {
            if (reloadButtonFlg)
            {
                canvasError.GetComponent<CommonDialog>().initialize("更新処理中にエラーが発生しました", "OK", WelcomeScene, null);
            }
            else
            {
                canvasError.GetComponent<CommonDialog>().initialize("利用ライセンスの更新に失敗しました\n情報を更新するため、インターネットに接続し、\n更新ボタンを押してください", "OK", WelcomeScene, null);
            }
        }

        /// <summary>
        /// 教材画像の保存先ディレクトリを作る
        /// </summary>
        private void loadingWorkbookImagStart()
        {
            //保存用フォルダを作る
            string workbookImageFolderPath = JaltaliaPath.WorkbookImagePath();
            if (!System.IO.Directory.Exists(workbookImageFolderPath))
            {
                System.IO.Directory.CreateDirectory(workbookImageFolderPath);
            }
        }

        /// <summary>
        /// A null URL counts as finished without a download, through the same counter WinSaveImage
        /// uses.
        /// </summary>
        public void GetWorkbookImage(int n)
        {
            string workBookImage = loadingWorkbookImages[n];
            string workbookImageUrl = loadingWorkbookImageUrls[workBookImage];
            if (workbookImageUrl != null)
            {
                Api.ImageDLSuccess success = WinSaveImage;
                Api.ImageDLFailure failure = WinImageDownloadFailed;
                Api api = new Api(false);
                api.CallImageDownload(workbookImageUrl, workBookImage, success, failure);
            }
            else
            {
                loadingWorkbookImagePackComplete++;
                if (loadingWorkbookImagePackComplete == WorkbookImageNumber)
                {
                    loadingFinishDict["workbook_image"]["success"] = true;
                }
            }
        }

        public void WinImageDownloadFailed(int statusCode, string res)
        {
            /* 取得失敗したらそのままではなくて、可能なら再試行させたい。ここではまず失敗をプロパティに示しておいて、
               ローディング画面表示側で適切に再試行を促す */
            loadingFinishDict["workbook_image"]["failure"] = true;
        }

        private void ShowWinImageDownloadFailedDialog()
        {
            if (canvasError == null)
            {
                // Finds the dialog canvas by name when the field has been cleared.
                canvasError = GameObject.Find("Canvas_CommonDialog");
            }
            canvasError.GetComponent<CommonDialog>().initialize("画像データの読み込みに失敗しました。\nインターネットに接続してください。", "OK", WelcomeScene, null);
        }

        private void WinSaveImage(System.IO.Stream stream, string uri, string id)
        {
            // A null id returns without touching the counter or the entries.
            if (id != null)
            {
                var path = JaltaliaPath.WorkbookImagePath() + id;
                // When the URL ends in .dat, the last four characters of the path are dropped and
                // .dat is appended; for id W12345 that gives W1.dat.
                if (uri.Substring(uri.Length - 4, 4) == ".dat")
                {
                    path = path.Substring(0, path.Length - 4) + ".dat";
                }

                try
                {
                    // The whole stream is copied into memory and written in one call; any
                    // exception there sets the failure entry instead of propagating.
                    System.IO.MemoryStream memoryStram = new System.IO.MemoryStream();
                    stream.CopyTo(memoryStram);
                    var fileByteArray = memoryStram.ToArray();
                    System.IO.File.WriteAllBytes(path, fileByteArray);
                    stream = null;
                    uri = null;
                    loadingWorkbookImagePackComplete++;
                    if (loadingWorkbookImagePackComplete == WorkbookImageNumber)
                    {
                        loadingFinishDict["workbook_image"]["success"] = true;
                    }
                }
                catch
                {
                    loadingFinishDict["workbook_image"]["failure"] = true;
                }
            }
        }

        /// <summary>
        /// One step of the bar per successful job; 16 steps make a full bar.
        /// </summary>
        private const float PROGRESS_ADD = 0.0625f; // 1/16
        /// <summary>
        /// True when the failed sheet send got a server reply; ShowSendSheetErrorDialog then
        /// deletes the unsent file.
        /// </summary>
        private bool sheetSendHasResponse;
        /// <summary>
        /// True when the failed answer send got a server reply; ShowSendAnswerErrorDialog then
        /// deletes the current answer file.
        /// </summary>
        private bool answerSendHasResponse;

        /// <summary>
        /// Adds one five-part tuple per term in the block, for base and original-question blocks
        /// alike; the HashSet ignores repeats.
        /// </summary>
        private void AddTermsSet(string workbook_id, Block block)
        {
            foreach (Chapter chapter in block.chapters)
            {
                foreach (Section section in chapter.sections)
                {
                    foreach (Term term in section.terms)
                    {
                        TermsSet.Add((workbook_id, block.block_id, chapter.chapter_id,
                                section.section_id, term.term_id));
                    }
                }
            }
        }

        private void RemoveInvalidData()
        {
        }
        
        public static bool TermExists(string workbook_id, string block_id, string chapter_id, string section_id, string term_id)
        {
            // Tuple equality compares each id with ordinal string equality, so the match is exact
            // and case-sensitive against the terms gathered by this run's workbook loading.
            return TermsSet.Contains((workbook_id, block_id, chapter_id, section_id, term_id));
        }

        #region DrillPlanet処理

        /// 個別処理の完了を管理
        private Dictionary<string, Dictionary<string, bool>> loadingFinishDict = new Dictionary<string, Dictionary<string, bool>>
        {
            { "workbook", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
            { "original", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
            { "evaluation_axes", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
            { "publish", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
            { "sheet_send", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
            { "sheet", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
            { "answer_send", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
            { "message_send", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
            { "message", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
            { "annouce", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
            { "homework", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
            { "last_learned_question", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
            { "best_score", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
            { "answer", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
            { "group", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
            { "license", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
            { "workbook_image", new Dictionary<string, bool> { { "success", false }, { "failure", false } } },
        };
        #endregion

        // 教材画像
        public string[] loadingWorkbookImages;
        /// <summary>
        /// Workbook id mapped to the first image URL found among its licenses.
        /// </summary>
        public Dictionary<string, string> loadingWorkbookImageUrls;
        /// <summary>
        /// Finished image downloads, including null-URL entries; the job succeeds when it equals
        /// WorkbookImageNumber.
        /// </summary>
        public int loadingWorkbookImagePackComplete;
        /// <summary>
        /// Number of license entries counted by OnLicenseSuccess; reset only by
        /// ResetLoadingProperties.
        /// </summary>
        public int WorkbookImageNumber;

        // デバッグ用
        private const string debugCanvasPrefabPath = "Prefabs/DevMenu/DebugCanvas";
        public static bool isCreateDebugCanvas;
    }
}
