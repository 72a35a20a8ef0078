/*
 * Builds a map-style drill screen from a workbook and fills it with the player's progress through
 * a chain of GET requests. Initialize creates one chapter panel per chapter, takes the next scene
 * square and a new list-index holder for each term, and adds up to six problem buttons per
 * chapter; it also starts the chain. Each success callback starts the next request: oldest best
 * answers (which drive stamps, locked chapters, grade, the six-problem grids and notices), then
 * item list, item images, character images, sugoroku images, and the compass, scale, shoes and
 * symbol map numbers, after which the screen is shown. The oldestBest cache, solved, solvedNumbers
 * and triedNumbers are written early in the chain and read by every later step. Popups are shown
 * and hidden by changing their sortingOrder, and a waiting canvas covers the screen until the
 * chain ends or a request fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using GFramework;
using Jaltalia;
using Jaltalia.Model;

/// <summary>
/// 地図マスター（合成ドリル）のキャンバスを管理するクラスです。
/// </summary>
public class MapMasterCanvas : MonoBehaviour
{
    /// <summary>
    /// Squares are found as Square0, Square1 and so on under this path, in the order terms are met
    /// in the workbook.
    /// </summary>
    private const string SquarePath = "BackgroundPanel/MapPanel/SquareBasePanel/";
    private const string Square = "Square";

    private const string InformationBarPath = "Base Canvas/InfomationPanel/Information Bar";
    private const string BackBookShelf = "BackBookShelf";

    private const string TabLabelsPath = "Base Canvas/Tab Labels";

    private const string BlockPanelContentPath = "BackgroundPanel/ProblemPanel/BlockPanel/Viewport/Content";
    /// <summary>
    /// {0} is the chapter number; it matches the name given to each instantiated chapter panel in
    /// Initialize.
    /// </summary>
    private const string ProblemGridPath = "BackgroundPanel/ProblemPanel/BlockPanel/Viewport/Content/ChapterPanel{0}/ProblemGrid";
    private const string ExpandButton = "ExpandButton";

    private const string PrefabPath = "Prefabs/MapMaster/";
    private const string HolderName = "Holder";
    private const string ProblemButtonPrefabPath = "Prefabs/MapMaster/ProblemButton";
    private const string PopupProblemButtonPrefabPath = "Prefabs/MapMaster/PopupProblemButton";
    private const string ChapterPanelPrefabPath = "Prefabs/MapMaster/ChapterPanel";
    private const string WaitingCanvasPrefabPath = "Prefabs/MapMaster/MapMasterWaitingCanvas";

    private const string ProblemsPopupCanvas = "ProblemsPopupCanvas";

    private const string CloseButtonPath = "PopupPanel/CloseButton";

    private const string TextRubyTMPName = "Text (RubyTMP)";

    /// <summary>
    /// {0} is the number of terms listed in the chapter popup.
    /// </summary>
    private const string CountTextFormat = "<ruby=もん>問</ruby><ruby=だい>題</ruby><ruby=すう>数</ruby>{0}";

    private const string QuestionMarkButton = "Button";

    /// <summary>
    /// {0} is the chapter id and {1} the zero-based slot 0 to 5; Initialize names each grid button
    /// with the prefab name plus that slot index.
    /// </summary>
    private const string ProblemButtonPath = "BlockPanel/Viewport/Content/ChapterPanel{0}/ProblemGrid/ProblemButton{1}";

    private const string TextTMPName = "Text (TMP)";

    private const string NextTextPath = "CharacterPanel/NextText";
    private const string NextTextFormat = "<ruby=つぎ>次</ruby>の<ruby=だんい>段位</ruby>まであと<b>{0}</b><ruby=もん>問</ruby>!";
    private const string NextTextFinished = "ゴール！おめでとう！";

    private const string PopupPanelName = "PopupPanel";
    private const string PopupProblemsPanelName = "ProblemsPanel";

    /// <summary>
    /// Popups are hidden by dropping to -1 and shown by raising above the main canvas (100); the
    /// waiting canvas at 105 sits above an open popup at 101.
    /// </summary>
    private static class SortingOrder
    {
        public const int Disable = -1;

        public const int Canvas = 100;
        public const int Popup = 101;
        public const int Waiting = 105;
    }

    /// <summary>
    /// Solved-count thresholds: grade index i applies when solved is at least GradePartition[i].
    /// Its eight entries line up with GradeName and GradeColor, and the last one (100) is the goal.
    /// </summary>
    private static readonly int[] GradePartition = {0, 15, 30, 40, 55, 70, 85, 100};

    private const string GradePrefix = "<ruby=だんい>段位</ruby>：";
    private static readonly string[] GradeName =
    {
        "<ruby=ちず>地図</ruby><ruby=みなら>見習</ruby>い",
        "<ruby=ちず>地図</ruby><ruby=しゅぎょう>修行</ruby><ruby=いちだん>一段</ruby>",
        "<ruby=ちず>地図</ruby><ruby=しゅぎょう>修行</ruby><ruby=にだん>二段</ruby>",
        "<ruby=ちず>地図</ruby><ruby=しゅぎょう>修行</ruby><ruby=さんだん>三段</ruby>",
        "<ruby=ちず>地図</ruby><ruby=しゅぎょう>修行</ruby><ruby=よだん>四段</ruby>",
        "<ruby=ちず>地図</ruby><ruby=しゅぎょう>修行</ruby><ruby=ごだん>五段</ruby>",
        "<ruby=ちず>地図</ruby><ruby=しゅぎょう>修行</ruby><ruby=ろくだん>六段</ruby>",
        "<ruby=ちず>地図</ruby>マスター",
    };
    /// <summary>
    /// HTML colour strings, parsed by ColorUtility, used for the grade panel background at the same
    /// index as GradeName.
    /// </summary>
    private static readonly string[] GradeColor =
    {
        "#2ba738",
        "#83bee8",
        "#0081cc",
        "#f08300",
        "#ef8a96",
        "#d40d2a",
        "#b60081",
        "#ed7978",
    };

    /// <summary>
    /// Map numbers skipped by LastNumberWithSymbol when it picks which symbol image to show.
    /// </summary>
    private static readonly List<int> NoSymbolNumbers = new List<int> { 7, 12, 16, 32, 52 };

    /// <summary>
    /// Sugoroku media of these types that have no matching loader under sugorkuImagesTransform go
    /// to the introduction popup; other unmatched types are dropped.
    /// </summary>
    private static readonly HashSet<string> IntroductionRelatedTypes = new HashSet<string>
    {
        "story",
        "how_to_play",
        "frame",
        "certification",
        "t_story",
        "t_certification"
    };

    /// <summary>
    /// Largest number of problem buttons in a chapter grid; UpdateSixProblems refills exactly this
    /// many slots per chapter.
    /// </summary>
    private const int ProblemGridLimit = 6;

    private Jaltalia.Model.Workbook workbook;
    private List<Button> squares;
    /// <summary>
    /// Initialize appends one holder per term to this list without creating it, so it must already
    /// exist; UpdateSixProblems groups these holders by chapter.
    /// </summary>
    public List<ListIndex> listIndexes;
    private Button problemButtonPrefab;
    private Button popupProblemButtonPrefab;
    private GameObject chapterPanelPrefab;
    private GameObject blockPanelContent;
    private Canvas problemsPopupCanvas;
    private Canvas itemsPopupCanvas;
    private Canvas noticesCanvas;
    private Canvas introductionPopupCanvas;
    private Canvas waitingCanvas;
    private WorkbooksManager manager;
    private List<Button> problemButtons;
    private DisplayDetail displayDetail;
    /// <summary>
    /// Maps question bundle id to that answer's JSON text; filled by OnOldestBestSuccess and read
    /// by LoadCompleteTime.
    /// </summary>
    private Dictionary<string, string> oldestBest = new Dictionary<string, string>();
    /// <summary>
    /// Set only by the last map-number callback; Update polls it to decide when the waiting canvas
    /// can go.
    /// </summary>
    private bool isAllApiSuccessfullyCalled;

    [SerializeField]
    private Transform problemPanelTransform;

    [SerializeField]
    private Transform statusPanelTransform;

    [SerializeField]
    private Transform listIndexesTransform;

    [SerializeField]
    private Transform gradePanelTransform;

    [SerializeField]
    private Transform sugorkuImagesTransform;

    [SerializeField]
    private Button itemListButton;

    [SerializeField]
    private MapMasterCharacterOrItemPanel itemPanel;

    [SerializeField]
    private MapMasterCharacterOrItemPanel characterPanel;

    [SerializeField]
    private Button introductionButton;

    /// <summary>
    /// Passed to the notices canvas as the last solved number when nothing has been solved.
    /// </summary>
    private const int DevelopMediaSugorokuSolved = -1;

    /// <summary>
    /// Keyed by chapter id; MakeProblemsUnreachable disables the buttons of chapters after the one
    /// reached.
    /// </summary>
    private SortedDictionary<string, Button> expandButtons;
    /// <summary>
    /// Map numbers flagged per category, filled by the four map-number requests. ExpandOnClick
    /// turns on the child of "Flags" whose name equals the key, so the keys must match those child
    /// names.
    /// </summary>
    private Dictionary<string, HashSet<int>> mapNumbers = new Dictionary<string, HashSet<int>>()
    {
        {"Compass", new HashSet<int>()},
        {"Scale", new HashSet<int>()},
        {"Shoes", new HashSet<int>()},
        {"Symbol", new HashSet<int>()},
    };

    /// <summary>
    /// Walks solvedNumbers from the end and returns the first number not in NoSymbolNumbers, or 0
    /// if none. For example, [3, 5, 7, 12] gives 5, since 12 and 7 are skipped.
    /// </summary>
    private int LastNumberWithSymbol
    {
        get
        {
            for (int i = solvedNumbers.Count - 1; i >= 0; i--)
            {
                if (!NoSymbolNumbers.Contains(solvedNumbers[i]))
                {
                    return solvedNumbers[i];
                }
            }
            return 0;
        }
    }
    /// <summary>
    /// Count of stamped squares, written by UpdateStamps; it stays -1 until then and also sizes
    /// media request bodies and fills the sugoroku query.
    /// </summary>
    private int solved = -1;
    /// <summary>
    /// Map numbers of solved terms in stamp order; triedNumbers holds terms answered but not fully
    /// solved.
    /// </summary>
    private List<int> solvedNumbers = new List<int>();
    private List<int> triedNumbers = new List<int>();

    private void Update()
    {
        // The waiting canvas stays up until the whole request chain has finished and no image
        // loads are still pending. A failed request stops the chain and hides it at once.
        if (isAllApiSuccessfullyCalled && MapMasterImageLoader.Pending == 0)
        {
            HideWaitingCanvas();
            return;
        }
    }

    /// <summary>
    /// 地図マスター（合成ドリル）を初期化します。
    /// </summary>
    /// <param name="w">初期化に用いる問題集のデータ</param>
    public void Initialize(Jaltalia.Model.Workbook w)
    {
        // The waiting canvas goes up first so it covers the whole load; the main canvas stays
        // hidden until Display runs at the end of the request chain.
        InitializeAndDisplayWaitingCanvas();
        GetComponent<Canvas>().enabled = false;

        // Starts the request chain; its success handler reads the squares, holders, problem
        // buttons and expand buttons built further down in this method.
        LoadOldestBestScores();

        workbook = w;

        squares = new List<Button>();

        problemButtonPrefab = Resources.Load<Button>(ProblemButtonPrefabPath);
        popupProblemButtonPrefab = Resources.Load<Button>(PopupProblemButtonPrefabPath);
        chapterPanelPrefab = Resources.Load<GameObject>(ChapterPanelPrefabPath);
        blockPanelContent = transform.Find(BlockPanelContentPath).gameObject;
        manager = FindObjectOfType<WorkbooksManager>();
        problemButtons = new List<Button>();
        displayDetail = FindObjectOfType<DisplayDetail>();
        expandButtons = new SortedDictionary<string, Button>();

        // One holder from this prefab is made per term under listIndexesTransform.
        var holderPrefab = Resources.Load<ListIndex>("Prefabs/MapMaster/" + HolderName);

        // The popups must exist before the tab listeners below, because Disable changes their
        // sorting orders.
        InitializeProblemsPopup();
        InitializeItemsPopup();
        InitializeIntroductionPopup();

        // Set popups' sorting orders.
        GetComponent<Canvas>().sortingOrder = SortingOrder.Canvas;

        var informationBar = GameObject.Find(InformationBarPath).transform;
        var backBookShelf = informationBar.Find(BackBookShelf).GetComponent<Button>();
        informationBar.Find(QuestionMarkButton).GetComponent<Button>();

        // Returning to the bookshelf hides this screen and every popup, and records "list" as the
        // previous list display.
        backBookShelf.onClick.AddListener(() => {
            Disable();
            PlayerPrefs.SetString("PREV_LIST_DISPLAY", "list");
        });

        // Add listeners to tab buttons to hide the overlay popup if it's open.
        var tabLabels = GameObject.Find(TabLabelsPath);
        foreach (Transform child in tabLabels.transform)
        {
            var button = child.GetComponent<Button>();
            // Every tab except DevMenu and Index Tab hides this screen when pressed.
            if (button != null && button.name != "DevMenu" && button.name != "Index Tab")
            {
                button?.onClick.AddListener(Disable);
            }
        }

        // Terms are visited by block, chapter and section, and by map_number within a section;
        // each one takes the next square, so the scene must hold a SquareN for every term.
        foreach (var block in workbook.blocks)
        {
            foreach (var chapter in block.chapters)
            {
                // chapter_id must parse as an integer; it names the panel and builds the grid path
                // found just below.
                var chapterNumber = int.Parse(chapter.chapter_id);
                var problemNumber = 0;
                var panel = Instantiate(chapterPanelPrefab, blockPanelContent.transform, false);
                panel.name = "ChapterPanel" + chapterNumber.ToString();
                // Found by path through the panel created two lines above, which has just been
                // given the name this path expects.
                var problemGrid = transform.Find(string.Format(ProblemGridPath, chapterNumber));

                var expandButton = panel.transform.Find(ExpandButton).gameObject.GetComponent<Button>();
                expandButton.onClick.AddListener(() => ExpandOnClick(chapter.chapter_id, chapter.chapter_name));
                // A repeated chapter id replaces the earlier button in the dictionary.
                expandButtons[chapter.chapter_id] = expandButton;

                var numberText = panel.transform.Find(TextTMPName).gameObject.GetComponent<TextMeshProUGUI>();
                // Appends the chapter number to the prefab's existing text.
                numberText.text += chapterNumber.ToString();

                foreach (var section in chapter.sections)
                {
                    foreach (var term in section.terms.OrderBy(x => x.map_number))
                    {
                        // The index runs across all chapters: if chapter 1 has 10 terms, the third
                        // term of chapter 2 uses Square12.
                        int index = squares.Count;
                        string name = SquarePath + Square + System.Convert.ToString(index);
                        var square = transform.Find(name).gameObject.GetComponent<Button>();
                        squares.Add(square);

                        var index2 =
                            Instantiate(holderPrefab, listIndexesTransform, false);
                        SetListIndex(index2, workbook, block, chapter, section, term);

                        listIndexes.Add(index2);

                        // Only the first six terms of each chapter get grid buttons, named with
                        // indices 0 to 5; UpdateSixProblems later rewires these same slots.
                        if (problemNumber < ProblemGridLimit)
                        {
                            ++problemNumber;
                            var problemButton =
                                Instantiate(problemButtonPrefab, problemGrid, false);
                            var li = problemButton.GetComponent<ListIndex>();
                            var problemNumberText = problemButton.transform.Find(TextTMPName).GetComponent<TextMeshProUGUI>();
                            problemButton.name = problemButtonPrefab.name + (problemNumber - 1).ToString();
                            // li is declared inside the loop, so each listener captures its own
                            // holder.
                            problemButton.onClick.AddListener(() => ShowDetail(li));
                            SetListIndex(li, workbook, block, chapter, section, term);
                            problemNumberText.text = term.map_number.ToString();
                            problemButtons.Add(problemButton);
                        }
                    }
                }
            }
        }

        GetComponent<Canvas>().enabled = false;
    }

    /// <summary>
    /// ロード画面を生成、表示します。
    /// </summary>
    private void InitializeAndDisplayWaitingCanvas()
    {
        // The first call creates the canvas at its prefab's sorting order; later calls only raise
        // the existing one back to Waiting.
        if (waitingCanvas == null)
        {
            var prefab = Resources.Load<Canvas>(WaitingCanvasPrefabPath);
            waitingCanvas = Instantiate(prefab);
            waitingCanvas.name = prefab.name;
            waitingCanvas.worldCamera = Camera.main;
        } else
        {
            waitingCanvas.sortingOrder = SortingOrder.Waiting;
        }
    }

    /// <summary>
    /// Lowers the sorting order instead of destroying the canvas, so
    /// InitializeAndDisplayWaitingCanvas can show it again.
    /// </summary>
    private void HideWaitingCanvas()
    {
        waitingCanvas.sortingOrder = SortingOrder.Disable;
    }

    public void Display()
    {
        // The introduction popup decides from its own flag whether to open; the main canvas is
        // then enabled.
        introductionPopupCanvas.GetComponent<MapMasterIntroductionPopupCanvas>().DisplayIfFlagIsOn();
        GetComponent<Canvas>().enabled = true;
    }

    /// <summary>
    /// Sets the grade label and colour from CalculateGrade, then shows how many more solves reach
    /// the next threshold. For example, with solved 37 the grade index is 2 (30 ≤ 37 &lt; 40) and
    /// the text says 3 more.
    /// </summary>
    private void UpdateGrade()
    {
        var gradeText = gradePanelTransform.Find(TextRubyTMPName).GetComponent<RubyTextMeshProUGUI>();
        var roundedImage = gradePanelTransform.GetComponent<SimpleRoundedImage>();
        var nextText = statusPanelTransform.Find(NextTextPath).GetComponent<RubyTextMeshProUGUI>();

        int index = CalculateGrade();
        gradeText.UnditedText = GradePrefix + GradeName[index];
        ColorUtility.TryParseHtmlString(GradeColor[index], out var color);
        roundedImage.color = color;

        // Exactly 100 solved, the last threshold, shows the goal text instead of a count.
        if (solved == GradePartition.Last())
        {
            nextText.UnditedText = NextTextFinished;
            return;
        }
        // The first threshold above solved decides the remaining count; with solved 55 that is 70,
        // giving 15.
        foreach (int border in GradePartition)
        {
            if (solved < border)
            {
                nextText.UnditedText = string.Format(NextTextFormat, border - solved);
                return;
            }
        }
    }

    /// <summary>
    /// Loads PrefabPath + canvasName, starts the popup hidden, and wires both the transparent
    /// backdrop and the close button to closeOnClick.
    /// </summary>
    private Canvas InitializePopup(string canvasName, UnityAction closeOnClick)
    {
        var prefab = Resources.Load<Canvas>(PrefabPath + canvasName);
        var canvas = Instantiate(prefab);

        canvas.name = prefab.name;
        canvas.worldCamera = Camera.main;

        canvas.sortingOrder = SortingOrder.Disable;

        var t = canvas.transform;
        t.Find("TransparentCloseButton").GetComponent<Button>().onClick.AddListener(closeOnClick);
        t.Find(CloseButtonPath).GetComponent<Button>().onClick.AddListener(closeOnClick);

        return canvas;
    }

    private void InitializeProblemsPopup()
    {
        problemsPopupCanvas = InitializePopup(ProblemsPopupCanvas, PopupCloseOnClick);
    }

    private void InitializeItemsPopup()
    {
        itemsPopupCanvas = InitializePopup("MapMasterItemsPopupCanvas", ItemsPopupCloseOnClick);
        // Opening the item list only raises the existing popup's sorting order.
        itemListButton.onClick.AddListener(() => itemsPopupCanvas.sortingOrder = SortingOrder.Popup);
    }

    private void InitializeIntroductionPopup()
    {
        // The introduction popup is created once, so a second Initialize neither makes another
        // copy nor adds a second listener.
        if (introductionPopupCanvas != null)
        {
            return;
        }

        var prefab = Resources.Load<Canvas>("Prefabs/MapMaster/MapMasterIntroductionPopupCanvas");
        introductionPopupCanvas = Instantiate(prefab);

        introductionButton.onClick.AddListener(() =>
        {
            introductionPopupCanvas.GetComponent<MapMasterIntroductionPopupCanvas>().Display();
        });
    }

    private void ItemsPopupCloseOnClick()
    {
        itemsPopupCanvas.sortingOrder = SortingOrder.Disable;
    }

    /// <summary>
    /// Copies workbook, block, chapter, section and term ids and names, plus the map number, into
    /// the holder.
    /// </summary>
    private void SetListIndex(ListIndex li, Jaltalia.Model.Workbook w, Jaltalia.Model.Block b, Jaltalia.Model.Chapter c, Jaltalia.Model.Section s, Jaltalia.Model.Term t)
    {
        li.workbookId = w.workbook_id;
        li.workbookName = w.workbook_name;
        li.blockId = b.block_id;
        li.blockName = b.block_name;
        li.chapterId = c.chapter_id;
        li.chapterName = c.chapter_name;
        li.sectionId = s.section_id;
        li.sectionName = s.section_name;
        li.termId = t.term_id;
        li.termName = t.term_name;
        li.mapNumber = t.map_number;
    }

    /// <summary>
    /// Copies every field of one holder into another, so a reused button opens the same term.
    /// </summary>
    private void SetListIndex(ListIndex output, ListIndex input)
    {
        output.workbookId = input.workbookId;
        output.workbookName = input.workbookName;
        output.blockId = input.blockId;
        output.blockName = input.blockName;
        output.chapterId = input.chapterId;
        output.chapterName = input.chapterName;
        output.sectionId = input.sectionId;
        output.sectionName = input.sectionName;
        output.termId = input.termId;
        output.termName = input.termName;
        output.mapNumber = input.mapNumber;

        return;
    }

    private void DisplayProblemsPopup()
    {
        problemsPopupCanvas.sortingOrder = SortingOrder.Popup;
    }

    /// <summary>
    /// Hides the main canvas and every popup; the notices and introduction canvases are checked for
    /// null because they may not exist yet.
    /// </summary>
    private void Disable()
    {
        GetComponent<Canvas>().enabled = false;
        problemsPopupCanvas.sortingOrder = SortingOrder.Disable;
        itemsPopupCanvas.sortingOrder = SortingOrder.Disable;
        if (noticesCanvas != null)
        {
            noticesCanvas.sortingOrder = SortingOrder.Disable;
        }
        if (introductionPopupCanvas != null)
        {
            introductionPopupCanvas.sortingOrder = SortingOrder.Disable;
        }
    }

    /// <summary>
    /// Rebuilds the chapter popup: it clears the old buttons, adds one per term of the chosen
    /// chapter with solved or tried fill and category flags, sets the count and then shows the
    /// popup.
    /// </summary>
    private void ExpandOnClick(string chapterId, string chapterName)
    {
        var popupPanel = problemsPopupCanvas.transform.Find(PopupPanelName);
        var levelText = popupPanel.Find("Header/LevelText").GetComponent<TextMeshProUGUI>();
        levelText.text = chapterName;

        var problemPanel = popupPanel.Find(PopupProblemsPanelName);
        for (int i = 0; i < problemPanel.childCount; i++)
        {
            // Destroy is deferred to the end of the frame, so childCount does not shrink while
            // this loop runs.
            Destroy(problemPanel.GetChild(i).gameObject);
        }

        int count = 0;
        foreach (var block in workbook.blocks)
        {
            foreach (var chapter in block.chapters)
            {
                if (chapter.chapter_id != chapterId) { continue; }

                foreach (var section in chapter.sections)
                {
                    foreach (var term in section.terms.OrderBy(x => x.map_number))
                    {
                        var index = Instantiate(popupProblemButtonPrefab, problemPanel, false);
                        var li = index.GetComponent<ListIndex>();
                        var numberText = index.transform.Find(TextTMPName).GetComponent<TextMeshProUGUI>();
                        SetListIndex(li, workbook, block, chapter, section, term);
                        numberText.text = term.map_number.ToString();
                        // Solved is checked first, so a term shows at most one fill panel.
                        if (solvedNumbers.Contains(term.map_number))
                        {
                            index.transform.Find("SolvedFillPanel").gameObject.SetActive(true);
                        }
                        else if (triedNumbers.Contains(term.map_number))
                        {
                            index.transform.Find("TriedFillPanel").gameObject.SetActive(true);
                        }

                        index.onClick.AddListener(() => ShowDetail(li));

                        int num = term.map_number;

                        var flags = index.transform.Find("Flags");
                        // A term can carry several flags when its number is in more than one
                        // category set.
                        foreach (var item in mapNumbers)
                        {
                            if (item.Value.Contains(num))
                            {
                                flags.Find(item.Key).gameObject.SetActive(true);
                            }
                        }

                        ++count;
                    }
                }
            }
        }

        // The count covers every term of the chapter, not just the six in the grid.
        popupPanel.Find("Count/Text").GetComponent<RubyTextMeshProUGUI>().UnditedText = string.Format(CountTextFormat, count);

        DisplayProblemsPopup();
    }

    private void PopupCloseOnClick()
    {
        problemsPopupCanvas.sortingOrder = SortingOrder.Disable;
        return;
    }

    /// <summary>
    /// ローカルストレージの情報を用いたAPIコールを瞬間的に行います。
    /// </summary>
    /// <param name="code">APIコール用コード</param>
    /// <param name="requestBody">GetCall用のリクエストボディ</param>
    /// <param name="callback_success">通信成功時のコールバック</param>
    private void InstantGetCall(ApiCode code, string[] requestBody, Api.OnSuccess callback_success = null)
    {
        // Each call loads the stored access token. On failure the waiting canvas is hidden and no
        // further request is made, so isAllApiSuccessfullyCalled stays false.
        var token = new AccessToken();
        token.load();
        var api = new Api(false);
        api.CallGet(code, "GET", requestBody, callback_success, (string resText) => HideWaitingCanvas(), token, null);
    }

    /// <summary>
    /// type (マップ型)の情報を解けた問題数に応じて瞬間的に取得するAPIコールを行います。
    /// </summary>
    /// <param name="type">マップ型</param>
    /// <param name="callback_success">通信成功時のコールバック</param>
    private void InstantGetCallMediaFromType(string type, Api.OnSuccess callback_success = null)
    {
        // Two fixed query parts plus one map_numbers entry per solved number; after UpdateStamps
        // solvedNumbers.Count equals solved. For example, solved 3 with numbers 4, 9 and 11 gives
        // "?type=item", "&all_rank_flag=false", "&map_numbers=4", "&map_numbers=9",
        // "&map_numbers=11".
        var requestBody = new string[solved + 2];
        requestBody[0] = "?type=" + type;
        // Only the "item-list" request asks for all ranks.
        requestBody[1] = "&all_rank_flag=" + (type == "item-list" ? "true" : "false");

        for (int i = 0; i < solvedNumbers.Count; i++)
        {
            int num = solvedNumbers[i];
            requestBody[i + 2] = string.Format("&map_numbers={0}", num);
        }

        InstantGetCall(ApiCode.MAP_MASTER_MEDIA_FROM_TYPE, requestBody, callback_success);
    }

    // 1. Load the oldest best scores.
    private void LoadOldestBestScores()
    {
        var requestBody = new string[]
        {
            "?oldest_best=true",
        };
        InstantGetCall(ApiCode.ANSWER_GET, requestBody, OnOldestBestSuccess);
    }

    // 2. Load the problem icons.
    private void OnOldestBestSuccess(JsonNode node, string resText = null)
    {
        // Cache the oldest best info for each question bundle.
        foreach (var data in node["data"]["answers"])
        {
            // Answers from any workbook other than this fixed id are ignored.
            if (data["workbook_id"].GetString() != "f4d7bd3c-6826-4872-8393-8fc41b85f855")
            {
                continue;
            }
            // id
            var questionBundleId = data["question_bundle_id"].GetString();
            // The answer object is turned back into JSON text so LoadCompleteTime can parse it
            // with JsonUtility into ResultData.
            Dictionary<string, object> jsonRoot = (Dictionary<string, object>)data.obj;
            var jsonString = MiniJSON.Json.Serialize(jsonRoot);
            oldestBest[questionBundleId] = jsonString;
        }

        // UpdateStamps must run first: it fills solved, solvedNumbers and triedNumbers, which the
        // grade, grid and notices steps read. It returns the id of the chapter the player has
        // reached.
        var chapterId = UpdateStamps();
        MakeProblemsUnreachable(chapterId);
        UpdateGrade();
        UpdateSixProblems();
        noticesCanvas = MapMasterNoticesCanvas.InstantiateAndInitialize(
            solvedNumbers,
            solvedNumbers.Count == 0 ? DevelopMediaSugorokuSolved : solvedNumbers.Last(),
            gradePanelTransform.gameObject
        );

        LoadItemList();
    }

    private void LoadItemList()
    {
        InstantGetCallMediaFromType("item-list", OnItemListSuccess);
    }

    // 3. After loading the item list, load the item images.
    private void OnItemListSuccess(JsonNode node, string responseText)
    {
        // Every entry of the item list is placed; unlike the next two steps, no symbol filtering
        // is done here.
        var canvas = itemsPopupCanvas.GetComponent<MapMasterItemsPopupCanvas>();
        foreach (JsonNode data in node)
        {
            var type = data["type"].GetString();
            var number = data["number"].GetInt();
            var url = data["media"]["url"].GetString();
            canvas.DownloadAndPlaceImage(type, number, url);
        }
        LoadItemAreaImages();
    }

    private void LoadItemAreaImages()
    {
        InstantGetCallMediaFromType("item", OnItemAreaImagesSuccess);
    }

    // 4. After loading the item images, load the item area images.
    // 最大値の合成アイテム以外をスキップ
    private void OnItemAreaImagesSuccess(JsonNode node, string responseText)
    {
        // Of the symbol images, only the one for the latest solved number that carries a symbol is
        // placed; all other types are placed.
        var lastNumberWithSymbol = LastNumberWithSymbol;
        foreach (JsonNode data in node)
        {
            var type = data["type"].GetString();
            var number = data["number"].GetInt();
            var url = data["media"]["url"].GetString();
            if (type == "symbol" && number != lastNumberWithSymbol) { continue; }
            itemPanel.DownloadAndPlaceImage(type, number, url);
        }
        LoadCharacterAreaImages();
    }

    private void LoadCharacterAreaImages()
    {
        InstantGetCallMediaFromType("dress-up", OnCharecterAreaImagesSuccess);
    }

    // 5. After loading the item area images, load the character area images.
    // 最大値の合成アイテム以外をスキップ
    private void OnCharecterAreaImagesSuccess(JsonNode node, string responseText)
    {
        // Same filtering as the item area: only the symbol for LastNumberWithSymbol reaches the
        // character panel.
        var lastNumberWithSymbol = LastNumberWithSymbol;
        foreach (JsonNode data in node)
        {
            var type = data["type"].GetString();
            var number = data["number"].GetInt();
            var url = data["media"]["url"].GetString();
            if (type == "symbol" && number != lastNumberWithSymbol) { continue; }
            characterPanel.DownloadAndPlaceImage(type, number, url);
        }
        LoadSugorokuImages();
    }

    private void LoadSugorokuImages()
    {
        var requestBody = new string[1];
        // Sends the solved count, not the list of numbers.
        requestBody[0] = "?solved=" + solved;

        InstantGetCall(ApiCode.MAP_MASTER_MEDIA_SUGOROKU, requestBody, OnSugorokuImagesSuccess);
    }

    // 6. After loading the character area images, load the sugoroku images.
    private void OnSugorokuImagesSuccess(JsonNode node, string responseText)
    {
        var canvas = introductionPopupCanvas.GetComponent<MapMasterIntroductionPopupCanvas>();
        foreach (JsonNode data in node)
        {
            var type = data["type"].GetString();
            var subType = data["sub_type"].GetString();
            var url = data["media"]["url"].GetString();

            // Loaders are found by the child name type followed by sub_type; the null-conditional
            // gives null when no such child exists.
            var imageLoader = sugorkuImagesTransform.Find(type + subType)?.GetComponent<MapMasterImageLoader>();
            if (imageLoader == null)
            {
                if (IntroductionRelatedTypes.Contains(type))
                {
                    canvas.AddImagePath(type, subType, url);
                }
                continue;
            }

            // Each load runs as a coroutine; Update waits for MapMasterImageLoader.Pending to
            // reach zero before hiding the waiting canvas.
            StartCoroutine(imageLoader.Load(url, null));
        }
        // Refreshes the introduction popup once all its paths are added, then starts the
        // map-number requests.
        canvas.UpdateAll();
        InstantGetCallMapNumbers("compass", OnSuccessCompassMapNumbers);
    }

    private void InstantGetCallMapNumbers(string type, Api.OnSuccess callback_success = null)
    {
        var requestBody = new string[]
        {
            "?type=" + type
        };
        InstantGetCall(ApiCode.MAP_MASTER_MAP_NUMBERS, requestBody, callback_success);
    }

    private void OnSuccessCompassMapNumbers(JsonNode node, string responseText)
    {
        // The map numbers are fetched in order compass, scale, shoes, symbol, each request started
        // by the previous success.
        ParseAndInsertMapNumbers(node, mapNumbers["Compass"]);
        InstantGetCallMapNumbers("scale", OnSuccessScaleMapNumbers);
    }

    private void OnSuccessScaleMapNumbers(JsonNode node, string responseText)
    {
        ParseAndInsertMapNumbers(node, mapNumbers["Scale"]);
        InstantGetCallMapNumbers("shoes", OnSuccessShoesMapNumbers);
    }

    private void OnSuccessShoesMapNumbers(JsonNode node, string responseText)
    {
        ParseAndInsertMapNumbers(node, mapNumbers["Shoes"]);
        InstantGetCallMapNumbers("symbol", OnSuccessSymbolsMapNumbers);
    }

    private void OnSuccessSymbolsMapNumbers(JsonNode node, string responseText)
    {
        ParseAndInsertMapNumbers(node, mapNumbers["Symbol"]);

        // The screen is shown before the flag is set; the waiting canvas stays over it until image
        // loads finish.
        Display();

        isAllApiSuccessfullyCalled = true;
    }

    /// <summary>
    /// The parameter hides the field of the same name; repeated numbers are ignored by the set.
    /// </summary>
    private void ParseAndInsertMapNumbers(JsonNode node, HashSet<int> mapNumbers)
    {
        foreach (JsonNode num in node["map_numbers"])
        {
            mapNumbers.Add(num.GetInt());
        }
    }

    /// <summary>
    /// Walks chapters in order and stamps solved terms onto squares, continuing the square index
    /// across chapters. Solved terms of a chapter are stamped in order of their created_at strings.
    /// It stops after the first chapter with any tried or untried term and returns that chapter's
    /// id, or the last chapter's id if all are solved. For example, chapter 1 fully solved (10
    /// terms) and 4 of 10 in chapter 2 stamps squares 0 to 13, sets solved to 14 and returns
    /// chapter 2's id.
    /// </summary>
    private string UpdateStamps()
    {
        var index = 0;
        var lastChapterId = "";

        foreach (var block in workbook.blocks)
        {
            foreach (var chap in block.chapters)
            {
                lastChapterId = chap.chapter_id;
                var tmpList = new List<(Jaltalia.Model.Workbook, Jaltalia.Model.Block, Jaltalia.Model.Chapter, Jaltalia.Model.Section, Jaltalia.Model.Term, string)>();

                bool judge = true;

                foreach (var section in chap.sections)
                    foreach (var term in section.terms.OrderBy(x => x.map_number))
                    {
                        string target = manager.TargetQuestionBundleIdTiedID(workbook.workbook_id, block.block_id, chap.chapter_id, section.section_id, term.term_id);
                        // APIを使用して最大値に近い回答の解答日を取得する
                        var date = LoadCompleteTime(target);
                        // A tried term is recorded and also ends the progression at this chapter.
                        if (date == "Tried")
                        {
                            triedNumbers.Add(term.map_number);
                        }
                        if (date == "Tried" || date == "Untried")
                        {
                            judge = false;
                        }
                        else
                        {
                            tmpList.Add((workbook, block, chap, section, term, date));
                        }
                    }
                // 解答した章全てを調べて古い順に問題一覧のかどにStampを表示させる
                foreach (var workspace in tmpList.OrderBy(x => x.Item6))
                {
                    solvedNumbers.Add(workspace.Item5.map_number);
                    var square = squares[index++];
                    var li = square.GetComponent<ListIndex>();
                    SetListIndex(li, workspace.Item1, workspace.Item2, workspace.Item3, workspace.Item4, workspace.Item5);
                    var stamp = square.transform.Find("Stamp");
                    var stampText = stamp.Find(TextTMPName).GetComponent<TextMeshProUGUI>();
                    stampText.text = li.mapNumber.ToString();
                    stamp.gameObject.SetActive(true);
                    // Old listeners are removed so the square opens only the stamped term.
                    square.onClick.RemoveAllListeners();
                    square.onClick.AddListener(() => ShowDetail(li));
                }
                // solved holds the running total of stamps across all chapters walked so far.
                solved = index;
                if (judge == false) { return lastChapterId; }
            }
        }
        return lastChapterId;
    }

    /// <summary>
    /// Groups holders by chapter id, classifies each term as solved or tried, and refills each
    /// chapter's six grid slots with unsolved terms first, then by term id. For example, terms 1 to
    /// 8 with 1, 2 and 3 solved fill the slots with 4, 5, 6, 7, 8, 1.
    /// </summary>
    private void UpdateSixProblems()
    {
        var dict = new SortedDictionary<string, List<(bool, bool, int, ListIndex)>>();
        foreach (var li in listIndexes)
        {
            if (!dict.ContainsKey(li.chapterId))
            {
                dict.Add(li.chapterId, new List<(bool, bool, int, ListIndex)>());
            }
            string target = manager.TargetQuestionBundleIdTiedID(li.workbookId, li.blockId, li.chapterId, li.sectionId, li.termId);
            // APIを使用して最大値に近い回答の解答日を取得する
            var date = LoadCompleteTime(target);
            // This local hides the solved field within this method.
            var solved = date != "Tried" && date != "Untried";
            dict[li.chapterId].Add((solved, date == "Tried", int.Parse(li.termId), li)); // Add((solved, tried, termId, listIndex)).
        }

        foreach (var pair in dict)
        {
            var id = pair.Key;
            var list = pair.Value;

            // Sort the list so that unsolved problems come first and secondarily sort by ascending term ID.
            list.Sort((x, y) => ((x.Item1, x.Item3).CompareTo((y.Item1, y.Item3))));

            for (int i = 0; i < ProblemGridLimit; i++)
            {
                var solved = list[i].Item1;
                var tried = list[i].Item2;
                var li = list[i].Item4;
                // The slot is found by chapter id and index relative to problemPanelTransform,
                // then rewired and refilled from the chosen holder.
                var path = string.Format(ProblemButtonPath, li.chapterId, i);
                var problemButton = problemPanelTransform.Find(path);
                var problemListIndex = problemButton.GetComponent<ListIndex>();
                var button = problemButton.GetComponent<Button>();
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() => ShowDetail(li));
                SetListIndex(problemListIndex, li);
                var solvedFillPanel = problemButton.Find("SolvedFillPanel").gameObject;
                var problemNumberText = problemButton.Find(TextTMPName).GetComponent<TextMeshProUGUI>();
                problemNumberText.text = li.mapNumber.ToString();
                solvedFillPanel.SetActive(solved);
                problemButton.Find("TriedFillPanel").gameObject.SetActive(tried);
            }
        }
    }

    /// <summary>
    /// Returns "Untried" when no answer is cached, "Tried" when the evaluation's SumQuota and
    /// SumSolved differ, and otherwise the answer's created_at, which callers treat as "solved" and
    /// sort by.
    /// </summary>
    private string LoadCompleteTime(string bundleId)
    {
        // oldestBestにすでに情報がキャッシュされている
        if (!oldestBest.ContainsKey(bundleId))
        {
            return "Untried";
        }
        var resultData = JsonUtility.FromJson<ResultData>(oldestBest[bundleId]);
        var evaluationParameter = manager.CreateEvaluationParameterInfoDict(resultData);

        if (evaluationParameter["SumQuota"] != evaluationParameter["SumSolved"])
        {
            return "Tried";
        }
        else
        {
            return resultData.created_at;
        }
    }

    /// <summary>
    /// Points the manager at the term and its question bundle, selects the detail view, updates the
    /// close button text, hides this screen and opens the bookshelf canvas.
    /// </summary>
    private void ShowDetail(ListIndex li)
    {
        PlayerPrefs.SetInt("prev_homework", 0);
        string target = manager.TargetQuestionBundleIdTiedID(li.workbookId, li.blockId, li.chapterId, li.sectionId, li.termId);

        manager.CurrentWorkBookId = li.workbookId;
        manager.CurrentBlockId = li.blockId;
        manager.CurrentChapterId = li.chapterId;
        manager.CurrentSectionId = li.sectionId;
        manager.CurrentTermId = li.termId;

        manager.CurrentTerm.question_bundle_id = target;

        displayDetail.Select();

        FindObjectOfType<ButtonCloseDetail>().changeButtonCloseText();

        Disable();

        manager.OpenBookShelfCanvas(false);
    }

    /// <summary>
    /// Disables grid and expand buttons of every chapter whose numeric id is greater than the
    /// reached chapter; with chapter "3" reached, chapters 4 and up become unclickable.
    /// </summary>
    private void MakeProblemsUnreachable(string chapterId)
    {
        int id = int.Parse(chapterId);
        foreach (var button in problemButtons)
        {
            var li = button.GetComponent<ListIndex>();
            int nextId = int.Parse(li.chapterId);
            if (nextId > id)
            {
                button.interactable = false;
            }
        }
        foreach (var pair in expandButtons)
        {
            int nextId = int.Parse(pair.Key);
            if (nextId > id)
            {
                pair.Value.interactable = false;
            }
        }
    }

    /// <summary>
    /// Returns the highest index whose threshold solved meets; for example, 55 gives 4 and 100
    /// gives 7.
    /// </summary>
    private int CalculateGrade()
    {
        for (int i = GradePartition.Length - 1; i >= 0; i--)
        {
            if (solved >= GradePartition[i])
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Drops references to scene objects, prefabs and progress data when this component is
    /// destroyed.
    /// </summary>
    private void OnDestroy() {
        workbook = null;
        squares = null;
        listIndexes = null;
        problemButtonPrefab = null;
        popupProblemButtonPrefab = null;
        chapterPanelPrefab = null;
        blockPanelContent = null;
        problemsPopupCanvas = null;
        itemsPopupCanvas = null;
        noticesCanvas = null;
        introductionPopupCanvas = null;
        waitingCanvas = null;
        manager = null;
        problemButtons = null;
        displayDetail = null;
        oldestBest = null;
        expandButtons = null;
        problemPanelTransform = null;
        statusPanelTransform = null;
        listIndexesTransform = null;
        gradePanelTransform = null;
        sugorkuImagesTransform = null;
        itemListButton = null;
        itemPanel = null;
        characterPanel = null;
        introductionButton = null;
        solvedNumbers = null;
        triedNumbers = null;
    }
}
