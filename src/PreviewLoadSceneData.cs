/*
 * Holds the data for one previewed question and carries it into StudyScene. The first instance
 * survives scene loads, and any later copy destroys itself, so the static Instance refers to the
 * survivor. OnPreviewSuccess fills the fields from JSON, reads the page URL's query to choose the
 * environment, and loads StudyScene. The editor-only path does the same from a bundled JSON
 * resource.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using MiniJSON;
using System;

public class PreviewLoadSceneData : MonoBehaviour
{
    public string workbook_id;
    public string workbook_name;
    public string block_id;
    public string block_name;
    public string chapter_id;
    public string chapter_name;
    public string section_id;
    public string section_name;
    public string term_id;
    public string term_name;
    public bool is_original_question_bundle;
    public string answer_input_method;
    public bool has_memo;
    public Details detail;
    public string question_bundle_id;
    public ExternalLinkParams external_link_params;
    public List<Questions> questions;   // プレビューでは問題文は一つのみであるが、データベースの流用のためこの変数名
    public string file_name;

    // ---------------- before init parameter ------------------
    private static GameObject mInstance;
    public bool isSuspended = false;
    public static GameObject Instance { get { return mInstance; } }   // シングルトンのインスタンスは読み取り専用

    private void Awake()
    {
        // A second copy, such as one created when its scene loads again, is destroyed and returns
        // before it can replace mInstance.
        if (mInstance != null)
        {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
        mInstance = gameObject;
    }

    void Start()
    {
        
    }

    private void PreviewTestOnUnityEditor()     // Unity Editor 上で動かす時用
    {
        string json = (Resources.Load("Json/PreviewTest") as TextAsset).ToString();
        Load(json);
        Jaltalia.SentenceController.sentence = new Jaltalia.SentenceController.MitabexSentence();
        SceneManager.LoadScene("StudyScene");
    }

    public void OnPreviewSuccess(string json)
    {
        Load(json);

        string absoluteURL = Application.absoluteURL;                               // URLを受け取る
        // When absoluteURL is empty, a fixed fallback URL is used so that the Uri constructor
        // still receives a valid absolute address.
        if (string.IsNullOrEmpty(absoluteURL))
        {
            // unity editor で動作させる場合、解析をしない
            absoluteURL = "https://www.google.com/";       
        }
        Uri url = new Uri(absoluteURL);
        // Only the query part of the URL is passed on, with escapes decoded.
        Dictionary<string, string> urlStrings = Jaltalia.Login.getURLParameter(url.GetComponents(UriComponents.Query, UriFormat.SafeUnescaped));        // get に Latex & Markdown と font_size は存在しないため　URLを引数で指定
        Jaltalia.Login.ChangeEnvironment(url, urlStrings);                            // OnCallbackRecieved() と処理に被るためここを使用
        SceneManager.LoadScene("StudyScene");
    }

    public void Load(string jsonText) {
        // Each element of "questions" is serialized again and parsed into a Questions object. The
        // result is appended, so repeated Load calls add to the list. has_memo takes the value of
        // the last question that has a non-null one.
        JsonNode loadGroup = JsonNode.Parse(jsonText);
        foreach (JsonNode quest in loadGroup["questions"])
        {
            var json = Json.Serialize(quest.obj);
            questions.Add(JsonUtility.FromJson<Questions>(json));

            if (!quest["has_memo"].IsNull())
            {
                has_memo = quest["has_memo"].Get<bool>();
            }
        }
        
        // This runs last, so any top-level key, including has_memo, replaces what the loop set.
        // Fields with no key in the JSON keep their current values.
        JsonUtility.FromJsonOverwrite(Json.Serialize(loadGroup.obj), this);
    }
}
