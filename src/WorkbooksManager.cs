/*
 * Runs the workbook screens as one persistent controller: Awake loads master data, workbooks,
 * answer sheets, bookmarks and results, picks a starting position from a scene reload, a text
 * link, a saved answer or the last learned question, and builds the bookshelf from license files.
 * The first LateUpdate reopens the list, detail or MapMaster view recorded in PlayerPrefs. The
 * current_* id strings are the shared cursor: the Current* properties resolve them against
 * WorkbookSO on every read, and the next and previous helpers step them through lists sorted by
 * sort order, skipping terms whose bundle WorkbookPublish.check rejects. Other members count
 * answer fields for scoring and check downloaded images.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BestHTTP.JSON;
using Jaltalia;
using Jaltalia.Model;
using TMPro;
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// A copy created by a later scene load destroys itself in Awake, so the first copy, kept across
/// loads by DontDestroyOnLoad, keeps its cursor ids and caches. Only AsyncReloadScene replaces it,
/// by destroying it and clearing Instance before reloading WelcomeScene.
/// </summary>
public class WorkbooksManager : MonoBehaviour
{
    #region プロパティ
    /// <summary>
    /// Set by the first Awake that passes the duplicate check and cleared by AsyncReloadScene, so
    /// other scripts reach the live copy through it rather than by searching the scene.
    /// </summary>
    public static WorkbooksManager Instance { get; private set; }
    /// <summary>
    /// 教材一覧画面の背景表示するかどうかを制御する。
    /// trueの時、教材の学習は行われたか？
    /// </summary>
    public static bool ListDialogBgflg
    {
        // Reads false whenever Setting.IsDrametia() is true, whatever was stored; otherwise it
        // returns the backing field, which starts true and is put back to true by
        // ReloadLastQuestion after each use.
        get
        {
            if (Setting.IsDrametia())
                return false;
            return listDialogBg;
        }
        // Private, so only this class lowers it: LateUpdate and the IsDrametia panel listener set
        // it false right before OpenListButtonOnClick, and ReloadLastQuestion restores true, so a
        // false value lasts for exactly one list opening.
        private set
        {
            listDialogBg = value;
        }
    }
    /// <summary>
    /// Loaded once in Awake from Resources. Every Find, Get and Current lookup searches its books,
    /// and the navigation helpers sort its nested lists in place, so list order inside this asset
    /// changes as the user moves around.
    /// </summary>
    public WorkbooksScriptableObject WorkbookSO { get; private set; }
    private Sheets unSendSheets;
    public Sheets UnSendSheets
    {
        get
        {
            return unSendSheets;
        }
    }

    #endregion

    #region フィールド
    /// <summary>
    /// 教材未取得の場合の対処
    /// </summary>
    private bool workbookImageExist = true;
    /// <summary>
    /// Resources paths: GenerateBookShelf instantiates the first once in Awake, and
    /// InitializeAndDisplayMapMaster instantiates the second on its first call only.
    /// </summary>
    private string bookShelfCanvasPrefab = "Prefabs/List/BookShelf/BookShelfCanvas";
    private string mapMasterCanvasPrefab = "Prefabs/MapMaster/MapMasterCanvas";

    /// <summary>
    /// Starting position chosen in Awake by one of the OpenListProcess methods; an empty string
    /// means no position. Besides seeding current_* once, the lower four are reapplied by the
    /// CurrentWorkBookId setter each time the workbook id is assigned.
    /// </summary>
    private string default_workbook_id;
    private string default_block_id;
    private string default_chapter_id;
    private string default_section_id;
    private string default_term_id;

    /// <summary>
    /// The cursor read by the Current* properties, the next and previous helpers and the list and
    /// detail views. Only ids are stored; the model objects are looked up again on every property
    /// read.
    /// </summary>
    private string current_workbook_id;
    private string current_block_id;
    private string current_chapter_id;
    private string current_section_id;
    private string current_term_id;

    private Jaltalia.Model.Workbook current_workbook;
    private Jaltalia.Model.Block current_block;
    private Jaltalia.Model.Chapter current_chapter;
    private Jaltalia.Model.Section current_section;
    private Jaltalia.Model.Term current_term;
    /// <summary>
    /// Looked up again on every OpenDetailDisplay call rather than cached at start.
    /// </summary>
    private DisplayDetail displayDetail;
    private GameObject canvasWaitObj;
    /// <summary>
    /// Stays null when the scene has no Canvas_Wait object; CanvasWaitActive checks for that before
    /// toggling it.
    /// </summary>
    private Canvas canvasWait;
    /// <summary>
    /// Filled by ReadMedalImages with crystal0 to crystal4 keys in IsDrametia mode and gold,
    /// silver, copper and empty keys otherwise. LoadMedalImages picks keys by the same mode test,
    /// so both calls must see the same Setting.IsDrametia() result.
    /// </summary>
    private Dictionary<string, Sprite> medalImages;
    private string medalImagesBasePath = "Images/List";
    /// <summary>
    /// Sprites made by loadWorkbookImage, keyed by URL so each URL is fetched once;
    /// ReleaseSpriteMemory destroys them and empties the map when this object is destroyed.
    /// </summary>
    private Dictionary<string, Sprite> workbookImages = new Dictionary<string, Sprite>();

    private BestScoreDataSO bestScoreDataSO;
    private ResultDataSO resultDataSO;
    private Canvas bookShelfCanvas;
    private Canvas mapMasterCanvas;
    /// <summary>
    /// Found at the end of Awake, after GenerateBookShelf has attached the bookshelf listeners that
    /// use it; those listeners run only on a later click, by which time it is set.
    /// </summary>
    private BlocksList blist;
    //infomationbar
    private Text canvasTitle;
    /// <summary>
    /// Assigned in BackBookShelf; ActiveBackBookShelf always shows it and the title text in
    /// opposite states.
    /// </summary>
    private GameObject backBookShelfCanvas;

    /// <summary>
    /// Makes the LateUpdate body run once per instance; a fresh instance after a scene reload
    /// starts with it false again.
    /// </summary>
    public bool isOnceCalled;

    // 画像再DL用
    public List<string> waitingImageDownloadList;

    /// <summary>
    /// Static so they outlive the destroyed instance: AsyncReloadScene stores the cursor here, and
    /// the next instance's Awake copies it back through WelcomeSceneReloadOpenListProcess and
    /// clears isSceneReload.
    /// </summary>
    public static bool isSceneReload;
    public static string sceneReloadWorkbookId = "";
    public static string sceneReloadBlockId = "";
    public static string sceneReloadChapterId = "";
    public static string sceneReloadSectionId = "";
    public static string sceneReloadTermId = "";
    /// <summary>
    /// Read and cleared in LateUpdate through OpenDetailCameBackPreviewAnswerDisplay; while true,
    /// the restore step reopens the detail view rather than only the list.
    /// </summary>
    public static bool isPreviewAnswerDisplayInStudyScene = false; //答え表示画面の復帰使用フラグ
    /// <summary>
    /// Lets LateUpdate run its restore step even when the active scene or the previous scene name
    /// would not select it; cleared once that step has run.
    /// </summary>
    public static bool isStartOffline;
    /// <summary>
    /// Backing field of ListDialogBgflg; starts true.
    /// </summary>
    private static bool listDialogBg = true;

    #endregion

    #region Unityメソッド
    /// <summary>
    /// Order matters: data loaders run before the starting position is chosen, the position is
    /// copied into current_* before GenerateBookShelf may blank the default ids, and blist is found
    /// last. A duplicate instance returns before any of this.
    /// </summary>
    private void Awake()
    {
        // The surviving copy already holds the cursor ids and loaded data, so the newcomer is
        // destroyed and skips every load below.
        if (Instance != null)
        {
            // 2重起動の場合は元々のbook_id情報などを持っているGameObjectはDestroy処理で除外する。
            Destroy(this.gameObject);
            return;
        }
        //インスタンスの作成
        Instance = this;
        // Keeps this object and its cached sprites across scene loads until AsyncReloadScene
        // destroys it.
        DontDestroyOnLoad(this.gameObject);

        waitingImageDownloadList = new List<string>();

        // Optional object: when it is absent canvasWait stays null.
        if (GameObject.Find("Canvas_Wait") != null)
        {
            canvasWait = GameObject.Find("Canvas_Wait").GetComponent<Canvas>();
        }

        if (GameObject.Find("TextCanvasTitle") != null)
        {
            // 大項目名を表示しているところ
            canvasTitle = GameObject.Find("TextCanvasTitle").GetComponent<Text>();
        }

        // Turns off multi-touch for the whole application, not only for this screen.
        Input.multiTouchEnabled = false;

        // マスタデータ取得。
        GameObject.Find("WorkbooksManager").GetComponent<LoadMasterDataFromJson>().LoadFromJson();

        // 教材データ取得。 ScriptableObjectにデータが格納される。
        this.WorkbookSO = Resources.Load<WorkbooksScriptableObject>("ScriptableObject/Workbooks");

        // The loaders are components on the object named WorkbooksManager and are reached through
        // that name, so renaming the object makes these lookups find nothing.
        LoadAndSaveSheets laSheets = GameObject.Find("WorkbooksManager").GetComponent<LoadAndSaveSheets>();

        LoadAndSaveBookMarks laBookMarkSheets = GameObject.Find("WorkbooksManager").GetComponent<LoadAndSaveBookMarks>();
        // Bookmarks, answer sheets and the pending send sheets load before the results, and all of
        // them before the starting position is chosen.
        laBookMarkSheets.LoadFromJson();

        // Jsonファイルによる解答データの読み込み
        laSheets.LoadFromJson();
        // Loads the sheets still waiting to be sent; the LoginFlag block further down empties this
        // list on the first start after login.
        laSheets.LoadFromJsonSendSheets();

        // Best scores and full results load into their ScriptableObjects, which FindBestScoreData
        // and FindLatestScoreDataTieQuestionBundleId later read.
        LoadResults lResults = GameObject.Find("WorkbooksManager").GetComponent<LoadResults>();

        // ベストスコアデータの読み込み
        lResults.LoadAllBestScore();

        // 全解答データの読み込み
        lResults.LoadAllResults();

        // 学習を開始するための、default_workbook_idを決定する。
        if (isSceneReload)
        {
            // A reload started by AsyncReloadScene restores the cursor it saved; the flag is
            // cleared straight after so a later ordinary start does not reuse those ids.
            WelcomeSceneReloadOpenListProcess();
            isSceneReload = false;
        }
        else
        {
            // A text link is honoured only while textLinkProcessCount is below 1; InitTextLink in
            // the first LateUpdate raises the count, so later loads in the same run take the
            // ordinary path.
            if (Login.isExistTextLinkQuestion && Login.textLinkProcessCount < 1)
            {
                TextLinkOpenListProcess(WorkbookSO);
            }
            else
            {
                // Ordinary start: saved answer data first, else the last learned question, else no
                // position.
                WelcomeSceneLoadOpenListProcess(WorkbookSO);
            }
        }

        // Must follow the branch above, which is what fills default_*; copying here also fixes
        // current_* before GenerateBookShelf may blank the defaults.
        current_workbook_id = default_workbook_id;
        current_block_id = default_block_id;
        current_chapter_id = default_chapter_id;
        current_section_id = default_section_id;
        current_term_id = default_term_id;

        // On the first start after login the pending send sheets are emptied. This test runs
        // before the blocks below delete LoginFlag, so it still sees the value 1.
        if (PlayerPrefs.HasKey("LoginFlag"))
        {
            if (PlayerPrefs.GetInt("LoginFlag") == 1)
            {
                Sheets sendSheets = laSheets.sendSheetsSo.sheets;
                sendSheets.sheets.Clear();
            }
        }

        // ログイン時、チュートリアルリストを表示する
        if (PlayerPrefs.HasKey("IsCheckedDisableHelpDisplay") && PlayerPrefs.GetInt("IsCheckedDisableHelpDisplay") == 1)
        {
            // ログインしていない情報を保持させる
            if (PlayerPrefs.HasKey("LoginFlag"))
            {
                // With IsCheckedDisableHelpDisplay set to 1, the login flag is simply dropped and
                // the tutorial toggle is shown ticked to match the stored setting.
                if (PlayerPrefs.GetInt("LoginFlag") == 1)
                {
                    PlayerPrefs.DeleteKey("LoginFlag");
                    PlayerPrefs.Save();
                }
            }

            // Transform.Find also reaches inactive children, so the toggle is found even while the
            // tutorial panel is hidden.
            Transform tutobj = GameObject.Find("CanvasTutorialList").transform.Find("TutorialListPanel/Toggle");
            Toggle toggle = tutobj.gameObject.GetComponent<Toggle>();
            toggle.isOn = true;
        }
        else
        {
            // Otherwise the tutorial list opens only on the first start after login; deleting
            // LoginFlag makes later starts skip it.
            if (PlayerPrefs.HasKey("LoginFlag"))
            {
                // ログイン直後はチュートリアルリストを表示する
                if (PlayerPrefs.GetInt("LoginFlag") == 1)
                {
                    PlayerPrefs.DeleteKey("LoginFlag");
                    PlayerPrefs.Save();
                    GameObject panel = GameObject.Find("CanvasTutorialList").transform.Find("TutorialListPanel").gameObject;
                    panel.SetActive(true);

                    GameObject toggleObject = panel.transform.Find("Toggle").gameObject;
                    toggleObject.SetActive(true);
                }
            }
        }

        // Builds the bookshelf, wires the back button, then loads the medal sprites; the bookshelf
        // starts behind the other canvases.
        GenerateBookShelf();

        BackBookShelf();

        ReadMedalImages();

        // The popup under CanvasLearningHistoryPopup appears unless sampleDownloadFlg is 1 or
        // IsDrametia mode is on, and only until IsPermitedLearningHistoryHandling has been stored
        // as 1.
        if (PlayerPrefs.GetInt("sampleDownloadFlg") != 1 && !Setting.IsDrametia())
        {
            if (!PlayerPrefs.HasKey("IsPermitedLearningHistoryHandling") || PlayerPrefs.GetInt("IsPermitedLearningHistoryHandling") != 1)
            {
                ScrollWheel tutorialScroll = null;
                List<ScrollWheel> swList = null;
                GameObject tutorialListPanel = GameObject.Find("CanvasTutorialList").transform.Find("TutorialListPanel").gameObject;
                // Scrolling is paused under the popup: with the tutorial panel open only its
                // scroll view is paused; otherwise every ScrollWheel in WelcomeScene, inactive
                // ones included, is disabled and remembered in swList so the same set can be
                // re-enabled.
                if (tutorialListPanel.activeSelf)
                {
                    tutorialScroll = tutorialListPanel.transform.Find("Scroll View").GetComponent<ScrollWheel>();
                    tutorialScroll.enabled = false;
                }
                else
                {
                    swList = new List<ScrollWheel>();
                    Scene wScene = SceneManager.GetSceneByName("WelcomeScene");
                    var gos = wScene.GetRootGameObjects();
                    foreach (var go in gos)
                    {
                        foreach (ScrollWheel component in go.GetComponentsInChildren<ScrollWheel>(true))
                        {
                            component.enabled = false;
                            swList.Add(component);
                        }
                    }
                }

                GameObject popupPanel = GameObject.Find("CanvasLearningHistoryPopup").transform.Find("Panel").gameObject;
                popupPanel.SetActive(true);

                TMP_Text text = popupPanel.transform.Find("Text").GetComponent<TMP_Text>();
                string str = text.text;
                // Replaces one fixed literal in the popup text when IsDrametia mode is on; see
                // ExchangemanathinkaText.
                text.text = ExchangemanathinkaText(str);

                Toggle toggle = popupPanel.transform.Find("Toggle").GetComponent<Toggle>();
                Button closeBtn = popupPanel.transform.Find("Button").GetComponent<Button>();
                // The close button is enabled only while the toggle is ticked, so the popup cannot
                // be dismissed without ticking it.
                toggle.onValueChanged.AddListener(a =>
                {
                    if (toggle.isOn)
                    {
                        closeBtn.interactable = true;
                    }
                    else
                    {
                        closeBtn.interactable = false;
                    }
                });
                // Closing stores the permission, hides the popup and re-enables the paused scroll
                // wheels; tutorialListPanel.activeSelf is read again at click time to choose which
                // set to re-enable.
                closeBtn.onClick.AddListener(() =>
                {
                    PlayerPrefs.SetInt("IsPermitedLearningHistoryHandling", 1);
                    popupPanel.SetActive(false);
                    if (tutorialListPanel.activeSelf)
                    {
                        tutorialScroll.enabled = true;
                    }
                    else
                    {
                        foreach (ScrollWheel sw in swList)
                        {
                            sw.enabled = true;
                        }
                        // When a window tagged GroupLicenseCanvas exists, its GroupLicenseList
                        // scroll wheel is turned back on as well.
                        GameObject groupLicenseWindowObj = GameObject.FindGameObjectWithTag("GroupLicenseCanvas");
                        if (groupLicenseWindowObj != null)
                        {
                            groupLicenseWindowObj.transform.Find("GroupLicenseList").GetComponent<ScrollWheel>().enabled = true;
                        }
                    }
                });
            }
        }
        // Last step of Awake; see the note on the blist field.
        blist = FindObjectOfType<BlocksList>();
    }
    /// <summary>
    /// Runs once after the scene is up: it first handles a pending text link, else, when
    /// WelcomeScene follows LoadingScene or StudyScene or the start is offline, reopens the view
    /// named by PREV_LIST_DISPLAY. By the first LateUpdate, Start has run for the objects already
    /// in the scene.
    /// </summary>
    private void LateUpdate()
    {
        if (!isOnceCalled)
        {
            // Opens the list for the workbook Awake chose from the link, then the detail view of
            // that position.
            if (Login.isExistTextLinkQuestion && Login.textLinkProcessCount < 1)
            {
                OpenListButtonOnClick();
                OpenDetailDisplay();
            }
            // WelcomeScene読み込み後の実行判定用
            else if (SceneManager.GetActiveScene().name == "WelcomeScene"
                && (PlayerPrefs.GetString("PrevSceneName") == "LoadingScene" || PlayerPrefs.GetString("PrevSceneName") == "StudyScene")
                || isStartOffline)
            {
                // The condition above reads as (WelcomeScene and previous scene LoadingScene or
                // StudyScene) or isStartOffline, since && binds tighter than ||. Example: active
                // WelcomeScene, PrevSceneName "StudyScene", PREV_LIST_DISPLAY "list" and no
                // preview flag: the list opens without its background.
                if (PlayerPrefs.GetString("PREV_LIST_DISPLAY") == "list")
                {
                    if (isPreviewAnswerDisplayInStudyScene)
                    {
                        OpenDetailCameBackPreviewAnswerDisplay();
                    }
                    else
                    {
                        // Consumed by ReloadLastQuestion inside OpenListButtonOnClick, which sets
                        // it back to true.
                        ListDialogBgflg = false;
                        OpenListButtonOnClick();
                    }
                }
                else if (PlayerPrefs.GetString("PREV_LIST_DISPLAY") == "map-master")
                {
                    // Reopens the MapMaster canvas; InitializeAndDisplayMapMaster writes
                    // "map-master" again.
                    InitializeAndDisplayMapMaster();
                }
                else
                {
                    // Any other stored value reopens nothing unless returning from the answer
                    // preview, in which case only the detail view is shown.
                    if (isPreviewAnswerDisplayInStudyScene)
                    {
                        OpenDetailCameBackPreviewAnswerDisplay(false);
                    }
                }
                isStartOffline = false;
            }
            // Recorded for the next load's restore test above.
            PlayerPrefs.SetString("PrevSceneName", SceneManager.GetActiveScene().name);
            isOnceCalled = true;
            // Unless sampleDownloadFlg is 1, clears the text link and raises textLinkProcessCount,
            // so a link is acted on once per run.
            if (PlayerPrefs.GetInt("sampleDownloadFlg") != 1)
            {
                InitTextLink();
            }
        }
    }

    /// <summary>
    /// テキストリンクの要素を初期化し、後参考用に取っておく
    /// </summary>
    private void InitTextLink()
    {
        // Every key is kept with an empty value, so later lookups by key, such as
        // CurrentWbExchangeTextLink, still find the keys.
        var textLinkDict = new Dictionary<string, string>()
        {
            {"workbook_id", ""},
            {"block_id", ""},
            {"chapter_id", ""},
            {"section_id", ""},
            {"term_id", ""},
        };
        Login.textLinkInfo = textLinkDict;
        Login.isExistTextLinkQuestion = false;
        Login.textLinkProcessCount++;
    }

    /// <summary>
    /// 答え表示画面からの復帰
    /// </summary>
    private void OpenDetailCameBackPreviewAnswerDisplay(bool isList = true)
    {
        // With isList true the list is opened before the detail view, as LateUpdate does for the
        // "list" mode; false shows the detail view alone. The flag is cleared in both cases so the
        // preview return happens once.
        if (isList)
        {
            OpenListButtonOnClick();
            OpenDetailDisplay();
        }
        else
        {
            OpenDetailDisplay();
        }
        isPreviewAnswerDisplayInStudyScene = false;
    }

    /// <summary>
    /// Builds a fresh dictionary on each call; Add throws on a repeated key, so the map is replaced
    /// rather than added to.
    /// </summary>
    private void ReadMedalImages()
    {
        medalImages = new Dictionary<string, Sprite>();
        if (Setting.IsDrametia())
        {
            var crystal0 = Resources.Load<Sprite>(medalImagesBasePath + "/icon_crystal_0");
            var crystal1 = Resources.Load<Sprite>(medalImagesBasePath + "/icon_crystal_1");
            var crystal2 = Resources.Load<Sprite>(medalImagesBasePath + "/icon_crystal_2");
            var crystal3 = Resources.Load<Sprite>(medalImagesBasePath + "/icon_crystal_3");
            var crystal4 = Resources.Load<Sprite>(medalImagesBasePath + "/icon_crystal_4");
            medalImages.Add("crystal0", crystal0);
            medalImages.Add("crystal1", crystal1);
            medalImages.Add("crystal2", crystal2);
            medalImages.Add("crystal3", crystal3);
            medalImages.Add("crystal4", crystal4);
        }
        else
        {
            var gold = Resources.Load<Sprite>(medalImagesBasePath + "/gold");
            var silver = Resources.Load<Sprite>(medalImagesBasePath + "/silver");
            var copper = Resources.Load<Sprite>(medalImagesBasePath + "/copper");
            var empty = Resources.Load<Sprite>(medalImagesBasePath + "/empty_medal");
            medalImages.Add("gold", gold);
            medalImages.Add("silver", silver);
            medalImages.Add("copper", copper);
            medalImages.Add("empty", empty);
        }
    }

    /// <summary>
    /// 学習開始するためのメダルを見るための読み込み
    /// </summary>
    /// <param name="medalObj">「学習〓」ボタン部分にenableがtrueになっている教材ごとのメダルオブジェクト</param>
    public void LoadMedalImages(GameObject medalObj, float correctPercentage, float answerPercentage, bool zeroFlag = false)
    {
        // Every branch below assigns s, since the chain ends in an else, so the rect read at the
        // end always has a sprite to measure.
        Sprite s = null;
        var image = medalObj.GetComponent<Image>();
        // Medal thresholds: 100 or more gives the top medal, 80 up to 100 the second and 60 up to
        // 80 the third. Lower values fall through to the answered-rate checks below.
        if (100f <= correctPercentage)
        {
            s = (Setting.IsDrametia()) ? medalImages["crystal1"] : medalImages["gold"];
            image.enabled = true;
        }
        else if (80f <= correctPercentage && correctPercentage < 100f)
        {
            s = (Setting.IsDrametia()) ? medalImages["crystal2"] : medalImages["silver"];
            image.enabled = true;
        }
        else if (60f <= correctPercentage && correctPercentage < 80f)
        {
            s = (Setting.IsDrametia()) ? medalImages["crystal3"] : medalImages["copper"];
            image.enabled = true;
        }
        else if (answerPercentage == 100f)
        {
            // Fully answered but under 60 percent correct: the empty medal, or crystal4 in
            // IsDrametia mode, is shown. Example: correct 50, answered 100 lands here and is
            // visible.
            s = (Setting.IsDrametia()) ? medalImages["crystal4"] : medalImages["empty"];
            image.enabled = true;
        }
        else if (answerPercentage == 0f)
        {
            // Nothing answered: the image is shown only when the caller passes zeroFlag true.
            s = (Setting.IsDrametia()) ? medalImages["crystal0"] : medalImages["empty"];
            image.enabled = zeroFlag;
        }
        else
        {
            // Partly answered and under 60 percent correct, e.g. correct 30 and answered 40:
            // visible only in IsDrametia mode, hidden otherwise.
            s = (Setting.IsDrametia()) ? medalImages["crystal0"] : medalImages["empty"];
            image.enabled = Setting.IsDrametia();
        }
        medalObj.GetComponent<Image>().sprite = s;
        // The fitter takes the sprite's width over height, so a 64 by 48 sprite gives 1.333 and
        // keeps its shape.
        float x = s.rect.width;
        float y = s.rect.height;
        medalObj.GetComponent<AspectRatioFitter>().aspectRatio = x / y;
    }

    /// <summary>
    /// Welcome初回起動時の初期遷移
    /// </summary>
    /// <param name="workbook_so"></param>
    public void WelcomeSceneLoadOpenListProcess(WorkbooksScriptableObject workbook_so)
    {
        // Fills default_* only; Awake copies them into current_* afterwards.
        ResultData r;

        // recover
        if (PlayerPrefs.HasKey("AnswerSaveData"))
        {
            // Saved answer data under AnswerSaveData takes precedence over the last learned list;
            // its ids are used unless no workbooks are loaded, in which case all ids are emptied.
            r = JsonUtility.FromJson<ResultData>(PlayerPrefs.GetString("AnswerSaveData"));

            if (workbook_so.books.Count == 0)
            {
                default_workbook_id = "";
                default_block_id = "";
                default_chapter_id = "";
                default_section_id = "";
                default_term_id = "";
            }
            else
            {
                default_workbook_id = r.workbook_id;
                default_block_id = r.block_id;
                default_chapter_id = r.chapter_id;
                default_section_id = r.section_id;
                default_term_id = r.term_id;
            }
        }
        else
        {
            // The repository's first entry supplies the position; an empty list leaves all ids
            // empty.
            LastLearnedQuestionRepository rep = new LastLearnedQuestionRepository();
            var l = rep.Load();

            if (l.Count == 0)
            {
                // ccn4221-1
                default_workbook_id = "";
                default_block_id = "";
                default_chapter_id = "";
                default_section_id = "";
                default_term_id = "";
            }
            else
            {
                LastLearnedQuestion q = l[0];

                default_workbook_id = q.workbook_id;
                default_block_id = q.block_id;
                default_chapter_id = q.chapter_id;
                default_section_id = q.section_id;
                default_term_id = q.term_id;
            }
        }
    }

    /// <summary>
    /// Welcome再起動時の初期遷移
    /// </summary>
    public void WelcomeSceneReloadOpenListProcess()
    {
        // Copies the cursor that AsyncReloadScene stored before the reload.
        default_workbook_id = sceneReloadWorkbookId;
        default_block_id = sceneReloadBlockId;
        default_chapter_id = sceneReloadChapterId;
        default_section_id = sceneReloadSectionId;
        default_term_id = sceneReloadTermId;
    }

    /// <summary>
    /// WLから飛ばされる時の初期遷移
    /// </summary>
    /// <param name="workbook_so"></param>
    private void TextLinkOpenListProcess(WorkbooksScriptableObject workbook_so)
    {

        // The link's ids are accepted only if GetCurrentTerm resolves them to a term; otherwise
        // all ids are emptied and the ordinary start logic picks the position.
        var term = GetCurrentTerm(
                    Login.textLinkInfo["workbook_id"],
                    Login.textLinkInfo["block_id"],
                    Login.textLinkInfo["chapter_id"],
                    Login.textLinkInfo["section_id"],
                    Login.textLinkInfo["term_id"]
                );
        if (term != null)
        {
            default_workbook_id = Login.textLinkInfo["workbook_id"];
            default_block_id = Login.textLinkInfo["block_id"];
            default_chapter_id = Login.textLinkInfo["chapter_id"];
            default_section_id = Login.textLinkInfo["section_id"];
            default_term_id = Login.textLinkInfo["term_id"];
        }
        else
        {
            default_workbook_id = "";
            default_block_id = "";
            default_chapter_id = "";
            default_section_id = "";
            default_term_id = "";
            // Clearing the flag keeps LateUpdate from opening the detail view for a link that did
            // not resolve.
            Login.isExistTextLinkQuestion = false;
            WelcomeSceneLoadOpenListProcess(workbook_so);
        }
    }

    /// <summary>
    /// currentworkbook系をTextLinkのWBなどと入れ替える
    /// </summary>
    public void CurrentWbExchangeTextLink()
    {
        // Writes the backing fields directly rather than through CurrentWorkBookId, so the lower
        // ids are not first reset to the default_* values.
        current_workbook_id = Login.textLinkInfo["workbook_id"];
        current_block_id = Login.textLinkInfo["block_id"];
        current_chapter_id = Login.textLinkInfo["chapter_id"];
        current_section_id = Login.textLinkInfo["section_id"];
        current_term_id = Login.textLinkInfo["term_id"];
    }

    /// <summary>
    /// グループ（講座）管理が使用されているか
    /// </summary>
    public void IsGroupAvailableWorkbook()
    {
        // Reads every JSON file under persistentDataPath/Groups, subfolders included. The flag
        // ends as 1 only if some group with applying equal to 1 lists the current workbook; an
        // empty folder, no applying group or no match gives 0.
        var path = System.IO.Directory.GetFiles(Application.persistentDataPath + "/Groups/", "*.json", System.IO.SearchOption.AllDirectories);
        List<GroupListData> groupListDatas = new List<GroupListData>();
        foreach (var p in path)
        {
            var json = System.IO.File.ReadAllText(p);
            var data = JsonUtility.FromJson<GroupListData>(json);
            groupListDatas.Add(data);
        }

        if (groupListDatas.Count == 0)
        {
            PlayerPrefs.SetInt("message-button-display", 0);
            return;
        }

        foreach (var grpLstData in groupListDatas)
        {
            if (grpLstData.applying == 1)
            {
                foreach (var wb in grpLstData.workbooks)
                {
                    // The first match is enough; the method stores 1 and stops searching.
                    if (CurrentWorkBookId == wb.workbook_id)
                    {
                        PlayerPrefs.SetInt("message-button-display", 1);
                        return;
                    }
                }
            }
        }
        PlayerPrefs.SetInt("message-button-display", 0);
    }

    /// <summary>
    /// Counts correct answers for one question by walking its answer fields in order and consuming
    /// user_answers sequentially, one per input as counted by SmallQuestionInputFieldsCount, plus,
    /// for a type G field, one point per dummy area left empty.
    /// </summary>
    public int CorrectCalcEachSmallQuestion(
        ResultData.Result r,
        Questions questionJson,
        int qIdx)
    {
        // current_loop_index is the shared position in user_answers across all fields;
        // dragdropIndex counts the fields processed so far, of any type.
        int questionCorrectCnt = 0;
        int current_loop_index = 0;
        int dragdropIndex = 0;
        foreach (AnswerFields fields in questionJson.answer_fields)
        {
            // A D to H field is processed only when it is the first field reached, because
            // dragdropIndex rises after every processed field. Example: fields A then G: A is
            // processed and raises the counter to 1, so G is skipped.
            if ((fields.type == "D" ||
                fields.type == "E" ||
                fields.type == "F" ||
                fields.type == "G" ||
                fields.type == "H") && dragdropIndex > 0)
                continue;

            // This count decides how many user answers the field consumes; a type A field with
            // answer_column_count 3 consumes three.
            int SmallInputFieldsCnt = SmallQuestionInputFieldsCount(fields);

            for (int i = 0; i < SmallInputFieldsCnt; i++)
            {
                // The index still advances when user_answers runs out, so inputs without a stored
                // answer simply score nothing.
                if (current_loop_index < r.user_answers.Count)
                {
                    ResultData.Result.UserAnswer answer = r.user_answers[current_loop_index];
                    // A field judged "none" still consumes its answers but never scores.
                    if (answer.answer_result &&
                        fields.judge_type != "none")
                    {
                        questionCorrectCnt++;
                    }
                }

                current_loop_index++;
            }

            // ドラドロでダミーパネルの位置にパネルが存在する場合は不正解とする ccn612
            if (fields.type == "G")
            {
                // Dummy areas are areas with no panel indexes; each counts as correct when its
                // answer_drop_indexes list is empty, that is, nothing was dropped there.
                int dummyPanelCnt = DummyPanelCount(fields);
                for (int i = 0; i < dummyPanelCnt; i++)
                {
                    if (i < r.dummy_drop_answers.Count)
                    {
                        ResultData.Result.DummyDropAnswer dummyAnswer = r.dummy_drop_answers[i];
                        if ( dummyAnswer.answer_drop_indexes.Count == 0 &&
                            fields.judge_type != "none")
                        {
                            questionCorrectCnt++;
                        }
                    }
                }
            }

            dragdropIndex++;
        }

        return questionCorrectCnt;
    }

    /// <summary>
    /// Same walk as CorrectCalcEachSmallQuestion, but records each judged result instead of
    /// summing, so entries follow field order. Fields judged "none" and inputs without a stored
    /// answer add nothing, so the list can be shorter than the input count.
    /// </summary>
    public List<bool> CreateResultListEachSmallQuestion(
        ResultData.Result r,
        Questions questionJson,
        int qIdx,
        int sumAnswerFieldsCount)
    {
        // AとCの回答正解判定リスト 
        // サーバ側でA, Cの判定結果を作るさいにリストを返却するためJsonの解答Jsonのidxバグなどを回避。ccn5901
        List<bool> answerFieldsResultList = new List<bool>();

        int current_loop_index = 0;
        int dragdropIndex = 0;
        foreach (AnswerFields fields in questionJson.answer_fields)
        {
            if ((fields.type == "D" ||
                fields.type == "E" ||
                fields.type == "F" ||
                fields.type == "G" ||
                fields.type == "H") && dragdropIndex > 0)
                continue;

            int SmallInputFieldsCnt = SmallQuestionInputFieldsCount(fields);

            for (int i = 0; i < SmallInputFieldsCnt; i++)
            {
                if (current_loop_index < r.user_answers.Count)
                {
                    ResultData.Result.UserAnswer answer = r.user_answers[current_loop_index];
                    // Only judged fields add an entry; their answers are still consumed either
                    // way.
                    if (fields.judge_type != "none")
                    {
                        answerFieldsResultList.Add(answer.answer_result);
                    }
                }

                current_loop_index++;
            }

            // ドラドロでダミーパネルの位置にパネルが存在する場合は不正解とする ccn612
            if (fields.type == "G")
            {
                int dummyPanelCnt = DummyPanelCount(fields);
                for (int i = 0; i < dummyPanelCnt; i++)
                {
                    if (i < r.dummy_drop_answers.Count)
                    {
                        ResultData.Result.DummyDropAnswer dummyAnswer = r.dummy_drop_answers[i];
                        // An empty dummy area is recorded as true and one holding a panel as
                        // false, mirroring the scoring in CorrectCalcEachSmallQuestion.
                        if (fields.judge_type != "none")
                        {
                            if (dummyAnswer.answer_drop_indexes.Count == 0)
                            {
                                answerFieldsResultList.Add(true);
                            }
                            else
                            {
                                answerFieldsResultList.Add(false);
                            }
                        }
                    }
                }
            }

            dragdropIndex++;
        }

        return answerFieldsResultList;
    }

    /// <summary>
    /// Totals the judged inputs over all questions. Example: one question with an A field of three
    /// columns and a G field with two filled areas and one empty area gives 3 + 2 + 1 = 6 with
    /// dummies included, 5 without.
    /// </summary>
    public int SumQuestionAnswersCount(
        List<Questions> qs,
        bool isDummyPanelInclude = true)
    {
        int sumQuestionAnswersCount = 0;

        foreach (Questions q in qs)
        {
            foreach (AnswerFields field in q.answer_fields)
            {
                // Fields judged "none" contribute 0.
                sumQuestionAnswersCount += this.SmallQuestionInputFieldsCountExclusionNoJudge(field, isDummyPanelInclude);
            }
        }

        return sumQuestionAnswersCount;
    }

    /// <summary>
    /// Returns string values: AnswerCnt is the judged input count of the given questions, SumQuota
    /// and SumSolved come from the stored evaluation points, and IsLatestData becomes "false" when
    /// the counts differ or a stored result no longer matches a question's id and version.
    /// </summary>
    public Dictionary<string, string> CreateAnswerParameterInfoDict(ResultData data, List<Questions> qs)
    {
        Dictionary<string, string> answerInfoDict = new Dictionary<string, string>()
            {
                {"AnswerCnt", "0"},
                {"SumQuota", "0"},
                {"SumSolved", "0"},
                {"IsLatestData", "true"},
            };

        int sumQuestionAnswersCount = this.SumQuestionAnswersCount(qs);

        Dictionary<string, string> evaluationInfoDict = this.CreateEvaluationParameterInfoDict(data);
        answerInfoDict["SumQuota"] = evaluationInfoDict["SumQuota"];
        answerInfoDict["SumSolved"] = evaluationInfoDict["SumSolved"];
        // Both values come from int.ToString, so comparing the strings is the same as comparing
        // the numbers. Example: 6 inputs against a stored quota of 5 gives IsLatestData "false".
        answerInfoDict["AnswerCnt"] = sumQuestionAnswersCount.ToString();
        // 解答データの個数が出題数と異なる場合は最新の回答ではない。
        if (answerInfoDict["AnswerCnt"] != answerInfoDict["SumQuota"])
            answerInfoDict["IsLatestData"] = "false";

        // lv.48
        if (data.data != null && data.data.Count > 0)
        {
            // 保存されている解答データのバージョンと出題された問題バージョンが異なる場合は最新の回答ではない
            foreach (ResultData.Result questionOfSave in data.data)
            {
                // A stored result whose question is gone, or whose version differs from the
                // current question, marks the data as not latest; the first such result is enough.
                Questions answeredQuestionObj = qs?.Find(x => x.id == questionOfSave.question_id);
                if (answeredQuestionObj == null || questionOfSave.question_version != answeredQuestionObj.version)
                {
                    answerInfoDict["IsLatestData"] = "false";
                    break;
                }
            }
        }

        return answerInfoDict;
    }

    /// <summary>
    /// Sums quota and solved from the first evaluation axis of each stored result only; results
    /// with no axes are skipped. Example: first axes (4, 3) and (2, 2) give SumQuota "6" and
    /// SumSolved "5". Null or empty data gives "0" for both.
    /// </summary>
    public Dictionary<string, string> CreateEvaluationParameterInfoDict(ResultData data)
    {
        Dictionary<string, string> evaluationInfoDict = new Dictionary<string, string>()
            {
                {"SumQuota", "0"},
                {"SumSolved", "0"},
            };
        int sumQuotaCount = 0;
        int sumSolved = 0;

        if (data.data != null && data.data.Count > 0)
        {
            foreach (ResultData.Result questionResult in data.data)
            {
                if (questionResult.evaluation_axes_points.Count > 0)
                {
                    sumQuotaCount += questionResult.evaluation_axes_points[0].quota;
                    sumSolved += questionResult.evaluation_axes_points[0].solved;
                }
            }
        }

        evaluationInfoDict["SumQuota"] = sumQuotaCount.ToString();
        evaluationInfoDict["SumSolved"] = sumSolved.ToString();

        return evaluationInfoDict;
    }

    /// <summary>
    /// Dummy areas are excluded by default here, while SumQuestionAnswersCount includes them by
    /// default.
    /// </summary>
    public int QuestionInputFieldsCountExclusionNoJudge(Questions q, bool isIncludeDummyPanel = false)
    {
        int c = 0;
        foreach (AnswerFields afData in q.answer_fields)
        {
            if(afData.judge_type != "none")
            {
                c += SmallQuestionInputFieldsCount(afData, isIncludeDummyPanel);
            }
        }
        return c;
    }
    /// <summary>
    /// Counts every field, including those judged "none".
    /// </summary>
    public int QuestionInputFieldsCount(Questions q, bool isIncludeDummyPanel = false)
    {
        int c = 0;
        foreach (AnswerFields afData in q.answer_fields)
        {
            c += SmallQuestionInputFieldsCount(afData, isIncludeDummyPanel);
        }
        return c;
    }
    public int SmallQuestionInputFieldsCountExclusionNoJudge(AnswerFields field, bool isIncludeDummyPanel = false)
    {
        int c = 0;
        if (field.judge_type != "none")
            c += SmallQuestionInputFieldsCount(field, isIncludeDummyPanel);

        return c;
    }
    /// <summary>
    /// Number of answer inputs a field holds: A uses answer_column_count, B, C, D and H count one
    /// each, E and F one per colour, G one per area that has panels plus its dummy areas when
    /// asked. Any other type counts 0.
    /// </summary>
    public int SmallQuestionInputFieldsCount(AnswerFields field, bool isIncludeDummyPanel = false)
    {
        int c = 0;
        switch (field.type)
        {
            case "A":
                // 正解入力欄を複数判定します。
                c += field.answer_column_count;
                break;
            case "B":
                c += 1;
                break;
            case "C":
                c += 1;
                break;
            case "D":
                c += 1;
                break;
            case "E":
            case "F":
                // 1つ目の項目、questionの方のanswerみたいなもん
                // 正解が複数なので、colorの数で判定
                foreach (Colors clr in field.colors)
                {
                    // Adds one per element, so the result equals the length of field.colors.
                    c += 1;
                }
                break;
            case "G":
                // 1つ目の項目、questionの方のanswerみたいなもん
                // 正解が複数なので、panelの数で判定
                foreach (Areas area in field.areas)
                {
                    // Only areas expecting a panel count as inputs; empty areas are dummies, added
                    // just below when requested.
                    if (0 < area.panel_indexes.Count)
                        c += 1;
                }
                if (isIncludeDummyPanel)
                {
                    c += DummyPanelCount(field);
                }
                break;
            case "H":
                c += 1;
                break;
        }
        return c;
    }

    /// <summary>
    /// Counts areas with no panel indexes, the complement of the G count above. Example: areas
    /// holding 2, 0 and 1 panels give 1.
    /// </summary>
    public int DummyPanelCount(
        AnswerFields a)
    {
        int c = 0;
        foreach (Areas area in a.areas)
        {
            if (area.panel_indexes.Count == 0)
                c += 1;
        }
        return c;
    }
    #endregion

    #region 問題集様
    public List<ResultData> FindResultDataWithQuestionBundleId(string qbId, List<ResultData> rlist)
    {
        // Returns a new list, empty when nothing matches.
        return rlist.FindAll(v => v.question_bundle_id == qbId);
    }
    public bool IsDepOnQuestion(Questions q)
    {
        // True when at least one answer field has judge_type "dep_on_question".
        if (q.answer_fields.FindAll(v => v.judge_type == "dep_on_question").Count > 0)
            return true;
            
        return false;
    }

    /// <summary>
    /// Returns null when no workbook has the id; with repeated ids the first in list order is
    /// returned.
    /// </summary>
    public Jaltalia.Model.Workbook FindWorkbookTiedID(string workBookId)
    {
        Jaltalia.Model.Workbook w_book = null;
        if (this.WorkbookSO.books.Exists(book => book.workbook_id == workBookId))
        {
            w_book = this.WorkbookSO.books.Find(book => book.workbook_id == workBookId);
        }
        return w_book;
    }
    public Jaltalia.Model.Block FindBlockTiedID(string workBookId, string blockId)
    {
        Jaltalia.Model.Workbook w_b = this.FindWorkbookTiedID(workBookId);
        Jaltalia.Model.Block b = null;
        // Each TiedID lookup builds on the level above and returns null when any level is missing,
        // so callers need a single null check on the result.
        if (w_b != null && w_b.blocks.Exists(block =>
            block.block_id == blockId))
        {
            b = w_b.blocks.Find(block => block.block_id == blockId);
        }
        return b;
    }
    public Jaltalia.Model.Chapter FindChapterTiedID(string workBookId, string blockId, string chapterId)
    {
        Jaltalia.Model.Block b = this.FindBlockTiedID(workBookId, blockId);
        Jaltalia.Model.Chapter c = null;
        if (b != null && b.chapters.Exists(chapter =>
            chapter.chapter_id == chapterId))
        {
            c = b.chapters.Find(chapter => chapter.chapter_id == chapterId);
        }
        return c;
    }
    /// <summary>
    /// Parameter order is sectionId before chapterId; FindTermTiedID passes them in that order.
    /// </summary>
    public Jaltalia.Model.Section FindSectionTiedID(string workBookId, string blockId, string sectionId, string chapterId)
    {
        Jaltalia.Model.Chapter c = this.FindChapterTiedID(workBookId, blockId, chapterId);
        Jaltalia.Model.Section s = null;
        if (c != null && c.sections.Exists(section =>
            section.section_id == sectionId))
        {
            s = c.sections.Find(section => section.section_id == sectionId);
        }
        return s;
    }
    public Jaltalia.Model.Term FindTermTiedID(string workBookId, string blockId, string chapterId, string sectionId, string termId)
    {
        Jaltalia.Model.Section s = this.FindSectionTiedID(workBookId, blockId, sectionId, chapterId);
        Jaltalia.Model.Term t = null;
        if (s != null && s.terms.Exists(term => term.term_id == termId))
        {
            t = s.terms.Find(term => term.term_id == termId);
        }
        return t;
    }
    /// <summary>
    /// Returns null when the term cannot be found.
    /// </summary>
    public string TargetQuestionBundleIdTiedID(string workBookId, string blockId, string chapterId, string sectionId, string termId)
    {
        var target_term = this.FindTermTiedID(workBookId, blockId, chapterId, sectionId, termId);
        string bundle_id = null;
        if (target_term != null)
        {
            bundle_id = target_term.question_bundle_id;
        }
        return bundle_id;
    }
    
    /// <summary>
    /// Name-based twins of the TiedID lookups; they match exact names and take the first match when
    /// names repeat.
    /// </summary>
    public Jaltalia.Model.Workbook FindWorkbookTiedName(string workBookName)
    {
        Jaltalia.Model.Workbook w_book = null;
        if (this.WorkbookSO.books.Exists(book =>
            book.workbook_name == workBookName))
        {
            w_book = this.WorkbookSO.books.Find(book =>
                book.workbook_name == workBookName);
        }
        return w_book;
    }
    public Jaltalia.Model.Block FindBlockTiedName(string workBookName, string blockName)
    {
        Jaltalia.Model.Workbook w_b = this.FindWorkbookTiedName(workBookName);
        Jaltalia.Model.Block b = null;
        if (w_b != null && w_b.blocks.Exists(block =>
            block.block_name == blockName))
        {
            b = w_b.blocks.Find(block =>
                block.block_name == blockName);
        }
        return b;
    }
    public Jaltalia.Model.Chapter FindChapterTiedName(string workBookName, string blockName, string chapterName)
    {
        Jaltalia.Model.Block b = this.FindBlockTiedName(workBookName, blockName);
        Jaltalia.Model.Chapter c = null;
        if (b != null && b.chapters.Exists(chapter =>
            chapter.chapter_name == chapterName))
        {
            c = b.chapters.Find(chapter =>
                chapter.chapter_name == chapterName);
        }
        return c;
    }
    public Jaltalia.Model.Section FindSectionTiedName(string workBookName, string blockName, string sectionName, string chapterName)
    {
        Jaltalia.Model.Chapter c = this.FindChapterTiedName(workBookName, blockName, chapterName);
        Jaltalia.Model.Section s = null;
        if (c != null && c.sections.Exists(section =>
            section.section_name == sectionName))
        {
            s = c.sections.Find(section =>
                section.section_name == sectionName);
        }
        return s;
    }
    public Jaltalia.Model.Term FindTermTiedName(string workBookName, string blockName, string chapterName, string sectionName, string termName)
    {
        Jaltalia.Model.Section s = this.FindSectionTiedName(workBookName, blockName, sectionName, chapterName);
        Jaltalia.Model.Term t = null;
        if (s != null && s.terms.Exists(term =>
            term.term_name == termName))
        {
            t = s.terms.Find(term =>
                term.term_name == termName);
        }
        return t;
    }
    public string TargetQuestionBundleIdTiedName(string workBookName, string blockName, string chapterName, string sectionName, string termName)
    {
        var target_term = this.FindTermTiedName(workBookName, blockName, chapterName, sectionName, termName);
        string bundle_id = null;
        if (target_term != null)
        {
            bundle_id = target_term.question_bundle_id;
        }
        return bundle_id;
    }
    /// <summary>
    /// False both for a missing term and for a term whose is_original_question_bundle is false.
    /// </summary>
    public bool TargetQuestionBundleIsOriginalTiedID(string workBookId, string blockId, string chapterId, string sectionId, string termId)
    {
        var target_term = this.FindTermTiedID(workBookId, blockId, chapterId, sectionId, termId);
        bool isOriginalBoudleId = false;
        if (target_term != null)
        {
            isOriginalBoudleId = target_term.is_original_question_bundle;
        }
        return isOriginalBoudleId;
    }

    /// <summary>
    /// Null when the term or a question with qId is missing.
    /// </summary>
    public Questions FindQuestion(string workBookId, string blockId, string chapterId, string sectionId,
        string termId, string qId)
    {
        Jaltalia.Model.Term t = this.FindTermTiedID(workBookId, blockId, chapterId, sectionId, termId);
        Questions q = null;
        if (t != null && t.questions.Exists(question =>
            question.id == qId))
        {
            q = t.questions.Find(question => question.id == qId);
        }
        return q;
    }

    // 以下、表示表示を次の問題に進めるための関数

    // 現在のブロックの次を探索
    public Jaltalia.Model.Block FindNextBlockParm(Jaltalia.Model.Workbook _current_workbook, Jaltalia.Model.Block _current_block)
    {
        // Null means no next block: either the current block is null or it is last after sorting.
        Jaltalia.Model.Block return_block = null;
        if (_current_block != null)
        {
            // Sorts the workbook's block list in place by block_sort_order, which also changes
            // what later index lookups such as blocks[0] see. Example: orders 3, 1, 2 become 1, 2,
            // 3; with the current block at order 2 (index 1) the block at index 2, order 3, is
            // returned.
            _current_workbook.blocks.Sort((a, b) => {
                return a.block_sort_order - b.block_sort_order;
            });
            Jaltalia.Model.Block l_block = _current_workbook.blocks.Last();
            if (l_block != null && _current_block != l_block)
            {
                int indexOfBlock = _current_workbook.blocks.IndexOf(_current_block);
                int next_indexOfBlock = indexOfBlock + 1;
                return_block = _current_workbook.blocks[next_indexOfBlock];
            }
        }

        return return_block;
    }
    /// <summary>
    /// Uses the cursor; see CurrentWorkbook and CurrentBlock.
    /// </summary>
    public Jaltalia.Model.Block FindNextBlock()
    {
        return this.FindNextBlockParm(this.CurrentWorkbook, this.CurrentBlock);
    }
    // 次のブロック（モード）の内、最初の問題集を取ってくる
    public Jaltalia.Model.Term FirstTermTiedBlock(Jaltalia.Model.Block b)
    {
        // Takes the first chapter, section and term in the lists' present order; nothing is sorted
        // here, so the result follows whatever order the last sort left.
        return b.chapters.FirstOrDefault().sections.FirstOrDefault().terms.FirstOrDefault();
    }

    // 現在の大項目の次を探索
    public Jaltalia.Model.Chapter FindNextChapterParm(Jaltalia.Model.Block _current_block, Jaltalia.Model.Chapter _current_chapter)
    {
        // Same scheme as FindNextBlockParm one level down; a current chapter that is last after
        // sorting yields null.
        Jaltalia.Model.Chapter return_chapter = null;
        if (_current_chapter != null)
        {
            _current_block.chapters.Sort((a, b) => {
                return a.chapter_sort_order - b.chapter_sort_order;
            });
            Jaltalia.Model.Chapter l_chapter = _current_block.chapters.LastOrDefault();
            if (l_chapter != null && _current_chapter != l_chapter)
            {
                int indexOfChapter = _current_block.chapters.IndexOf(_current_chapter);
                int next_indexOfChapter = indexOfChapter + 1;
                return_chapter = _current_block.chapters[next_indexOfChapter];
            }
        }

        return return_chapter;
    }
    public Jaltalia.Model.Chapter FindNextChapter()
    {
        return this.FindNextChapterParm(this.CurrentBlock, this.CurrentChapter);
    }
    // 次の大項目の内、最初の問題集を取ってくる
    public Jaltalia.Model.Term FirstTermTiedChapter(Jaltalia.Model.Chapter c)
    {
        // No sorting here either; see FirstTermTiedBlock.
        return c.sections.FirstOrDefault().terms.FirstOrDefault();
    }

    // 現在の小項目の次を探索
    public Jaltalia.Model.Section FindNextSectionParm(Jaltalia.Model.Chapter _current_chapter, Jaltalia.Model.Section _current_sction)
    {
        // Here the null test is on the parent chapter rather than on the current section.
        Jaltalia.Model.Section return_sction = null;
        if (_current_chapter != null)
        {
            _current_chapter.sections.Sort((a, b) => {
                return a.section_sort_order - b.section_sort_order;
            });
            Jaltalia.Model.Section l_section = _current_chapter.sections.LastOrDefault();
            if (l_section != null && _current_sction != l_section)
            {
                int indexOfSection = _current_chapter.sections.IndexOf(_current_sction);
                int next_indexOfSection = indexOfSection + 1;
                return_sction = _current_chapter.sections[next_indexOfSection];
            }
        }

        return return_sction;
    }
    public Jaltalia.Model.Section FindNextSection()
    {
        return this.FindNextSectionParm(this.CurrentChapter, this.CurrentSection);
    }
    // 次の小項目の内、最初の問題集を取ってくる
    public Jaltalia.Model.Term FirstTermTiedSection(Jaltalia.Model.Section s)
    {
        // Takes the first term in the list's present order, without sorting.
        return s.terms.FirstOrDefault();
    }

    // 現在の中項目の次を探索
    public Jaltalia.Model.Term FindNextTermParm(Jaltalia.Model.Section _current_sction, Jaltalia.Model.Term _current_term)
    {
        // Terms are sorted by term_sort_order before stepping; the null test is on the parent
        // section.
        Jaltalia.Model.Term return_term = null;
        if (_current_sction != null)
        {
            _current_sction.terms.Sort((a, b) => {
                return a.term_sort_order - b.term_sort_order;
            });
            Jaltalia.Model.Term l_term = _current_sction.terms.LastOrDefault();
            if (l_term != null && _current_term != l_term)
            {
                int indexOfTerm = _current_sction.terms.IndexOf(_current_term);
                int next_indexOfTerm = indexOfTerm + 1;
                return_term = _current_sction.terms[next_indexOfTerm];
            }
        }
        return return_term;
    }
    public Jaltalia.Model.Term FindNextTerm()
    {
        return this.FindNextTermParm(this.CurrentSection, this.CurrentTerm);
    }
   

    /// <summary>
    /// Find returns null for a missing workbook id.
    /// </summary>
    public Jaltalia.Model.Workbook GetCurrentWorkbook(string wid)
    {
        return this.WorkbookSO.books.Find(book =>
            book.workbook_id == wid);
    }
    /// <summary>
    /// Unlike the TiedID lookups these chain Find calls with no null checks between levels, so only
    /// the innermost level can yield null.
    /// </summary>
    public Jaltalia.Model.Block GetCurrentBlock(string wid, string bid)
    {
        return this.WorkbookSO.books.Find(book =>
            book.workbook_id == wid)
            .blocks.Find(block => block.block_id == bid);
    }
    public Jaltalia.Model.Chapter GetCurrentChapter(string wid, string bid,
        string cid)
    {
        return this.WorkbookSO.books.Find(book =>
            book.workbook_id == wid)
            .blocks.Find(block => block.block_id == bid)
            .chapters.Find(chapter => chapter.chapter_id == cid);
    }
    public Jaltalia.Model.Section GetCurrentSection(string wid, string bid,
        string cid, string sid)
    {
        return this.WorkbookSO.books.Find(book =>
            book.workbook_id == wid)
            .blocks.Find(block => block.block_id == bid)
            .chapters.Find(chapter => chapter.chapter_id == cid)
            .sections.Find(section => section.section_id == sid);
    }
    public Jaltalia.Model.Term GetCurrentTerm(string wid, string bid,
        string cid, string sid, string tid)
    {
        return this.WorkbookSO.books.Find(book =>
            book.workbook_id == wid)
            .blocks.Find(block => block.block_id == bid)
            .chapters.Find(chapter => chapter.chapter_id == cid)
            .sections.Find(section => section.section_id == sid)
            .terms.Find(term => term.term_id == tid);
    }

    /// <summary>
    /// Resolved from current_workbook_id on every read, so it reflects id changes at once; nothing
    /// is cached.
    /// </summary>
    public Jaltalia.Model.Workbook CurrentWorkbook
    {
        get
        {
            return this.WorkbookSO.books.Find(book =>
            book.workbook_id == this.current_workbook_id);
        }
    }
    /// <summary>
    /// Reads both current_workbook_id and current_block_id; the deeper properties chain the same
    /// way, so ids are set from the top down before these are read.
    /// </summary>
    public Jaltalia.Model.Block CurrentBlock
    {
        get
        {
            return this.WorkbookSO.books.Find(book =>
            book.workbook_id == this.current_workbook_id)
            .blocks.Find(block => block.block_id == this.current_block_id);
        }
    }
    public Jaltalia.Model.Chapter CurrentChapter
    {
        get
        {
            return this.WorkbookSO.books.Find(book =>
            book.workbook_id == this.current_workbook_id)
            .blocks.Find(block => block.block_id == this.current_block_id)
            .chapters.Find(chapter => chapter.chapter_id == this.current_chapter_id);
        }
    }
    public Jaltalia.Model.Section CurrentSection
    {
        get
        {
            return this.WorkbookSO.books.Find(book =>
            book.workbook_id == this.current_workbook_id)
            .blocks.Find(block => block.block_id == this.current_block_id)
            .chapters.Find(chapter => chapter.chapter_id == this.current_chapter_id)
            .sections.Find(section => section.section_id == this.current_section_id);
        }
    }
    public Jaltalia.Model.Term CurrentTerm
    {
        get
        {
            return this.WorkbookSO.books.Find(book =>
            book.workbook_id == this.current_workbook_id)
            .blocks.Find(block => block.block_id == this.current_block_id)
            .chapters.Find(chapter => chapter.chapter_id == this.current_chapter_id)
            .sections.Find(section => section.section_id == this.current_section_id)
            .terms.Find(term => term.term_id == this.current_term_id);
        }
    }
    /// <summary>
    /// The setter resets the lower four ids to default_*, so callers set the workbook first and the
    /// lower ids after it; setting them in the other order loses the lower ids.
    /// </summary>
    public string CurrentWorkBookId
    {
        get
        {
            return this.current_workbook_id;
        }
        set
        {
            // Assigning the same workbook id again still resets the lower levels.
            this.current_workbook_id = value;
            // workbook_idが変更された場合は、他のid情報の初期値を入れる。
            this.CurrentBlockId = default_block_id;
            this.CurrentChapterId = default_chapter_id;
            this.CurrentSectionId = default_section_id;
            this.CurrentTermId = default_term_id;
        }
    }
    /// <summary>
    /// Plain setter; it does not check that the block belongs to the current workbook.
    /// </summary>
    public string CurrentBlockId
    {
        get
        {
            return this.current_block_id;
        }
        set
        {
            this.current_block_id = value;
        }
    }
    public string CurrentChapterId
    {
        get
        {
            return this.current_chapter_id;
        }
        set
        {
            this.current_chapter_id = value;
        }
    }
    public string CurrentSectionId
    {
        get
        {
            return this.current_section_id;
        }
        set
        {
            this.current_section_id = value;
        }
    }
    public string CurrentTermId
    {
        get
        {
            return this.current_term_id;
        }
        set
        {
            this.current_term_id = value;
        }
    }


    // 以下、表示表示を前の問題に戻すための関数

    // 現在のブロックの前を探索
    public Jaltalia.Model.Block FindPrevBlockParm(Jaltalia.Model.Workbook _current_workbook, Jaltalia.Model.Block _current_block)
    {
        // Mirror of FindNextBlockParm: sorts, then returns the block one index earlier, or null
        // when the current block is first. Example: orders 1, 2, 3 with the current block at order
        // 3 returns the block at order 2.
        Jaltalia.Model.Block return_block = null;
        // The null test here is on the workbook, not on the current block as in FindNextBlockParm.
        if (_current_workbook != null)
        {
            _current_workbook.blocks.Sort((a, b) => {
                return a.block_sort_order - b.block_sort_order;
            });
            Jaltalia.Model.Block f_block = _current_workbook.blocks.First();
            if (f_block != null && _current_block != f_block)
            {
                int indexOfBlock = _current_workbook.blocks.IndexOf(_current_block);
                int prev_indexOfBlock = indexOfBlock - 1;
                return_block = _current_workbook.blocks[prev_indexOfBlock];
            }
        }

        return return_block;
    }
    public Jaltalia.Model.Block FindPrevBlock()
    {
        return this.FindPrevBlockParm(this.CurrentWorkbook, this.CurrentBlock);
    }

    // 現在の大項目の前を探索
    public Jaltalia.Model.Chapter FindPrevChapterParm(Jaltalia.Model.Block _current_block, Jaltalia.Model.Chapter _current_chapter)
    {
        // Same scheme one level down, testing the parent block for null and using FirstOrDefault.
        Jaltalia.Model.Chapter return_chapter = null;
        if (_current_block != null)
        {
            _current_block.chapters.Sort((a, b) => {
                return a.chapter_sort_order - b.chapter_sort_order;
            });
            Jaltalia.Model.Chapter f_chapter = _current_block.chapters.FirstOrDefault();
            if (f_chapter != null && _current_chapter != f_chapter)
            {
                int indexOfChapter = _current_block.chapters.IndexOf(_current_chapter);
                int prev_indexOfChapter = indexOfChapter - 1;
                return_chapter = _current_block.chapters[prev_indexOfChapter];
            }
        }

        return return_chapter;
    }
    public Jaltalia.Model.Chapter FindPrevChapter()
    {
        return this.FindPrevChapterParm(this.CurrentBlock, this.CurrentChapter);
    }

    // 現在の小項目の前を探索
    public Jaltalia.Model.Section FindPrevSectionParm(Jaltalia.Model.Chapter _current_chapter, Jaltalia.Model.Section _current_sction)
    {
        // Sections are sorted by section_sort_order; null when the current section is first.
        Jaltalia.Model.Section return_sction = null;
        if (_current_chapter != null)
        {
            _current_chapter.sections.Sort((a, b) => {
                return a.section_sort_order - b.section_sort_order;
            });
            Jaltalia.Model.Section f_section = _current_chapter.sections.FirstOrDefault();
            if (f_section != null && _current_sction != f_section)
            {
                int indexOfSection = _current_chapter.sections.IndexOf(_current_sction);
                int prev_indexOfSection = indexOfSection - 1;
                return_sction = _current_chapter.sections[prev_indexOfSection];
            }
        }

        return return_sction;
    }
    public Jaltalia.Model.Section FindPrevSection()
    {
        return this.FindPrevSectionParm(this.CurrentChapter, this.CurrentSection);
    }

    // 現在の中項目の前を探索
    public Jaltalia.Model.Term FindPrevTermParm(Jaltalia.Model.Section _current_sction, Jaltalia.Model.Term _current_term)
    {
        // Terms are sorted by term_sort_order; null when the current term is first.
        Jaltalia.Model.Term return_term = null;
        if (_current_sction != null)
        {
            _current_sction.terms.Sort((a, b) => {
                return a.term_sort_order - b.term_sort_order;
            });
            Jaltalia.Model.Term f_term = _current_sction.terms.FirstOrDefault();
            if (f_term != null && _current_term != f_term)
            {
                int indexOfTerm = _current_sction.terms.IndexOf(_current_term);
                int prev_indexOfTerm = indexOfTerm - 1;
                return_term = _current_sction.terms[prev_indexOfTerm];
            }
        }
        return return_term;
    }
    public Jaltalia.Model.Term FindPrevTerm()
    {
        return this.FindPrevTermParm(this.CurrentSection, this.CurrentTerm);
    }

    #endregion

    #region mainWindow(BookShelfCanvas)
    /// <summary>
    /// Finds the camera by the MainCamera tag and assigns it as the canvas's world camera.
    /// </summary>
    public void SetMainCameraToCanvas(Canvas canvas)
    {
        Camera mainCam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        canvas.worldCamera = mainCam;
    }

    /// <summary>
    /// Builds one panel per licensed, unexpired workbook, in workbook_sort_order, and wires its
    /// buttons. Each listener captures the shared license list, the per-workbook last learned
    /// entries and its own index.
    /// </summary>
    public void GenerateBookShelf()
    {
        // 教材一覧画面を表示
        GameObject bookShelfCanvasObj = GameObject.Instantiate(Resources.Load(this.bookShelfCanvasPrefab), new Vector3(500f, -500f, 0f), Quaternion.identity) as GameObject;
        // Renamed so the GameObject.Find path below, which starts with BookShelfCanvas, matches it
        // instead of the clone name Instantiate gives.
        this.bookShelfCanvas = bookShelfCanvasObj.GetComponent<Canvas>();
        this.bookShelfCanvas.gameObject.transform.name = "BookShelfCanvas";
        this.SetMainCameraToCanvas(this.bookShelfCanvas);
        // The bookshelf stays active but sits behind at sortingOrder -1; OpenBookShelfCanvas(true)
        // brings it forward.
        this.OpenBookShelfCanvas(false);

        // グループからLicense情報を取得するメソッドが修正されるまで
        // 暫定的に、ライセンスフォルダから有効なライセンス情報を取得
        List<LicenseListData> licenseListDataUniqueList = new List<LicenseListData>();
        // Reads every license JSON under persistentDataPath/Licenses, subfolders included.
        var path = System.IO.Directory.GetFiles(Application.persistentDataPath + "/Licenses/", "*.json", System.IO.SearchOption.AllDirectories);
        foreach (var p in path)
        {
            var json = System.IO.File.ReadAllText(p);
            var data = JsonUtility.FromJson<LicenseListData>(json);
            // Keeps one license per workbook_id. Only unexpired licenses are added, so an expired
            // file followed by a valid one for the same workbook still yields the valid one;
            // expired_at is parsed by DateTime.Parse and compared with local time.
            if (!licenseListDataUniqueList.Any(x => x.workbook_id == data.workbook_id))
            {
                // 有効期限内
                if (DateTime.Compare(DateTime.Parse(data.expired_at), DateTime.Now) >= 0)
                {
                    licenseListDataUniqueList.Add(data);
                }
            }
        }

        // Shelf order follows workbook_sort_order, ascending.
        licenseListDataUniqueList.Sort((x, y) => x.workbook_sort_order.CompareTo(y.workbook_sort_order));

        // Shows the no-materials text only when the count is 0.
        this.ShowUnavailableTex(licenseListDataUniqueList.Count);

        GameObject bookObj = (GameObject)Resources.Load("Prefabs/List/BookShelf/TeachingMaterialRegionPanelPrefab");
        WorkbooksManager manager = FindObjectOfType<WorkbooksManager>();

        var lastLearnedQuestionRepository = new LastLearnedQuestionRepository();
        // Loaded again here to find each workbook's resume position.
        var l = lastLearnedQuestionRepository.Load();

        // With no history the defaults are emptied; current_* were already copied in Awake, so
        // only later CurrentWorkBookId assignments see the empty defaults.
        if (l.Count == 0)
        {
            default_workbook_id = "";
            default_block_id = "";
            default_chapter_id = "";
            default_section_id = "";
            default_term_id = "";
        }

        //workbookidが重複しているかどうかで処理分け用
        HashSet<string> workbook_id_hashset = new HashSet<string>();

        //lastLearnedQuestion辞書
        Dictionary<string, LastLearnedQuestion> lastLearnedQuestion_dictionary = new Dictionary<string, LastLearnedQuestion>();
        // The first entry per workbook_id wins and later ones are ignored; the dictionary keys
        // equal the hash set, so both membership tests below agree.
        for (int j = 0; j< l.Count; j++)
        {
            if(!workbook_id_hashset.Contains(l[j].workbook_id))
            {
                workbook_id_hashset.Add(l[j].workbook_id);
                lastLearnedQuestion_dictionary.Add(l[j].workbook_id, l[j]);
            }
        }

        List<Button> solveProblemButtonList = new List<Button>();
        List<Button> putOnShelfButtonList = new List<Button>();
        List<GameObject> bookImages = new List<GameObject>();
        List<Transform> teachingMaterialPanelsList = new List<Transform>();
        List<Button> teachingMaterialPanelButtonList = new List<Button>();
        List<Button> showOutlineButtonList = new List<Button>();

        // Panel index equals sorted license index, so bookImages, the button lists and
        // licenseListDataUniqueList share positions.
        for (int i = 0; i < licenseListDataUniqueList.Count; i++)
        {
            bookImages.Add(
                Instantiate(
                    bookObj,
                    new Vector3(0f, 0f, 0f), Quaternion.identity));
            // Parents the panel under the scroll content with worldPositionStays false, so its
            // prefab layout is kept.
            bookImages[i].transform.SetParent(
            GameObject.Find("BookShelfCanvas/TeachingMaterialScreenPanel/Scroll View/Viewport/Content").transform,
            false);
            var t = bookImages[i].transform.Find("TeachingMaterialPanel/TeachingMaterialImageGameObject/TeachingMaterialGameObject");
            var image = t.GetComponent<Image>();
            var aspect = t.GetComponent<AspectRatioFitter>();

            // サムネイル取得有無のフラグを廃止
            if (licenseListDataUniqueList[i].workbook_image_url == null)
            {
                // A null image URL, or below a missing local file, shows the grey placeholder
                // instead.
                this.ShowNoImageText(image, t);
            }
            else
            {
                // Thumbnails are read from disk by workbook id, not downloaded here.
                var path_imageFileName = Application.persistentDataPath + "/WorkbookImage/" + licenseListDataUniqueList[i].workbook_id;
                if (ImageReader.Exists(path_imageFileName))
                {
                    image.sprite = ImageReader.ReadPng(path_imageFileName);
                    // Keeps the thumbnail's shape: width over height, e.g. 300 by 400 gives 0.75.
                    aspect.aspectRatio = image.sprite.rect.width / image.sprite.rect.height;
                }
                else
                {
                    this.ShowNoImageText(image, t);
                }
            }
            // Copy of the loop variable: a for loop shares one i across iterations, so listeners
            // capturing i would all see its final value, while cnt is a new variable each
            // iteration.
            int cnt = i;

            showOutlineButtonList.Add(
                bookImages[cnt].transform.Find("ShowOutlineButton").GetComponent<Button>());
            if (Setting.IsDrametia())
            {
                showOutlineButtonList[cnt].gameObject.SetActive(false);
            }
            // Outline button: resumes at the workbook's last learned position when one exists,
            // else opens the workbook with an empty block, which makes ReloadLastQuestion show the
            // whole workbook. CurrentWorkBookId is set first because its setter resets the lower
            // ids.
            showOutlineButtonList[cnt].onClick.AddListener(
                () =>
                {
                    // jsonファイル存在判定
                    if (workbook_id_hashset.Contains(licenseListDataUniqueList[cnt].workbook_id))
                    {
                        CurrentWorkBookId = lastLearnedQuestion_dictionary[licenseListDataUniqueList[cnt].workbook_id].workbook_id;
                        CurrentBlockId = lastLearnedQuestion_dictionary[licenseListDataUniqueList[cnt].workbook_id].block_id;
                        CurrentChapterId = lastLearnedQuestion_dictionary[licenseListDataUniqueList[cnt].workbook_id].chapter_id;
                        CurrentSectionId = lastLearnedQuestion_dictionary[licenseListDataUniqueList[cnt].workbook_id].section_id;
                        CurrentTermId = lastLearnedQuestion_dictionary[licenseListDataUniqueList[cnt].workbook_id].term_id;
                    }
                    else
                    {
                        CurrentWorkBookId = licenseListDataUniqueList[cnt].workbook_id;
                        // ブロックが指定されていないことを伝達
                        CurrentBlockId = "";
                        CurrentChapterId = "";
                        CurrentSectionId = "";
                        CurrentTermId = "";
                    }

                    // This one fixed workbook id opens the MapMaster canvas instead of the list.
                    if (CurrentWorkBookId == "f4d7bd3c-6826-4872-8393-8fc41b85f855")
                    {
                        InitializeAndDisplayMapMaster();
                    }
                    else
                    {
                        OpenListButtonOnClick();
                    }
                });
            // A license without a workbook id gets a disabled outline button.
            if (licenseListDataUniqueList[cnt].workbook_id == null)
            {
                showOutlineButtonList[cnt].interactable = false;
            }
            putOnShelfButtonList.Add(
                bookImages[cnt].transform.Find("PutOnShelfButton").GetComponent<Button>());
            putOnShelfButtonList[cnt].onClick.AddListener(
                () =>
                {

                });

            teachingMaterialPanelsList.Add(
                bookImages[cnt].transform.Find("TeachingMaterialPanel").transform);

            teachingMaterialPanelButtonList.Add(
                teachingMaterialPanelsList[cnt].GetComponent<Button>());

            // In IsDrametia mode the whole panel is clickable and opens the workbook list from the
            // top, without the list background.
            if (Setting.IsDrametia())
            {

                teachingMaterialPanelButtonList[cnt].onClick.AddListener(
                    () =>
                    {
                        CurrentWorkBookId = licenseListDataUniqueList[cnt].workbook_id;
                        // ブロックが指定されていないことを伝達
                        CurrentBlockId = "";
                        CurrentChapterId = "";
                        CurrentSectionId = "";
                        CurrentTermId = "";

                        ListDialogBgflg = false;
                        OpenListButtonOnClick();
                    });
            }
            // The solve button sits under the thumbnail object t, not under the panel root.
            solveProblemButtonList.Add(
                t.transform.Find("SolveProblemButton").GetComponent<Button>());
            if (Setting.IsDrametia())
            {
                solveProblemButtonList[cnt].gameObject.SetActive(false);
            }
            // Solve button: loads the workbook into the list, then resumes after the last learned
            // term when a later published term exists; otherwise, or with no history, starts at
            // the first published term through OpenFirstQuestionDetailDisplay.
            solveProblemButtonList[cnt].onClick.AddListener(
                () =>
                {
                    Jaltalia.Model.Workbook loadWorkbook = GetCurrentWorkbook(licenseListDataUniqueList[cnt].workbook_id);
                    blist.LoadWorkbook(loadWorkbook);

                    if(workbook_id_hashset.Contains(licenseListDataUniqueList[cnt].workbook_id))
                    {
                        string solveProblemWorkbookId = lastLearnedQuestion_dictionary[licenseListDataUniqueList[cnt].workbook_id].workbook_id;
                        string solveProblemBlockId = lastLearnedQuestion_dictionary[licenseListDataUniqueList[cnt].workbook_id].block_id;
                        string solveProblemChapterId = lastLearnedQuestion_dictionary[licenseListDataUniqueList[cnt].workbook_id].chapter_id;
                        string solveProblemSectionId = lastLearnedQuestion_dictionary[licenseListDataUniqueList[cnt].workbook_id].section_id;
                        string solveProblemTermId = lastLearnedQuestion_dictionary[licenseListDataUniqueList[cnt].workbook_id].term_id;

                        // JudgeNextAllWorkbookNoPublishQuestion returns false when a published
                        // term exists after the last learned one, so this branch moves the cursor
                        // there and opens the detail view.
                        if (!JudgeNextAllWorkbookNoPublishQuestion(
                            solveProblemWorkbookId,
                            solveProblemBlockId,
                            solveProblemChapterId,
                            solveProblemSectionId,
                            solveProblemTermId)
                        )
                        {
                            SetLastLearnedNextQuestion(lastLearnedQuestion_dictionary[licenseListDataUniqueList[cnt].workbook_id]);
                            this.ActiveBackBookShelf(true);
                            OpenDetailDisplay();
                        }
                        else
                        {
                            OpenFirstQuestionDetailDisplay(licenseListDataUniqueList[cnt].workbook_id);
                        }
                    }
                    else
                    {
                        OpenFirstQuestionDetailDisplay(licenseListDataUniqueList[cnt].workbook_id);
                    }
                });

            // For the fixed workbook id the solve button is hidden and the outline button's label
            // is replaced.
            if (licenseListDataUniqueList[cnt].workbook_id == "f4d7bd3c-6826-4872-8393-8fc41b85f855")
            {
                solveProblemButtonList[cnt].gameObject.SetActive(false);
                var showOutlineButtonList_Text = showOutlineButtonList[cnt].transform.Find("Text").GetComponent<Text>();
                showOutlineButtonList_Text.text = "進 む";
            }
        }
    }

    /// <summary>
    /// 読み込みに失敗した場合は、Falseを格納する。
    /// </summary>
    /// <param name="url"></param>
    /// <param name="img"></param>
    /// <param name="aspect"></param>
    /// <returns></returns>
    public IEnumerator loadWorkbookImage(
        string url,
        Image img,
        AspectRatioFitter aspect
        )
    {
        // Cached URL: applies the stored sprite without a request. A null img marks
        // workbookImageExist false; a null aspect is skipped.
        if (this.workbookImages.ContainsKey(url))
        {
            Sprite tmp = this.workbookImages[url];
            if (aspect != null)
            {
                aspect.aspectRatio = tmp.rect.width / tmp.rect.height;
            }
            if (img != null)
            {
                img.sprite = tmp;
            }
            else
            {
                workbookImageExist = false;
            }
        }
        else
        {
            // The using block disposes the request when the coroutine finishes or is stopped.
            using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(url))
            {
                // Standard HTTP no-cache headers ask for a fresh copy instead of a cached one.
                request.SetRequestHeader("Cache-Control", "no-cache, no-store, must-revalidate");
                request.SetRequestHeader("Pragma", "no-cache");
                request.SetRequestHeader("Expires", "0");
                yield return request.SendWebRequest();
                // On a network or HTTP error no sprite is made and workbookImageExist is set
                // false.
                if (request.isNetworkError || request.isHttpError)
                {
                    // 画像がStorageに登録されていない場合
                    workbookImageExist = false;
                }
                else
                {
                    Texture2D texture = DownloadHandlerTexture.GetContent(request);
                    texture.wrapMode = TextureWrapMode.Clamp;
                    // The sprite covers the whole texture with its pivot at the bottom-left
                    // corner.
                    Sprite tmp = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), Vector2.zero);
                    // Checked again because another call for the same URL may have stored a sprite
                    // while this one waited; Dictionary.Add throws on a duplicate key.
                    if (!workbookImages.ContainsKey(url))
                    {
                        workbookImages.Add(url, tmp);
                    }
                    if (aspect != null)
                    {
                        aspect.aspectRatio = tmp.rect.width / tmp.rect.height;
                    }
                    if (img != null)
                    {
                        img.sprite = tmp;
                    }
                    else
                    {
                        workbookImageExist = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// 問題集ごとの表示を始める関数
    /// 問題集を設定した部分。順番に切り替わる様に仕組んだ
    /// </summary>
    /// <param name="wid"></param>
    public void OpenFirstQuestionDetailDisplay(string wid)
    {
        // Moves the cursor to the workbook's first term by sort order; if that bundle is not
        // published, SetCurrentNextQuestion moves on to the next published term, wrapping to the
        // first term when none is found.
        this.SetFirstQuestion(wid);
        if (WorkbookPublish.check(CurrentTerm.question_bundle_id))
        {
            this.ActiveBackBookShelf(true);
            this.OpenDetailDisplay();
        }
        else
        {
            this.SetCurrentNextQuestion();
            this.ActiveBackBookShelf(true);
            this.OpenDetailDisplay();
        }
    }

    /// <summary>
    /// 問題詳細画面に移行する関数。
    /// UserManagerの現在の教材情報から、詳細情報を生成する。
    /// </summary>
    public void OpenDetailDisplay()
    {
        // 詳細画面の各要素を作成する担当管理スクリプトのオブジェクトを検索
        displayDetail = FindObjectOfType<DisplayDetail>();
        // A DisplayDetail must exist in the scene; FindObjectOfType runs again on each call.
        displayDetail.Select();
        GameObject.Find("DetailCanvas/DetailBackgroundPanel/ButtonControlePanel/DetailCloseButton")
            .GetComponent<ButtonCloseDetail>().changeButtonCloseText();

        // 進む戻るを押下して遷移したあとは一覧画面を表示してから詳細画面を表示する
        // 一覧画面に移行＋解答ブロックが決められていれば解答部分まで移行
        blist.DialogDisplayActive(CurrentWorkBookId, true);
        // The list opens first and scrolls to the cursor's block, chapter and section, then the
        // bookshelf is sent behind.
        blist.ShowSpecificItem(CurrentWorkBookId, CurrentBlockId, CurrentChapterId, CurrentSectionId, true);
        this.OpenBookShelfCanvas(false);
    }

    public void OpenListButtonOnClick()
    {
        // Loads the current workbook into the list, switches to the index tab, then shows the last
        // position.
        var workbook = GetCurrentWorkbook(this.CurrentWorkBookId);
        blist.LoadWorkbook(workbook);
        TabSwitchToList();
        ReloadLastQuestion();

    }
    public void InitializeAndDisplayMapMaster()
    {
        var workbook = GetCurrentWorkbook(this.CurrentWorkBookId);
        // The MapMaster canvas is created and initialised with the workbook on first use only;
        // later calls reuse it.
        if (this.mapMasterCanvas == null)
        {
            // 初めて問題集を解く場合はMapMasterをインスタンス化する。
            Canvas canvasPrefab = Resources.Load<Canvas>(this.mapMasterCanvasPrefab);
            this.mapMasterCanvas = GameObject.Instantiate<Canvas>(canvasPrefab);
            this.mapMasterCanvas.name = canvasPrefab.name;
            this.mapMasterCanvas.worldCamera = Camera.main;
            this.mapMasterCanvas.gameObject.GetComponent<MapMasterCanvas>().Initialize(workbook);
        }
        else
        {
            // 2回目以降は再度初期化する必要はなし
            this.mapMasterCanvas.GetComponent<MapMasterCanvas>().Display();
        }
        this.mapMasterCanvas.GetComponent<MapMasterCanvas>().Display();
        // Recorded so that the next WelcomeScene load reopens this view in LateUpdate.
        PlayerPrefs.SetString("PREV_LIST_DISPLAY", "map-master");
        this.ActiveBackBookShelf(true);
        this.OpenBookShelfCanvas(false);
    }

    public void ReloadLastQuestion()
    {
        this.ActiveBackBookShelf(true);
        // ListDialogBgflg is read here for both the dialog and the item display, then reset to
        // true below.
        blist.DialogDisplayActive(CurrentWorkBookId, ListDialogBgflg);
        // ブロックが指定されている場合は最後に学習した箇所を表示する。
        // ブロックが指定されていない場合は全体を表示するのみ。
        if (!String.IsNullOrEmpty(CurrentBlockId))
        {
            // Block id set: jump to that block, chapter and section; empty or null block id: show
            // the whole workbook.
            blist.ShowSpecificItem(CurrentWorkBookId, CurrentBlockId, CurrentChapterId, CurrentSectionId, ListDialogBgflg);
        }
        else
        {
            blist.ShowWorkbook(CurrentWorkBookId, ListDialogBgflg);
        }
        ListDialogBgflg = true;
        this.OpenBookShelfCanvas(false);
    }

    public void OpenBookShelfCanvas(bool isOpen)
    {
        if (isOpen)
        {
            // Raised to sortingOrder 101 with all open workbooks in the list closed; closing drops
            // it back to -1.
            this.bookShelfCanvas.sortingOrder = 101;
            blist.CloseAllWorkbooks();
        }
        else
        {
            this.bookShelfCanvas.sortingOrder = -1;
        }
    }

    /// <summary>
    /// 一覧画面の表示
    /// </summary>
    public void TabSwitchToList()
    {
        // Invokes the index tab button's onClick listeners as if it were pressed, so whatever that
        // tab does on click happens here too.
        GameObject.Find("Base Canvas/Tab Labels/Index Tab").GetComponent<Button>().onClick.Invoke();
    }

    /// <summary>
    /// 問題解答画面や解答表示画面、一覧画面を表示し直すメソッド
    /// </summary>
    /// <returns></returns>
    public IEnumerator AsyncReloadScene()
    {
        // The wait canvas stays up for one second before the reload starts.
        float displayTime = 1.0f;
        // Makes LateUpdate in the reloaded scene reopen the list.
        PlayerPrefs.SetString("PREV_LIST_DISPLAY", "list");
        // Saved in statics because this instance is destroyed below; see isSceneReload.
        sceneReloadWorkbookId = CurrentWorkBookId;
        sceneReloadBlockId = CurrentBlockId;
        sceneReloadChapterId = CurrentChapterId;
        sceneReloadSectionId = CurrentSectionId;
        sceneReloadTermId = CurrentTermId;
        isSceneReload = true;
        this.canvasWait.enabled = true;
        yield return new WaitForSeconds(displayTime);

        // Clearing Instance lets the new scene's WorkbooksManager pass the duplicate check in
        // Awake instead of destroying itself.
        Destroy(this.gameObject);
        Instance = null;
        AsyncOperation async = SceneManager.LoadSceneAsync("WelcomeScene");
        while (!async.isDone)
        {
            yield return null;
        }
    }

    public void BackBookShelf()
    {
        Transform infomationPanelTransform = GameObject.Find("Base Canvas/InfomationPanel/Information Bar").transform;
        this.backBookShelfCanvas = infomationPanelTransform.transform.Find("BackBookShelf").gameObject;
        // Fixed size of 185 by 40 for the back button.
        this.backBookShelfCanvas.GetComponent<RectTransform>().sizeDelta = new Vector2(185f, 40f);
        var btext = this.backBookShelfCanvas.transform.Find("Text (TMP)").GetComponent<TMP_Text>();
        btext.text = SentenceController.sentence.BookShelfText;
        var backbook = this.backBookShelfCanvas.GetComponent<Button>();
        // Back button: shows the title again and brings the bookshelf forward, closing open
        // workbooks.
        backbook.onClick.AddListener
            (() =>
            {
                // タイトル,backbutton周り制御
                this.ActiveBackBookShelf(false);
                // 教材選択画面制御
                this.OpenBookShelfCanvas(true);
            });
    }
    
    /// <summary>
    /// Returns the input unchanged unless IsDrametia mode is on, in which case every occurrence of
    /// one fixed literal is replaced with another fixed text.
    /// </summary>
    public string ExchangemanathinkaText(string str)
    {
        string res = str;

        if (Setting.IsDrametia())
        {
            res = str.Replace("mana.think@", "マナプラネット（仮）");
        }

        return res;
    }

    /// <summary>
    /// The back button and the title text are shown one at a time: true shows the button, false the
    /// title.
    /// </summary>
    public void ActiveBackBookShelf(bool isActive)
    {
        if (isActive)
        {
            this.backBookShelfCanvas.SetActive(true);
            this.canvasTitle.gameObject.SetActive(false);
        }
        else
        {
            this.backBookShelfCanvas.SetActive(false);
            this.canvasTitle.gameObject.SetActive(true);
        }
    }
    public void CanvasWaitActive(bool isActive)
    {
        if (this.canvasWait != null)
        {
            this.canvasWait.enabled = isActive;
        }
    }

    /// <summary>
    /// Null when no saved result matches the bundle id.
    /// </summary>
    public string FindLatestStudyDay(string qbId)
    {
        string ls = null;
        var sv = this.FindLatestScoreDataTieQuestionBundleId(qbId);
        if (sv != null)
        {
            ls = sv.created_at;
        }
        return ls;
    }

    public ResultData FindBestScoreData(string qbId)
    {
        ResultData res = null;


        // The ScriptableObject is loaded on every call.
        bestScoreDataSO = Resources.Load<BestScoreDataSO>("ScriptableObject/BestScore");
        List<ResultData> tmp = new List<ResultData>();
        tmp = bestScoreDataSO.resultDataList.resultDataList;
        // Where plus ToList makes a new list, so the sort below reorders the copy, not the
        // ScriptableObject's list.
        tmp = tmp.Where(x => x.question_bundle_id == qbId).ToList();
        // Newest first by created_at; the first element after sorting is returned, or null when
        // nothing matches.
        tmp.Sort((a, b) =>
        {
            return b.created_at.CompareTo(a.created_at);
        });
        if (0 < tmp.Count)
        {
            res = tmp[0];
        }

        return res;
    }
    public SaveData FindLatestScoreDataTieQuestionBundleId(string qbId)
    {
        SaveData res = null;
        resultDataSO = Resources.Load<ResultDataSO>("ScriptableObject/Results");
        List<SaveData> tmp = new List<SaveData>();
        tmp = resultDataSO.saveDataList.saveDataList;
        tmp = tmp.Where(x => x.question_bundle_id == qbId).ToList();
        // Newest first by comparing created_at strings, which follows time order as long as the
        // timestamps share one fixed-width format.
        tmp.Sort((a, b) =>
        {
            return b.created_at.CompareTo(a.created_at);
        });
        if (0 < tmp.Count)
        {
            res = tmp[0];
        }

        return res;
    }
    /// <summary>
    /// Sets the cursor to the given position, then steps forward at the lowest level that has a
    /// next element until it lands on a term whose bundle WorkbookPublish.check accepts. When no
    /// level has a next element it wraps to the workbook's first term and stops there without
    /// checking it.
    /// </summary>
    public void SetNextQuestion(string cw, string cb, string cc, string cs, string ct, string cq)
    {
        // Workbook first: its setter resets the lower ids, which the next four lines then
        // overwrite.
        this.CurrentWorkBookId = cw;
        this.CurrentBlockId = cb;
        this.CurrentChapterId = cc;
        this.CurrentSectionId = cs;
        this.CurrentTermId = ct;
        // Writes the passed bundle id into the term object held by WorkbookSO.
        this.CurrentTerm.question_bundle_id = cq;
        do
        {
            // Example: cursor on the last term of section S1 in a chapter with sections S1 and S2:
            // FindNextTerm is null, FindNextSection gives S2, and S2's term with the lowest
            // term_sort_order becomes current; if its bundle is not published the loop steps on
            // from there.
            if (this.FindNextTerm() != null)
            {
                // 次の問題集の切り替え
                this.CurrentTermId = this.FindNextTerm().term_id;
                this.CurrentTerm.question_bundle_id = this.CurrentTerm.question_bundle_id;
            }
            else if (this.FindNextSection() != null)
            {
                // 問題分類の切り替え
                this.CurrentSectionId = this.FindNextSection().section_id;
                // Sorted before indexing so that [0] is the term with the lowest term_sort_order.
                this.CurrentSection.terms.Sort((a, b) =>
                {
                    return a.term_sort_order - b.term_sort_order;
                });
                this.CurrentTermId = this.CurrentSection.terms[0].term_id;
                this.CurrentTerm.question_bundle_id = this.CurrentSection.terms[0].question_bundle_id;
            }
            else if (this.FindNextChapter() != null)
            {
                // 単元の切り替え
                this.CurrentChapterId = this.FindNextChapter().chapter_id;
                this.CurrentChapter.sections.Sort((a, b) =>
                {
                    return a.section_sort_order - b.section_sort_order;
                });
                this.CurrentSectionId = this.CurrentChapter.sections[0].section_id;
                this.CurrentSection.terms.Sort((a, b) =>
                {
                    return a.term_sort_order - b.term_sort_order;
                });
                this.CurrentTermId = this.CurrentSection.terms[0].term_id;
                this.CurrentTerm.question_bundle_id = this.CurrentSection.terms[0].question_bundle_id;
            }
            else if (this.FindNextBlock() != null)
            {
                // モード（体系名）の切り替え
                this.CurrentBlockId = this.FindNextBlock().block_id;
                // Entering a new block descends to its first chapter, section and term, sorting
                // each level first.
                this.CurrentBlock.chapters.Sort((a, b) =>
                {
                    return a.chapter_sort_order - b.chapter_sort_order;
                });
                this.CurrentChapterId = this.CurrentBlock.chapters[0].chapter_id;
                this.CurrentChapter.sections.Sort((a, b) =>
                {
                    return a.section_sort_order - b.section_sort_order;
                });
                this.CurrentSectionId = this.CurrentChapter.sections[0].section_id;
                this.CurrentSection.terms.Sort((a, b) =>
                {
                    return a.term_sort_order - b.term_sort_order;
                });
                this.CurrentTermId = this.CurrentSection.terms[0].term_id;
                this.CurrentTerm.question_bundle_id = this.CurrentSection.terms[0].question_bundle_id;
            }
            else
            {
                // 問題集の切り替え
                this.CurrentWorkbook.blocks.Sort((a, b) =>
                {
                    return a.block_sort_order - b.block_sort_order;
                });
                // Wrap-around: first term of the whole workbook, every level sorted first.
                this.CurrentBlockId = this.CurrentWorkbook.blocks[0].block_id;
                this.CurrentBlock.chapters.Sort((a, b) =>
                {
                    return a.chapter_sort_order - b.chapter_sort_order;
                });
                this.CurrentChapterId = this.CurrentBlock.chapters[0].chapter_id;
                this.CurrentChapter.sections.Sort((a, b) =>
                {
                    return a.section_sort_order - b.section_sort_order;
                });
                this.CurrentSectionId = this.CurrentChapter.sections[0].section_id;
                this.CurrentSection.terms.Sort((a, b) =>
                {
                    return a.term_sort_order - b.term_sort_order;
                });
                this.CurrentTermId = this.CurrentSection.terms[0].term_id;
                this.CurrentTerm.question_bundle_id = this.CurrentSection.terms[0].question_bundle_id;
                // Leaves the loop even if this first term is unpublished, so the search cannot
                // cycle forever.
                break;
            }
        } while (!WorkbookPublish.check(CurrentTerm.question_bundle_id));
    }

    /// <summary>
    /// Passes the current cursor to SetNextQuestion; the workbook setter there resets and then
    /// rewrites the same lower ids.
    /// </summary>
    public void SetCurrentNextQuestion()
    {
        var cw = CurrentWorkBookId;
        var cb = CurrentBlockId;
        var cc = CurrentChapterId;
        var cs = CurrentSectionId;
        var ct = CurrentTermId;
        var cq = CurrentTerm.question_bundle_id;
        this.SetNextQuestion(cw, cb, cc, cs, ct, cq);
    }
    public void SetLastLearnedNextQuestion(LastLearnedQuestion l)
    {
        // Starts from the stored last learned position, so the cursor ends on the first published
        // term after it.
        this.SetNextQuestion(l.workbook_id, l.block_id, l.chapter_id, l.section_id, l.term_id, l.question_bundle_id);
    }

    /// <summary>
    /// Backward counterpart of SetNextQuestion, working from the current cursor: steps to the
    /// previous element at the lowest possible level, descending into the last chapter, section and
    /// term after sorting, until a published term is reached; with no earlier element it wraps to
    /// the workbook's last term and stops.
    /// </summary>
    public void SetPrevQuestion(string cw, string cb, string cc, string cs, string ct, string cq)
    {
        do
        {
            if (this.FindPrevTerm() != null)
            {
                this.CurrentTermId = this.FindPrevTerm().term_id;
                this.CurrentTerm.question_bundle_id = this.CurrentTerm.question_bundle_id;
            }
            else if (this.FindPrevSection() != null)
            {
                this.CurrentSectionId = this.FindPrevSection().section_id;
                this.CurrentSection.terms.Sort((a, b) =>
                {
                    return a.term_sort_order - b.term_sort_order;
                });
                this.CurrentTermId = this.CurrentSection.terms.Last().term_id;
                this.CurrentTerm.question_bundle_id = this.CurrentSection.terms.Last().question_bundle_id;
            }
            else if (this.FindPrevChapter() != null)
            {
                this.CurrentChapterId = this.FindPrevChapter().chapter_id;
                this.CurrentChapter.sections.Sort((a, b) =>
                {
                    return a.section_sort_order - b.section_sort_order;
                });
                this.CurrentSectionId = this.CurrentChapter.sections.Last().section_id;
                this.CurrentSection.terms.Sort((a, b) =>
                {
                    return a.term_sort_order - b.term_sort_order;
                });
                this.CurrentTermId = this.CurrentSection.terms.Last().term_id;
                this.CurrentTerm.question_bundle_id = this.CurrentSection.terms.Last().question_bundle_id;
            }
            else if (this.FindPrevBlock() != null)
            {
                this.CurrentBlockId = this.FindPrevBlock().block_id;
                this.CurrentBlock.chapters.Sort((a, b) =>
                {
                    return a.chapter_sort_order - b.chapter_sort_order;
                });
                this.CurrentChapterId = this.CurrentBlock.chapters.Last().chapter_id;
                this.CurrentChapter.sections.Sort((a, b) =>
                {
                    return a.section_sort_order - b.section_sort_order;
                });
                this.CurrentSectionId = this.CurrentChapter.sections.Last().section_id;
                this.CurrentSection.terms.Sort((a, b) =>
                {
                    return a.term_sort_order - b.term_sort_order;
                });
                this.CurrentTermId = this.CurrentSection.terms.Last().term_id;
                this.CurrentTerm.question_bundle_id = this.CurrentSection.terms.Last().question_bundle_id;
            }
            else
            {
                // Wrap-around: last term of the whole workbook, every level sorted first.
                this.CurrentWorkbook.blocks.Sort((a, b) =>
                {
                    return a.block_sort_order - b.block_sort_order;
                });
                this.CurrentBlockId = this.CurrentWorkbook.blocks.Last().block_id;
                this.CurrentBlock.chapters.Sort((a, b) =>
                {
                    return a.chapter_sort_order - b.chapter_sort_order;
                });
                this.CurrentChapterId = this.CurrentBlock.chapters.Last().chapter_id;
                this.CurrentChapter.sections.Sort((a, b) =>
                {
                    return a.section_sort_order - b.section_sort_order;
                });
                this.CurrentSectionId = this.CurrentChapter.sections.Last().section_id;
                this.CurrentSection.terms.Sort((a, b) =>
                {
                    return a.term_sort_order - b.term_sort_order;
                });
                this.CurrentTermId = this.CurrentSection.terms.Last().term_id;
                this.CurrentTerm.question_bundle_id = this.CurrentSection.terms.Last().question_bundle_id;
                break;
            }
        } while (!WorkbookPublish.check(CurrentTerm.question_bundle_id));
    }

    public void SetCurrentPrevQuestion()
    {
        var cw = CurrentWorkBookId;
        var cb = CurrentBlockId;
        var cc = CurrentChapterId;
        var cs = CurrentSectionId;
        var ct = CurrentTermId;
        var cq = CurrentTerm.question_bundle_id;
        this.SetPrevQuestion(cw, cb, cc, cs, ct, cq);
    }

    // 問題集の切り替え
    public void SetFirstQuestion(string wid)
    {
        // 一番上の問題集
        this.CurrentWorkBookId = wid;
        // Each level is sorted before taking [0], so the cursor lands on the lowest sort order at
        // every level; the workbook is set first since its setter resets the lower ids.
        this.CurrentWorkbook.blocks.Sort((a, b) =>
        {
            return a.block_sort_order - b.block_sort_order;
        });
        this.CurrentBlockId = this.CurrentWorkbook.blocks[0].block_id;
        this.CurrentBlock.chapters.Sort((a, b) =>
        {
            return a.chapter_sort_order - b.chapter_sort_order;
        });
        this.CurrentChapterId = this.CurrentBlock.chapters[0].chapter_id;
        this.CurrentChapter.sections.Sort((a, b) =>
        {
            return a.section_sort_order - b.section_sort_order;
        });
        this.CurrentSectionId = this.CurrentChapter.sections[0].section_id;
        this.CurrentSection.terms.Sort((a, b) =>
        {
            return a.term_sort_order - b.term_sort_order;
        });
        this.CurrentTermId = this.CurrentSection.terms[0].term_id;
        this.CurrentTerm.question_bundle_id = this.CurrentSection.terms[0].question_bundle_id;

    }

    /// <summary>
    /// 問題解答画面で画像のローディング判定からコールされるメソッド
    /// 問題解答用Termで呼ばれる事を想定している
    /// </summary>
    /// <returns>全ての問題に紐づく画像の存在有無</returns>
    public bool IsQuestionImageDownloadFinishedCheck()
    {
        var result = false;

        // False when CurrentTerm resolves to null.
        if(this.CurrentTerm != null)
        {
            result = IsQuestionImageDownloadFinished(this.CurrentTerm);
        }

        return result;
    }

    /// <summary>
    /// 全ての問題が持つ画像が準備できているか（問題集ごとに判定する）
    /// </summary>
    /// <param name="t"></param>
    /// <returns>全ての問題に紐づく画像の存在有無</returns>
    public bool IsQuestionImageDownloadFinished(Jaltalia.Model.Term t)
    {
        // Collects each referenced image once, as the path of its info JSON, and counts how many
        // info files exist and how many name an image present on disk. The term is ready when all
        // three counts agree, or when it references no images.
        var result = false;

        // ファイル情報を格納するリスト
        var fileNameList = new List<string>();

        // ロケーション情報とファイル名前を取得するための関数
        var imageInfoPath = JaltaliaPath.ImageInfoPath();

        // existCount counts images found, infoCount info files found, answerType the distinct
        // paths checked.
        var existCount = 0;
        var answerType = 0;
        var infoCount = 0;

        // そのワークブックまでの全ての問題の画像を格納するアレイ　一つの問題に複数の画像がある場合はfor構文で追加していく
        foreach (var q in t.questions)
        {
            if (q == null)
            {
                continue;
            }
            string imageFileName = "";

            // 問題または解答の画像をimageFileNameに設定する
            switch (q.type)
            {
                // 下とほぼ同じprefix判定用
                case "A":
                // Plain question types take the question image; E, F and G types and their C
                // variants take the first answer field's image. Other types contribute nothing
                // here.
                case "B":
                case "C":
                case "AB":
                case "AC":
                case "BC":
                    imageFileName = q.image;
                    break;
                // 下とほぼ同じprefix判定用
                case "E":
                case "F":
                case "G":
                case "EC":
                case "FC":
                case "GC":
                    imageFileName = q.answer_fields[0].image;
                    break;

            }

            // 画像のファイル名を探し、取得したファイル名をImageReader.Existsで管理されているか探す
            if (!String.IsNullOrEmpty(imageFileName))
            {
                // Each image is tracked through a JSON info file named after the image id under
                // ImageInfoPath.
                var path = imageInfoPath + imageFileName + ".json";
                // The path list removes repeats, so an image used by several questions is checked
                // and counted once.
                if (!fileNameList.Contains(path))
                {
                    fileNameList.Add(path);
                    var existResult = ImageExistCount(path);
                    existCount += existResult["image"];
                    infoCount += existResult["info"];
                }
            }

            // 解説画像をファイル管理されているか探す
            foreach (FooterImages fi in q.footer_images)
            {
                // Footer images are looked up by their id.
                if (fi == null)
                {
                    continue;
                }
                imageFileName = fi.id;
                if (!String.IsNullOrEmpty(imageFileName))
                {
                    var path = imageInfoPath + imageFileName + ".json";
                    if (!fileNameList.Contains(path))
                    {
                        fileNameList.Add(path);
                        var existResult = ImageExistCount(path);
                        existCount += existResult["image"];
                        infoCount += existResult["info"];
                    }
                }
            }

            // 追加説明画像をファイル管理されているか探す
            imageFileName = q.explanation_image;
            // The explanation image is checked the same way.
            if (!String.IsNullOrEmpty(imageFileName))
            {
                var path = imageInfoPath + imageFileName + ".json";
                if (!fileNameList.Contains(path))
                {
                    fileNameList.Add(path);
                    var existResult = ImageExistCount(path);
                    existCount += existResult["image"];
                    infoCount += existResult["info"];
                }
            }

            // Drag-and-drop questions also need every panel of type "image"; other panels set the
            // name to null and are skipped.
            if (q.type == "G" || q.type == "GC")
            {
                foreach (AnswerFields af in q.answer_fields)
                {
                    if (af.type == "G")
                    {
                        foreach (Panels p in af.panels)
                        {
                            if (p.type == "image")
                                imageFileName = p.data;
                            else
                                imageFileName = null;

                            if (!String.IsNullOrEmpty(imageFileName))
                            {
                                var path = imageInfoPath + imageFileName + ".json";
                                if (!fileNameList.Contains(path))
                                {
                                    fileNameList.Add(path);
                                    var existResult = ImageExistCount(path);
                                    existCount += existResult["image"];
                                    infoCount += existResult["info"];
                                }
                            }
                        }
                    }
                }
            }

            // Type H questions check image items in both the upper and lower lists of every answer
            // field.
            if (q.type == "H")
            {
                foreach (AnswerFields af in q.answer_fields)
                {
                    foreach (Upper p in af.upper)
                    {
                        if (p.type == "image")
                        {
                            imageFileName = p.data;
                            if (!String.IsNullOrEmpty(imageFileName))
                            {
                                var path = imageInfoPath + imageFileName + ".json";
                                if (!fileNameList.Contains(path))
                                {
                                    fileNameList.Add(path);
                                    var existResult = ImageExistCount(path);
                                    existCount += existResult["image"];
                                    infoCount += existResult["info"];
                                }
                            }
                        }
                    }
                    foreach (Lower p in af.lower)
                    {
                        if (p.type == "image")
                        {
                            imageFileName = p.data;
                            if (!String.IsNullOrEmpty(imageFileName))
                            {
                                var path = imageInfoPath + imageFileName + ".json";
                                if (!fileNameList.Contains(path))
                                {
                                    fileNameList.Add(path);
                                    var existResult = ImageExistCount(path);
                                    existCount += existResult["image"];
                                    infoCount += existResult["info"];
                                }
                            }
                        }
                    }
                }
            }
                        

        }

        answerType = fileNameList.Count;

        // Example: three distinct paths with three info files and three images gives true; three
        // paths, three info files and two images gives false. No paths at all also gives true.
        if (existCount > 0 && answerType > 0 && infoCount > 0 && existCount == answerType && existCount == infoCount)
        {
            result = true;
        }
        else if (answerType == 0)
        {
            result = true;
        }
        else
        {
            result = false;
        }

        return result;
    }

    /// <summary>
    /// 画像の存在チェック
    /// </summary>
    /// <param name="path"></param>
    public Dictionary<string, int> ImageExistCount(string path)
    {
        // Each slot ends as 0 or 1: info is 1 when the JSON exists, and image is 1 when the file
        // named by that JSON's name field exists under ImagePath. A missing JSON leaves both 0.
        Dictionary<string, int> dict = new Dictionary<string, int>
        {
            { "image", 0 },
            { "info", 0 }
        };

        if (File.Exists(path))
        {
            dict["info"] = 1;

            var jsonstr = File.ReadAllText(path);

            var image_info = JsonUtility.FromJson<Jaltalia.Media>(jsonstr);

            var path_imageFileName = JaltaliaPath.ImagePath();

            // 画像のファイル名を管理しているかで判定している
            if (ImageReader.Exists(path_imageFileName + image_info.name))
            {
                dict["image"] = 1;
            }
            else
            {
                dict["image"] = 0;
            }
        }
        else
        {
            dict["info"] = 0;
        }
        return dict;
    }

    /// <summary>
    /// True means no later term: always for the fixed workbook id, otherwise when none of the term,
    /// section, chapter or block levels has a next element. A block id that does not resolve gives
    /// false.
    /// </summary>
    public bool JudgeNextQuestion(
        string cw,
        string cb,
        string cc,
        string cs,
        string ct)
    {

        Jaltalia.Model.Workbook c_workbook = this.GetCurrentWorkbook(cw);
        if (c_workbook.workbook_id == "f4d7bd3c-6826-4872-8393-8fc41b85f855")
        {
            return true;
        }
        Jaltalia.Model.Block c_block = this.GetCurrentBlock(cw, cb);
        if (c_block == null)
        {
            return false;
        }
        Jaltalia.Model.Chapter c_chapter = this.GetCurrentChapter(cw, cb, cc);
        Jaltalia.Model.Section c_section = this.GetCurrentSection(cw, cb, cc, cs);
        Jaltalia.Model.Term c_term = this.GetCurrentTerm(cw, cb, cc, cs, ct);
        // Any level with a following element means a next question exists.
        if (this.FindNextTermParm(c_section, c_term) != null)
        {
            return false;
        }
        if (this.FindNextSectionParm(c_chapter, c_section) != null)
        {
            return false;
        }
        if (this.FindNextChapterParm(c_block, c_chapter) != null)
        {
            return false;
        }
        if (this.FindNextBlockParm(c_workbook, c_block) != null)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Backward twin of JudgeNextQuestion: true when no earlier term exists at any level.
    /// </summary>
    public bool JudgePrevQuestion(
        string cw,
        string cb,
        string cc,
        string cs,
        string ct)
    {

        Jaltalia.Model.Workbook c_workbook = this.GetCurrentWorkbook(cw);
        if (c_workbook.workbook_id == "f4d7bd3c-6826-4872-8393-8fc41b85f855")
        {
            return true;
        }
        Jaltalia.Model.Block c_block = this.GetCurrentBlock(cw, cb);
        if (c_block == null)
        {
            return false;
        }
        Jaltalia.Model.Chapter c_chapter = this.GetCurrentChapter(cw, cb, cc);
        Jaltalia.Model.Section c_section = this.GetCurrentSection(cw, cb, cc, cs);
        Jaltalia.Model.Term c_term = this.GetCurrentTerm(cw, cb, cc, cs, ct);
        if (this.FindPrevTermParm(c_section, c_term) != null)
        {
            return false;
        }
        if (this.FindPrevSectionParm(c_chapter, c_section) != null)
        {
            return false;
        }
        if (this.FindPrevChapterParm(c_block, c_chapter) != null)
        {
            return false;
        }
        if (this.FindPrevBlockParm(c_workbook, c_block) != null)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// 教材を取得できなかった時用
    /// </summary>
    /// <param name="im"></param>
    /// <param name="tr"></param>
    public void ShowNoImageText(Image im, Transform tr)
    {
        // Grey tint, nearly opaque at alpha 225 of 255, plus the five placeholder texts.
        im.color = new Color32(114, 114, 114, 225);

        tr.transform.Find("CenterNoImageText").GetComponent<Text>().enabled = true;
        tr.transform.Find("UpperNoImageText").GetComponent<Text>().enabled = true;
        tr.transform.Find("LowerNoImageText").GetComponent<Text>().enabled = true;
        tr.transform.Find("LeftNoImageText").GetComponent<Text>().enabled = true;
        tr.transform.Find("RightNoImageText").GetComponent<Text>().enabled = true;
    }

    /// <summary>
    /// 利用可能な教材がない時
    /// </summary>
    /// <param name="n"></param>
    public void ShowUnavailableTex(int n)
    {
        // Only a count of zero shows the text; otherwise it keeps its prefab state.
        if (n == 0)
        {
            var t = this.bookShelfCanvas.transform.Find("TeachingMaterialScreenPanel/UnavailableText").GetComponent<Text>();
            t.text = SentenceController.sentence.UnavailableText;
            t.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// 問題作成済み判定
    /// </summary>
    /// <param name="cw"></param>
    /// <param name="cb"></param>
    /// <param name="cc"></param>
    /// <param name="cs"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    public bool JudgeNextAllWorkbookNoPublishQuestion(
        string cw,
        string cb,
        string cc,
        string cs,
        string ct)
    {

        // Walks forward on local variables without touching the cursor: returns false as soon as a
        // later published term is found, true when the workbook's end comes first. Unlike
        // SetNextQuestion it never wraps, and the starting term itself is not checked.
        Jaltalia.Model.Workbook c_workbook = this.GetCurrentWorkbook(cw);
        Jaltalia.Model.Block c_block = this.GetCurrentBlock(cw, cb);
        if (c_block == null)
        {
            return false;
        }
        Jaltalia.Model.Chapter c_chapter = this.GetCurrentChapter(cw, cb, cc);
        Jaltalia.Model.Section c_section = this.GetCurrentSection(cw, cb, cc, cs);
        Jaltalia.Model.Term c_term = this.GetCurrentTerm(cw, cb, cc, cs, ct);

        do
        {
            // Example: sections S1 and S2 with the start on S1's last term: the walk moves to S2's
            // first term; if that bundle is published the loop exits and false is returned.
            if (this.FindNextTermParm(c_section, c_term) != null)
            {
                c_term = this.FindNextTermParm(c_section, c_term);
            }
            else if (this.FindNextSectionParm(c_chapter, c_section) != null)
            {
                c_section = this.FindNextSectionParm(c_chapter, c_section);
                // This sort reorders the shared WorkbookSO lists, as the cursor methods do.
                c_section.terms.Sort((a, b) =>
                {
                    return a.term_sort_order - b.term_sort_order;
                });
                c_term = c_section.terms[0];
            }
            else if (this.FindNextChapterParm(c_block, c_chapter) != null)
            {
                c_chapter = this.FindNextChapterParm(c_block, c_chapter);
                c_chapter.sections.Sort((a, b) =>
                {
                    return a.section_sort_order - b.section_sort_order;
                });
                c_section = c_chapter.sections[0];
                c_section.terms.Sort((a, b) =>
                {
                    return a.term_sort_order - b.term_sort_order;
                });
                c_term = c_section.terms[0];
            }
            else if (this.FindNextBlockParm(c_workbook, c_block) != null)
            {
                c_block = this.FindNextBlockParm(c_workbook, c_block);
                c_block.chapters.Sort((a, b) =>
                {
                    return a.chapter_sort_order - b.chapter_sort_order;
                });
                c_chapter = c_block.chapters[0];
                c_chapter.sections.Sort((a, b) =>
                {
                    return a.section_sort_order - b.section_sort_order;
                });
                c_section = c_chapter.sections[0];
                c_section.terms.Sort((a, b) =>
                {
                    return a.term_sort_order - b.term_sort_order;
                });
                c_term = c_section.terms[0];
            }
            else
            {
                // No level has a following element: nothing published remains after the start.
                return true;
            }
        } while (!WorkbookPublish.check(c_term.question_bundle_id));
        return false;
    }

    /// <summary>
    /// Backward twin: false when an earlier published term exists, true when the walk reaches the
    /// workbook's first term without finding one.
    /// </summary>
    public bool JudgePrevAllWorkbookNoPublishQuestion(
        string cw,
        string cb,
        string cc,
        string cs,
        string ct)
    {

        Jaltalia.Model.Workbook c_workbook = this.GetCurrentWorkbook(cw);
        Jaltalia.Model.Block c_block = this.GetCurrentBlock(cw, cb);
        if (c_block == null)
        {
            return false;
        }
        Jaltalia.Model.Chapter c_chapter = this.GetCurrentChapter(cw, cb, cc);
        Jaltalia.Model.Section c_section = this.GetCurrentSection(cw, cb, cc, cs);
        Jaltalia.Model.Term c_term = this.GetCurrentTerm(cw, cb, cc, cs, ct);

        do
        {
            if (this.FindPrevTermParm(c_section, c_term) != null)
            {
                c_term = this.FindPrevTermParm(c_section, c_term);
            }
            else if (this.FindPrevSectionParm(c_chapter, c_section) != null)
            {
                c_section = this.FindPrevSectionParm(c_chapter, c_section);
                c_section.terms.Sort((a, b) =>
                {
                    return a.term_sort_order - b.term_sort_order;
                });
                c_term = c_section.terms.Last();
            }
            else if (this.FindPrevChapterParm(c_block, c_chapter) != null)
            {
                c_chapter = this.FindPrevChapterParm(c_block, c_chapter);
                c_chapter.sections.Sort((a, b) =>
                {
                    return a.section_sort_order - b.section_sort_order;
                });
                c_section = c_chapter.sections.Last();
                c_section.terms.Sort((a, b) =>
                {
                    return a.term_sort_order - b.term_sort_order;
                });
                c_term = c_section.terms.Last();
            }
            else if (this.FindPrevBlockParm(c_workbook, c_block) != null)
            {
                c_block = this.FindPrevBlockParm(c_workbook, c_block);
                c_block.chapters.Sort((a, b) =>
                {
                    return a.chapter_sort_order - b.chapter_sort_order;
                });
                c_chapter = c_block.chapters.Last();
                c_chapter.sections.Sort((a, b) =>
                {
                    return a.section_sort_order - b.section_sort_order;
                });
                c_section = c_chapter.sections.Last();
                c_section.terms.Sort((a, b) =>
                {
                    return a.term_sort_order - b.term_sort_order;
                });
                c_term = c_section.terms.Last();
            }
            else
            {
                return true;
            }
        } while (!WorkbookPublish.check(c_term.question_bundle_id));

        return false;
    }
    #endregion

    #region 開放
    /// <summary>
    ///　メモリを減らすための処理を記した関数
    /// </summary>
    public void ReleaseSpriteMemory()
    {
        // Destroys each cached sprite, then clears the map so no destroyed sprite is served from
        // the cache.
        if (this.workbookImages != null)
        {
            foreach (KeyValuePair<string, Sprite> kvp in this.workbookImages)
            {
                Destroy(kvp.Value);
            }
            this.workbookImages.Clear();
        }
    }
    #endregion

    #region Destroy周り
    private void OnDestroy()
    {
        // Frees the cached sprites whenever this instance is destroyed, including by
        // AsyncReloadScene.
        this.ReleaseSpriteMemory();
    }
    #endregion

    public void DisplayDrillPlanetButton(GameObject panel, Button button, string link)
    {
        // An empty or null link hides the panel; otherwise the panel is shown and the button opens
        // the link.
        if (String.IsNullOrEmpty(link))
        {
            panel.SetActive(false);
            return;
        }

        panel.SetActive(true);
        // Existing listeners are removed first, so repeated calls leave only the latest link
        // attached.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => Application.OpenURL(link));
    }
}
