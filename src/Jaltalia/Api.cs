using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace Jaltalia
{
    /// <summary>
    /// Client of the student API. Each request runs as a coroutine on a runner object that outlives
    /// scene loads. A reply that arrives with HTTP 200 and a JSON body goes to the success callback,
    /// whatever its "code"; the failure callback gets null when no reply came and the body otherwise.
    /// </summary>
    public class Api
    {
        /// <param name="resText">the caller's last argument of Call/CallGet, or the body when none was given</param>
        public delegate void OnSuccess(JsonNode node, string resText);
        /// <param name="resText">null: no reply (offline); otherwise the body of the reply</param>
        public delegate void OnFailure(string resText);
        public delegate void ImageDLSuccess(Stream stream, string uri, string id);
        public delegate void ImageDLFailure(int statusCode, string res);

        // 接続先（末尾は"/"）
        public static string api_server = Setting.API_URL_BASE;
        // 暗号化画像(.dat)の読み込みを許可する
        public static bool drm = false;
        // cf.jsonの最新バージョン（null：不明）
        public static string latestVersion;
        // 通信待ちの表示を出すか
        public static bool dispCircle = false;

        private static readonly Dictionary<ApiCode, string> PATHS = new Dictionary<ApiCode, string>
        {
            { ApiCode.USER, "user" },
            { ApiCode.USER_LOGIN, "user/login" },
            { ApiCode.USER_WITHDRAW, "user/withdraw" },
            { ApiCode.WORKBOOKS, "workbooks/" },
            { ApiCode.USER_WORKBOOK_ORIGINAL, "user/workbooks/" },
            { ApiCode.USER_WORKBOOK_PUBLISH, "user/workbook_publish/" },
            { ApiCode.WORKBOOK_EVALUATION_AXES, "workbook_evaluation_axes" },
            { ApiCode.SHEETS, "sheets" },
            { ApiCode.SHEETS_SEND, "sheets" },
            { ApiCode.ANSWER, "answers" },
            { ApiCode.ANSWER_GET, "answers" },
            { ApiCode.MESSAGE_SEND, "messages" },
            { ApiCode.MESSAGE_LIST, "messages" },
            { ApiCode.ANNOUNCE_LIST, "announces" },
            { ApiCode.HOMEWORKS, "homeworks" },
            { ApiCode.LAST_LEARNED_QUESTIONS, "last_learned_questions" },
            { ApiCode.GROUPS, "groups" },
            { ApiCode.GET_LICENSE, "licenses" },
            { ApiCode.REGIST_LICENSE, "licenses/regist" },
            { ApiCode.RELEASE_LICENSE, "licenses/release" },
            { ApiCode.REGIST_SETGROUP_CONFIRM, "regist/setgroup/confirm" },
            { ApiCode.REGIST_SETGROUP_EXECUTE, "regist/setgroup/execute" },
            { ApiCode.REGIST_SETGROUP_CANCEL, "regist/setgroup/cancel" },
            { ApiCode.REGIST_EXECUTE, "regist/execute" },
            { ApiCode.REGIST_EXTERNAL_USER, "regist/external_user" },
            { ApiCode.SETTING_CHANGE_NAME, "setting/change_name" },
            { ApiCode.SETTING_CHANGE_PASSWORD, "setting/change_password" },
            { ApiCode.MEDIA, "media" },
            { ApiCode.BOOKMARKS_SEND, "bookmarks" },
            { ApiCode.BOOKMARKS_DELETE, "bookmarks/delete" },
            { ApiCode.MAP_MASTER_MEDIA_POPUP, "map_master/media/popup" },
            { ApiCode.MAP_MASTER_MEDIA_FROM_TYPE, "map_master/media" },
            { ApiCode.MAP_MASTER_MEDIA_SUGOROKU, "map_master/media/sugoroku" },
            { ApiCode.MAP_MASTER_MAP_NUMBERS, "map_master/map_numbers" },
        };

        private class Runner : MonoBehaviour { }
        private static Runner runner;
        private static GameObject waitCircle;

        private readonly bool circle;

        /// <param name="circle">show the wait circle while the request runs</param>
        public Api(bool circle = true)
        {
            this.circle = circle;
        }

        // 本番
        public static void SwitchToApiServer()
        {
            api_server = Setting.API_URL_BASE;
        }

        /// <summary>
        /// Sends body as JSON.
        /// </summary>
        public void Call(ApiCode code, string method, string body, OnSuccess success, OnFailure failure, AccessToken token = null, string param = null)
        {
            Run(Send(api_server + PATHS[code], method, body, success, failure, token, param));
        }

        /// <summary>
        /// The queries are appended to the endpoint's URL as given ("/id", "?a=1", "&b=2").
        /// </summary>
        public void CallGet(ApiCode code, string method, string[] queries, OnSuccess success, OnFailure failure, AccessToken token = null, string param = null)
        {
            Run(Send(api_server + PATHS[code] + string.Concat(queries), method, null, success, failure, token, param));
        }

        /// <summary>
        /// GET of an absolute URL, without a token.
        /// </summary>
        public void CallWapi(string url, OnSuccess success, OnFailure failure)
        {
            Run(Send(url, "GET", null, success, failure, null, null));
        }

        public void CallImageDownload(string url, string id, ImageDLSuccess success, ImageDLFailure failure)
        {
            Run(Download(url, id, success, failure));
        }

        private IEnumerator Send(string url, string method, string body, OnSuccess success, OnFailure failure, AccessToken token, string param)
        {
            UploadHandler upload = body == null ? null : new UploadHandlerRaw(Encoding.UTF8.GetBytes(body));
            using (var request = new UnityWebRequest(url, method, new DownloadHandlerBuffer(), upload))
            {
                request.SetRequestHeader("Content-Type", "application/json");
                if (token != null && token.access_token != null)
                {
                    request.SetRequestHeader("Authorization", "Bearer " + token.access_token);
                }
                BeginWait();
                yield return request.SendWebRequest();
                EndWait();

                if (request.isNetworkError)
                {
                    failure?.Invoke(null);
                    yield break;
                }
                string text = request.downloadHandler.text ?? "";
                JsonNode node = JsonNode.Parse(text);
                // An error status, or a body that is not JSON, counts as a failed reply.
                if (request.isHttpError || node.obj == null)
                {
                    failure?.Invoke(text);
                }
                else
                {
                    success?.Invoke(node, param ?? text);
                }
            }
        }

        private IEnumerator Download(string url, string id, ImageDLSuccess success, ImageDLFailure failure)
        {
            using (var request = UnityWebRequest.Get(url))
            {
                BeginWait();
                yield return request.SendWebRequest();
                EndWait();

                if (request.isNetworkError || request.isHttpError)
                {
                    failure?.Invoke((int)request.responseCode, request.isNetworkError ? null : request.downloadHandler.text);
                }
                else
                {
                    success?.Invoke(new MemoryStream(request.downloadHandler.data), url, id);
                }
            }
        }

        private static void Run(IEnumerator routine)
        {
            if (runner == null)
            {
                var go = new GameObject("Api");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<Runner>();
            }
            runner.StartCoroutine(routine);
        }

        private void BeginWait()
        {
            if (circle)
            {
                dispCircle = true;
                DispWaitCircle();
            }
        }

        private void EndWait()
        {
            if (circle)
            {
                EraseWaitCircle();
            }
        }

        /// <summary>
        /// Shows the scene's wait object when dispCircle is set: "CanvasWaitCircle" (study scene) is
        /// activated, the canvas of "Canvas_Wait" (welcome scene) is enabled.
        /// </summary>
        public static void DispWaitCircle()
        {
            if (dispCircle)
            {
                ShowWaitCircle(true);
            }
        }

        public static void EraseWaitCircle()
        {
            dispCircle = false;
            ShowWaitCircle(false);
        }

        private static void ShowWaitCircle(bool show)
        {
            // GameObject.Find sees active objects only, so the object is kept once found.
            if (waitCircle == null)
            {
                waitCircle = GameObject.Find("CanvasWaitCircle");
            }
            if (waitCircle == null)
            {
                waitCircle = GameObject.Find("Canvas_Wait");
            }
            if (waitCircle == null)
            {
                return;
            }
            // Canvas_Wait stays active, because other scripts look it up by name.
            if (waitCircle.name == "Canvas_Wait")
            {
                waitCircle.GetComponent<Canvas>().enabled = show;
            }
            else
            {
                waitCircle.SetActive(show);
            }
        }

        /// <summary>
        /// True when latest is a newer dotted version than current ("4.0.10" is newer than "4.0.9").
        /// </summary>
        public static bool versionCompare(string current, string latest)
        {
            string[] c = current.Split('.');
            string[] l = latest.Split('.');
            for (int i = 0; i < Math.Max(c.Length, l.Length); i++)
            {
                int a = i < c.Length ? int.Parse(c[i]) : 0;
                int b = i < l.Length ? int.Parse(l[i]) : 0;
                if (a != b)
                {
                    return b > a;
                }
            }
            return false;
        }

        public static bool IsInternetConnected()
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }
    }
}
