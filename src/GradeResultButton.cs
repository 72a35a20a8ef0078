/*
 * Controls the button that opens grading results and the sending behind it. Each frame the button
 * is enabled only when manager.UnscoredProblemNumberList is empty and no send is in progress. A
 * click in preview mode is handed to the header's exit button. Otherwise it either opens a dialog
 * leading to the first unscored question, or saves local answer data and posts it through an API
 * call. Every send outcome ends, directly or once its dialog's OK is pressed, by updating local
 * records and switching to the result screen; ordinary failures also write the payload to a file.
 */
using System.IO;
using Jaltalia;
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 採点結果表示ボタン(すりガラス表示の関数)
/// </summary>
public class GradeResultButton : MonoBehaviour
{

    private Manager manager;

    private Jaltalia.ColorCodeConverter colorCodeConverter;

    private Controller c;

    private SaveSetting saveSetting;

    private QuizSetting quizSetting;

    private Jaltalia.CommonDialog ca;

    private GameObject gradeButtonPanel;

    //採点結果画面--------------------------
    private GameObject gradeResultScreen;

    //すりガラス表示のはじめに戻るボタン
    private GameObject backWelcomeSceneButton;

    //すりガラス表示の次の問題へボタン
    private GameObject nextQuestionButton;

    //すりガラス表示の次の問題へボタンテキスト
    private Text nextQuestionButtonText;

    //----------------------------------------

    private Button gradeResultButton;

    private Shapes2D.Shape shape;

    //無効パネル---------------------------
    private GameObject noActivePanel;
    //-------------------------------------

    //すりガラス表示常に表示しているものたちのテキスト
    private Text gradeResultButtonText;

    private GameObject prevButton;
    private GameObject nextButton;
    private GameObject tutorialButton;
    private GameObject icon;
    private GameObject exitPageButton;

    /// <summary>
    /// Set in Awake and fetched again in MoveGradeResultScreenProcess before its judgements.
    /// </summary>
    private WorkbooksManager workbooksManager;

    /// <summary>
    /// JSON of the last posted answer, kept so SendFailedSuccess can write it to a file.
    /// </summary>
    private string answerUnsent;

    /// <summary>
    /// Set when a send starts and checked by Update, which keeps the button disabled while it is
    /// true. Within this class, only AfterRedoSendProcess clears it.
    /// </summary>
    private bool isSending;

    private Transform headerCanvas;

    /// <summary>
    /// Resolved in Awake, so these references exist before any Start runs, including this
    /// component's own.
    /// </summary>
    void Awake()
    {
        manager = FindObjectOfType<Manager>();
        workbooksManager = GameObject.Find("WorkbooksManager").GetComponent<WorkbooksManager>();
        colorCodeConverter = new Jaltalia.ColorCodeConverter();
        c = FindObjectOfType<Controller>();
        this.ca = GameObject.Find("Canvas_CommonDialog").GetComponent<Jaltalia.CommonDialog>();
        saveSetting = FindObjectOfType<SaveSetting>();
        quizSetting = FindObjectOfType<QuizSetting>();
    }

    void Start()
    {
        //FindObject.
        gradeButtonPanel = this.gameObject.transform.parent.transform.gameObject;

        var gradeResultCanvas = GameObject.Find("GradeResultCanvas");

        gradeResultScreen = gradeResultCanvas.transform.Find("GradeResultScreen").gameObject;

        backWelcomeSceneButton = gradeResultCanvas.transform.Find("BackWelcomeSceneButton").gameObject;
        nextQuestionButton = gradeResultCanvas.transform.Find("NextQuestionButton").gameObject;
        nextQuestionButtonText = nextQuestionButton.transform.Find("Text").GetComponent<Text>();

        headerCanvas = GameObject.Find("HeaderCanvas").transform;
        // Header controls are found by path so MoveGradeResultScreenProcess can hide them.
        prevButton = headerCanvas.Find("Header/PrevQuestionButton").gameObject;
        nextButton = headerCanvas.Find("Header/NextQuestionButton").gameObject;
        tutorialButton = headerCanvas.Find("Header/TutorialButton").gameObject;
        icon = headerCanvas.Find("Header/IconImage").gameObject;
        exitPageButton = headerCanvas.Find("Header/ExitPageButton").gameObject;

        gradeResultButton = gradeButtonPanel.transform.Find("GradeResultButton").gameObject.GetComponent<Button>();
        gradeResultButtonText = gradeResultButton.transform.Find("Text").GetComponent<Text>();
        gradeResultButtonText.text = Jaltalia.SentenceController.sentence.GradeResultButtonText;
        shape = gradeResultButton.GetComponent<Shapes2D.Shape>();
        noActivePanel = gradeResultButton.transform.Find("NoActivePanel").gameObject;
    }

