/*
 * Holds one error report as public fields so JsonUtility can write it as JSON. The constructor
 * takes the message, stack trace, log type and scene from the caller. It adds the stored uuid from
 * PlayerPrefs, the running platform and two flags read from Setting. ToJson then serializes the
 * whole object, nested SceneInfo included.
 */
using System;
using UnityEngine;

namespace Jaltalia.Log
{
    /// <summary>
    /// DB定義書をもとにエラーログtimestamps
    /// </summary>
    [Serializable]
    public class ErrorLog
    {
        /// <summary>
        /// Stamped from the local clock when the object is built, to the millisecond.
        /// </summary>
        public string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        public string env = "production";
        public string type;
        public string userId;
        public SceneInfo scene;
        public string platform;
        public bool isWebGLMobile;
        public bool isCbtTower;
        public string message;
        public string stacktrace;

        public ErrorLog(string message, string stacktrace, LogType type, SceneInfo scene)
        {
            this.type = type.ToString();

            // start2 login組はuuidがPlayerPrefab内に保存される
            userId = PlayerPrefs.GetString("uuid") ?? "NULL";

            this.message = message;
            this.stacktrace = stacktrace;
            this.scene = scene;

            // Mac, WebGL, WindowsEditor, Android
            platform = Application.platform.ToString();
            isWebGLMobile = Setting.WEBGL_MOBILE_PLATFORM;
            // isCbtTower mirrors the Drametia setting.
            isCbtTower = Setting.IsDrametia();
        }

        public string ToJson()
        {
            return JsonUtility.ToJson(this);
        }
    }
}
