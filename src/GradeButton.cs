/*
 * Drives the grading button. On start it caches scene objects and shows either the grade button or
 * the grade-result button, depending on manager.JudgeStatus. Until grading is committed, each
 * frame enables the button only when every entry of manager.UserDisplayQuestion is true. A click
 * first runs tap judgements for question types "E" and "EC", then reaches CheckMoveToPopup, either
 * directly or after a screenshot of the writing field. Its dialogs lead either to the first
 * over-limit essay question or to committing the grade, saving, and reloading the display from
 * question 1.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 採点する
/// </summary>
public class GradeButton : MonoBehaviour
{

    /// <summary>
    /// 共通ダイアログ(ポップアップ表示関数に使用する)
    /// </summary>
    private Jaltalia.CommonDialog ca;

    /// <summary>
    /// 採点ボタン制御パネル
    /// </summary>
    [SerializeField] GameObject gradeButtonPanel = null;

    /// <summary>
    /// 「設問選択」メニュー
    /// </summary>
    private GameObject questionSelectMenu;

    private GameObject questionNumberPanel;

    /// <summary>
    /// 採点ボタン
    /// </summary>
    private GameObject gradeButton;

    /// <summary>
    /// 「設問選択」メニューの採点ボタンに被さるから無効パネル
    /// </summary>
    private GameObject noActivePanel;

    /// <summary>
    /// 採点ボタンテキスト
    /// </summary>
    private Text gradeButtonText;

    /// <summary>
    /// 採点結果を見るボタン
    /// </summary>
    private GameObject gradeResultButton;

    private Manager manager;

    private QuizSetting quizSetting;

    private SaveSetting saveSetting;

    private Controller c;

    private Jaltalia.ColorCodeConverter colorCodeConverter;

    /// <summary>
    /// 問題データ(json)
    /// </summary>
    public QuestionBundleData json;

    /// <summary>
    /// 採点ボタンを切り替えたか(0:未 1:済)
    /// </summary>
    private int key;

    /// <summary>
    /// 図形
    /// </summary>
    private Shapes2D.Shape shape;

    /// <summary>
    /// Finds scene objects by name and type. No later method checks these for null, so a missing
    /// object fails on first use. If JudgeStatus is already true at start, the result button
    /// replaces the grade button and the grade text is hidden.
    /// </summary>
    void Start()
    {
        manager = FindObjectOfType<Manager>();
        ca = GameObject.Find("Canvas_CommonDialog").GetComponent<Jaltalia.CommonDialog>();
        questionSelectMenu = GameObject.Find("QuestionSelectMenu");
        colorCodeConverter = new Jaltalia.ColorCodeConverter();
        quizSetting = FindObjectOfType<QuizSetting>();
        saveSetting = FindObjectOfType<SaveSetting>();
        c = FindObjectOfType<Controller>();
        shape = this.gameObject.GetComponent<Shapes2D.Shape>();
        key = 0;

        questionNumberPanel = questionSelectMenu.transform.Find("QuestionNumberPanel").gameObject;
        json = JsonUtility.FromJson<QuestionBundleData>(manager.QuestionJsonStr);

        gradeButton = gradeButtonPanel.transform.Find("GradeButton").gameObject;
        noActivePanel = gradeButton.transform.Find("NoActivePanel").gameObject;
        gradeButtonText = gradeButton.transform.Find("Text").GetComponent<Text>();
        gradeButtonText.text = Jaltalia.SentenceController.sentence.GradeButtonText;
        gradeResultButton = gradeButtonPanel.transform.Find("GradeResultButton").gameObject;

        if (manager.JudgeStatus)
        {
            gradeButton.SetActive(false);
            gradeButtonText.gameObject.SetActive(false);
            gradeResultButton.SetActive(true);
        }
        else
        {
            gradeButton.SetActive(true);
            gradeResultButton.SetActive(false);
        }
    }

    void Update()
    {
        // Once grading is committed the button state is left as it is; before that it is
        // recomputed every frame, so it follows answers as they are filled in.
        if (manager.JudgeStatus)
        {
            return;
        }

        SetGradeButtonImage();
    }

    /// <summary>
    /// 採点ボタン表示関数
    /// </summary>
    void SetGradeButtonImage()
    {
        // All returns true for an empty sequence, so with no questions the button is enabled. For
        // example, [true, false] disables it and shows the blocking panel.
        if (manager.UserDisplayQuestion.All(value => value))
        {
            gradeButton.GetComponent<Button>().interactable = true;
            noActivePanel.SetActive(false);
        }
        else
        {
            gradeButton.GetComponent<Button>().interactable = false;
            noActivePanel.SetActive(true);
        }
    }


    /// <summary>
    /// 採点ボタンをクリックしたら実施する関数
    /// 採点確認用のポップアッス表示
    /// </summary>
    public void OnClick()
    {
        // n turns the one-based CurrentQuestionIndex into the zero-based index the screenshot
        // coroutine takes; for example, question 3 gives 2.
        int n = manager.CurrentQuestionIndex - 1;
        string type = manager.QuestionType;
        bool flag = manager.NoJudgeFlag;
        TapController tapController = FindObjectOfType<TapController>();

        // For tap-type questions, each answer field of the current question is judged correct and
        // then incorrect. Evaluation-axis points and the answer result are computed only after all
        // fields are judged.
        if (type == "E" || type == "EC")
        {
            for (int i = 0; i < manager.TapAnswerFieldCount; i++)
            {
                tapController.TapCorrectJudge(manager.CurrentQuestionIndex, i);
                tapController.TapIncorrectJudge(manager.CurrentQuestionIndex, i);
            }

            saveSetting.EvalueationAxesPointsCalc();
            saveSetting.SetUserAnswerResult();
        }

        // With a writing field and grading not yet committed, the drawn lines are saved first. The
        // screenshot coroutine then receives CheckMoveToPopup as its callback, so the dialog
        // appears only after the capture. In every other case the check runs at once.
        if (manager.HasQuestionWritingField && !manager.JudgeStatus)
        {
            QuestionContents questionContents = FindObjectOfType<QuestionContents>();

            questionContents.SaveQuestionWritingUserLines();
            questionContents.StartCoroutine(questionContents.ScreenShot(n, CheckMoveToPopup));
        }
        else
        {
            CheckMoveToPopup();
        }
    }

    /// <summary>
    /// サイズ超えの有無、全ページ採点するかの確認
    /// </summary>
    void CheckMoveToPopup()
    {
        // Counted up front because the confirmation message needs both this count and the total.
        var currentCorrectCount = IsAllSmallQuestionAnswerTrueCount();

        //字数超えの有無
        if (manager.EssayCharacterLimitOverNumberList.Count > 0)
        {
            // Any over-limit essay blocks grading. The single OK button leads to
            // EssayCharacterLimitOverOKButtonClick, and returning here skips the confirmation
            // dialog.
            this.ca.initialize(Jaltalia.SentenceController.sentence.OverWarningText, "OK", EssayCharacterLimitOverOKButtonClick, null, null, true, TextAnchor.MiddleCenter);

            return;
        }

        //採点前の未回答がないかの判定
        if (manager.InputFieldSelectFlag == false)
        {
            // When InputFieldSelectFlag is true, no dialog opens at all. Otherwise the message key
            // is "all_answer" when, for example, 5 of 5 small questions are answered, and
            // "not_answer" for 3 of 5. The count and total are passed into the text as well.
            string judgeText = "not_answer";
            if (currentCorrectCount == manager.IsAllSmallQuestionAnswer.Length)
            {
                judgeText = "all_answer";
            }else{
                judgeText = "not_answer";
            }

            this.ca.initialize(Jaltalia.SentenceController.sentence.PopupDisplayText(judgeText, currentCorrectCount, manager.IsAllSmallQuestionAnswer.Length), "はい", GradeYesButtonClick, "いいえ", GradeNoOrOKButtonClick, true, TextAnchor.MiddleCenter);

            // Raised while the dialog is open; both the yes and no callbacks lower it again.
            manager.ModalWindowFlag = true;
        }
    }

    /// <summary>
    /// 全小問回しして、IsAllSmallQuestionAnswer = trueの数をカウントする関数
    /// </summary>
    int IsAllSmallQuestionAnswerTrueCount()
    {
        // Returns 0 for an empty array, which matches an empty array's length and so selects
        // "all_answer".
        var count = 0;

        for (var i = 0; i < manager.IsAllSmallQuestionAnswer.Length; i++)
        {
            if (manager.IsAllSmallQuestionAnswer[i])
            {
                count += 1;
            }
        }

        return count;
    }

    /// <summary>
    /// ポップアップの「はい」を押したら実施するメソッド
    /// </summary>
    public void GradeYesButtonClick()
    {
        manager.ModalWindowFlag = false;
        // Setting JudgeStatus stops Update from touching the button from now on.
        manager.JudgeStatus = true;
        manager.QuestionMenuScrollBtnCount = 1;

        // key makes the swap from grade button to result button happen at most once per component
        // instance.
        if (key == 0)
        {
            gradeButton.SetActive(false);
            gradeResultButton.SetActive(true);
            key = 1;
        }

        // Returns to question 1 and writes the current data, timestamp and self-grade status to
        // JSON. The display is then closed, rebuilt and reloaded, so AutoLoad runs after the save.
        manager.CurrentQuestionIndex = 1;

        saveSetting.SetCurrentQuestionSaveData();
        saveSetting.SetCreatedAtSaveData();
        saveSetting.UserSelfGradeStatusUpdate();
        saveSetting.JsonSave();
        quizSetting.CloseDisplay();
        quizSetting.QuestionPanelInitialize();
        saveSetting.AutoLoad();
        saveSetting.SetQuestionWritingSaveData();

        // Answer history is loaded only outside preview mode.
        if (!manager.PreviewAnswerDisplayFlag)
        {
            saveSetting.UserAnswerHistoryLoad();
        }
        quizSetting.InitializeDisplay();
        this.c.StartLoadAnimation(true);
        this.c.StartCoroutine("WaitCircle");
    }

    /// <summary>
    /// タグの文字超えでポップアップの「OK」を押したら実施するメソッド
    /// </summary>
    public void EssayCharacterLimitOverOKButtonClick()
    {
        // The list holds zero-based question numbers, so 1 is added; for example, entry 2 opens
        // question 3.
        manager.CurrentQuestionIndex = manager.EssayCharacterLimitOverNumberList[0] + 1;

        // These locals shadow the fields of the same names for the rest of this method.
        QuizSetting quizSetting = FindObjectOfType<QuizSetting>();
        SaveSetting saveSetting = FindObjectOfType<SaveSetting>();

        saveSetting.SetCurrentQuestionSaveData();
        saveSetting.SetCreatedAtSaveData();
        saveSetting.JsonSave();
        quizSetting.CloseDisplay();
        quizSetting.QuestionPanelInitialize();
        saveSetting.AutoLoad();

        if (!manager.PreviewAnswerDisplayFlag)
        {
            saveSetting.UserAnswerHistoryLoad();
        }

        quizSetting.InitializeDisplay();
        // Unlike the grading path, the load animation starts with false here.
        this.c.StartLoadAnimation(false);
        this.c.StartCoroutine("WaitCircle");
    }

    /// <summary>
    /// ポップアップの「いいえ」か「OK」を押したら実施するメソッド
    /// </summary>
    public void GradeNoOrOKButtonClick()
    {
        // Only closes the modal state; nothing is graded or saved.
        manager.ModalWindowFlag = false;
    }

    private void OnDestroy()
    {
        ca = null;
        questionSelectMenu = null;
        questionNumberPanel = null;
        gradeButton = null;
        noActivePanel = null;
        gradeButtonText = null;
        gradeResultButton = null;
        manager = null;
        quizSetting = null;
        saveSetting = null;
        c = null;
        colorCodeConverter = null;
        json = null;
        shape = null;
    }
}