    void Update()
    {
        // Enabled only once every page has been self-graded and no send is under way; this runs
        // every frame, so it follows the list as it empties.
        if (manager.UnscoredProblemNumberList.Count == 0)
        {
            gradeResultButton.interactable = !isSending;
            noActivePanel.SetActive(false);

        }
        else
        {
            gradeResultButton.interactable = false;
            noActivePanel.SetActive(true);
        }
    }

    /// <summary>
    /// 採点結果を見るボタンタップしたら実行する処理
    /// </summary>
    public void OnClick()
    {
        // In preview mode no grading or sending happens; the first ExitButton under the header,
        // inactive ones included, handles the click.
        if (manager.PreviewAnswerDisplayFlag)
        {
            //クリックイベント実行
            headerCanvas.GetComponentsInChildren<ExitButton>(true)[0].OnClick();
            return;
        }

        int LEN = manager.UnscoredProblemNumberList.Count;

        //未採点ページがあるかの判定
        if (0 < LEN)
        {
            // Opens the dialog leading to the first unscored page and clears SelfGradeStatusFlg;
            // MoveGradeResultScreenProcess sets that flag again.
            manager.ModalWindowFlag = true;
            this.ca.initialize(Jaltalia.SentenceController.sentence.SelfGradeText, "OK", MoveNotGradeQuestion, null, null, true, TextAnchor.MiddleCenter);
            manager.SelfGradeStatusFlg = false;
        }

        if (LEN == 0)
        {
            // Texture memory is released before the send starts.
            this.c.ReleaseTextureMemory();
            SendResultDataProcess();
        }

        // Runs in both branches, so the menu bar switches to the result layout even when the
        // unscored dialog is shown.
        FindObjectOfType<QuestionMenuBar>().LayOutForGradeResult();
    }

    //　解答送信を行いスクリーンショボ表示を行う
    public void MoveGradeResultScreenProcess()
    {
        // Hides the header navigation, shows the result screen with its two buttons, and
        // deactivates this button's own object.
        prevButton.SetActive(false);
        nextButton.SetActive(false);
        tutorialButton.SetActive(false);
        icon.SetActive(false);
        exitPageButton.SetActive(false);
        gradeResultScreen.SetActive(true);

        manager.DisplayGradeResultScreenFlg = true;
        manager.SelfGradeStatusFlg = true;
        backWelcomeSceneButton.SetActive(true);
        nextQuestionButton.SetActive(true);
        this.gameObject.SetActive(false);

        if (manager.ReviewDisplayFlag)
        {
            nextQuestionButtonText.text = Jaltalia.SentenceController.sentence.GradeResultNextToText("review");

        }
        else
        {
            nextQuestionButtonText.text = Jaltalia.SentenceController.sentence.GradeResultNextToText("normal");

        }

        // The arrow position depends on the length of the text chosen just above.
        SetArrowPos(nextQuestionButtonText.text.Length);

        if (manager.ReviewDisplayFlag)
        {
            // Checks for the next review entry at the stored index plus one. For example, a stored
            // 4 looks for ReviewStudyDataObject5; if none exists, the next button is hidden and
            // the back button is centred at x = 0.
            if (PlayerPrefs.HasKey("ReviewDataIndex"))
            {
                int index = PlayerPrefs.GetInt("ReviewDataIndex");
                index++;

                if (GameObject.Find(String.Format("ReviewStudyDataObject{0}", index)) == null)
                {
                    nextQuestionButton.SetActive(false);
                    var pos = backWelcomeSceneButton.GetComponent<RectTransform>().anchoredPosition;
                    pos.x = 0;
                    backWelcomeSceneButton.GetComponent<RectTransform>().anchoredPosition = pos;
                }
            }
        }

        var studyData = FindObjectOfType<StudySceneData>();
        workbooksManager = GameObject.Find("WorkbooksManager").GetComponent<WorkbooksManager>();

        if (studyData != null)
        {
            // When either workbook judgement is true, the next button is hidden and the back
            // button is centred, the same layout as the review case.
            if (workbooksManager.JudgeNextQuestion(studyData.workbook_id, studyData.block_id, studyData.chapter_id, studyData.section_id, studyData.term_id) || workbooksManager.JudgeNextAllWorkbookNoPublishQuestion(studyData.workbook_id, studyData.block_id, studyData.chapter_id, studyData.section_id, studyData.term_id))
            {
                nextQuestionButton.SetActive(false);
                var pos = backWelcomeSceneButton.GetComponent<RectTransform>().anchoredPosition;
                pos.x = 0;
                backWelcomeSceneButton.GetComponent<RectTransform>().anchoredPosition = pos;
            }

            if (studyData.workbook_id == "f4d7bd3c-6826-4872-8393-8fc41b85f855")
            {
                // For one fixed workbook id, a retry button is made from a Resources prefab beside
                // the back button. It is renamed to the prefab's name so it lacks the "(Clone)"
                // suffix Instantiate adds.
                var prefabRetryButton = Resources.Load<Button>("Prefabs/Study/RetryButton");
                var retryButton = Instantiate(prefabRetryButton, backWelcomeSceneButton.transform.parent);
                retryButton.name = prefabRetryButton.name;
            }
        }

        studyData=null;

        // When this setting check is true, the next button is hidden and the back button takes its
        // position; this runs last and overrides the earlier centring.
        if (Jaltalia.Setting.IsDrametia())
        {
            nextQuestionButton.SetActive(false);
            backWelcomeSceneButton.GetComponent<RectTransform>().anchoredPosition = nextQuestionButton.GetComponent<RectTransform>().anchoredPosition;
        }
    }

