/*
 * Handles leaving the grade result screen. Start labels this button from the stored list mode and
 * wires the next-question and retry buttons. Each of those sets a flag, may update StudySceneData,
 * and then runs OnClick. OnClick disables both buttons and moves StudySceneData into the active
 * scene on a plain exit. NextReviewQuestionDisplayProcess then either loads the next review
 * question or calls EndStudyQuestion. That method uses IsNextQuestion to choose between destroying
 * WorkbooksManager and requesting messages, reloading through LoadingScene, or loading StudyScene
 * again.
 */
using Jaltalia;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ResultSendButton : MonoBehaviour
{
    private Manager manager;

    private QuizSetting quizSetting;

    private CommonDialog ca;

    // 「前の画面に戻る」ボタンに渡す、StudySceneに渡していたデータ
    public StudySceneData data;

    /// <summary>
    /// 未送信を送れなかったときのリスト
    /// </summary>
    private string answerUnsent;
    private MessageGetMinutes messageGetMinutes;

    //バックグラウンド対策によるXMLHttpRequestでのデータ送信対策
    private WorkbooksScriptableObject so;
    private Sheets unSendSheets;

    private GameObject gradeResultCanvas;
    private Button nextQuestionButton;
    private Button backWelcomeSceneButton;

    /// <summary>
    /// IsReviewNextQuestion chooses loading the next review question. IsNextQuestion keeps
    /// StudySceneData in place and sends EndStudyQuestion to a scene load instead of the exit path.
    /// Both are set only by the listeners in Start.
    /// </summary>
    private bool IsReviewNextQuestion;
    private bool IsNextQuestion;

    public WorkbooksManager workbooksManager;

    // Start is called before the first frame update
    void Start()
    {
        // ゲームオブジェクト取得
        manager = FindObjectOfType<Manager>();
        // GameObject.Find needs an active object named WorkbooksManager; without one, this line
        // throws.
        workbooksManager =
            GameObject.Find("WorkbooksManager").GetComponent<WorkbooksManager>();
        ca = GameObject.Find("Canvas_CommonDialog").GetComponent<CommonDialog>();
        quizSetting = FindObjectOfType<QuizSetting>();
        messageGetMinutes = GameObject
            .FindGameObjectWithTag("GetMessages")
            .GetComponent<MessageGetMinutes>();

        gradeResultCanvas = GameObject.Find("GradeResultCanvas");

        nextQuestionButton = gradeResultCanvas
            .transform.Find("NextQuestionButton")
            .gameObject.GetComponent<Button>();

        backWelcomeSceneButton = gameObject.GetComponent<Button>();

        UnityEngine.UI.Text backText = transform.Find("Text").GetComponent<UnityEngine.UI.Text>();
        backText.fontSize = 36;
        backText.color = new Color32(255, 255, 255, 255);
        backText.gameObject.SetActive(true);
        // A missing key is read as "list". Any other value, such as map-master, keeps the label's
        // existing text.
        switch (PlayerPrefs.GetString("PREV_LIST_DISPLAY", "list"))
        {
            case "dashboard":
                backText.text =
                    SentenceController.sentence.GradeResultBackToText("dashboard");
                break;
            case "list":
                backText.text =
                    SentenceController.sentence.GradeResultBackToText("list");
                break;
        }

        // In review mode the next button only sets IsReviewNextQuestion. Otherwise
        // MoveNextQuestion advances StudySceneData before OnClick, so the data is ready before any
        // scene load.
        nextQuestionButton.onClick.AddListener(() =>
        {
            if (manager.ReviewDisplayFlag)
            {
                IsReviewNextQuestion = true;
                OnClick();
            }
            else
            {
                IsNextQuestion = true;
                MoveNextQuestion();
                OnClick();
            }
        });

        // The retry button is optional; the null-conditional calls skip wiring it when it is
        // absent.
        var _retryButton = gradeResultCanvas.transform.Find("RetryButton")?.GetComponent<Button>();
        _retryButton?.onClick.AddListener(() =>
        {
            IsNextQuestion = true;
            Retry();
            OnClick();
        });

        // One fixed workbook id gets a fixed label in place of the one set above.
        if (workbooksManager.CurrentWorkBookId == "f4d7bd3c-6826-4872-8393-8fc41b85f855")
        {
            backWelcomeSceneButton
                .transform.Find("Text")
                .GetComponent<Text>().text = "いちらんへもどる";
        }
    }

    /// <summary>
    /// OnDestroy
    /// </summary>
    void OnDestroy()
    {
        manager = null;
        quizSetting = null;
        ca = null;
        answerUnsent = null;
        messageGetMinutes = null;
        unSendSheets = null;
        gradeResultCanvas = null;
        nextQuestionButton = null;
        backWelcomeSceneButton = null;
        workbooksManager = null;
    }

    public void OnClick()
    {
        // 次の問または一覧に戻るの解答状態におけるOnClick時の処理が完了するまでは両者ともに非アクティブにする
        nextQuestionButton.interactable = false;
        backWelcomeSceneButton.interactable = false;

        // The data object is moved first, before the branch that may load a scene.
        ReleaseStudySceneDataDontDestroyOnLoad();
        NextReviewQuestionDisplayProcess();
    }

    public void ReleaseStudySceneDataDontDestroyOnLoad()
    {
        // Only a plain exit (not review, not next or retry) moves StudySceneData.Instance into the
        // active scene so it unloads with it. Next and retry keep it across the load.
        if (!manager.ReviewDisplayFlag && !IsNextQuestion)
        {
            SceneManager.MoveGameObjectToScene(
                StudySceneData.Instance,
                SceneManager.GetActiveScene()
            );
        }
    }

    /// <summary>
    /// レビュー時の問題表示を進める
    /// </summary>
    public void NextReviewQuestionDisplayProcess()
    {
        if (manager.ReviewDisplayFlag)
        {
            if (PlayerPrefs.HasKey("ReviewDataIndex"))
            {
                // The stored index is advanced and saved before the lookup: ReviewDataIndex 2
                // becomes 3, and ReviewStudyDataObject3 is checked.
                int index = PlayerPrefs.GetInt("ReviewDataIndex");

                //避けるレビュー問題index
                index++;
                PlayerPrefs.SetInt("ReviewDataIndex", index);
                GameObject nextObj = GameObject.Find($"ReviewStudyDataObject{index}");
                if (nextObj)
                {
                    if (IsReviewNextQuestion)
                    {
                        LoadNextQuestion();
                    }
                    else
                    {
                        // Without IsReviewNextQuestion, the index still advances but the study
                        // ends.
                        EndStudyQuestion();
                    }
                }
                else
                {
                    // Past the last review object the key is removed, so a later review run starts
                    // without a stored index.
                    PlayerPrefs.DeleteKey("ReviewDataIndex");
                    EndStudyQuestion();
                }
            }
            else
            {
                EndStudyQuestion();
            }
        }
        else
        {
            EndStudyQuestion();
        }
    }

    public void LoadNextQuestion()
    {
        // EndStudyQuestion is not run on this path, so the review objects are not moved.
        FadeManager.Instance.LoadScene("StudyScene", 0.25f);
    }

    /// <summary>
    /// データを送り終えたらシーン遷移を可能にする
    /// セットID一覧にもどるが押された時の処理
    /// </summary>
    public void EndStudyQuestion()
    {
        if (manager.ReviewDisplayFlag)
        {
            // isReviewButton消さないように
            GameObject IsReview = GameObject.Find("isReviewButton");
            if (IsReview != null)
            {
                SceneManager.MoveGameObjectToScene(IsReview, SceneManager.GetActiveScene());
            }
            // review studyDataObject  一旦消さないようにする
            bool isReviewData = true;
            int number = 0;
            while (isReviewData)
            {
                GameObject ReviewQuestionData = GameObject.Find($"ReviewStudyDataObject{number}");

                if (!ReviewQuestionData)
                {
                    break;
                }

                SceneManager.MoveGameObjectToScene(
                    ReviewQuestionData,
                    SceneManager.GetActiveScene()
                );
                number++;
            }
        }
        // A plain exit destroys WorkbooksManager and hands over to GetMessage. The rest of the
        // method serves only next and retry.
        if (!IsNextQuestion)
        {
            Destroy(GameObject.Find("WorkbooksManager"));
            messageGetMinutes.GetMessage();
            return;
        }

        // While question images are not finished downloading, the scene goes through LoadingScene
        // with the reload ids instead of straight into StudyScene.
        if (!workbooksManager.IsQuestionImageDownloadFinishedCheck())
        {
            SceneReloadOpenListQuestion();
        }
        else
        {
            FadeManager.Instance.LoadScene("StudyScene", 0.25f);
        }
    }

    /// <summary>
    /// 現在のquestion一覧にもどる際にシーンをリロードする
    /// </summary>
    public void SceneReloadOpenListQuestion()
    {
        // After MoveNextQuestion, the current ids already point at the next question, and those
        // are what is stored here.
        WorkbooksManager.sceneReloadWorkbookId = workbooksManager.CurrentWorkBookId;
        WorkbooksManager.sceneReloadBlockId = workbooksManager.CurrentBlockId;
        WorkbooksManager.sceneReloadChapterId = workbooksManager.CurrentChapterId;
        WorkbooksManager.sceneReloadSectionId = workbooksManager.CurrentSectionId;
        WorkbooksManager.sceneReloadTermId = workbooksManager.CurrentTermId;
        ImageDownload.isLoadingScene = true;
        WorkbooksManager.isSceneReload = true;
        FadeManager.Instance.LoadScene("LoadingScene", 0.25f);
    }

    /// <summary>
    /// 次の問題に進むボタンを押した時のフラグリセット
    /// WorkbookManagerのデータも更新しておく
    /// </summary>
    public void MoveNextQuestion()
    {
        manager.DisplayGradeResultScreenFlg = false;
        PlayerPrefs.DeleteKey("AnswerSaveData");
        PlayerPrefs.DeleteKey("MIDDLE_ANSWER_SECOND");
        // Find throws if no StudySceneDataObject is active. This local hides the public data
        // field.
        StudySceneData data = GameObject
            .Find("StudySceneDataObject")
            .GetComponent<StudySceneData>();

        // SetNextQuestion runs first, fed with the ids of the question just finished. The Current*
        // values read below are valid only after it.
        workbooksManager.SetNextQuestion(
            data.workbook_id,
            data.block_id,
            data.chapter_id,
            data.section_id,
            data.term_id,
            data.question_bundle_id
        );

        // StudySceneData内の情報更新
        data.workbook_id = workbooksManager.CurrentWorkBookId;
        // Names, questions and settings are copied from the new current workbook, block, chapter,
        // section and term, so StudySceneData describes the next question.
        data.workbook_name = workbooksManager.CurrentWorkbook.workbook_name;
        data.block_id = workbooksManager.CurrentBlockId;
        data.block_name = workbooksManager.CurrentBlock.block_name;
        data.chapter_id = workbooksManager.CurrentChapterId;
        data.chapter_name = workbooksManager.CurrentChapter.chapter_name;
        data.section_id = workbooksManager.CurrentSectionId;
        data.section_name = workbooksManager.CurrentSection.section_name;
        data.term_id = workbooksManager.CurrentTermId;
        data.term_name = workbooksManager.CurrentTerm.term_name;
        data.is_original_question_bundle =
            workbooksManager.CurrentTerm.is_original_question_bundle;
        data.answer_input_method = workbooksManager.CurrentWorkbook.answer_input_method;
        data.has_memo = workbooksManager.CurrentWorkbook.has_memo;
        data.questions = workbooksManager.CurrentTerm.questions;
        data.question_bundle_id = workbooksManager.CurrentTerm.question_bundle_id;
        data.external_link_params = workbooksManager.CurrentTerm.external_link_params;

        data.question_groups = workbooksManager.CurrentTerm.question_groups;
        data.isSuspended = false;
    }

    /// <summary>
    /// もう一度挑戦するボタンを押した時のフラグリセット
    /// </summary>
    private void Retry()
    {
        // Resets the same flag and saved answer keys as MoveNextQuestion but keeps the ids, so the
        // same question is loaded again.
        manager.DisplayGradeResultScreenFlg = false;
        PlayerPrefs.DeleteKey("AnswerSaveData");
        PlayerPrefs.DeleteKey("MIDDLE_ANSWER_SECOND");

        StudySceneData data = GameObject
            .Find("StudySceneDataObject")
            .GetComponent<StudySceneData>();
        data.isSuspended = false;
    }
}
