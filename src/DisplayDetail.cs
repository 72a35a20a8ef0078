/*
 * Fills and drives the detail panel for whatever position WorkbooksManager currently points at.
 * Start looks up the child UI elements by fixed hierarchy paths and writes the localized labels
 * from SentenceController.sentence. It also wires the previous and next buttons to move the
 * manager's current question and reopen the display, and fixes the result panel layout. Select
 * then reads the manager's current workbook, block, chapter, section and term to fill the titles,
 * best score and medal, related page, question count, time limit, bookmark state and button
 * availability. Select therefore depends on the fields that Start has assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using Jaltalia.Model;
using Jaltalia;

public class DisplayDetail : MonoBehaviour
{

    /// <summary>
    /// Source of the current workbook, block, chapter, section and term and their ids; Select reads
    /// almost everything it shows from here.
    /// </summary>
    private WorkbooksManager manager;
    private BlocksList blist;
    /// <summary>
    /// Bookmark store that IsBookmarked consults.
    /// </summary>
    private LoadAndSaveBookMarks bookmarkManager;

    //詳細ページパネル各要素
    private GameObject detailLayoutPanel;         //キャンバス
    private GameObject buttonBookMark;            //しおりボタン親オブジェクト
    private GameObject bookMarkImage;             //しおり
    private GameObject detailWorkbookName;        //問題集名
    private GameObject detailTermName;            //詳細ページ
    private GameObject drillPlanetPanel;          //ドリルプラネットパネル
    private Button drillPlanetButton;         //ドリルプラネットリンクボタン
    private GameObject questionNumPanel;          //問題数パネル
    private GameObject questionNumPanelImage;     //問題数パネル画像
    private RectTransform questionNumPanelLine;   //問題数パネル画像ライン
    private Text questionNumPanelImageText;       //問題数パネル画像内テキスト
    private RectTransform questionNumPanelIcon;   //問題数パネル画像アイコン
    private GameObject relatedPagePanel;          //関連ページパネル
    private GameObject timeTrialPanel;            //タイムトライアルパネル
    private Text timeTrialPanelImageText;             //タイムトライアルパネル画像内テキスト
    private GameObject bestScorePanel;            //最高点パネル
    private GameObject resultScrollView;          //結果スクロールビュー
    private GameObject resultPanel;               //結果パネル
    private Text attention;                       //注意書きテキスト
    private TMP_Text startButtonText;                  //開始ボタンテキスト
    private TMP_Text termReviewButtonText;             //復習ボタンテキスト
    /// <summary>
    /// Supplies the best-score result that Select turns into the accuracy percentage and medal.
    /// </summary>
    private QuestionResultCalc calc;
    /// <summary>
    /// Maximum length a combined heading piece may reach before ConvertDetailTermName breaks the
    /// line; a string of 33 characters counts as over, one of 32 does not.
    /// </summary>
    private const int TITLE_CHARACTER_LIMIT = 32;


    //問題ボタン
    private Button nextQuestionButton;    //次の問題へボタン
    private TMP_Text nextQuestionButtonText;//次の問題へ文章
    private Image nextQuestionButtonImage;//次の問題へ画像
    private Button prevQuestionButton;    //前の問題へ
    private TMP_Text prevQuestionButtonText;//前の問題へ文章
    private Image prevQuestionButtonImage;//前の問題へ画像
    private Button detailCloseButton;     //閉じるボタン



    //Start is called before the first frame update
    void Start()
    {
        //データを取得
        manager = FindObjectOfType<WorkbooksManager>();
        // FindObjectOfType returns the first active instance it finds, so each of these components
        // is expected to exist once in the scene.
        blist = FindObjectOfType<BlocksList>();
        calc = FindObjectOfType<QuestionResultCalc>();
        bookmarkManager = FindObjectOfType<LoadAndSaveBookMarks>();

        // //自分の子供のCanvasを取得
        detailLayoutPanel = gameObject.transform.Find("DetailBackgroundPanel/DetailPanel/DetailLayoutPanel")?.gameObject;
        // Every later lookup hangs off detailLayoutPanel, so the path above must match the prefab
        // hierarchy exactly.
        buttonBookMark = detailLayoutPanel.transform.Find("DetailHeader/ButtonBookMark")?.gameObject;
        // Hidden when Setting.IsDrametia() is true; Select sets this object's visibility again
        // each time it runs.
        buttonBookMark.SetActive(!Setting.IsDrametia());
        bookMarkImage = buttonBookMark.transform.Find("Image")?.gameObject;
        detailWorkbookName = detailLayoutPanel.transform.Find("DetailHeader/DetailWorkbookName")?.gameObject;
        detailTermName = detailLayoutPanel.transform.Find("DetailHeader/DetailTermName")?.gameObject;
        drillPlanetPanel = detailLayoutPanel.transform.Find("DetailContentPanel/LayoutGroupPanel/DrillPlanetPanel")?.gameObject;
        drillPlanetButton = drillPlanetPanel.transform.Find("DrillPlanetButton")?.GetComponent<Button>();
        // The child is looked up by the exact name QusetionNumPanel, so the scene object must
        // carry that spelling.
        questionNumPanel = detailLayoutPanel.transform.Find("DetailContentPanel/LayoutGroupPanel/QusetionNumPanel")?.gameObject;

        relatedPagePanel = detailLayoutPanel.transform.Find("DetailContentPanel/LayoutGroupPanel/RelatedPagePanel")?.gameObject;
        // Only the static label is written here; Select fills the panel's variable text for each
        // term.
        relatedPagePanel.transform.Find("Image/Text").GetComponent<Text>().text = SentenceController.sentence.RelatedPageTitleText;
        relatedPagePanel.SetActive(!Setting.IsDrametia());

        bestScorePanel = detailLayoutPanel.transform.Find("DetailContentPanel/LayoutGroupPanel/BestScorePanel")?.gameObject;
        timeTrialPanel = detailLayoutPanel.transform.Find("DetailContentPanel/LayoutGroupPanel/TimeTrialPanel")?.gameObject;
        resultPanel = detailLayoutPanel.transform.Find("ResultPanel")?.gameObject;
        resultScrollView = detailLayoutPanel.transform.Find("ResultPanel/ResultScrollView")?.gameObject;
        attention = detailLayoutPanel.transform.Find("DetailContentPanel/Attention")?.GetComponent<Text>();
        attention.text = SentenceController.sentence.AttentionText;
        startButtonText = detailLayoutPanel.transform.Find("DetailHeader/StartButton/Text (TMP)").GetComponent<TMP_Text>();
        startButtonText.text = SentenceController.sentence.StartQuestionText;
        termReviewButtonText = detailLayoutPanel.transform.Find("DetailHeader/TermReviewButton/Text (TMP)").GetComponent<TMP_Text>();
        termReviewButtonText.text = SentenceController.sentence.ReviewQuestionText;

        // 「問題数」
        questionNumPanelImage = questionNumPanel.transform.Find("Image")?.gameObject;
        questionNumPanelLine = questionNumPanelImage.transform.Find("Image")?.GetComponent<RectTransform>();
        questionNumPanelImageText = questionNumPanelImage.transform.Find("Text").GetComponent<Text>();
        questionNumPanelImageText.text = SentenceController.sentence.QuestionNumTitleText;
        questionNumPanelIcon = questionNumPanelImage.transform.Find("Icon")?.GetComponent<RectTransform>();

        // 「タイムトライアル」
        timeTrialPanelImageText = timeTrialPanel.transform.Find("Image/Text").GetComponent<Text>();
        timeTrialPanelImageText.text = SentenceController.sentence.TimeTrialPanelImageText;


        //  アタッチ
        nextQuestionButton = transform.Find("DetailBackgroundPanel/ButtonControlePanel/NextQuestionButton").GetComponent<Button>();
        // Moves the manager's current position one question forward, then asks the manager to open
        // the detail display again for the new position.
        nextQuestionButton.onClick.AddListener(() =>
        {
            manager.SetCurrentNextQuestion();
            manager.OpenDetailDisplay();
        });
        nextQuestionButtonText = nextQuestionButton.transform.Find("Text (TMP)").GetComponent<TMP_Text>();
        nextQuestionButtonText.text = SentenceController.sentence.NextQuestionText;
        // The arrow image is a child of the label text, not of the button; Select recolours it
        // together with the text.
        nextQuestionButtonImage = nextQuestionButtonText.transform.Find("Image").GetComponent<Image>();

        prevQuestionButton = transform.Find("DetailBackgroundPanel/ButtonControlePanel/BackQuestionButton").GetComponent<Button>();
        // Mirrors the next button, one question back.
        prevQuestionButton.onClick.AddListener(() =>
        {
            manager.SetCurrentPrevQuestion();
            manager.OpenDetailDisplay();
        });
        prevQuestionButtonText = prevQuestionButton.transform.Find("Text (TMP)").GetComponent<TMP_Text>();
        prevQuestionButtonText.text = SentenceController.sentence.PreQuestionText;
        prevQuestionButtonImage = prevQuestionButtonText.transform.Find("Image").GetComponent<Image>();

        detailCloseButton = transform.Find("DetailBackgroundPanel/ButtonControlePanel/DetailCloseButton").GetComponent<Button>();



        // 注意テキストを非表示に
        attention.gameObject.SetActive(false);

        // タブを初期化
        NotApplyTabSwitched();

        // ユーザー情報を表示
        User user = new User();
        // load() fills the user fields before they are read below; a null school or name is shown
        // as an empty string.
        user.load();
        TextMeshProUGUI SchoolName = gameObject.transform.Find("DetailBackgroundPanel/SchoolName")?.gameObject.GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI UserName = gameObject.transform.Find("DetailBackgroundPanel/UserName")?.gameObject.GetComponent<TextMeshProUGUI>();
        SchoolName.text = user.school ?? "";
        UserName.text = user.name ?? "";

        // メダル画像の縦横比を保持
        bestScorePanel.transform.Find("Image/Parent/Medal").GetComponent<Image>().preserveAspect = true;
    }

    /// <summary>
    /// 無条件に結果を表示するようにする
    /// </summary>
    private void NotApplyTabSwitched()
    {
        // 結果のレイアウト情報を修正
        RectTransform resultPanelRectTransform = resultPanel.gameObject.GetComponent<RectTransform>();
        RectTransform resultScrollViewRectTransform = this.resultScrollView.GetComponent<RectTransform>();

        // Fixed anchored position and size for the result panel and its scroll view; they are
        // applied once from Start and nothing else in this class writes them again.
        float resultPanelAnchoredPositionX = -643.1211f;
        float resultPanelAnchoredPositionY = -569.5f;
        float resultPanelSizeDeltaX = 1286.335f;
        float resultPanelSizeDeltaY = 800.7141f;

        float resultScrollViewAnchoredPositionX = -0.00034612f;
        float resultScrollViewAnchoredPositionY = 0.0045853f;
        float resultScrollViewSizeDeltaX = 1287.487f;
        float resultScrollViewSizeDeltaY = 800.7141f;

        // anchoredPosition is measured relative to the anchors, so these values only place the
        // panel correctly with the anchors set in the prefab.
        resultPanelRectTransform.anchoredPosition = new Vector2(resultPanelAnchoredPositionX, resultPanelAnchoredPositionY);
        resultPanelRectTransform.sizeDelta = new Vector2(resultPanelSizeDeltaX, resultPanelSizeDeltaY);

        resultScrollViewRectTransform.anchoredPosition = new Vector2(resultScrollViewAnchoredPositionX, resultScrollViewAnchoredPositionY);
        resultScrollViewRectTransform.sizeDelta = new Vector2(resultScrollViewSizeDeltaX, resultScrollViewSizeDeltaY);
    }

    //「もんだい」ボタンが押されたときの処理
    public void Select()
    {
        //  show canvas

        //（ドリル座学）テキストリンクを変換
        if (Login.isExistTextLinkQuestion && Login.textLinkProcessCount < 1)
        {
            // The text-link conversion runs only while Login.textLinkProcessCount is below 1; the
            // count itself is not changed here.
            manager.CurrentWbExchangeTextLink();
        }

        // The panel is shown by enabling the Canvas component, which leaves the GameObject and
        // this script active.
        gameObject.GetComponent<Canvas>().enabled = true;

        // 復習に必要なノードID格納
        ReviewButton rb = detailLayoutPanel.transform.Find("DetailHeader/TermReviewButton")?.gameObject.GetComponent<ReviewButton>();
        // The review button receives the current workbook, block and chapter plus the term, which
        // TermReviewSetting uses to set up review.
        rb.SelectedWorkbook = manager.CurrentWorkbook;
        rb.SelectedBlock = manager.CurrentBlock;
        rb.SelectedChapter = manager.CurrentChapter;
        Term currentTerm = manager.CurrentTerm;
        rb.TermReviewSetting(currentTerm);
        Text detailName = detailWorkbookName.GetComponent<Text>();

        string value = manager.CurrentWorkbook.workbook_name;

        // 「あなたの正解率」
        QuestionResultCalc.Result result = calc.LoadBestScoresPerSectionAndTerm(manager.CurrentWorkbook, manager.CurrentBlock, manager.CurrentChapter, manager.CurrentSection, manager.CurrentTerm);
        // accuracy is the best result measured against the maximum; completedAccuracy passes max
        // for both arguments, giving the value a full score would produce, and both go to
        // LoadMedalImages.
        float accuracy = ProgressBarUtil.CreatePercentageFloatValue(((float)result.result), ((float)result.max));
        float completedAccuracy = ProgressBarUtil.CreatePercentageFloatValue(((float)result.max), ((float)result.max));
        // When FloatHelper flags the computed value, it falls back to 0 so that the medal and the
        // text still get a usable number.
        if (FloatHelper.IsFloatValueException(accuracy))
        {
            accuracy = 0f;
        }

        GameObject bestScoremedalObj = bestScorePanel.transform.Find("Image/Parent/Medal")?.gameObject;
        // The medal is chosen after the fallback, so a flagged value is treated as 0 here as well.
        manager.LoadMedalImages(bestScoremedalObj, accuracy, completedAccuracy, true);

        string accuracyString = ProgressBarUtil.CreatePercentageString(accuracy);
        // The label, the formatted percentage and a full-width percent sign are concatenated into
        // one string.
        bestScorePanel.transform.Find("BestScoreText").gameObject.GetComponent<Text>().text = SentenceController.sentence.CorrectAanswerRateText + accuracyString + "％";

        // The workbook name passes through AdjustLineBreak before it is shown.
        detailName.text = AdjustLineBreak(value);
        // Each non-empty level name gets a trailing full-width space as a separator; an empty name
        // contributes nothing, so that level drops out of the heading.
        string blockTitle = "";
        if (manager.CurrentBlock.block_name != "")
        {
            blockTitle = manager.CurrentBlock.block_name + "　";
        }

        string chapterTitle = "";
        if (manager.CurrentChapter.chapter_name != "")
        {
            chapterTitle = manager.CurrentChapter.chapter_name + "　";
        }

        string sectionTitle = "";
        if (manager.CurrentSection.section_name != "")
        {
            sectionTitle = manager.CurrentSection.section_name + "　";
        }

        string termTitle = "";
        if (currentTerm.term_name != "")
        {
            termTitle = currentTerm.term_name + "　";
        }

        // Line breaks are decided on these space-suffixed pieces, so the separators count toward
        // the 32-character limit.
        string currentTermTitle = ConvertDetailTermName(blockTitle, chapterTitle, sectionTitle, termTitle);
        detailTermName.GetComponent<VerticalScrollText>().SetText(currentTermTitle);

        //（ドリル座学）ドリルプラネットボタンの表示設定
        Questions firstQuestion = currentTerm.questions.Count > 0 ? currentTerm.questions[0] : null;
        string drillPlanetLink = firstQuestion != null
            ? firstQuestion.external_link
            : "";
        manager.DisplayDrillPlanetButton(drillPlanetPanel, drillPlanetButton, drillPlanetLink);

        //今勉強するページの関連ページ「 教科書30～31 」を表示
        relatedPagePanel.GetComponentInChildren<Text>().text = currentTerm.details.related_page;

        //問題数「 2問 」を表示
        questionNumPanel.GetComponentInChildren<Text>().text = SentenceController.sentence.QuestionNumText(currentTerm.questions.Count);

        //タイムトライアルの「タイム」表示判定
        if (manager.CurrentTerm.is_original_question_bundle)
        {
            // The time row is shown only for terms flagged is_original_question_bundle; minutes
            // and seconds are zero-padded, so 3 min 5 s displays as 03:05.
            timeTrialPanel.SetActive(true);
            if (manager.CurrentTerm.answer_time != null)
            {

                string strMin = manager.CurrentTerm.answer_time.min.ToString("00");
                string strSec = manager.CurrentTerm.answer_time.sec.ToString("00");
                timeTrialPanel.GetComponentInChildren<Text>().text = strMin + ":" + strSec;
            } else
            {
                // Without an answer time the panel stays visible with empty text.
                timeTrialPanel.GetComponentInChildren<Text>().text = "";
            }
        }
        else
        {
            timeTrialPanel.SetActive(false);
        }

        // The result list is re-initialised on every call to Select.
        resultScrollView.GetComponent<ResultDetailScrollPanel>().Init();

        //しおり表示設定
        buttonBookMark.GetComponent<ToggleBookmark>().AttachBookmark();
        // The bookmark image shows whether the current position is already stored in
        // LoadAndSaveBookMarks.
        if (IsBookmarked())
        {
            bookMarkImage.SetActive(true);
        }
        else
        {
            bookMarkImage.SetActive(false);
        }

        //ボタン処理
        if (manager.JudgeNextQuestion(manager.CurrentWorkBookId, manager.CurrentBlockId, manager.CurrentChapterId, manager.CurrentSectionId, manager.CurrentTermId) || manager.JudgeNextAllWorkbookNoPublishQuestion(manager.CurrentWorkBookId, manager.CurrentBlockId, manager.CurrentChapterId, manager.CurrentSectionId, manager.CurrentTermId))
        {
            // If either judge returns true, the Button component is disabled and its text and
            // arrow are drawn in grey (0.557 on each channel); otherwise they get the active
            // colour and the button is enabled again.
            nextQuestionButton.enabled = false;
            nextQuestionButtonText.color = new Color(0.5568628f, 0.5568628f, 0.5568628f);
            nextQuestionButtonImage.color = new Color(0.5568628f, 0.5568628f, 0.5568628f);
        }
        else
        {
            nextQuestionButton.enabled = true;
            nextQuestionButtonText.color = new Color(0.2392157f, 0.5490196f, 0.3294118f);
            nextQuestionButtonImage.color = new Color(0.2392157f, 0.5490196f, 0.3294118f);
        }

        if (manager.JudgePrevQuestion(manager.CurrentWorkBookId, manager.CurrentBlockId, manager.CurrentChapterId, manager.CurrentSectionId, manager.CurrentTermId) || manager.JudgePrevAllWorkbookNoPublishQuestion(manager.CurrentWorkBookId, manager.CurrentBlockId, manager.CurrentChapterId, manager.CurrentSectionId, manager.CurrentTermId))
        {
            // Applies the same rule to the previous button, using the Prev judges.
            prevQuestionButton.enabled = false;
            prevQuestionButtonText.color = new Color(0.5568628f, 0.5568628f, 0.5568628f);
            prevQuestionButtonImage.color = new Color(0.5568628f, 0.5568628f, 0.5568628f);
        }
        else
        {
            prevQuestionButton.enabled = true;
            prevQuestionButtonText.color = new Color(0.2392157f, 0.5490196f, 0.3294118f);
            prevQuestionButtonImage.color = new Color(0.2392157f, 0.5490196f, 0.3294118f);
        }

        // 全員の問題かどうか
        var isAllWorkbookId = manager.CurrentWorkbook.workbook_id == "f4d7bd3c-6826-4872-8393-8fc41b85f855";
        // 塾専用か
        var isDrametia = Setting.IsDrametia();
        // The bookmark and the prev/next buttons are shown only when neither IsDrametia nor the
        // fixed-workbook match holds; this overrides the bookmark visibility set in Start.
        var isVisibleButton = !(isDrametia || isAllWorkbookId);

        buttonBookMark.SetActive(isVisibleButton);
        prevQuestionButton.gameObject.SetActive(isVisibleButton);
        nextQuestionButton.gameObject.SetActive(isVisibleButton);
    }

    /// <summary>
    /// ブロック名、章名、節名、問題ページ名を結合して表示形式を決定する
    /// </summary>
    /// <param name="blockTitle">ブロック名</param>
    /// <param name="chapterTitle">章名</param>
    /// <param name="sectionTitle">節名</param>
    /// <param name="termTitle">問題ページ名</param>
    private string ConvertDetailTermName(string blockTitle, string chapterTitle, string sectionTitle, string termTitle)
    {
        // All candidate lengths are computed before any newline is appended, so every check
        // compares text without breaks.
        var arigato = blockTitle + chapterTitle;
        var mArigato = blockTitle + chapterTitle + sectionTitle;
        var tadaima = blockTitle + chapterTitle + sectionTitle + termTitle;
        var otsukaresamadesu = chapterTitle + sectionTitle + termTitle;
        var otsukareshadesu = chapterTitle + sectionTitle;
        var yudanshitedesu = sectionTitle + termTitle;

        // Example with pieces of length 20, 15, 10 and 10 (separators included): block+chapter is
        // 35 > 32, so a break follows the block; chapter+section is 25, not over, but
        // chapter+section+term is 35, so a break follows the section, giving block / chapter
        // section / term.
        if (IsCharacterOver(arigato))
        {
            blockTitle += AddNewLine();
            if (IsCharacterOver(otsukareshadesu))
            {
                chapterTitle += AddNewLine();
                if (IsCharacterOver(yudanshitedesu))
                {
                    sectionTitle += AddNewLine();
                }
            }
            else if (IsCharacterOver(otsukaresamadesu))
            {
                sectionTitle += AddNewLine();
            }
        }
        else if (IsCharacterOver(mArigato))
        {
            // Block and chapter fit together but adding the section overflows, so the break goes
            // after the chapter; section+term is then checked for a second break.
            chapterTitle += AddNewLine();
            if (IsCharacterOver(yudanshitedesu))
            {
                sectionTitle += AddNewLine();
            }
        }
        else if (IsCharacterOver(tadaima))
        {
            // Only the full string overflows, so a single break goes before the term.
            sectionTitle += AddNewLine();
        }

        // When nothing overflows, the pieces are simply joined, keeping the trailing separator on
        // the last non-empty one.
        var kaeru = blockTitle + chapterTitle + sectionTitle + termTitle;
        return kaeru;
    }

    /// <summary>
    /// 32文字を超えるか判定
    /// </summary>
    private bool IsCharacterOver(string title)
    {
        var result = false;
        // The test is strictly greater than the limit, using string.Length, which counts UTF-16
        // characters.
        if (TITLE_CHARACTER_LIMIT < title.Length)
        {
            result = true;
        }
        return result;
    }

    /// <summary>
    /// 改行コードを返す
    /// </summary>
    private string AddNewLine()
    {
        // Environment.NewLine depends on the platform: \r\n on Windows and \n elsewhere, whereas
        // AdjustLineBreak inserts \n.
        var newLine = System.Environment.NewLine;
        return newLine;
    }

    //しおりがあるかチェックする
    public bool IsBookmarked()
    {
        // Builds a temporary bookmark from the manager's current ids only so that its Id() can be
        // compared against the stored bookmarks.
        Bookmark bookmarkJudge = new Bookmark();
        bookmarkJudge.bookmarkFragment = new Bookmark.BookmarkFragment();
        bookmarkJudge.bookmarkFragment.workbook_id = manager.CurrentWorkBookId;
        bookmarkJudge.bookmarkFragment.block_id = manager.CurrentBlockId;
        bookmarkJudge.bookmarkFragment.section_id = manager.CurrentSectionId;
        bookmarkJudge.bookmarkFragment.chapter_id = manager.CurrentChapterId;
        bookmarkJudge.bookmarkFragment.term_id = manager.CurrentTermId;

        return bookmarkManager.IsBookmarkExist(bookmarkJudge);

    }

    /// <summary>
    /// 改行詰め項目の処理
    /// </summary>
    /// <param name="name">問題集の名前</param>
    private string AdjustLineBreak(string name)
    {
        // Names that match neither rule are returned as given.
        var adjustedName = name;

        // 改行詰め項目
        if (name.Contains("地図マスター"))
        {
            // マスターの文字がでてきたら改行コードを挿入する
            var insertPosition = name.IndexOf("マスター");
            // IndexOf finds the first マスター in the name, so the break goes before that occurrence.
            adjustedName = name.Insert(insertPosition, "\n");
        } else if (adjustedName.Length == 5)
        {
            // 文字数が5文字のとき、改行コードを挿入する
            adjustedName = name.Insert(3, "\n");
        }

        // A five-character name such as ABCDE becomes ABC, newline, DE; this rule applies only
        // when the first one did not.
        return adjustedName;
    }

    private void OnDestroy()
    {
        // Drops the references this component holds once it is destroyed.
        manager = null;
        blist = null;
        calc = null;
        bookmarkManager = null;

        detailLayoutPanel = null;
        buttonBookMark = null;
        bookMarkImage = null;
        detailWorkbookName = null;
        detailTermName = null;
        drillPlanetPanel = null;
        drillPlanetButton = null;
        questionNumPanel = null;

        questionNumPanelImage = null;
        questionNumPanelLine = null;
        questionNumPanelImageText = null;
        questionNumPanelIcon = null;
        relatedPagePanel = null;
        timeTrialPanel = null;

        timeTrialPanelImageText = null;
        bestScorePanel = null;
        resultScrollView = null;
        resultPanel = null;
        attention = null;
        startButtonText = null;
        termReviewButtonText = null;

        nextQuestionButton = null;
        nextQuestionButtonText = null;
        nextQuestionButtonImage = null;
        prevQuestionButton = null;
        prevQuestionButtonText = null;
        prevQuestionButtonImage = null;
        detailCloseButton = null;
    }
}
