/*
 * Fetches new notices from the server, stores each one as a JSON file in the message folder, then
 * moves to the welcome scene. The object survives scene loads. When it starts in the welcome scene
 * it fetches again every SPAN seconds, but only while a login token is stored. A since mark in
 * PlayerPrefs limits each fetch to notices after the previous request; the mark is advanced before
 * the request and put back if the request does not succeed. The isSceneMove flag lets a timed
 * fetch skip the scene move that the first fetch makes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;
using System.IO;
using UnityEngine.SceneManagement;
using MiniJSON;


namespace Jaltalia
{
    public class MessageGetMinutes : MonoBehaviour
    {
        //無いとは思うが、アプローチ画面スイッチの有効化
        bool isSceneMove = true;

        /// <summary>
        /// Seconds between timed fetches: 300 is five minutes.
        /// </summary>
        const float SPAN = 300;

        // The since mark held before the latest request, put back if that request does not succeed.
        string prevSince;

        void Start()
        {
            DontDestroyOnLoad(this.gameObject);
            GetMessage();

            //ウェルカム画面の時だけ定時起動の機能を有効にする
            if (SceneManager.GetActiveScene().name == "WelcomeScene")
            {
                StartCoroutine("IntervalProc");
            }
        }

        IEnumerator IntervalProc()
        {
            while (true)
            {
                yield return new WaitForSeconds(SPAN);
                // Cleared so that the ToWelcomeSceneMove call at the end of this fetch skips the
                // scene load and sets the flag back. Without a token the flag stays cleared until
                // a later fetch finishes.
                isSceneMove = false;

                //ログインしている時だけ、定時起動をする
                if (PlayerPrefs.HasKey("token"))
                {
                    GetMessage();
                }
            }
        }

        public void GetMessage()
        {
            // サンプルダウンロードチェック
            const string SAMPLE_DOWNLOAD_FLG = "sampleDownloadFlg";
            // With the sample flag set, no request is made and the since mark is left untouched;
            // control goes straight to the scene move.
            if (PlayerPrefs.GetInt(SAMPLE_DOWNLOAD_FLG, 0) == 1)
            {
                ToWelcomeSceneMove();
                return;
            }

            string[] parameter;

            //前回取得したお知らせの日時以降のお知らせを取得する
            if (PlayerPrefs.HasKey("since"))
            {
                parameter = new string[1];
                string strSince = PlayerPrefs.GetString("since");
                parameter[0] = "?since=" + UnityEngine.Networking.UnityWebRequest.EscapeURL(strSince);
            }
            else
            {
                parameter = new string[0];
            }

            //ここでPlaerPeafsの値を更新しないと、レスポンスが帰ってくるまで　
            //【since日付～レスポンス受信時】がお知らせの取得範囲になってしまうのでここではDateTime.Nowでセットしておく
            //ただしformatはGMTにする
            prevSince = PlayerPrefs.HasKey("since") ? PlayerPrefs.GetString("since") : null;
            // The mark is written in UTC with a literal Z, and this same text is sent, escaped, as
            // the since query value on the next fetch.
            PlayerPrefs.SetString("since", System.DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"));

            AccessToken token = new AccessToken();
            token.load();

            Api api = new Api(true);
            api.CallGet(ApiCode.MESSAGE_LIST, "GET", parameter, 
                new Api.OnSuccess(LoadMessageSuccess), new Api.OnFailure(LoadMessageFail), token);

        }

        public void LoadMessageSuccess(JsonNode node, string responseText = null)
        {
            if (node["code"].GetInt() == Codes.SUCCESS)
            {
                string dir_path = JaltaliaPath.MessagePath();

                //フォルダが無ければ作る
                if (Directory.Exists(dir_path) == false)
                {
                    Directory.CreateDirectory(dir_path);
                }

                // A message whose id already has a file is not rewritten, so a later copy of the
                // same id from the server leaves the stored file unchanged.
                foreach (JsonNode record in node["data"]["messages"])
                {
                    //ファイル名
                    string file_name = record["id"].GetString();

                    //保存するデータ
                    string save_data = Json.Serialize(record.obj);

                    //フルパス
                    string file_path = dir_path + file_name + ".json";

                    //ファイルが無ければ作る
                    if (File.Exists(file_path) == false)
                    {
                        File.WriteAllText(file_path, save_data);
                    }
                }

            }
            else
            {
                // A reply with a non-success code is treated like a failure: the mark goes back,
                // so the next fetch asks again from the earlier time.
                RestoreSince(prevSince);
            }

            ToWelcomeSceneMove();
        }

        public void LoadMessageFail(string responseText) { RestoreSince(prevSince); ToWelcomeSceneMove(); }

        // Puts back the since mark held before a request that did not succeed (null: there was none).
        public static void RestoreSince(string prevSince)
        {
            if (prevSince != null)
            {
                PlayerPrefs.SetString("since", prevSince);
            }
            else
            {
                PlayerPrefs.DeleteKey("since");
            }
        }

		public void ToWelcomeSceneMove()
        {
            // GameObject.Find sees only active objects, so an inactive WorkbooksManager is not
            // destroyed here.
            if (isSceneMove)
            {
                if (SceneManager.GetActiveScene().name != "WelcomeScene")
                {

                    GameObject obj = GameObject.Find("WorkbooksManager");
                    if (obj != null)
                    {
                        Destroy(obj);
                        obj = null;
                    }

                    FadeManager.Instance.LoadScene("WelcomeScene", 0.25f);
                }
            }
            else
            {
                isSceneMove = true;
            }
        }
    }

}