    /// <summary>
    /// 自己採点していない一番初めの問題に遷移する
    /// </summary>
    public void MoveNotGradeQuestion()
    {
        manager.ModalWindowFlag = false;
        // Reached only from the dialog opened when the list is non-empty. The first entry is
        // assigned as-is to both the current question and the menu scroll count.
        manager.CurrentQuestionIndex = manager.UnscoredProblemNumberList[0];

        //問題メニューのページ送りなのでスクロールMENU変数に代入
        manager.QuestionMenuScrollBtnCount = manager.UnscoredProblemNumberList[0];

        saveSetting.SetCurrentQuestionSaveData();
        saveSetting.SetCreatedAtSaveData();
        saveSetting.JsonSave();
        quizSetting.CloseDisplay();
        quizSetting.QuestionPanelInitialize();
        saveSetting.AutoLoad();
        quizSetting.InitializeDisplay();
        this.c.StartLoadAnimation(false);
        this.c.StartCoroutine("WaitCircle");
    }

    //　解答送信の処理を行う
    public void SendResultDataProcess()
    {
        // Disables the button before anything else and writes the local answer result before
        // posting. If no access token exists, nothing is posted.
        isSending = true;
        gameObject.GetComponent<Button>().interactable = false;
        UpdateAnswerDataProcess();
        SendResultData();
    }

    //　サーバに解答データを送信する
    public void SendResultData()
    {
        // Reparses the saved payload so created_at can be restamped in UTC, formatted as
        // year-month-day, T, time and Z.
        var localAnswerData = JsonUtility.FromJson<Answer>(manager.SendSaveData);
        localAnswerData.created_at = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
        var answerJson = JsonUtility.ToJson(localAnswerData);
        var accessToken = new Jaltalia.AccessToken();
        // With a stored token, the payload is kept in answerUnsent before the call so the failure
        // handler can write it out. Without a token, a registration notice is shown whose OK still
        // runs AfterSendFaild, so local records are saved anyway.
        if (accessToken.exists() == true)
        {
            accessToken.load();
            answerUnsent = answerJson;
            Jaltalia.Api api = new Jaltalia.Api();

            api.Call(Jaltalia.ApiCode.ANSWER, "POST", answerJson, SendResultSuccess, SendFailedSuccess, accessToken, null);
        }
        else
        {
            this.ca.initialize("採点記録機能では、採点結果を学習履歴データとして保管することができます。\r\nこの機能は、名前とグループIDを登録することで利用することができます。", "OK", AfterSendFaild, null, null, true, TextAnchor.MiddleLeft);
        }

        answerJson = null;
    }

