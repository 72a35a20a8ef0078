using Cysharp.Threading.Tasks;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Jaltalia.Log
{
    /// <summary>
    /// DebugLogを受け取りそれをサーバに送信するクラス
    /// </summary>
    public class Logger : MonoBehaviour
    {
        private static Logger _instance;

        private string filePath;
        private StudySceneData studySceneData;

        private BlockingCollection<string> logQueue = new BlockingCollection<string>(new ConcurrentQueue<string>());
        private string userId = null;
        private LogWrapper previousLog;


        public static Logger Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = (Logger)FindObjectOfType(typeof(Logger));
                    if (_instance == null) Warning(typeof(Logger) + "is nothing");
                }
                return _instance;
            }
        }

        public static void Debug(System.Object message)
        {
#if DEBUG
            // APPロゴに含めてしまうとMessageにスペルが入るため
            var sw = new System.Diagnostics.StackTrace();
            var callerName = sw.GetFrame(1).GetMethod().DeclaringType.Name;    // 1つ上の呼び出し元のクラス
            if (sw.GetFrame(1).GetMethod().Name == ".ctor")                    // constructor
                callerName = sw.GetFrame(2).GetMethod().DeclaringType.Name;

            UnityEngine.Debug.Log($"<color=green>{callerName}</color> {message}");
#endif
        }

        public static void Warning(System.Object message)
        {
#if DEBUG
            // APPロゴに含めてしまうとMessageにスペルが入るため
            var sw = new System.Diagnostics.StackTrace();
            var callerName = sw.GetFrame(1).GetMethod().DeclaringType.Name;    // 1つ上の呼び出し元のクラス
            if (sw.GetFrame(1).GetMethod().Name == ".ctor")                    // constructor
                callerName = sw.GetFrame(2).GetMethod().DeclaringType.Name;

            UnityEngine.Debug.LogWarning($"<color=green>{callerName}</color> {message}");
#endif
        }

        public static void Error(System.Object message)
        {
#if DEBUG
            // APPロゴに含めてしまうとMessageにスペルが入るため
            var sw = new System.Diagnostics.StackTrace();
            var callerName = sw.GetFrame(1).GetMethod().DeclaringType.Name;    // 1つ上の呼び出し元のクラス
            if (sw.GetFrame(1).GetMethod().Name == ".ctor")                    // constructor
                callerName = sw.GetFrame(2).GetMethod().DeclaringType.Name;

            UnityEngine.Debug.LogError($"<color=red>{callerName}</color> {message}");
#endif
        }

        public static void Exception(System.Exception exception, UnityEngine.Object context = null)
        {
#if DEBUG
            UnityEngine.Debug.LogException(exception, context);
#endif
        }

        void Awake()
        {
            if (GameObject.FindGameObjectsWithTag("Logger").Length > 1)
                Destroy(gameObject);

            DontDestroyOnLoad(gameObject);
        }

        void OnEnable()
        {
            Application.logMessageReceivedThreaded += HandleLog;
        }

        void OnDisable()
        {
            Application.logMessageReceivedThreaded -= HandleLog;
        }

        void Start()
        {
            filePath = Path.Combine(Application.persistentDataPath, "log.txt");
            studySceneData = FindObjectOfType<StudySceneData>();
            WriteLogLoop(this.GetCancellationTokenOnDestroy()).Forget();
        }

        /// <summary>
        /// Application.logMessageReceivedThreadedをhookしてLogを受け取る。
        /// ただしマルチスレッドで呼ばれる可能性があるため排他制御を行う
        /// </summary>
        /// <param name="logString"></param>
        /// <param name="stackTrace"></param>
        /// <param name="type"></param>
        private async void HandleLog(string logString, string stackTrace, LogType type)
        {
            if (type != LogType.Error && type != LogType.Exception) return;

            await UniTask.SwitchToMainThread();
            if (studySceneData == null) studySceneData = FindObjectOfType<StudySceneData>();
            // 学習データのないシーン（ログイン画面など）ではシーン名のみ
            var sceneInfo = studySceneData == null ? new SceneInfo(SceneManager.GetActiveScene().name) : new SceneInfo(
                SceneManager.GetActiveScene().name,
                studySceneData.workbook_id,
                studySceneData.workbook_name,
                studySceneData.block_id,
                studySceneData.block_name,
                studySceneData.chapter_id,
                studySceneData.chapter_name,
                studySceneData.section_id,
                studySceneData.section_name,
                studySceneData.term_id,
                studySceneData.term_name
            );
            var logData = new LogWrapper(new ErrorLog(logString, stackTrace, type, sceneInfo));

            // 連続のログ送信を防ぐ
            if (previousLog != null && previousLog.data.message == logData.data.message) return;

            SendRequest(logData).Forget();
            previousLog = logData;
        }

        private async UniTaskVoid SendRequest(LogWrapper logData)
        {
            try
            {
                using (var client = new HttpClient(new HttpClientHandler
                {
                    Proxy = WebRequest.GetSystemWebProxy()
                }))
                {
                    var content = new StringContent(logData.ToJson(), Encoding.UTF8, "application/json");
                    await client.PostAsync(Setting.LOG_URL, content);
                    return;
                }
            }
            catch (Exception)
            {
                logQueue.Add(logData.data.ToJson());
            }
        }

        private async UniTaskVoid WriteLogLoop(CancellationToken cancellationToken)
        {
            StreamWriter writer = null;
            try
            {
                var parent = new FileInfo(filePath).Directory;
                if (!parent.Exists)
                    parent.Create();
                writer = new StreamWriter(filePath, true, Encoding.UTF8) { AutoFlush = true };
                while (true)
                {
                    if (cancellationToken.IsCancellationRequested) break;
                    await UniTask.SwitchToThreadPool();

                    var log = logQueue.Take(cancellationToken);
                    await writer.WriteLineAsync(log);
                }
            }
            finally
            {
                if (writer != null)
                {
                    await writer.FlushAsync();
                    writer.Close();
                    writer.Dispose();
                }
            }
        }
    }
}
