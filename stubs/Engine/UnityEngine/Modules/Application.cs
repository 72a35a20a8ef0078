// Stands in for UnityEngine.Application, Debug, Screen, GUI and their enums (LogType, RuntimePlatform, NetworkReachability).
using System;
using System.Collections.Generic;
using System.IO;
namespace UnityEngine
{
    /// <summary>
    /// Gives fixed platform and network answers, logs to the console and records opened URLs,
    /// raising the log event for each Debug call.
    /// </summary>
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum RuntimePlatform { WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceivedThreaded;
        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);

        static string persistent;
        // Host/tests set it; the default is a folder under the temp directory. PlayerPrefs reloads when it changes.
        public static string persistentDataPath
        {
            get { if (persistent == null) persistentDataPath = Path.Combine(Path.GetTempPath(), "Jaltalia", "persistent"); return persistent; }
            set { Directory.CreateDirectory(value); persistent = value; PlayerPrefs.Reload(); }
        }
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string absoluteURL { get; set; } = "http://127.0.0.1/index.html"; // set: the page the app was opened at
        /// <summary>
        /// Fixed, unlike Unity, which reports the real platform.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.WebGLPlayer;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        public static readonly List<string> OpenedUrls = new List<string>();
        /// <summary>
        /// Only records and prints the URL; Unity opens it.
        /// </summary>
        public static void OpenURL(string url)
        {
            lock (OpenedUrls) OpenedUrls.Add(url);
            Console.Out.WriteLine("OpenURL: " + url);
        }
    }

    public static class Debug
    {
        static void Write(LogType type, string msg, string trace)
        {
            Console.Error.WriteLine(type == LogType.Log ? msg : type + ": " + msg);
            Application.RaiseLog(msg, trace ?? "", type);
        }
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null", null);
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null", null);
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null", Environment.StackTrace);
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context) =>
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
    }

    // A fixed 1920x1080 screen (RectTransform sizes roots with it).
    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class GUI
    {
        public static bool enabled { get; set; } = true;
    }
}