    public void SendResultSuccess(JsonNode json, string responseText = null)
    {
        // A success code finishes normally. Code 403002 shows its own message and writes no unsent
        // file. Any other code goes to the failure handler with the response text.
        if (json["code"].GetInt() == Codes.SUCCESS)
        {
            AfterSendSuccess();
        }
        else if (json["code"].GetInt() == 403002)
        {
            this.ca.initialize("解答の送信に失敗しました。\njaltaliaのバージョンアップが必要です",
                            "OK",
                            AfterSendFaild,
                            null,
                            null,
                            true,
                            TextAnchor.MiddleCenter);
        }
        else
        {
            SendFailedSuccess(responseText);
        }
    }

    public void SendFailedSuccess(string responseText)
    {
        // A fresh GUID gives each failed send its own file under the AnswerUnsent folder of
        // persistentDataPath. The message differs depending on whether responseText is null, but
        // both lead to AfterSendFaild.
        Guid guid = Guid.NewGuid();
        string guidString = guid.ToString();
        File.WriteAllText(Application.persistentDataPath + "/AnswerUnsent/" + guidString + ".json", answerUnsent);
        if (responseText == null)
        {
            this.ca.initialize("解答の送信に失敗しました。\n未送信解答を送信するため、インターネットに接続し、\n問題一覧画面で更新ボタンを押してください。",
                            "OK",
                            AfterSendFaild,
                            null,
                            null,
                            true,
                            TextAnchor.MiddleCenter);
        }
        else
        {
            this.ca.initialize("解答の送信に失敗しました。\nしばらく経ってから、問題一覧画面で更新ボタンを押して、解答を再送してください。",
                            "OK",
                            AfterSendFaild,
                            null,
                            null,
                            true,
                            TextAnchor.MiddleCenter);
        }
    }

    public void AfterRedoSendProcess()
    {
        // Clears the sending state so Update can enable the button again once no unscored pages
        // remain.
        isSending = false;
        gameObject.GetComponent<Button>().interactable = true;
    }

    public void AfterSendSuccess()
    {
        // Clears the stored writing image, then saves local records before switching screens.
        saveSetting.initializeQuestionWritingImage();

        LocalSaveProcess();

        MoveGradeResultScreenProcess();
    }

    private void LocalSaveProcess()
    {
        // Deletes the two in-progress answer keys, then updates the three records keyed by the
        // bundle id.
        PlayerPrefs.DeleteKey("AnswerSaveData");
        PlayerPrefs.DeleteKey("MIDDLE_ANSWER_SECOND");

        var questionBundleId = manager.QuestionBundleId;

        SaveLocalHomeworkProcess(questionBundleId);
        SaveLocalLastLearnedQuestionProcess(questionBundleId);
        UpdateLocalBestScoreData(questionBundleId);
    }

    /// <summary>
    /// Counts a homework only on its first submission. For example, with submitted false and a
    /// total of 4 the total becomes 5; a resubmission leaves it unchanged, and a bundle with no
    /// homework record changes nothing.
    /// </summary>
    private void SaveLocalHomeworkProcess(string questionBundleId)
    {
        var homeworkRepository = new HomeworkRepository();
        var homeworkData = homeworkRepository.Find(questionBundleId);
        var submittedAllNumber = homeworkRepository.LoadSubmittedAllNumber();

        if (homeworkData != null)
        {
            if (homeworkData.submitted == false)
            {
                homeworkRepository.UpdateSubmittedAllNumber(submittedAllNumber + 1);
            }
            homeworkData.submitted = true;
            homeworkRepository.Update(homeworkData);
        }

        homeworkData=null;
    }

    /// <summary>
    /// Overwrites the last-learned record with the manager's current workbook position and this
    /// bundle.
    /// </summary>
    private void SaveLocalLastLearnedQuestionProcess(string questionBundleId)
    {
        var lastLearnedQuenstionData = new Jaltalia.LastLearnedQuestion();

        lastLearnedQuenstionData.workbook_id = manager.WorkBookId;
        lastLearnedQuenstionData.block_id = manager.BlockId;
        lastLearnedQuenstionData.chapter_id = manager.ChapterId;
        lastLearnedQuenstionData.section_id = manager.SectionId;
        lastLearnedQuenstionData.term_id = manager.TermId;
        lastLearnedQuenstionData.title = manager.TermTitle;
        lastLearnedQuenstionData.question_bundle_id = questionBundleId;

        var lastLearnedQuestionRepository = new LastLearnedQuestionRepository();
        lastLearnedQuestionRepository.Save(lastLearnedQuenstionData);

        lastLearnedQuenstionData=null;
    }

