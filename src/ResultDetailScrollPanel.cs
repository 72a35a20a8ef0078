/*
 * Fills a scroll view's content with one panel per stored answer history for the term currently
 * selected in the WorkbooksManager. When there is no history it adds a no-result notice, and for
 * workbooks keyed in CreditTexts it adds a credit block. Start must run before Init or
 * OnAnswerSuccess, because it looks up the manager, the study-log path, the Results asset and the
 * prefabs those methods use. Init filters local save data by the manager's current ids, keeps the
 * ten newest, deletes the log files of the rest and passes them on as JSON to DisplayHistory.
 * OnAnswerSuccess feeds DisplayHistory from a server reply instead, and DisplayHistory parses
 * every JSON back into ResultData, so both sources must share that shape.
 */
using Jaltalia.Model;
using MiniJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Jaltalia;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class ResultDetailScrollPanel : MonoBehaviour
{
    private ResultDataSO resultDataSO;
    private WorkbooksManager manager;
    private GameObject content;
    private GameObject buttonPrefab;
    private GameObject pictureProviderPrefab;
    private GameObject groupPrefab;
    private GameObject resultPrefab;
    private GameObject noResultPrefab;
    private string studyPath;

    /// <summary>
    /// Workbook ids used as keys of CreditTexts; the dictionary also holds one entry keyed by a
    /// literal id that has no constant here.
    /// </summary>
    private const string Chiri = "278db232-33a4-4f8e-91e9-43d5515a5701";
    private const string Rekishi = "eb834442-775b-4df6-928f-a6c10100bfa0";
    private const string Komin = "db7326a5-f6dc-4f1f-9549-d4da7e2677f9";
    private const string ChiriSogo = "46f4a868-f7d1-d8d0-ef26-1202f28fcd52";
    private const string RekishiSogo = "c794979d-0363-2141-bd85-5e16de4f5d67";
    private const string Kokyo = "e0969a0a-94c2-8eff-3c0d-01d1f1607d60";
    private const string KochiriSogo = "3a20364b-8996-0c8a-316f-3887f01a328e";
    private const string ChiriTankyu = "18a7b3b4-db95-4eaa-b428-806930219e1d";
    private const string SekaishiTankyu = "3d5cecf9-57de-c2fb-f237-ca883491cf69";

    /// <summary>
    /// Puts five newlines in front of the localized no-result message before it is written into the
    /// NoResult prefab's text.
    /// </summary>
    private const string NoResultTextFormat = "\n\n\n\n\n{0}";
    /// <summary>
    /// Credit text keyed by workbook_id. DisplayHistory adds the credit panel whenever the current
    /// workbook's id is a key, so the entries holding an empty string still produce a panel, only
    /// with empty text.
    /// </summary>
    private static readonly Dictionary<string, string> CreditTexts = new()
    {
        {Chiri, "写真・資料提供\n地図の見方・考え方で使用している地形図は、国土地理院の承認のもと使用しています。\n「測量法に基づく国土地理院長承認（複製）R 3JHf 449」\n「本製品を複製する場合には、国土地理院の長の承認を得なければならない。」"},
        {Rekishi, ""},
        {Komin, ""},
        {ChiriSogo,"写真・資料提供\n朝日新聞社／アフロ／アマナイメージズ／中村和夫／青木健一／ゲッティ イメージズ／国土地理院／時事通信フォト／函館市／AFP / WAA／MAP & NEWS.net(お台場の観光案内図は、国土地理院長の承認を得て、同院発行の数値地図(国土基本情報)、電子国土基本図(地図情報)を使用した。(承認番号平26情使、第112号))／NOAA／\nなお、本製品で使用している地形図は、国土地理院の承認のもと使用している。\n「測量法に基づく国土地理院長承認（複製）R 3JHf 450」\n「本製品を複製する場合には、国土地理院の長の承認を得なければならない。」"},
        {RekishiSogo,"写真・資料提供（敬称略、50音順）\n（掲載写真・資料に提供先が明記されていない場合のみ、こちらに記載しております。）\n朝日新聞社／アフロ／出光美術館／共同通信社／ゲッティイメージズ／国立国会図書館／時事通信フォト／©徳川美術館イメージアーカイブ／DNPartcom／トヨタコレクション／美術同人社／平凡社／毎日新聞社／マスプロ美術館／ユニフォトプレス／ロイター／ワールドフォトサービス\nAFP = 時事／Austria Presse Agentur eG／bpk／Museum für Asiatische Kunst, SMB／Jürgen Liepe／distributed by AMF／PPS通信社／Shutterstock"},
        {Kokyo,""},
        {KochiriSogo,"写真・資料提供\n（掲載写真・資料に提供先が明記されていない場合のみ、こちらに記載している。）\n朝日新聞社／佐藤愛／森田ミドリ／青木健一／時事通信フォト\n\nなお、本製品で使用している地形図は、国土地理院の承認のもと使用している。\n「測量法に基づく国土地理院長承認（複製）R 4JHf 348 」\n「測量法に基づく国土地理院長承認（複製）R 4JHf 450 」\n「本製品を複製する場合には、国土地理院の長の承認を得なければならない」"},
        {ChiriTankyu,"写真・資料提供\nアフロ／国土地理院／大学入試センター／藤本浩二／フォトライブラリー／Cynet Photo／PPS通信社\n\nなお、本製品で使用している地形図は、国土地理院の承認のもと使用している。\n「測量法に基づく国土地理院長承認（複製）R 4JHf 346 」\n「本製品を複製する場合には、国土地理院の長の承認を得なければならない」"},
        {SekaishiTankyu,"写真協力\nアーテファクトリー／アフロ／ゲッティイメージズ／時事通信フォト／奈良国立博物館／法隆寺／悠工房／ユニフォト\nプレス／CPC／Cynet Photo／PPS通信社／WPS\n\n資料協力\n岩波書店／講談社／弘文堂／三一書房／信山社出版／草思社／原書房／平凡社／有斐閣\n\n演習問題 資料出典\n山際素男編訳『マハーバーラタ』第３巻 三一書房\nヘロドトス著 松平千秋訳『歴史』(下) 岩波書店\nアウグスティヌス著 服部英次郎訳『神の国』(一) 岩波書店\nマルクス・アウレーリウス著 神谷美恵子訳『自省録』 岩波書店\nカエサル著 近山金次訳『ガリア戦記』 岩波書店\n黒龍会編『東亜先覚志士紀伝』(中巻) 原書房\n歴史学研究会編『世界史史料10　20世紀の世界ーⅠ』 岩波書店"},
        {"f4d7bd3c-6826-4872-8393-8fc41b85f855","写真・イラスト\r\n朝日新聞社、アフロ、アマナイメージズ、アルトグラフィックス、伊能忠敬記念館、EPA、AFP、ハヤシみほ、大船渡市、森田ミドリ、中村和夫、共同通信、石井春美、青木健一、国立国会図書館デジタル化資料、サイネットフォト、Ken_Morino、時事通信フォト、Aki Nomura/a.collectionRF、シャプラニール＝市民による海外協力の会、正倉院正倉、おがわけんた、松尾秀樹、石水博物館、小林恵美、WAA、千葉県PRマスコットキャラクター「チーバくん」(許諾番号 千葉県許諾第B392-2号）、中尊寺、富岡市、バージョン、岡千夏、PPS通信社、姫路市、DAISUKE OKADA/a.collectionRF、北海道地図（国土地理院承認番号　平29情使、第419-GISMAP39932号）、毎日新聞社、いしだゆうき、三菱UFJ銀行貨幣・浮世絵ミュージアム、竹内さとし、ユニフォトプレス、読売新聞社、ロイター\r\n\r\n「測量法に基づく国土地理院長承認（使用）R 4JHs 944」\r\n\r\nこの教科書に掲載したSDGsに関する内容は、国連に承認されたものではなく、国連、国連職員、国連加盟国の見解を示すものではありません。"},
    };

    // GameObjectのImageを持ってくる用
    private Image medal;

    /// <summary>
    /// Resolves every dependency that Init and DisplayHistory read. content is found by the fixed
    /// child path Viewport/Content, so this component must sit on an object with that child
    /// hierarchy.
    /// </summary>
    void Start()
    {
        // インスタンスの生成
        manager = GameObject.FindObjectOfType<WorkbooksManager>();

        studyPath = JaltaliaPath.StudyLogPath();

        //GameObjectの検索、代入
        resultDataSO = Resources.Load<ResultDataSO>("ScriptableObject/Results");
        content = gameObject.transform.Find("Viewport/Content").gameObject;
        buttonPrefab = (GameObject)Resources.Load("Prefabs/List/ResultPanel");
        pictureProviderPrefab = (GameObject)Resources.Load("Prefabs/List/PictureProvider");
        groupPrefab = (GameObject)Resources.Load("Prefabs/List/ResultGroup");
        resultPrefab = (GameObject)Resources.Load("Prefabs/List/Result");
        noResultPrefab = Resources.Load<GameObject>("Prefabs/List/NoResult");
        int Quota = manager.WorkbookSO.books.Count;
    }

    public void Init()
    {
        // Clears panels left by an earlier call. Destroy is deferred to the end of the frame, so
        // childCount does not shrink during the loop and every child is visited.
        for (var i = 0; i < content.transform.childCount; i++)
        {
            Destroy(content.transform.GetChild(i).gameObject);
        }

        // Unloads assets that nothing references any more, such as those only the destroyed panels
        // used.
        Resources.UnloadUnusedAssets();

        List<SaveData> selectedList = new List<SaveData>();
        selectedList = resultDataSO.saveDataList.saveDataList;
        // Keeps only results whose five ids all match the manager's current selection. ToList
        // yields a new list, so the sort and trimming below do not reorder or shrink the
        // ScriptableObject's own list.
        selectedList = selectedList.Where(x =>
                            x.workbook_id == manager.CurrentWorkBookId &&
                            x.block_id == manager.CurrentBlockId &&
                            x.chapter_id == manager.CurrentChapterId &&
                            x.section_id == manager.CurrentSectionId &&
                            x.term_id == manager.CurrentTermId).ToList();
        // Comparing b to a sorts newest first by created_at; DeleteHistoriesOverTenLen relies on
        // this order to drop the oldest entries.
        selectedList.Sort((a, b) => b.created_at.CompareTo(a.created_at));
        DeleteHistoriesOverTenLen(selectedList);

        List<string> jsons = new List<string>();

        foreach (SaveData history in selectedList)
        {
            // Serializes each SaveData so DisplayHistory can read the same records back as
            // ResultData.
            jsons.Add(JsonUtility.ToJson(history));
        }

        DisplayHistory(jsons);
    }

    /// <summary>
    /// When code equals Codes.SUCCESS, each element of data.answers is re-serialized with MiniJSON
    /// and displayed. Any other code goes to OnAnswerError, and resText is only passed along to it.
    /// </summary>
    public void OnAnswerSuccess(JsonNode node, string resText = null)
    {
        //文字列のリストをデフォルトコンストラクターで初期化
        var jsons = new List<string>();

        if (node["code"].GetInt() == Codes.SUCCESS)
        {
            foreach (var key in node["data"]["answers"])
            {
                var json = Json.Serialize(key.obj);
                jsons.Add(json);
            }

            DisplayHistory(jsons);
        }
        else
        {
            OnAnswerError(resText);
        }
    }


    /// <summary>
    /// Trims the newest-first list in place to its first ten entries and deletes the JSON logs of
    /// the removed ones. Removing index 10 repeatedly walks past the kept part: with 13 entries,
    /// sabunLength is 3 and the entries first at 10, 11 and 12 are collected in that order. Every
    /// path is built with the bundle id of the newest entry. Lists of ten or fewer are left as they
    /// are.
    /// </summary>
    private void DeleteHistoriesOverTenLen(List<SaveData> selectedList)
    {
        List<string> overFileNames = new List<string>();
        int nowDataLength = selectedList.Count;
        if (nowDataLength > 10)
        {
            var sabunLength = nowDataLength - 10;
            for (var k = 0; k < sabunLength; k++)
            {
                overFileNames.Add(selectedList[10].file_name);
                selectedList.RemoveAt(10);
            }

            var bundleId = selectedList[0].question_bundle_id;

            foreach (var overFileName in overFileNames)
            {
                var path = studyPath + bundleId + "/" + overFileName + ".json";
                // Only files that exist are deleted.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }
    }

    //いずれ使うかもしれないので、実装途中で断念した　関数
    public void OnAnswerError(string resText)
    {
        //文字列のリストをデフォルトコンストラクターで初期化
        var jsons = new List<string>();

        // Ignores resText and shows the list as if no history existed: the empty list makes
        // DisplayHistory add the no-result panel and the credit panel.
        DisplayHistory(jsons);
    }

    /// <summary>
    /// Activates the parent's child named Hider for 0.15 seconds of scaled time, then deactivates
    /// it and calls Api.EraseWaitCircle.
    /// </summary>
    IEnumerator HideProcess()
    {
        var hider = transform.parent.Find("Hider").gameObject;
        hider.SetActive(true);

        yield return new WaitForSeconds(0.15f);
        hider.SetActive(false);
        Api.EraseWaitCircle();
    }

    /// <summary>
    /// Instantiates one ResultPanel per JSON under content in list order, so Init's newest-first
    /// sort becomes the display order. IsContent only records whether the loop ran at all, and that
    /// decides whether the no-result panel is added.
    /// </summary>
    private void DisplayHistory(List<string> jsons)
    {

        bool IsContent = false;
        foreach (var json in jsons)
        {
            IsContent = true;
            ResultData history = JsonUtility.FromJson<ResultData>(json);
            GameObject resultButton = Instantiate(buttonPrefab, content.transform);

            GameObject resultHeader = resultButton.transform.Find("ResultHeader").gameObject;
            GameObject resultButtonObj = resultHeader.transform.Find("ResultButton").gameObject;
            resultButtonObj.transform.Find("Text (TMP)").gameObject.GetComponent<TMP_Text>().text = SentenceController.sentence.ResultButtonText;
            Text button_text = resultHeader.transform.Find("Text").gameObject.GetComponent<Text>();
            Text other_text = resultHeader.transform.Find("Text2").gameObject.GetComponent<Text>();
            button_text.text = SentenceController.sentence.ResuletDateText(history.created_at);
            other_text.text = SentenceController.sentence.ResultHeaderText;

            // The manager returns the totals as strings, which are parsed here; int.Parse throws
            // if one is not an integer.
            Dictionary<string, string> InfoDict = manager.CreateAnswerParameterInfoDict(history, manager.CurrentTerm.questions);
            float sumQuota = int.Parse(InfoDict["SumQuota"]) * 1f;
            float sumSolved = int.Parse(InfoDict["SumSolved"]) * 1f;
            int AnswerCnt = int.Parse(InfoDict["AnswerCnt"]);
            bool IsLatestData = Convert.ToBoolean(InfoDict["IsLatestData"]);

            TimeTrial(history, resultHeader);

            // Percentage truncated to one decimal. Example: 7 solved of 9 gives 77.777…, times 10
            // is 777.77, floored to 777, divided by 10 gives 77.7.
            float ratio = (float)(Math.Floor(sumSolved / sumQuota * 100f * 10f) / 10);
            // A sumQuota of zero makes the division NaN or infinity; when
            // FloatHelper.IsFloatValueException flags the value, the ratio is shown as 0.
            if (FloatHelper.IsFloatValueException(ratio))
            {
                ratio = 0F;
            }
            GameObject MedalObj = resultHeader.transform.Find("ImagePanel/Image").gameObject;
            manager.LoadMedalImages(MedalObj, ratio, ProgressBarUtil.CreatePercentageFloatValue(sumQuota, sumQuota));

            Text CorrectAnswerText = resultHeader.transform.Find("CorrectAnswerText").GetComponent<Text>();
            // Rounds the one-decimal ratio to a whole percent for the label and the progress bar,
            // with halves going up: 77.5 becomes 78 and 77.4 becomes 77.
            float rat = (float)System.Math.Round(ratio, System.MidpointRounding.AwayFromZero);
            CorrectAnswerText.text = SentenceController.sentence.CorrectAanswerRateText + rat.ToString() + "%";


            // The button's loader always gets the file name. It gets the saved log's JSON only
            // when that file exists on disk, and otherwise save_data keeps the prefab's value.
            resultButton.GetComponentInChildren<LoadQuestionSceneWithResult>().file_name = history.file_name;
            var saveDataPath = CurrentHistoryFilePath(history);
            if (File.Exists(saveDataPath))
            {
                SaveData LoadHistory = JsonUtility.FromJson<SaveData>(File.ReadAllText(saveDataPath));
                resultButton.GetComponentInChildren<LoadQuestionSceneWithResult>().save_data = JsonUtility.ToJson(LoadHistory);
            }

            // Only an entry the manager reports as the latest data keeps its result button active.
            if (IsLatestData == false) resultButtonObj.SetActive(false);

            // Drametia mode uses a different progress-bar child; whichever is chosen is activated
            // and given the rounded percentage.
            string bar_path = Setting.IsDrametia() ? "DrametiaProgressBarDetail" : "OriginalProgressBarDetail";
            BaseProgressBar progressBar = resultHeader.transform.Find(bar_path).GetComponent<BaseProgressBar>();
            progressBar.gameObject.SetActive(true);
            progressBar.Value = rat;
        }

        Api.dispCircle = true;

        //ここから、何もHistoryがなかったときの対応
        if (!IsContent)
        {
            string noResultText = string.Format(NoResultTextFormat, SentenceController.sentence.NoResultText);
            var obj = Instantiate(noResultPrefab, content.transform);
            obj.GetComponentInChildren<TextMeshProUGUI>().text = noResultText;
        }

        // The coroutine runs on this component, so Unity stops it if the object is deactivated or
        // destroyed before the 0.15 seconds pass.
        StartCoroutine(HideProcess());

        // The credit panel is instantiated last, so it is the final child of content, after the
        // history or no-result panels.
        if (manager.CurrentWorkbook != null && CreditTexts.ContainsKey(manager.CurrentWorkbook.workbook_id))
        {
            var obj = Instantiate(pictureProviderPrefab, content.transform);
            obj.transform.GetComponentInChildren<TextMeshProUGUI>().text = CreditTexts[manager.CurrentWorkbook.workbook_id];
        }
    }

    /// <summary>
    /// Joins studyPath, bundle id, "/", file name and ".json". No separator is added after
    /// studyPath, so any separator must already be part of it. DeleteHistoriesOverTenLen builds the
    /// same layout.
    /// </summary>
    private string CurrentHistoryFilePath(ResultData history)
    {

        var bundleId = history.question_bundle_id;
        var file_name = history.file_name;
        var path = studyPath + bundleId + "/" + file_name + ".json";
        return path;
    }

    //score表示
    private void ScoreText(ResultData data, GameObject obj)
    {
        // 大問ごとの問題番号
        int QuestionInitialNum = 1;
        var parent = Instantiate(groupPrefab, obj.transform);
        int questionsCnt = 0;
        foreach (ResultData.Result result in data.data)
        {
            //負荷軽減用で、0以外はmanager.QuestionInputFieldsCountを使わないようにした。
            if (manager.CurrentTerm.questions.Count > questionsCnt)
            {
                Questions currentQuestion = manager.CurrentTerm.questions[questionsCnt];
                var QuestionCount = manager.QuestionInputFieldsCount(currentQuestion, false);
                GameObject score = Instantiate(resultPrefab, parent.transform);
                // Row numbers count only the rows created, starting at 1.
                score.GetComponentsInChildren<Text>()[0].text = "問題" + (QuestionInitialNum++);


                List<bool> ResultAnswers = new List<bool>();
                ResultAnswers = manager.CreateResultListEachSmallQuestion(result, currentQuestion, questionsCnt, QuestionCount);

                int answercnt = 0;
                string printreslt = "";
                int QuestionCnt = 0; //今、何問目か
                // Each flag adds a red ○ when correct or a blue × otherwise. For example, true,
                // false, true gives "○ × ○" and "2 / 3".
                foreach (bool k in ResultAnswers)
                {
                    if (k == true)
                    {
                        answercnt += 1;
                        printreslt = printreslt + "<color=\"red\">○</color> ";
                    }
                    else
                    {
                        printreslt += "<color=\"blue\">×</color> ";
                    }
                    QuestionCnt += 1;
                }
                //正解ならtrue、不正解ならfalseの形で、問題数分だけデータがある。
                score.GetComponentsInChildren<TMP_Text>()[0].text = printreslt;
                score.GetComponentsInChildren<Text>()[1].text = answercnt + " / " + QuestionCnt;
            }
            ++questionsCnt;
        }
    }

    /// <summary>
    /// Called once per panel from DisplayHistory with that panel's ResultHeader, which must contain
    /// a TimeTrialTime child with a Text component.
    /// </summary>
    public void TimeTrial(ResultData data, GameObject obj)
    {//タイムトライアルの情報があった時の対応

        string AnswerTime = data.answer_time;
        Text TimeText = obj.transform.Find("TimeTrialTime").GetComponent<Text>();
        // An empty answer time leaves the prefab's text as is; the time label is hidden entirely
        // in Drametia mode.
        if (AnswerTime != "")
        {
            TimeText.text = SentenceController.sentence.ResultTimeTrialText + AnswerTime;
        }
        TimeText.gameObject.SetActive(!Setting.IsDrametia());
    }
    /// <summary>
    /// Maps question type codes 1, 2 and 3 to labels; any other value, including 0 or a negative,
    /// gets the default label.
    /// </summary>
    private string QuestionTypeText(int type)
    {
        switch (type)
        {
            case 1:
                return "選択";
            case 2:
                return "単語";
            case 3:
                return "論述";
            default:
                return "スキル問題";
        }
    }

    void OnDestroy()
    {
        // Managerクリア
        manager = null;
        // GameObjectクリア
        content = null;
        buttonPrefab = null;
        pictureProviderPrefab = null;
        groupPrefab = null;
        resultPrefab = null;
        noResultPrefab = null;
        // Pathクリア
        studyPath = null;
        // 画像クリア
        medal = null;
    }
}
