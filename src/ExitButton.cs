/*
 * Lets the user leave the study scene through a confirmation dialog. OnClick picks a prompt from
 * stored preferences and the Manager's preview state, raises the modal flag, and opens the dialog
 * with ExitStudyScene and ExitNoClick as the yes and no callbacks. ExitStudyScene moves the
 * objects kept across scenes into the active scene and destroys WorkbooksManager. It then writes
 * the current question ids into WorkbooksManager's static reload fields and finally asks
 * MessageGetMinutes for messages. Update hides the button once judging has happened or the
 * preview-answer view is shown.
 */
using Jaltalia;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ExitButton : MonoBehaviour
{
    private CommonDialog ca;
    private Manager manager;
    private Controller c;
    public StudySceneData data;
    private MessageGetMinutes messageGetMinutes;
    private QuizSetting quizSetting;

    // Start is called before the first frame update
    void Start()
    {
        // References are looked up once here. If no object carries the GetMessages tag, the
        // GetComponent call below throws.
        manager = FindObjectOfType<Manager>();
        c = FindObjectOfType<Controller>();
        ca = GameObject.Find("Canvas_CommonDialog").GetComponent<CommonDialog>();
        quizSetting = FindObjectOfType<QuizSetting>();
        messageGetMinutes = GameObject
            .FindGameObjectWithTag("GetMessages")
            .GetComponent<MessageGetMinutes>();
    }

    // Update is called once per frame
    void Update()
    {
        // ユーザからの解答が記録されていれたら 解答結果画面ボタンを表示する
        if (manager.JudgeStatus)
        {
            // Deactivating the GameObject also stops Update, so the button stays hidden until
            // something else reactivates it.
            gameObject.SetActive(false);
        }
        else if (manager.PreviewAnswerDisplayFlag)
        {
            gameObject.SetActive(false);
        }
    }

    public void OnClick()
    {
        string confirmText = SelectConfirmText();
        // The modal flag stays true until a callback runs: ExitNoClick clears it, and
        // ExitStudyScene leaves it set while the scene is left.
        manager.ModalWindowFlag = true;
        ca.initialize(
            confirmText,
            "はい",
            ExitStudyScene,
            "いいえ",
            ExitNoClick,
            true,
            TextAnchor.MiddleCenter
        );
    }

    /// <summary>
    /// 「はい」ボタンのコールバック
    /// </summary>
    public void ExitStudyScene()
    {
        // DontDestroyOnLoadで残すオブジェクト
        if (StudySceneData.Instance) // 万が一nullでDestroyOnLoadになってたら
        {
            // Moving the instance out of the DontDestroyOnLoad scene into the active scene makes
            // it unload with that scene on the next load.
            SceneManager.MoveGameObjectToScene(
                StudySceneData.Instance,
                SceneManager.GetActiveScene()
            );
        }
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
            // Walks ReviewStudyDataObject0, 1, 2 and so on, stopping at the first missing index.
            // With objects 0 and 1 present, both are moved and the loop exits when 2 is not found.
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

        // Destroy is deferred to the end of the frame, and the static reload fields written below
        // belong to the class, so they outlive this instance.
        Destroy(GameObject.Find("WorkbooksManager"));

        c.ReleaseTextureMemory();

        // 一旦戻るときは現在の設問
        WorkbooksManager.sceneReloadWorkbookId = manager.WorkBookId;
        WorkbooksManager.sceneReloadBlockId = manager.BlockId;
        WorkbooksManager.sceneReloadChapterId = manager.ChapterId;
        WorkbooksManager.sceneReloadSectionId = manager.SectionId;
        WorkbooksManager.sceneReloadTermId = manager.TermId;
        // Only the true case is written here. When preview is off, the field keeps whatever value
        // it already holds.
        if (manager.PreviewAnswerDisplayFlag)
        {
            WorkbooksManager.isPreviewAnswerDisplayInStudyScene = true;
        }
        WorkbooksManager.isSceneReload = true;
        messageGetMinutes.GetMessage();
    }

    /// <summary>
    /// 「いいえ」ボタンのコールバックメソッド
    /// </summary>
    public void ExitNoClick()
    {
        manager.ModalWindowFlag = false;
    }

    /// <summary>
    /// 問題一覧に戻る時のダイアログメッセージを取得する
    /// </summary>
    /// <returns></returns>
    private string SelectConfirmText()
    {
        // A missing PREV_LIST_DISPLAY key is read as "list". Example: "list" with PrevSceneName
        // "StudyScene" and no preview gives the list text. "map-master" with preview on skips its
        // branch and gives the display text. Any other value without preview falls through to the
        // dashboard text.
        string prevList = PlayerPrefs.GetString("PREV_LIST_DISPLAY", "list");

        if (prevList == "dashboard")
        {
            if (
                PlayerPrefs.GetString("PrevSceneName") == "StudyScene"
                && !manager.PreviewAnswerDisplayFlag
            )
            {
                // 前にどこがあったにせよ、最初はマイドリルから
                return SentenceController.sentence.BackToText("dashboard");
            }
        }
        else if (prevList == "list" || prevList == "map-master")
        {
            if (
                PlayerPrefs.GetString("PrevSceneName") == "StudyScene"
                && !manager.PreviewAnswerDisplayFlag
            )
            {
                // 問題一覧に戻る
                return SentenceController.sentence.BackToText("list");
            }
        }
        //解答確認画面ボタンを表示する
        if (manager.PreviewAnswerDisplayFlag)
        {
            // 解答表示画面に戻る
            return SentenceController.sentence.BackToText("display");
        }
        // 本来弾かれるようなものなど万が一のdashboardに戻る
        return SentenceController.sentence.BackToText("dashboard");
    }

    /// <summary>
    /// OnDestroy
    /// </summary>
    private void OnDestroy()
    {
        ca = null;
        manager = null;
        c = null;
        data = null;
        messageGetMinutes = null;
        quizSetting = null;
    }
}