    private void UpdateCurrentLastLearnedQuestion(string questionBundleId)
    {
    }

    private void UpdateLatestAnswerData(string questionBundleId)
    {
    }

    private void UpdateTrialResults(string questionBundleId)
    {
    }

    /// <summary>
    /// Writes the payload as the best score when no file exists yet. Otherwise it writes only when
    /// CompareOldDataToNewData allows it.
    /// </summary>
    private void UpdateLocalBestScoreData(string questionBundleId)
    {
        var newData = JsonUtility.FromJson<ResultData>(manager.SendSaveData);
        var path = Jaltalia.JaltaliaPath.BestScorePath() + questionBundleId + ".json";

        if (File.Exists(path))
        {
            var oldData = JsonUtility.FromJson<ResultData>(File.ReadAllText(path));

            if (CompareOldDataToNewData(oldData, newData))
            {
                File.WriteAllText(path, manager.SendSaveData);
            }
        }
        else
        {
            File.WriteAllText(path, manager.SendSaveData);
        }
    }

    /// <summary>
    /// The shared end of every dialog path that didn't reach AfterSendSuccess.
    /// </summary>
    public void AfterSendFaild()
    {
        LocalSaveProcess();

        MoveGradeResultScreenProcess();
    }

    public void UpdateAnswerDataProcess()
    {//解答結果の状態更新
        // Sets the file name, computes the result, stamps the time, then saves, in that order.
        saveSetting.SetLocalAnswerDataFileName();
        saveSetting.LocalAnswerResultCalc();
        saveSetting.SetCreatedAtSaveData();
        saveSetting.LocalAnswerDataSave();
    }

    /// <summary>
    /// Compares the SumSolved entries parsed as integers, and ties count as better. For example,
    /// old 7 and new 7 gives true, while new 6 gives false.
    /// </summary>
    public bool CompareOldDataToNewData(ResultData oldData, ResultData newData)
    {
        var isSave = false;

        var oldResultParameter = workbooksManager.CreateEvaluationParameterInfoDict(oldData);

        var newResultParameter = workbooksManager.CreateEvaluationParameterInfoDict(newData);
        if (int.Parse(newResultParameter["SumSolved"]) >= int.Parse(oldResultParameter["SumSolved"]))
        {
            isSave = true;
        }

        oldResultParameter=null;
        newResultParameter=null;

        return isSave;
    }

    private void SetArrowPos(int cnt)
    {
        // Texts of 7 or more characters move both arrow images to x = 130; shorter texts leave
        // them where they are.
        if (cnt >= 7)
        {
            var UpperSideImage = nextQuestionButton.transform.Find("UpperSideImage").gameObject;
            var pos1 = UpperSideImage.GetComponent<RectTransform>().anchoredPosition;
            pos1.x = 130f;
            UpperSideImage.GetComponent<RectTransform>().anchoredPosition = pos1;
            var LowerSideImage = nextQuestionButton.transform.Find("LowerSideImage").gameObject;
            var pos2 = LowerSideImage.GetComponent<RectTransform>().anchoredPosition;
            pos2.x = 130f;
            LowerSideImage.GetComponent<RectTransform>().anchoredPosition = pos2;
        }
    }

    private void OnDestroy()
    {
        manager=null;
        colorCodeConverter=null;
        c=null;
        saveSetting=null;
        quizSetting=null;
        ca=null;
        gradeButtonPanel=null;
        gradeResultScreen=null;
        backWelcomeSceneButton=null;
        nextQuestionButton=null;
        nextQuestionButtonText=null;
        gradeResultButton=null;
        shape=null;
        noActivePanel=null;
        gradeResultButtonText=null;
        prevButton=null;
        nextButton=null;
        tutorialButton=null;
        icon=null;
        exitPageButton=null;
        workbooksManager=null;
        answerUnsent=null;
        headerCanvas=null;
    }
}
