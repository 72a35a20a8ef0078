/*
 * Drives one term row in a workbook list. UpdateView takes a TermItem, stores its workbook, block,
 * chapter, section and term, and refreshes the label, badge, bookmark icon, score bars and lock
 * state. When webglFlg is false, it also sets up the image download button. The row is reused for
 * different items, so each refresh first undoes state left by the previous term, such as corner
 * roundness, runtime click listeners and a hidden download button. SelectTerm opens the term only
 * once its images are present; until then, the row's button and the download button both queue an
 * image download with a progress bar keyed by the term's five ids.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using Shapes2D;
using UnityEngine.Networking;
using BestHTTP;
using Jaltalia;
using Jaltalia.Model;
using Jaltalia.Toc;

public class TermButton : MonoBehaviour, IBookmarkToggleMessageTarget, ITermButton
{
    [SerializeField]
    RectTransform rectTransform;
    [SerializeField]
    TMP_Text name;
    [SerializeField]
    Button button;
    [SerializeField]
    BaseProgressBar originalProgressBar;
    [SerializeField]
    BaseProgressBar drametiaProgressBar;
    [SerializeField]
    GameObject medalImage;
    [SerializeField]
    GameObject attention;
    [SerializeField]
    GameObject bookmarkIcon;
    [SerializeField]
    Text correctText;
    [SerializeField]
    Text correctResultText;
    [SerializeField]
    Text answeredResultText;
    [SerializeField]
    Shape shape;
    [SerializeField]
    GameObject lockPanel;
    [SerializeField]
    Shape lockShape;
    [SerializeField]
    GameObject imageDownloadButtonPrefab;
    [SerializeField]
    GameObject imageProgressPrefab;
    [SerializeField]
    GameObject imageProgressTextPrefab;

    /// <summary>
    /// Break point for SetName: the first line keeps this many characters, and the second keeps at
    /// most this many plus an ellipsis.
    /// </summary>
    private const int TERM_NAME_NEW_LINE_POS = 25;

    public Jaltalia.Model.Workbook Workbook { get; set; }
    public Jaltalia.Model.Block Block { get; set; }
    public Jaltalia.Model.Chapter Chapter { get; set; }
    public Jaltalia.Model.Section Section { get; set; }
    public Term Term { get; set; }

    WorkbooksManager manager;
    BadgeManager badgeManager;
    LoadAndSaveBookMarks bookmarkManager;
    QuestionResultCalc calc;
    DisplayDetail displayDetail;

    public bool fileExistFlg = false;
    public bool imageInfoExistFlg = false;
    string imageProgressName;
    GameObject imageDownloadButton;
    GameObject imageProgressText;
    GameObject imageProgress;

    bool webglFlg = false;

    /// <summary>
    /// Later methods dereference these scene singletons without null checks, so each one must exist
    /// in the scene when the row wakes.
    /// </summary>
    void Awake()
    {
        manager = FindObjectOfType<WorkbooksManager>();
        badgeManager = FindObjectOfType<BadgeManager>();
        bookmarkManager = FindObjectOfType<LoadAndSaveBookMarks>();
        calc = FindObjectOfType<QuestionResultCalc>();
        displayDetail = FindObjectOfType<DisplayDetail>();
    }

    public void UpdateView(IItemData itemData, int? index = null)
    {
        // Expects a TermItem and points the item back at this row.
        var termItem = itemData as TermItem;
        termItem.TermObject = this;

        // A non-null index moves the row to that position among its siblings; null leaves the
        // hierarchy order alone.
        if (index != null)
        {
            this.transform.SetSiblingIndex((int)index);
        }

        Workbook = termItem.Workbook;
        Block = termItem.Block;
        Chapter = termItem.Chapter;
        Section = termItem.Section;
        Term = termItem.Term;

        // Joins the five ids, so workbook w1, block b2, chapter c3, section s4 and term t5 give
        // "TermButtonImageProgressw1-b2-c3-s4-t5". This string names the progress object and is
        // the key added to the manager's waiting download list.
        imageProgressName = "TermButtonImageProgress" + Workbook.workbook_id + "-" + Block.block_id + "-"
                          + Chapter.chapter_id + "-" + Section.section_id + "-" + Term.term_id;

        // The corners are cleared first because a reused row may still carry roundness set for a
        // previous item at the list's edge.
        ResetRoundShape();
        SetName(termItem.Name);
        SetBadge();
        // SetBookMark must run before SetImageDownloadButton, which places the download button
        // according to whether the bookmark icon is active.
        SetBookMark();
        SetProgressBar();
        SetLock(termItem.IsLocked);

        if (!webglFlg)
        {
            SetImageDownloadButton();
            checkDownloadImageFiles();
        }
    }

    /// <summary>
    /// Rounds only the bottom-left corner of both the row shape and the lock overlay, so the two
    /// outlines stay identical.
    /// </summary>
    public void SetBottomLeftRoundShape()
    {
        shape.settings.roundnessBottomLeft = 30;
        lockShape.settings.roundnessBottomLeft = 30;
    }

    public void SetBottomRightRoundShape()
    {
        shape.settings.roundnessBottomRight = 30;
        lockShape.settings.roundnessBottomRight = 30;
    }

    public void ResetRoundShape()
    {
        shape.settings.roundnessBottomLeft = 0;
        shape.settings.roundnessBottomRight = 0;
        lockShape.settings.roundnessBottomLeft = 0;
        lockShape.settings.roundnessBottomRight = 0;
    }

    void SetLock(bool isLocked)
    {
        lockPanel.SetActive(isLocked);
        button.interactable = !isLocked;
    }

    void SetName(string name)
    {
        var termName = name;
        // For a 30-character name, the result is the first 25 characters, a newline, then the
        // remaining 5. For a 60-character name, the tail of 35 is cut to 25 characters plus "...".
        // Names of 25 characters or fewer stay on one line.
        if (TERM_NAME_NEW_LINE_POS < name.Length)
        {
            var head = name.Substring(0, TERM_NAME_NEW_LINE_POS);
            var tail = name.Substring(TERM_NAME_NEW_LINE_POS);
            if (TERM_NAME_NEW_LINE_POS < tail.Length)
            {
                tail = tail.Substring(0, TERM_NAME_NEW_LINE_POS) + "...";
            }
            termName = head + Environment.NewLine + tail;
        }
        this.name.text = termName;
    }

    void SetBadge()
    {
        // The attention marker shows only when all five ids match the location saved in the badge
        // manager.
        attention.SetActive(
            Block.block_id == badgeManager.saveBlockId &&
            Workbook.workbook_id == badgeManager.saveWorkbookId &&
            Chapter.chapter_id == badgeManager.saveChapterId &&
            Section.section_id == badgeManager.saveSectionId &&
            Term.term_id == badgeManager.saveTermId
        );
    }

    void SetBookMark()
    {
        // In Drametia mode the bookmark marker is always hidden, even if a matching bookmark exists.
        if (!Setting.IsDrametia() &&
            bookmarkManager.bookmarks_so.bookmarks.bookmarks.Exists(x =>
            x.bookmarkFragment.workbook_id == Workbook.workbook_id &&
            x.bookmarkFragment.block_id == Block.block_id &&
            x.bookmarkFragment.chapter_id == Chapter.chapter_id &&
            x.bookmarkFragment.section_id == Section.section_id &&
            x.bookmarkFragment.term_id == Term.term_id))
        {
            On();
        }
        else
        {
            Off();
        }
    }

    void SetProgressBar()
    {
        // Reads the best score for this exact term. Its result and max values feed both the medal
        // image and the percentage texts.
        QuestionResultCalc.Result resultCalc =
            calc.LoadBestScoresPerSectionAndTerm(Workbook, Block, Chapter, Section, Term);
        float resultPercentage =
            ProgressBarUtil.CreatePercentageFloatValue(resultCalc.result * 1f, resultCalc.max * 1f);
        float answeredPercentage =
            ProgressBarUtil.CreatePercentageFloatValue(resultCalc.max * 1f, resultCalc.max * 1f);
        manager.LoadMedalImages(
            medalImage,
            resultPercentage,
            answeredPercentage,
            false
        );
        string resultString =
            ProgressBarUtil.CreatePercentageString(resultPercentage);
        string answeredString =
            ProgressBarUtil.CreatePercentageString(answeredPercentage);
        correctText.text = SentenceController.sentence.CorrectAanswerRateText;

        // The correct-rate label and its value are shown only when the answered percentage is
        // exactly 100.
        if (answeredPercentage != 100f)
        {
            correctText.enabled = false;
            correctResultText.enabled = false;
        }
        else
        {
            correctText.enabled = true;
            correctResultText.enabled = true;
        }

        // With no score and no questions, both texts are forced to "0%" instead of using the
        // formatted percentage strings.
        if (resultCalc.result == 0 && resultCalc.max == 0)
        {
            correctResultText.text = "0%";
            answeredResultText.text = "0%";
        }
        else
        {
            correctResultText.text = resultString + "%";
            answeredResultText.text = answeredString + "%";
        }

        // Only one of the two bars is updated, chosen by the Drametia setting. The bar for the
        // other mode is never activated here.
        var progressBar = Setting.IsDrametia() ? drametiaProgressBar : originalProgressBar;
        progressBar.gameObject.SetActive(true);
        // The bar value is parsed back from the formatted string, so it carries the same rounding
        // as the displayed text.
        progressBar.Value = float.Parse(resultString);
        progressBar.SetActivePercents(float.Parse(answeredString) > 0.0001f);
    }

    public void SelectTerm()
    {
        // When webglFlg is false, selection is refused until both the file flag and the image info
        // flag were set by checkDownloadImageFiles.
        if (!webglFlg)
        {
            if ((!fileExistFlg) || (!imageInfoExistFlg)) return;
        }

        // Stores the term's ids as the manager's current location before the detail view is
        // selected.
        manager.CurrentWorkBookId = Workbook.workbook_id;
        manager.CurrentBlockId = Block.block_id;
        manager.CurrentTermId = Term.term_id;
        manager.CurrentSectionId = Section.section_id;
        manager.CurrentChapterId = Chapter.chapter_id;
        PlayerPrefs.SetInt("prev_homework", 0);
        displayDetail.Select();
    }

    public void On()
    {
        bookmarkIcon.SetActive(true);
    }

    public void Off()
    {
        bookmarkIcon.SetActive(false);
    }

    /// <summary>
    /// Keeps the bookmark icon's horizontal position, moves it to y = 0 and sets its size to 40 by
    /// 40.
    /// </summary>
    public void UpdateBookMarkButtonPos()
    {
        if (bookmarkIcon != null)
        {
            RectTransform bookMarkRect = bookmarkIcon.GetComponent<RectTransform>();

            bookMarkRect.anchoredPosition = new Vector2(bookMarkRect.anchoredPosition.x, 0);
            bookMarkRect.sizeDelta = new Vector2(40, 40);
        }
    }

    /* --- ダウンロードボタン --- */
    public void UpdateImageDownloadButtonUI(bool isBookMarkOn)
    {
        // The download button sits at y = -55 when a bookmark icon is shown and at y = -40
        // otherwise. Its size is 45 by 45 either way.
        if (imageDownloadButton != null)
        {
            if (isBookMarkOn)
            {
                imageDownloadButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(30, -55);
                imageDownloadButton.GetComponent<RectTransform>().sizeDelta = new Vector2(45, 45);
            }
            else
            {
                imageDownloadButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(30, -40);
                imageDownloadButton.GetComponent<RectTransform>().sizeDelta = new Vector2(45, 45);
            }
        }
    }

    void SetImageDownloadButton()
    {
        // The button is instantiated once per row and reused on later refreshes.
        if (imageDownloadButton == null)
        {
            imageDownloadButton = Instantiate(imageDownloadButtonPrefab, gameObject.transform);
        }
        else
        {
            // リスト更新時にオブジェクトを非表示にしていたら表示に戻す
            imageDownloadButton.SetActive(true);
        }

        imageDownloadButton.transform.name = "imageDownloadButton";

        bool isBookMarkOn = bookmarkIcon.activeSelf ? true : false;
        UpdateImageDownloadButtonUI(isBookMarkOn);

        // Listeners are cleared before adding, so repeated refreshes of a reused row do not stack
        // click handlers.
        imageDownloadButton.GetComponent<Button>().onClick.RemoveAllListeners();
        imageDownloadButton.GetComponent<Button>().onClick.AddListener(OnClickImageDownloadButton);
    }

    void OnClickImageDownloadButton()
    {
        // Without a connection, a common dialog with an OK button is shown and nothing is queued.
        if (!Api.IsInternetConnected())
        {
            GameObject.Find("Canvas_CommonDialog").GetComponent<CommonDialog>().initialize("画像データの読み込みに失敗しました。\nインターネットに接続してください。", "OK", null, null, null, true);
            return;
        }

        // 進捗バーが生成済みなら処理を行わない
        if (imageProgress)
        {
            return;
        }

        // 待たせる
        manager.waitingImageDownloadList.Add(imageProgressName);
        Jaltalia.ImageDownload.imageDownloadFlg = true;

        //ダウンロードボタンを押せなくする
        imageDownloadButton.GetComponent<Button>().interactable = false;

        // アイコン変更
        imageDownloadButton.GetComponent<Image>().sprite
            = Resources.Load<Sprite>("Images/List/image_update");

        // The term becomes the manager's current location, and its questions are handed to
        // StudySceneData, before the progress objects are created.
        manager.CurrentWorkBookId = Workbook.workbook_id;
        manager.CurrentBlockId = Block.block_id;
        manager.CurrentTermId = Term.term_id;
        manager.CurrentSectionId = Section.section_id;
        manager.CurrentChapterId = Chapter.chapter_id;

        FindObjectOfType<StudySceneData>().questions = Term.questions;

        // 進捗バーのテキストを生成
        imageProgressText = Instantiate(imageProgressTextPrefab, gameObject.transform);
        imageProgressText.transform.name = "imageProgressText";
        // The progress text is hidden while the bookmark icon is visible.
        if (bookmarkIcon.activeSelf)
        {
            imageProgressText.SetActive(false);
        }

        // 進捗バーを生成
        imageProgress = Instantiate(imageProgressPrefab, gameObject.transform);
        // The progress object uses the same name as the key queued above.
        imageProgress.transform.name = imageProgressName;
    }

    void checkDownloadImageFiles()
    {
        // Runtime listeners on the row button are removed on every refresh; the download handler
        // is re-added below only when images are missing.
        button.onClick.RemoveAllListeners();

        // For an unpublished question bundle, the download button is hidden and both flags keep
        // whatever values they already had.
        if (!WorkbookPublish.check(Term.question_bundle_id))
        {
            imageDownloadButton.gameObject.SetActive(false);
            return;
        }

        // Downloaded images set both flags, which lets SelectTerm proceed, and show the update
        // icon.
        if (manager.IsQuestionImageDownloadFinished(Term))
        {
            fileExistFlg = true;
            imageInfoExistFlg = true;

            // アイコン変更
            imageDownloadButton.GetComponent<Image>().sprite
                = Resources.Load<Sprite>("Images/List/image_update");
        }
        else
        {
            // アイコン変更
            imageDownloadButton.GetComponent<Image>().sprite
                = Resources.Load<Sprite>("Images/List/image_download");

            fileExistFlg = false;
            imageInfoExistFlg = false;

            // Until the images exist, tapping the row starts the same download flow as the
            // download button.
            button.onClick.AddListener(OnClickImageDownloadButton);
        }
    }

    /// <summary>
    /// Drops every reference held by the row when it is destroyed.
    /// </summary>
    void OnDestroy()
    {
        Workbook = null;
        Block = null;
        Chapter = null;
        Section = null;
        Term = null;
        rectTransform = null;
        name = null;
        button = null;
        originalProgressBar = null;
        drametiaProgressBar = null;
        medalImage = null;
        attention = null;
        bookmarkIcon = null;
        correctText = null;
        correctResultText = null;
        answeredResultText = null;
        shape = null;
        lockPanel = null;
        lockShape = null;
        imageDownloadButtonPrefab = null;
        imageProgressPrefab = null;
        imageProgressTextPrefab = null;
        imageProgressName = null;
        imageDownloadButton = null;
        imageProgressText = null;
        imageProgress = null;
        manager = null;
        badgeManager = null;
        bookmarkManager = null;
        calc = null;
        displayDetail = null;
        imageProgressName = null;
        imageDownloadButton = null;
        imageProgressText = null;
        imageProgress = null;
    }
}
