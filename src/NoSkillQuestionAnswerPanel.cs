/*
 * Builds and runs the answer area for one question. For each sub-question in
 * manager.AnswerTypeList it creates choice buttons (type "B"), short word fields (type "A") or
 * essay fields (type "C") under a scroll content, and once manager.JudgeStatus is set it adds
 * model answers, ○/× marks and self-grade buttons. Input moves from the fields into manager's
 * per-sub-question lists (EachUserSelectedAnswers, WordUserAnswers, EssayUserAnswers), is graded
 * into manager.JudgementResultList and saved through SaveSetting.AutoSave. A handwriting canvas,
 * created once in Awake, posts pen strokes as JSON to a recognition endpoint and lets the user
 * edit the result before it is written back to the selected field; numeric math fields use a
 * ten-key canvas instead. OnEnable builds the area, and Update polls each frame for clicks,
 * selection limits, self-grade state, Tab moves and the scroll arrow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

using Jaltalia;
using TMPro;
using System.Text.RegularExpressions;
using System.IO;
using System.Diagnostics;
using System.Text;
using Debug = UnityEngine.Debug;

public class NoSkillQuestionAnswerPanel : MonoBehaviour
{
    // 回答欄
    // 各dictionaryのKeyで小問の番号を管理している(何枚目の小問か)
    private Manager manager;
    private Controller controller;
    private ColorCodeConverter colorCodeConverter;
    private StringConverter stringConverter;
    private MouseDragMoveHandler recognizePopupMoveHandler;
    private int holdQuestionNumber;       // 回答欄以外すべての小問を作成しなおさないように過去の小問番号を記録しておくもの
    private int holdCurrentSelectWordInputField; // currentSelectWordInputFieldを再生成させないフラグ
    private int holdCurrentSelectEssayInputField; // currentSelectEssayInputFieldを再生成させないフラグ
    /// <summary>
    /// Holds, per answer slot, the selection count seen at the last check.
    /// SelectButtonPushLimitControl compares it with manager.EachUserSelectedAnswers and only
    /// changes button states when the two differ, so the per-frame call from Update costs little.
    /// </summary>
    private Dictionary<int, List<int>> currentUserSelectAnswers; // 選択肢解答欄の人力中のチェック数の管理
    private Transform contentTransform;
    private GameObject content;                     // 生成した回答欄をセットするためのもの
    // インスペクタでセット
    [SerializeField]
    private GameObject commonAnswerPanel;             // 記述部分までを含んだ、回答欄部分全体
    private RectTransform margin;
    [SerializeField]
    private GameObject answerMenuPanel;
    [SerializeField]
    private GameObject toggleAnswerField;           // 解説と音声モデル解答のトグル
    private GameObject descAndMessageButton;
    private GameObject reviewButton;
    private GameObject descriptionButton;
    private GameObject messageButton;

    private GameObject selectFieldPrefab;               // 選択肢解答欄 プレハブ
    // マージンプレハブの名前
    private Dictionary<string, string> marginPrefabName = new Dictionary<string, string>()
    {
        {"select", "SelectMargin"},
        {"word", "WordMargin"},
        {"essay", "EssayMargin"},
        {"title", "BranchQuestionNameMargin"},
        {"writing", "QuestionWritingMargin"}
    };

    /// <summary>
    /// Indexed as [smallQIdx][aIdx][bIdx]. The list position is the answer slot and the array
    /// position is the choice within that slot, which matches the nested loops in
    /// SetSelectAnswerArea.
    /// </summary>
    private Dictionary<int, List<GameObject[]>> eachAnswerFieldPanels; // 選択肢各解答欄の1ブロックをつかさどるオブジェクト(マージンと解答欄をセットでまとめたもの)
    private Dictionary<int, List<GameObject[]>> eachSelectedButtons; // 選択肢各解答欄のボタンを管理(2次元配列の要素に1次元配列を格納)
    private Dictionary<int, List<GameObject[]>> eachModelAnswerIcons; // 模範解答欄のマルバツアイコンを管理(2次元配列の要素に1次元配列を格納)
    private Dictionary<int, List<GameObject[]>> eachModelAnswerTexts; // 模範解答欄の○○を取得(2次元配列の要素に1次元配列を格納)
    private string branchQuestionNamePrefabName = "BranchQuestionName";
    private string selectFieldPrefabName = "SelectAnswerFieldPanel";

    // 記述欄プレハブ
    // - 通常
    private string wordAnswerFieldPanelPrefabName = "WordAnswerFieldPanel";
    private string wordModelAnswerPanelPrefabName = "WordModelAnswerPanel";
    // - 文章
    private string essayFieldPrefabName = "TMPEssayInputField";
    private string essayTEXDrawPrefabName = "EssayUserAnswerTEXDraw";
    private string essayModelAnswerPrefabName = "EssayModelAnswer_Text";
    private string selfGradeButtonPrefabName = "EssaySelfGradePanel";

    // 記述欄管理用のdictionary
    private Dictionary<int, GameObject[]> essayAnswerFields;
    private Dictionary<int, GameObject[]> essayModelAnswerTexts;
    /// <summary>
    /// Every essay array has manager.EssayAnswerLength[smallQIdx] elements. For math_formula
    /// sub-questions CreateEssayPrefab leaves the character-count entries null, because only text
    /// fields get a count label.
    /// </summary>
    private Dictionary<int, GameObject[]> essayCharacterLengthTexts;
    /// <summary>
    /// One self-grade panel per essay answer. The panels are created hidden and shown by
    /// SetEssayModelAnswer once answers are judged.
    /// </summary>
    private Dictionary<int, GameObject[]> selfGradePanels;

    /// <summary>
    /// Reassigned for every answer inside ChangeSelfGradeButtonStatus, so after that loop these
    /// fields hold the buttons of the last answer processed.
    /// </summary>
    private GameObject correctButton;
    private GameObject incorrectButton;

    /// <summary>
    /// Each word dictionary maps smallQIdx to an array with one element per blank
    /// (manager.WordInputFieldLength[smallQIdx]). CreateWordPrefab fills them all in the same loop,
    /// so one index reaches the panel, field, captions, icons and delete button of the same blank.
    /// </summary>
    private Dictionary<int, GameObject[]> wordAnswerFieldPanels;
    private Dictionary<int, GameObject[]> wordAnswerFields;
    private Dictionary<int, RectTransform[]> wordAnswerFieldsInputTexts;
    private Dictionary<int, RectTransform[]> wordAnswerFieldsInputTexDraws;
    private Dictionary<int, GameObject[]> wordAnswerCaptions;
    private Dictionary<int, GameObject[]> wordAnswerOutsideCaptionPanels;
    private Dictionary<int, GameObject[]> wordAnswerOutsideCaptions;
    private Dictionary<int, GameObject[]> wordModelAnswerPanels;
    private Dictionary<int, GameObject[]> wordContainers;
    private Dictionary<int, GameObject[]> correctWordTexts;
    private Dictionary<int, GameObject[]> wordModelAnswerTexts;
    private Dictionary<int, GameObject[]> wordModelAnswerTexDraws;
    private Dictionary<int, GameObject[]> wordModelAnswerIcons;
    private Dictionary<int, GameObject[]> wordModelAnswerMaruWritingIcons;
    private Dictionary<int, GameObject[]> wordModelAnswerBatuWrintingIcons;
    private Dictionary<int, Button[]> wordAnswerDeleteButtons;

    // 回答保存などを設定するもの
    private SaveSetting saveSetting;
    /// <summary>
    /// Loaded from Resources in Awake. The ○ sprite marks correct choices and blanks, the × sprite
    /// marks wrong ones.
    /// </summary>
    private Sprite maruIcon;
    private Sprite batuIcon;
    // アイコン画像
    private string maruIconPath = "Images/Study/icon_correct";
    private string batuIconPath = "Images/Study/icon_ incorrect";
    // カラーコード
    private Color allNoSelectColor;
    /// <summary>
    /// Set once in Awake through ColorCodeConverter. They come in fill/border pairs for these
    /// states: nothing selected, another choice selected, this choice selected, graded correct,
    /// graded incorrect, plus the self-grade button states.
    /// </summary>
    private Color allNoSelectBorderColor;
    private Color otherSelectColor;
    private Color otherSelectBorderColor;
    private Color selectColor;
    private Color selectBorderColor;
    private Color selectAnswerCorrectColor;
    private Color selectAnswerCorrectBorderColor;
    private Color otherSelectAnswerCorrectColor;
    private Color otherSelectAnswerCorrectBorderColor;
    private Color incorrectAnswerColor;
    private Color incorrectAnswerBorderColor;
    private Color inputEssayCharacterTextColor;
    private Color noInputEssayCharacterTextColor;
    private Color selfGradeCorrectInactiveColor;
    private Color selfGradeCorrectInactiveColor_shadow;
    private Color selfGradeCorrectInactiveTextColor;
    private Color selfGradeIncorrectInactiveColor;
    private Color selfGradeIncorrectInactiveColor_shadow;
    private Color selfGradeIncorrectInactiveTextColor;
    private Color selfGradeCorrectActiveColor;
    private Color selfGradeCorrectActiveColor_shadow;
    private Color selfGradeCorrectActiveTextColor;
    private Color selfGradeIncorrectActiveColor;
    private Color selfGradeIncorrectActiveColor_shadow;
    private Color selfGradeIncorrectActiveTextColor;
    private Color noInputColor;
    private Color noInputBorderColor;
    private Color inputColor;
    private Color inputBorderColor;
    /// <summary>
    /// Public sprites swapped onto the self-grade ○/× icons by the three self-grade display
    /// methods.
    /// </summary>
    public Sprite maru_active;
    public Sprite maru_inactive;
    public Sprite batu_active;
    public Sprite batu_inactive;
    /// <summary>
    /// Tags that tell word fields from essay fields. Click handling, recognition and Tab navigation
    /// all branch on them.
    /// </summary>
    const string ESSAY_OBJECT_TAG = "EssayAnswerField";
    const string WORD_OBJECT_TAG = "WordFocusInputField";

    /// <summary>
    /// The word or essay field that the handwriting canvas, candidate write-back and Tab navigation
    /// act on. It is set by clicks, Tab moves and FocusBlankInputField, and cleared when a click
    /// lands on an object that is neither an answer field nor part of the recognizer.
    /// </summary>
    private GameObject currentSelectInputField; //current_select_input_field_index
    /// <summary>
    /// Filled in creation order by SetSelectAnswerArea, CreateWordPrefab and CreateEssayPrefab. It
    /// therefore follows the top-to-bottom layout order and mixes choice panels with input fields.
    /// </summary>
    private List<GameObject> tabMoveInputFieldList;
    /// <summary>
    /// Index into tabMoveInputFieldList of the field focused on the previous frame, or -1.
    /// InputFieldTabMoveScroll compares against it so the view scrolls only when focus changes.
    /// </summary>
    private int saveSelectInputField = -1;
    private ScrollRect scrollRect;
    private GameObject scrollbarObj;
    private GameObject downArrow;
    /// <summary>
    /// The down arrow shows while verticalNormalizedPosition is at or above this value. For
    /// example, 0.05 hides the arrow and 0.3 shows it.
    /// </summary>
    private const float SCROLL_LIMIT = 0.1f;
    private const float PUSH_DOWN_ARROW_SCROLL_VALUE = 0.1f;
    /// <summary>
    /// Length cap for word answers. GetWordAnswerValue cuts typed text to this length, and
    /// SetCandidateTextToText inserts only as many recognized characters as still fit.
    /// </summary>
    private const int WORD_RECOGNITION_LIMIT = 30;

    // 文字認識用モーダルの切り替え
    private GameObject recogMenuPanel; //blur_panel_active
    private Dictionary<string, Button> switchButton = new Dictionary<string, Button>()
    {
        {"keyboard", null},
        {"handwriting", null}
    };
    private Dictionary<string, Shapes2D.Shape> switchButtonShape = new Dictionary<string, Shapes2D.Shape>()
    {
        {"keyboard", null},
        {"handwriting", null}
    };
    /// <summary>
    /// Fill colors for the active and inactive state of the keyboard/handwriting switch. They are
    /// stored as Color32, so the float Color values are converted implicitly.
    /// </summary>
    private Dictionary<string, Color32> switchButtonColors = new Dictionary<string, Color32>()
    {
        {"active", new Color(93.0f / 255.0f, 137.0f / 255.0f, 89.0f / 255.0f, 255.0f / 255.0f) },
        {"no_active", new Color(245f/ 255, 246f / 255, 250.0f / 255.0f, 255.0f / 255.0f) }
    };
    private Dictionary<string, Color32> switchButtonTextColors = new Dictionary<string, Color32>()
    {
        {"active", new Color(255f / 255, 255f / 255, 255f / 255, 255f / 255) },
        {"no_active", new Color(218f / 255, 218f / 255, 218f / 255, 255f / 255) }
    };

    // 文字認識画面の生成
    private CommonDialog ca;
    private string textRecognizePrefabName = "TextRecognizeCanvas";
    private Canvas textRecognizeCanvas;
    private RectTransform recogPanelRect;
    private TextDraw textDraw; //writing_space
    private Button recognizeCloseButton;
    private Button textRecognizeButton; //recognize_button
    private Button recognizeReturnButton;
    private Button recognizeDestroyButton;
    private Dictionary<string, Shapes2D.Shape> recognizeButtonShape = new Dictionary<string, Shapes2D.Shape>()
    {
        {"return", null },
        {"destroy", null }
    };
    /// <summary>
    /// Outline colors for the undo-stroke and clear-strokes buttons, applied by
    /// ChangeRecognizeButtonStatus depending on whether any strokes exist.
    /// </summary>
    private Dictionary<string, Color32> recognizeButtonColors = new Dictionary<string, Color32>()
    {
        {"active", new Color(79f / 255, 139f / 255, 84f / 255, 255f / 255) },
        {"no_active", new Color(182f / 255, 184f / 255, 184f / 255, 255f / 255) }
    };
    private Button removeAllTextButton;
    private Button removeOneTextButton;
    private Dictionary<string, Image> removeTextButtonImage = new Dictionary<string, Image>()
    {
        { "one", null },
        { "all", null }
    };
    private Dictionary<string, Shapes2D.Shape> removeTextButtonShape = new Dictionary<string, Shapes2D.Shape>()
    {
        { "one", null },
        { "all", null }
    };
    /// <summary>
    /// Image and outline colors for the delete-all button, applied by ChangeremoveTextButtonStatus
    /// when the edit area is empty or has text.
    /// </summary>
    private Dictionary<string, Color32> removeAllTextButtonColors = new Dictionary<string, Color32>()
    {
        {"active", new Color(235f / 255, 92f / 255, 88f / 255, 255f / 255) },
        {"no_active", new Color(144f / 255, 148f / 255, 156f / 255, 255f / 255) }
    };
    private Dictionary<string, Color32> removeOneTextButtonColors = new Dictionary<string, Color32>()
    {
        {"active", new Color(79f / 255, 139f / 255, 84f / 255, 255f / 255) },
        {"no_active", new Color(144f / 255, 148f / 255, 156f / 255, 255f / 255) }
    };
    private TMP_Text recogPrevDescription;
    private TMP_Text recogAfterDescription;
    private GameObject afterRecognizePanel;

    private VerticalLayoutGroup afterRecognizeContent;
    private TEXDraw afterRecognizeTexDraw;
    private TMP_InputField afterRecognizeInputField;
    /// <summary>
    /// Shared by the word and essay edit fields of the canvas. Candidate insertion,
    /// single-character deletion and ShowCaret all read it and move it.
    /// </summary>
    private int caretPos;  // カーソル位置を記録しておく
    private GameObject afterRecognizeWordContent;
    private TMP_InputField afterRecognizeWordInputField;
    private TEXDraw afterRecognizeWordTexDraw;
    private GameObject afterRecognizeWordTexDrawPanel;
    private Button reflectAnswerFieldButton;

    private ScrollRect afterRecognizeTextScrollView;
    private Scrollbar afterRecognizeTextScrollbar;

    private GameObject ruledLinePanel;
    private GameObject englishRuledLinePanel1;
    private GameObject englishRuledLinePanel2;

    /// <summary>
    /// Question, sub-question and answer index of the field last opened in the handwriting canvas.
    /// It starts at (-1,-1,-1), so the first opening always clears the whiteboard.
    /// </summary>
    private (int qIdx, int smallQIdx, int ansIdx) previousRecognizeAnswerColumn = (-1, -1, -1);
    /// <summary>
    /// True only when manager.AnswerInputMethod is "handwriting". In that mode clicks open the
    /// canvas, and EditWordAnswerArea/EssayEditAnswerArea commit on every change.
    /// </summary>
    private bool isTextRecognizeMode = false; //handwrite_writing_mode
    const string TEXT_REXOGNIZE_OBJECT_TAG = "TextRecognize";

    // サイズの変更
    private Dictionary<string, int> squareNum = new Dictionary<string, int>()
    {
        { "multi_lines", 1 },
        { "single_character", 1 }
    };
    /// <summary>
    /// Captured once in CreateTextRecognizeCanvas. SetDefaultPositionRecogPanel restores them each
    /// time the canvas opens or is resized, which undoes any earlier drag.
    /// </summary>
    Vector2 defaultPosition;
    Vector2 defaultPivot;

    // 入力モードの切り替え
    Dictionary<string, Button> inputModeButtons = new Dictionary<string, Button>()
    {
        { "multi_lines", null },
        { "single_character", null }
    };
    /// <summary>
    /// Key into squareNum used to set the starting square count on the whiteboard.
    /// </summary>
    private string DEFAULT_INPUT_MODE = "multi_lines";

    /// <summary>
    /// Recognition endpoint. ChangeConvertUrl builds it from Setting.MOJI_CONVERT_BASE_URL plus a
    /// mode segment, and it must be set before Recognize creates its Uri.
    /// </summary>
    private string MOJI_CONVERT_URL;
    const string JAPANESE_PATH = "japanese";
    const string ENGLISH_PATH = "english";
    const string MATH_PATH = "math";
    /// <summary>
    /// Mode of the field last opened in the canvas, such as "japanese", "english" or
    /// "math_formula". It selects the request fields, endpoint, error text and which result widgets
    /// are used. Update also checks it and skips click tracking while it is "math_formula".
    /// </summary>
    public string mode = "japanese"; //current_mode
    public const string DEFAULT_MODE = "japanese";
    /// <summary>
    /// Last HTTP status, or a negative code set in RequestFinished: -11 for an error with no
    /// response, -111 for a timeout, -1111 for any other state. OnSendFailure chooses its message
    /// from this value.
    /// </summary>
    private int statusCode = 200;
    private readonly Dictionary<string, string> ERROR_TEXT = new Dictionary<string, string>()
    {
        {"network", "通信エラーが発生しました。" + Environment.NewLine + "インターネットの接続状況を確認してください。"},
        {"auth", "ログインの有効期限が切れました。" + Environment.NewLine + "再度ログインしてください。"},
    };
    /// <summary>
    /// Last request body, kept only so UnityEditorSendDataSave can write it to a file.
    /// </summary>
    private string localSaveJson = "";

    // テンキー
    private Canvas tenKeyCanvas;
    private RectTransform tenKeyPanelRect;
    /// <summary>
    /// Patterns used by JudgeLatexPattern. They match an integer that may be negative ("-12"), a
    /// decimal with digits on both sides of the point ("3.14"), and a LaTeX fraction with an
    /// optional whole part ("2\frac{1}{3}").
    /// </summary>
    private string patternInteger = "^-?\\d+$";
    private string patternDecimal = "^(?:-)?[0-9]+\\.[0-9]+$";
    private string patternFraction = @"^(?:-)?(?:[0-9]+)?\\frac\{\d+\}\{\d+\}+$";
    /// <summary>
    /// Passed to the ten-key canvas as its second SetEnabled argument. ChangeTenKeyKanjiEnable
    /// refreshes it before each opening.
    /// </summary>
    private bool isTenKeyKanjiEnable = false;
    // 設問文の記述欄を表示
    private string questionWritingFieldPrefabName = "QuestionWritingField";

    /// <summary>
    /// Question types this panel handles. OnEnable and Update skip their per-question work for any
    /// other manager.QuestionType.
    /// </summary>
    private static readonly IEnumerable<string> QuestionTypes = new HashSet<string>
    {
        "A",
        "B",
        "C",
        "AB",
        "DC",
        "GC",
        "AC",
        "BC",
        "EC",
        "FC",
    };

    // 空欄へフォーカスする対象の問題タイプ
    private static readonly string[] FocusTargetQuestionTypes = new string[] { "A", "C", "AC", "AB", "BC" };

    /// <summary>
    /// Resolves shared scene objects and fixed layout before OnEnable uses them. The handwriting
    /// canvas is created here once and reused for every field. The lookups by name assume the
    /// prefab hierarchy (ViewPort/Content, Margin, DescAndMessagePanel, DownArrow) exists; a
    /// missing child throws a NullReferenceException here.
    /// </summary>
    private void Awake()
    {
        // 変数の初期化
        manager = FindObjectOfType<Manager>();
        controller = FindObjectOfType<Controller>();
        colorCodeConverter = new ColorCodeConverter();
        stringConverter = new StringConverter();
        saveSetting = FindObjectOfType<SaveSetting>();
        // Common dialog used by OnSendFailure for recognition and login errors.
        ca = GameObject.Find("Canvas_CommonDialog").GetComponent<CommonDialog>();
        maruIcon = Resources.Load<Sprite>(maruIconPath);
        batuIcon = Resources.Load<Sprite>(batuIconPath);

        inputEssayCharacterTextColor = colorCodeConverter.GetColor("#FB5656");
        noInputEssayCharacterTextColor = colorCodeConverter.GetColor("#777777");
        noInputColor = colorCodeConverter.GetColor("#FFF2DD");
        noInputBorderColor = colorCodeConverter.GetColor("#FFF2DD");
        inputColor = colorCodeConverter.GetColor("#F5F6FA");
        inputBorderColor = colorCodeConverter.GetColor("#F5F6FA");
        incorrectAnswerBorderColor = colorCodeConverter.GetColor("#2878DC");
        incorrectAnswerColor = colorCodeConverter.GetColor("#E7F0FB");
        allNoSelectColor = colorCodeConverter.GetColor("#FFF2DD");
        allNoSelectBorderColor = colorCodeConverter.GetColor("#FFF2DD");
        otherSelectColor = colorCodeConverter.GetColor("#F5F6FA");
        otherSelectBorderColor = colorCodeConverter.GetColor("#F5F6FA");
        selectColor = colorCodeConverter.GetColor("#FBB731");
        selectBorderColor = colorCodeConverter.GetColor("#FBB731");
        selectAnswerCorrectColor = colorCodeConverter.GetColor("#FFF2DD");
        selectAnswerCorrectBorderColor = colorCodeConverter.GetColor("#FB5656");
        otherSelectAnswerCorrectColor = colorCodeConverter.GetColor("#F5F6FA");
        otherSelectAnswerCorrectBorderColor = colorCodeConverter.GetColor("#FB5656");
        selfGradeCorrectInactiveColor = colorCodeConverter.GetColor("#FEE6E6");
        selfGradeCorrectInactiveColor_shadow = colorCodeConverter.GetColor("#FDBBBB");
        selfGradeCorrectInactiveTextColor = colorCodeConverter.GetColor("#FB5656");
        selfGradeIncorrectInactiveColor = colorCodeConverter.GetColor("#DFEBFA");
        selfGradeIncorrectInactiveColor_shadow = colorCodeConverter.GetColor("#A9C9F1");
        selfGradeIncorrectInactiveTextColor = colorCodeConverter.GetColor("#2878DC");
        selfGradeCorrectActiveColor = colorCodeConverter.GetColor("#FB5656");
        selfGradeCorrectActiveColor_shadow = colorCodeConverter.GetColor("#BB4040");
        selfGradeCorrectActiveTextColor = colorCodeConverter.GetColor("#FFFFFF");
        selfGradeIncorrectActiveColor = colorCodeConverter.GetColor("#2878DC");
        selfGradeIncorrectActiveColor_shadow = colorCodeConverter.GetColor("#00316E");
        selfGradeIncorrectActiveTextColor = colorCodeConverter.GetColor("#FFFFFF");

        holdQuestionNumber = manager.CurrentQuestionIndex;
        contentTransform = commonAnswerPanel.transform.Find("ViewPort/Content");
        content = commonAnswerPanel.transform.Find("ViewPort/Content").gameObject;
        // 1問毎のマージンのセット
        margin = content.transform.Find("Margin").GetComponent<RectTransform>();

        scrollRect = commonAnswerPanel.transform.Find("ViewPort").gameObject.GetComponent<ScrollRect>();
        scrollbarObj = commonAnswerPanel.transform.Find("Scrollbar").gameObject;
        downArrow = GameObject.Find("DownArrow").gameObject;
        // The arrow's only action is to scroll down one step. MonitorScrollRect decides when the
        // arrow is visible.
        downArrow.GetComponent<Button>().onClick.AddListener(MoveScroll);
        
        // 回答メニューの解説ボタンメッセージボタンをセット
        descAndMessageButton = answerMenuPanel.transform.Find("DescAndMessagePanel").gameObject;
        descAndMessageButton.GetComponent<RectTransform>().sizeDelta = new Vector2(480, 89);
        reviewButton = descAndMessageButton.transform.Find("ReviewButton").gameObject;
        descriptionButton = descAndMessageButton.transform.Find("DescriptionButton").gameObject;
        messageButton = descAndMessageButton.transform.Find("MessageButton").gameObject;
        //パディングを左にずらして幅を取る
        content.GetComponent<VerticalLayoutGroup>().padding = new RectOffset(56, 0, 0, 0);
        content.GetComponent<VerticalLayoutGroup>().spacing = 0;

        answerMenuPanel.GetComponent<HorizontalLayoutGroup>().padding = new RectOffset(0, 0, 0, 0);
        answerMenuPanel.GetComponent<HorizontalLayoutGroup>().spacing = 28;
        answerMenuPanel.transform.Find("AnswerText").GetComponent<Text>().text = SentenceController.sentence.DisplayAnswerText;

        // Must come after controller is found, because the canvas is instantiated through
        // controller.CreateGameObject.
        CreateTextRecognizeCanvas();
        // とりあえず
        descAndMessageButton.SetActive(false);
        descriptionButton.SetActive(false);
        messageButton.SetActive(false);
    }

    /// <summary>
    /// Rebuilds the whiteboard squares for "multi_lines" or "single_character"; any other string is
    /// ignored. The old squares are destroyed before the count changes, and in Japanese mode
    /// textDraw.data.doc_type is updated to the chosen key.
    /// </summary>
    public void ChangeLineMode(string control)
    {
        if (squareNum.ContainsKey(control))
        {
            textDraw.DestroySquareObject();
            textDraw.SetSquareNum(squareNum[control]);
            SetJaDocTypeInfo(control);
            textDraw.SetSquareObject();
        }
    }

    // 文字認識用のモーダルの有効化
    public void RecognizeEventAddListener(GameObject gameObject)
    {
        // Syncs isTextRecognizeMode with manager.AnswerInputMethod each time a field is wired up.
        // It then adds a PointerClick entry to the field's EventTrigger, which the field must
        // already have, so a click opens the canvas for that field.
        ChangeRecognizeOrKeyboardMode(manager.AnswerInputMethod);
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener((data) => { OnclickRecognizeInputfield(gameObject); });
        gameObject.GetComponent<EventTrigger>().triggers.Add(entry);
    }

    /// <summary>
    /// Handles clicks on word and essay fields. The canvas opens in handwriting mode, or for a math
    /// word field whose Text Area is not tagged FractionDecimal, because such a field has no typed
    /// input. FractionDecimal fields are left to OnclickTenKeyCanvas, and nothing happens while the
    /// canvas is already open.
    /// </summary>
    public void OnclickRecognizeInputfield(GameObject gameObject)
    {
        if (controller.JudgeSkipEvent())
        {
            return;
        }
        bool isTenKeyCanvas = false;
        // テンキーキャンバスのいずれかへ抽出チェックします。
        ObjectInfo info = gameObject.GetComponent<ObjectInfo>();
        if (info != null && info.mode != "" && info.tag != ESSAY_OBJECT_TAG)
        {
            GameObject textArea = gameObject.GetComponent<TMP_InputField>().transform.Find("Text Area").gameObject; //InputField（TMP）＞テキストエリア
            // Only word fields reach this check, because essay fields are excluded above. A math
            // word field is routed to the canvas even in keyboard mode.
            if (info.mode == "math_formula" && textArea.tag != "FractionDecimal")
            {
                isTenKeyCanvas = true;
            }
        }
        // 文字認識モードでなければreturnにする
        if (isTextRecognizeMode == false && isTenKeyCanvas == false)
        {
            return;
        }
        // 文字認識モードか
        if (isTextRecognizeMode || isTenKeyCanvas)
        {
            // 文字認識用の画面キャンバスが開いているなら何もしない
            if (IsTextRecognizeCanvasActive() == false)
            {

                // 文字認識するオブジェクトが変わったものであれば、書き込んだ内容を破棄する
                (int qIdx, int currentSmallQIdx, int currentAnsIdx) currentRecognizeAnswerColumn = (manager.CurrentQuestionIndex, info.smallQIdx, info.ansIdx);
                // The (question, sub-question, answer) tuple is compared as a whole. Reopening the
                // same field keeps its strokes; opening a different field clears them.
                if (previousRecognizeAnswerColumn != currentRecognizeAnswerColumn)
                {
                    previousRecognizeAnswerColumn = currentRecognizeAnswerColumn;
                    AllDestroyLine();
                }
                // currentSelectInputField must be set first, because the calls below read its
                // ObjectInfo and tag. The recognize listener is removed before it is added so only
                // one handler exists. SetRecognizeMode sets mode before SetRecognizePanel chooses
                // widgets by mode.
                currentSelectInputField = gameObject;
                SetInputFieldToTextRecognize();
                RemoveAddListenerTextRecognizeButton();
                AddListenerTextRecognizeButton(currentSelectInputField);
                SetDefaultPositionRecogPanel();
                SetRecognizeMode(currentSelectInputField);
                SetRecognizePanel();
                ActiveTextRecognizeCanvas(true);
            }
        }
    }

    /// <summary>
    /// Applies the field's ObjectInfo.mode to the endpoint, the current mode and the visibility of
    /// the single-delete button. An empty mode leaves the previous field's settings in place.
    /// </summary>
    private void SetRecognizeMode(GameObject gameObject)
    {
        ObjectInfo info = gameObject.GetComponent<ObjectInfo>();
        if (info != null)
        {
            if (info.mode != "") //mode指定が存在するなら
            {
                ChangeConvertUrl(info.mode);
                SetMode(info.mode);
                OneTextRemoveButtonInteractableControl(info.mode);
            }
        }
    }

    /// <summary>
    /// Copies the field's current answer into the canvas edit area and picks the widgets. Word
    /// fields use the word area and essay fields the scrollable area. Math mode shows a TEXDraw
    /// copy; text modes show an input field with the caret placed after the last character. English
    /// shows the English ruled lines; other text modes show plain ruled lines for essays only.
    /// </summary>
    private void SetRecognizePanel()
    {
        if (currentSelectInputField.tag == WORD_OBJECT_TAG) //WORD_OBJECT_TAG
        {
            afterRecognizeContent.gameObject.SetActive(false);
            afterRecognizeInputField.gameObject.SetActive(false);
            afterRecognizeWordContent.SetActive(true);
            if (mode == "math_formula")
            {
                afterRecognizeWordInputField.gameObject.SetActive(false);
                afterRecognizeWordTexDrawPanel.gameObject.SetActive(true);
                afterRecognizeWordTexDraw.text = currentSelectInputField.transform.Find("Text Area/TexDraw").GetComponent<TEXDraw>().text;
                englishRuledLinePanel1.SetActive(false);
            }
            else
            {
                afterRecognizeWordInputField.gameObject.SetActive(true);
                afterRecognizeWordTexDrawPanel.gameObject.SetActive(false);
                afterRecognizeWordInputField.text = currentSelectInputField.GetComponent<TMP_InputField>().text;
                // The caret starts at the end of the copied text. For "abc", caretPos becomes 3,
                // so the next recognized text is appended.
                caretPos = currentSelectInputField.GetComponent<TMP_InputField>().text.Length;
                if (mode == ENGLISH_PATH)
                {
                    englishRuledLinePanel1.SetActive(true);
                }
                else
                {
                    englishRuledLinePanel1.SetActive(false);
                }
            }
            ruledLinePanel.SetActive(false);
            englishRuledLinePanel2.SetActive(false);
        }
        else if (currentSelectInputField.tag == ESSAY_OBJECT_TAG)   //ESSAY_OBJECT_TAG
        {
            afterRecognizeContent.gameObject.SetActive(true);
            afterRecognizeWordContent.SetActive(false);
            if (mode == "math_formula")
            {
                afterRecognizeInputField.gameObject.SetActive(false);
                afterRecognizeTexDraw.gameObject.SetActive(true);
                afterRecognizeTexDraw.text = currentSelectInputField.transform.Find("Scroll View/Viewport/Content/TexDraw").GetComponent<TEXDraw>().text;
                ruledLinePanel.SetActive(false);
                englishRuledLinePanel2.SetActive(false);
            }
            else
            {
                afterRecognizeInputField.gameObject.SetActive(true);
                afterRecognizeTexDraw.gameObject.SetActive(false);
                afterRecognizeInputField.text = currentSelectInputField.GetComponent<TMP_InputField>().text;
                caretPos = currentSelectInputField.GetComponent<TMP_InputField>().text.Length;
                if (mode == ENGLISH_PATH)
                {
                    ruledLinePanel.SetActive(false);
                    englishRuledLinePanel2.SetActive(true);
                }
                else
                {
                    ruledLinePanel.SetActive(true);
                    englishRuledLinePanel2.SetActive(false);
                }
            }
            englishRuledLinePanel1.SetActive(false);
        }
    }

    /// <summary>
    /// Only "handwriting" turns recognition mode on. Any other value, including null, means
    /// keyboard input.
    /// </summary>
    private void ChangeRecognizeOrKeyboardMode(string control)
    {
        if (control == "handwriting")
        {
            isTextRecognizeMode = true;
        }
        else
        {
            isTextRecognizeMode = false;
        }
    }

    /// <summary>
    /// Math word fields are always made non-interactable by SetWordInteractableValue, whatever this
    /// control is. Math essay fields are left unchanged by SetEssayInteractableValue.
    /// </summary>
    private void ControlAllInputFieldInteractable(string control)
    {
        if (control == "handwriting")
        {
            SetWordInteractableValue(false);
            SetEssayInteractableValue(false);
        }
        else
        {
            SetWordInteractableValue(true);
            SetEssayInteractableValue(true);
        }
    }

    /// <summary>
    /// Colors the keyboard/handwriting switch. The second if/else in the loop runs after the first
    /// and sets the final look: the button whose key equals control ends up active and the other
    /// inactive. Each button needs NoActiveIcon and ActiveIcon children and a TMP_Text child.
    /// </summary>
    private void ActiveControlSwitchButton(string control)
    {
        foreach (KeyValuePair<string, Shapes2D.Shape> kv in switchButtonShape)
        {
            string key = kv.Key;
            Shapes2D.Shape value = kv.Value;
            if (key == "handwriting")
            {
                value.settings.fillColor = switchButtonColors["active"];
                value.gameObject.transform.Find("NoActiveIcon").gameObject.SetActive(false);
                value.gameObject.transform.Find("ActiveIcon").gameObject.SetActive(true);
                value.gameObject.GetComponentInChildren<TMP_Text>().color = switchButtonTextColors["active"];
            }
            else
            {
                value.settings.fillColor = switchButtonColors["no_active"];
                value.gameObject.transform.Find("NoActiveIcon").gameObject.SetActive(true);
                value.gameObject.transform.Find("ActiveIcon").gameObject.SetActive(false);
                value.gameObject.GetComponentInChildren<TMP_Text>().color = switchButtonTextColors["no_active"];
            }

            if (key == control)
            {
                value.settings.fillColor = switchButtonColors["active"];
                value.gameObject.transform.Find("NoActiveIcon").gameObject.SetActive(false);
                value.gameObject.transform.Find("ActiveIcon").gameObject.SetActive(true);
                value.gameObject.GetComponentInChildren<TMP_Text>().color = switchButtonTextColors["active"];
            }
            else
            {
                value.settings.fillColor = switchButtonColors["no_active"];
                value.gameObject.transform.Find("NoActiveIcon").gameObject.SetActive(true);
                value.gameObject.transform.Find("ActiveIcon").gameObject.SetActive(false);
                value.gameObject.GetComponentInChildren<TMP_Text>().color = switchButtonTextColors["no_active"];
            }
        }
    }

    /// <summary>
    /// The single-delete button works on a caret position, which the math TEXDraw view does not
    /// have, so it is hidden in math mode.
    /// </summary>
    private void OneTextRemoveButtonInteractableControl(string control)
    {
        if (control == "math_formula")
        {
            removeOneTextButton.gameObject.SetActive(false);
        }
        else
        {
            removeOneTextButton.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// レコグパネルの初期位置設定
    /// </summary>
    private void SetDefaultPositionRecogPanel()
    {
        // The pivot is restored before the position. anchoredPosition is measured at the pivot, so
        // this order puts the panel back where it was when both values were captured.
        recogPanelRect.pivot = defaultPivot;
        recogPanelRect.anchoredPosition = defaultPosition;
    }

    private void SetActiveRecogMenuPanel(bool isActive)
    {
        recogMenuPanel.SetActive(isActive);
    }

    /// <summary>
    /// Instantiates the handwriting canvas and caches its children by path; renaming a child in the
    /// prefab breaks these lookups. It wires the fixed buttons once: close, undo stroke, clear
    /// strokes and reflect, plus caret tracking and closing on a background press. The recognize
    /// and delete listeners depend on the field, so they are rebound each time the canvas opens.
    /// </summary>
    private void CreateTextRecognizeCanvas()
    {
        textRecognizeCanvas = controller.CreateGameObject(null, textRecognizePrefabName, true).GetComponent<Canvas>();
        recogPanelRect = textRecognizeCanvas.transform.Find("TextRecognizePanel").gameObject.GetComponent<RectTransform>();
        textDraw = textRecognizeCanvas.transform.Find("TextRecognizePanel/WhiteBoard/WritingSpace").gameObject.GetComponent<TextDraw>();
        recognizePopupMoveHandler = textRecognizeCanvas.transform.Find("TextRecognizePanel").gameObject.GetComponent<MouseDragMoveHandler>();
        recogPrevDescription = textRecognizeCanvas.transform.Find("TextRecognizePanel/WhiteBoard/PrevDescription").gameObject.GetComponent<TMP_Text>();
        recogAfterDescription = textRecognizeCanvas.transform.Find("TextRecognizePanel/WhiteBoard/AfterDescription").gameObject.GetComponent<TMP_Text>();
        textRecognizeButton = textRecognizeCanvas.transform.Find("TextRecognizePanel/Recognize").gameObject.GetComponent<Button>();
        recognizeDestroyButton = textRecognizeCanvas.transform.Find("TextRecognizePanel/ButtonPanel/Destroy").gameObject.GetComponent<Button>();
        recognizeReturnButton = textRecognizeCanvas.transform.Find("TextRecognizePanel/ButtonPanel/Return").gameObject.GetComponent<Button>();
        recognizeButtonShape["destroy"] = recognizeDestroyButton.GetComponent<Shapes2D.Shape>();
        recognizeButtonShape["return"] = recognizeDestroyButton.GetComponent<Shapes2D.Shape>();
        recognizeCloseButton = textRecognizeCanvas.transform.Find("TextRecognizePanel/CloseButton").gameObject.GetComponent<Button>();
        removeAllTextButton = textRecognizeCanvas.transform.Find("TextRecognizePanel/ButtonPanel2/RemoveAllText").gameObject.GetComponent<Button>();
        removeOneTextButton = textRecognizeCanvas.transform.Find("TextRecognizePanel/ButtonPanel2/RemoveOneText").gameObject.GetComponent<Button>();
        removeTextButtonImage["one"] = removeOneTextButton.transform.Find("Text (TMP)").GetComponent<Image>();
        removeTextButtonImage["all"] = removeAllTextButton.transform.Find("Text (TMP)").GetComponent<Image>();
        removeTextButtonShape["one"] = removeOneTextButton.GetComponent<Shapes2D.Shape>();
        removeTextButtonShape["all"] = removeAllTextButton.GetComponent<Shapes2D.Shape>();
        inputModeButtons["single_character"] = textRecognizeCanvas.transform.Find("TextRecognizePanel/ButtonPanel3/CharacterMode").gameObject.GetComponent<Button>();
        inputModeButtons["multi_lines"] = textRecognizeCanvas.transform.Find("TextRecognizePanel/ButtonPanel3/MultiLineMode").gameObject.GetComponent<Button>();
        afterRecognizePanel = recognizePopupMoveHandler.transform.Find("Panel").gameObject;
        afterRecognizeContent = afterRecognizePanel.transform.Find("Scroll View/Viewport/Content").gameObject.GetComponent<VerticalLayoutGroup>();
        afterRecognizeTexDraw = afterRecognizePanel.transform.Find("Scroll View/Viewport/Content/TextDraw").gameObject.GetComponent<TEXDraw>();
        afterRecognizeInputField = afterRecognizePanel.transform.Find("InputField (TMP)").gameObject.GetComponent<TMP_InputField>();
        afterRecognizeWordContent = afterRecognizePanel.transform.Find("WordTextPanel").gameObject;
        afterRecognizeWordInputField = afterRecognizeWordContent.transform.Find("InputField (TMP)").gameObject.GetComponent<TMP_InputField>();
        afterRecognizeWordTexDrawPanel = afterRecognizeWordContent.transform.Find("TexDrawPanel").gameObject;
        afterRecognizeWordTexDraw = afterRecognizeWordTexDrawPanel.transform.Find("TexDraw").GetComponent<TEXDraw>();
        reflectAnswerFieldButton = afterRecognizePanel.transform.Find("ReflectAnswerFieldButton").gameObject.GetComponent<Button>();
        afterRecognizeTextScrollView = afterRecognizePanel.transform.Find("Scroll View").gameObject.GetComponent<ScrollRect>();
        afterRecognizeTextScrollbar = afterRecognizeTextScrollView.transform.Find("Scrollbar Vertical").gameObject.GetComponent<Scrollbar>();
        ruledLinePanel = textRecognizeCanvas.transform.Find("TextRecognizePanel/WhiteBoard/RuledLinePanel").gameObject;
        englishRuledLinePanel1 = textRecognizeCanvas.transform.Find("TextRecognizePanel/WhiteBoard/EnglishRuledLinePanel1").gameObject;
        englishRuledLinePanel2 = textRecognizeCanvas.transform.Find("TextRecognizePanel/WhiteBoard/EnglishRuledLinePanel2").gameObject;
        defaultPosition = recogPanelRect.anchoredPosition;
        defaultPivot = recogPanelRect.pivot;
        // Each listener captures its own key, so each mode button passes its own string to
        // ChangeLineMode.
        foreach (KeyValuePair<string, Button> kv in inputModeButtons)
        {
            string key = kv.Key;
            kv.Value.onClick.AddListener(() => ChangeLineMode(key));
        }

        // Starts the whiteboard with the square count of DEFAULT_INPUT_MODE.
        textDraw.SetSquareNum(squareNum[DEFAULT_INPUT_MODE]);
        recognizeCloseButton.onClick.AddListener(() => ActiveTextRecognizeCanvas(false));
        recognizeReturnButton.onClick.AddListener(() => ReturnLine());
        recognizeDestroyButton.onClick.AddListener(() => AllDestroyLine());
        // The order matters. The edited text is written to the field first, then the canvas
        // closes, the edit area is cleared and the strokes are discarded. Clearing first would
        // write an empty answer.
        reflectAnswerFieldButton.onClick.AddListener(() =>
        {
            SetCandidateTextToInputField();
            ActiveTextRecognizeCanvas(false);
            RemoveAfterRecognizeText();
            AllDestroyLine();

        });
        CustomRecogAndWriteText();


        // 文字認識の後の内容の欄のカーソルのある場所を記録する
        afterRecognizeInputField.onSelect.AddListener((string a) => { SetCaretPos(afterRecognizeInputField); });
        // The caret position is saved when a result field gains or loses focus. Insertion and
        // deletion then use it even after focus has moved to the whiteboard or a button.
        afterRecognizeInputField.onDeselect.AddListener((string a) => { SetCaretPos(afterRecognizeInputField); });
        afterRecognizeWordInputField.onSelect.AddListener((string a) => { SetCaretPos(afterRecognizeWordInputField); });
        afterRecognizeWordInputField.onDeselect.AddListener((string a) => { SetCaretPos(afterRecognizeWordInputField); });
        EventTrigger trigger = textRecognizeCanvas.transform.Find("Bg").GetComponent<EventTrigger>();
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerDown;
        // A press on the background closes the canvas without writing back. Text left in the edit
        // area is replaced by SetRecognizePanel the next time a field opens.
        entry.callback.AddListener((data) => { ActiveTextRecognizeCanvas(false); });
        trigger.triggers.Add(entry);
        
        InitializeScalingButtons();
        recognizePopupMoveHandler.restricted = false;
    }

    /// <summary>
    /// Sets up two toggle buttons that switch the panel between its default size and a wider one.
    /// The default size, delete-button positions and result-panel size are captured once here so
    /// sizeToNormal can restore them. For example, a default of 700×500 becomes 800×540, and the
    /// result panel becomes 700 wide.
    /// </summary>
    private void InitializeScalingButtons()
    {
        RectTransform recogPanelRT = recogPanelRect;
        Transform scalingButtons = recogPanelRT.Find("ScalingButtons");
        Button smaller = scalingButtons.Find("Smaller").GetComponent<Button>();
        Button bigger = scalingButtons.Find("Bigger").GetComponent<Button>();
        Vector2 sizeDelta = recogPanelRT.sizeDelta;

        RectTransform removeOneRT = removeOneTextButton.GetComponent<RectTransform>();
        RectTransform removeAllRT = removeAllTextButton.GetComponent<RectTransform>();

        Vector2 removeOneDefault = removeOneRT.anchoredPosition;
        Vector2 removeAllDefault = removeAllRT.anchoredPosition;

        // Every size change re-centres the panel and discards the strokes, since the writing area
        // has changed. Word text fields also get their caret laid out again. It reads
        // currentSelectInputField, so it assumes a field has already been opened.
        void changeSize(bool s, bool b, float w, float h)
        {
            smaller.gameObject.SetActive(s);
            bigger.gameObject.SetActive(b);
            recogPanelRect.sizeDelta = new Vector2(w, h);
            SetDefaultPositionRecogPanel();
            AllDestroyLine();
            if (currentSelectInputField.tag == WORD_OBJECT_TAG && mode != "math_formula")
            {
                StartCoroutine(ResetTextPositionAfterResize(afterRecognizeWordInputField));
            }
        }

        RectTransform afterRecognizeRT = afterRecognizePanel.GetComponent<RectTransform>();
        Vector2 afterRecognizeSizeDelta = afterRecognizeRT.sizeDelta;

        void sizeToBig()
        {
            changeSize(false, true, 800, sizeDelta.y + 40);
            removeOneRT.anchoredPosition = new Vector2(65, -115);
            removeAllRT.anchoredPosition = new Vector2(215, -115);
            afterRecognizeRT.sizeDelta = new Vector2(700, afterRecognizeSizeDelta.y);
        }

        void sizeToNormal()
        {
            changeSize(true, false, sizeDelta.x, sizeDelta.y);
            removeOneRT.anchoredPosition = removeOneDefault;
            removeAllRT.anchoredPosition = removeAllDefault;
            afterRecognizeRT.sizeDelta = afterRecognizeSizeDelta;
        }

        // Under Setting.IsDrametia, 書く is replaced with かく in both button labels.
        if (Setting.IsDrametia())
        {
            TextMeshProUGUI smallerText = smaller.GetComponentInChildren<TextMeshProUGUI>();
            TextMeshProUGUI biggerText = bigger.GetComponentInChildren<TextMeshProUGUI>();
            smallerText.text = smallerText.text.Replace("書く", "かく");
            biggerText.text = biggerText.text.Replace("書く", "かく");
        }

        // 小さく書く場合は書く欄を大きくする
        smaller.onClick.AddListener(sizeToBig);
        bigger.onClick.AddListener(sizeToNormal);
    }

    /// <summary>
    /// Runs over four frames. It hides the caret by making it clear, deactivates the field,
    /// activates it with the caret at 0, and then again at the saved caretPos. Finally it
    /// deactivates the field and restores the caret color. caretPos ends with the user's position,
    /// so later inserts are unaffected.
    /// </summary>
    private IEnumerator ResetTextPositionAfterResize(TMP_InputField inputField)
    {
        Color tempColor = inputField.caretColor;
        inputField.caretColor = Color.clear;
        int tempCaretPos = caretPos;
        inputField.DeactivateInputField();
        caretPos = 0;
        yield return null;
        ShowCaret(inputField);
        yield return null;
        inputField.DeactivateInputField();
        caretPos = tempCaretPos;
        yield return null;
        ShowCaret(inputField);
        yield return null;
        inputField.DeactivateInputField();
        inputField.caretColor = tempColor;
    }

    /// <summary>
    /// Stores the caret of whichever result field fired. Both fields share the single caretPos.
    /// </summary>
    private void SetCaretPos(TMP_InputField tmpInputField)
    {
        caretPos = tmpInputField.caretPosition;
    }

    /// <summary>
    /// 文字認識キャンバスの有効化や無効化
    /// </summary>
    /// <param name="isActive"></param>
    private void ActiveTextRecognizeCanvas(bool isActive)
    {
        // The same flag goes to controller.ChangeTargetFrameRate, so opening and closing always
        // adjust it together.
        textRecognizeCanvas.gameObject.SetActive(isActive);
        controller.ChangeTargetFrameRate(isActive);
    }

    /// <summary>
    /// 文字認識の画面キャンバス起動中か
    /// </summary>
    /// <returns></returns>
    private bool IsTextRecognizeCanvasActive()
    {
        return textRecognizeCanvas.gameObject.activeSelf;
    }

    /// <summary>
    /// For word fields this shows the text before and after the blank, taken from manager's
    /// per-sub-question caption lists; for essay fields both labels are cleared. The delete
    /// listeners are replaced, not added, so each opening leaves exactly one handler per button.
    /// </summary>
    public void SetInputFieldToTextRecognize()
    {
        ObjectInfo info = currentSelectInputField.GetComponent<ObjectInfo>();
        if (info != null)
        {
            int smallQIdx = info.smallQIdx;
            int ansIdx = info.ansIdx;
            string tag = info.tag;
            if (tag == WORD_OBJECT_TAG)
            {
                recogPrevDescription.text = manager.WordAnswerCaptions[smallQIdx][ansIdx];
                recogAfterDescription.text = manager.WordAnswerOutside[smallQIdx][ansIdx];
            }
            else if (tag == ESSAY_OBJECT_TAG)
            {
                recogPrevDescription.text = "";
                recogAfterDescription.text = "";
            }

            removeAllTextButton.onClick.RemoveAllListeners();
            removeOneTextButton.onClick.RemoveAllListeners();
            removeAllTextButton.onClick.AddListener(() => RemoveText("all"));
            removeOneTextButton.onClick.AddListener(() => RemoveText("one"));
        }
    }
    /// <summary>
    /// Call RemoveAddListenerTextRecognizeButton before this. Otherwise a field opened earlier
    /// keeps its handler, and one press runs recognition more than once.
    /// </summary>
    public void AddListenerTextRecognizeButton(GameObject clickedGameObject)
    {
        textRecognizeButton.onClick.AddListener(() => TextRecognizeButtonOnClick(clickedGameObject));
    }

    public void RemoveAddListenerTextRecognizeButton()
    {
        textRecognizeButton.onClick.RemoveAllListeners();
    }
    /// <summary>
    /// Removes the last drawn stroke from the whiteboard.
    /// </summary>
    public void ReturnLine()
    {
        textDraw.RemoveLineRenderer();
    }

    /// <summary>
    /// Removes every stroke. Opening another field, resizing, inserting a candidate and deleting a
    /// character all call this.
    /// </summary>
    public void AllDestroyLine()
    {
        textDraw.DestroyLineRendererObject();
    }

    /// <summary>
    /// 判定ボタンメソッド。
    /// </summary>
    /// <param name="clickedGameObject"></param>
    public void TextRecognizeButtonOnClick(GameObject clickedGameObject)
    {
        Recognize();
    }
    /// <summary>
    /// 文字認識を行うための記述
    /// </summary>
    public void Recognize()
    {
        // 空白であるなら、通信を行わずにreturn
        if (textDraw.data.strokes.Count() == 0)
        {
            return;
        }
        // Shows the wait spinner, builds the request for the current mode, and copies the strokes
        // sorted by their index so the server receives them in drawing order. The body is indented
        // JSON, kept in localSaveJson, and posted to MOJI_CONVERT_URL. RequestFinished handles the
        // reply asynchronously and hides the spinner.
        Api.dispCircle = true;
        Api.DispWaitCircle();
        RecognizeData recognizeData = GetRecognizeDataInfo();
        recognizeData.strokes = new List<Lines>();
        foreach (Lines stroke in textDraw.data.strokes.OrderBy((Lines v) => v.index))
        {
            recognizeData.strokes.Add(stroke);
        }

        // The true argument to JsonUtility.ToJson produces indented output.
        string sendJson = JsonUtility.ToJson(recognizeData, true);
        localSaveJson = sendJson;                                    // デバック出力用　文字認識登録内容
        Uri uri = new Uri(MOJI_CONVERT_URL);
        var method = BestHTTP.HTTPMethods.Post;

        var request = new BestHTTP.HTTPRequest(uri, method, RequestFinished);
        if (sendJson != null)
        {
            request.RawData = Encoding.UTF8.GetBytes(sendJson);
        }

        request.IsKeepAlive = true;
        // The Bearer header is added only when a stored access token exists; otherwise the request
        // is sent without one.
        var accessToken = new AccessToken();
        if (accessToken.exists())
        {
            accessToken.load();
            request.AddHeader("Authorization", "Bearer " + accessToken.access_token);
        }
        request.AddHeader("Content-Type", "application/json");
        request.Send();
    }
    /// <summary>
    /// Maps every request state to either OnSendSuccess or OnSendFailure. Failures first set
    /// statusCode, which OnSendFailure reads to choose its message.
    /// </summary>
    private void RequestFinished(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response)
    {
        Api.EraseWaitCircle();
        switch (request.State)
        {
            case BestHTTP.HTTPRequestStates.Finished:
                if (response != null)
                {
                    statusCode = response.StatusCode;
                    if (statusCode == 200)
                    {
                        var json = JsonNode.Parse(response.DataAsText);
                        OnSendSuccess(json);
                    }
                    else
                    {
                        OnSendFailure(response.DataAsText);
                    }
                }
                else
                {
                    OnSendFailure(null);
                }
                break;

            // An error state with a response keeps the server's status, so a 401 here still leads
            // to the expired-login dialog.
            case BestHTTP.HTTPRequestStates.Error:
                if (response != null)
                {
                    statusCode = response.StatusCode;
                    OnSendFailure(response.DataAsText);

                }
                else
                {
                    statusCode = -11;
                    OnSendFailure(null);
                }
                break;

            case BestHTTP.HTTPRequestStates.ConnectionTimedOut:
                statusCode = -111;
                OnSendFailure(null);
                break;

            default:
                statusCode = -1111;
                OnSendFailure(null);
                break;
        }
    }

    /// <summary>
    /// Re-serializes the parsed node with MiniJSON so JsonUtility can map it to RecognizeResult.
    /// With code 0 the first non-empty candidate is inserted and the others are ignored; if every
    /// candidate is empty, nothing changes. Any other code leads to OnSendFailure while statusCode
    /// is still 200, so the recognition message for the current mode appears.
    /// </summary>
    public void OnSendSuccess(JsonNode node)
    {
        var responseJsonString = MiniJSON.Json.Serialize(node.obj);
        RecognizeResult obj = JsonUtility.FromJson<RecognizeResult>(responseJsonString);
        if (obj.code == 0)
        {
            foreach (Candidates candidates in obj.candidates)
            {
                if (!string.IsNullOrEmpty(candidates.text))
                {
                    SetCandidateTextToText(candidates.text);
                    return;
                }
            }

        }
        else
        {
            OnSendFailure(responseJsonString);
        }
    }

    /// <summary>
    /// Chooses the dialog text. 401 gives the expired-login dialog, whose OK runs
    /// AuthFaliedProcess. -111 and -1111 give the network message. Everything else, including -11
    /// and non-200 server replies, gives the recognition error for the current mode, with the
    /// Japanese text as the fallback.
    /// </summary>
    public void OnSendFailure(string resText)
    {
        if (statusCode == 401)
        {
            ca.initialize(ERROR_TEXT["auth"] ?? "", "OK", AuthFaliedProcess);
        }
        else if (statusCode == -111 || statusCode == -1111)
        {
            ca.initialize(ERROR_TEXT["network"] ?? "", "OK");
        }
        else if (mode == JAPANESE_PATH)
        {
            ca.initialize(SentenceController.sentence.JapaneseRecognizeErrorText, "OK");
        }
        else if (mode == ENGLISH_PATH)
        {
            ca.initialize(SentenceController.sentence.EnglishRecognizeErrorText, "OK");
        }
        else if (mode == "math_formula")
        {
            ca.initialize(SentenceController.sentence.MathRecognizeErrorText, "OK");
        }
        else
        {
            ca.initialize(SentenceController.sentence.JapaneseRecognizeErrorText, "OK");
        }
    }
    /// <summary>
    /// Deletes the stored token and loads the login scene, so the user has to sign in again.
    /// </summary>
    public void AuthFaliedProcess()
    {
        var accessToken = new AccessToken();
        accessToken.delete();
        SceneManager.LoadScene("LoginScene2");
    }

    /// <summary>
    /// Japanese sets all filters with multi-line, horizontal, best-path decoding. English sets only
    /// the filter and decoding modes. Math sets all filters, the "all" category and the
    /// "high_school" dictionary. Any other mode sends the default field values of RecognizeData.
    /// </summary>
    public RecognizeData GetRecognizeDataInfo()
    {
        RecognizeData recognizeData = new RecognizeData();
        if (mode == JAPANESE_PATH)
        {
            recognizeData.is_set_all_filters = true;
            recognizeData.doc_type = "multi_lines";
            recognizeData.decoding_mode = "best_path";
            recognizeData.direction_mode = "horizontal";
            recognizeData.preset_type = "default";
            recognizeData.filter_mode = "all";
        }
        else if (mode == ENGLISH_PATH)
        {
            recognizeData.filter_mode = "all";
            recognizeData.decoding_mode = "best_path";
        }
        else if (mode == "math_formula")
        {
            recognizeData.is_set_all_filters = true;
            recognizeData.recognize_category = "all";
            recognizeData.dic_type = "high_school";
            recognizeData.filter_mode = "all";
        }
        return recognizeData;
    }

    ///<summary>
    /// 文字認識候補を「記述解答欄」にセットをする。
    ///</summary>

    private void SetCandidateTextToInputField()
    {
        // Writes the edited result back to the selected field. Math word text goes through
        // RemoveSpaceAboutCaretOrUnderbar and then loses all spaces; math essay text loses all
        // spaces. Plain text is copied as is. Setting TMP_InputField.text raises onValueChanged,
        // so the field's own edit handler runs.
        string candidateText = null;
        if (currentSelectInputField.tag == WORD_OBJECT_TAG) //WORD_OBJECT_TAG
        {
            if (mode == "math_formula")
            {
                candidateText = afterRecognizeWordTexDraw.text.ToString();
                if (candidateText != null)
                {
                    currentSelectInputField.GetComponentInChildren<TEXDraw>().text = stringConverter.RemoveSpaceAboutCaretOrUnderbar(candidateText).Replace(" ", "");
                }
            }
            else
            {
                candidateText = afterRecognizeWordInputField.text.ToString();
                if (candidateText != null)
                {
                    currentSelectInputField.GetComponent<TMP_InputField>().text = candidateText;
                }
            }
        }
        else if (currentSelectInputField.tag == ESSAY_OBJECT_TAG) //ESSAY_OBJECT_TAG
        {
            if (mode == "math_formula")
            {
                candidateText = afterRecognizeTexDraw.text.ToString();
                if (candidateText != null)
                {
                    currentSelectInputField.transform.Find("Scroll View/Viewport/Content/TexDraw").GetComponent<TEXDraw>().text = candidateText.Replace(" ", "");
                }
            }
            else
            {
                candidateText = afterRecognizeInputField.text;
                if (candidateText != null)
                {
                    currentSelectInputField.GetComponent<TMP_InputField>().text = candidateText;
                }
            }
        }
    }

    /// <summary>
    /// Clears both the word and the essay widgets of the current kind (TEXDraw or input field), so
    /// whichever was used starts empty next time.
    /// </summary>
    private void RemoveAfterRecognizeText()
    {
        if (mode == "math_formula")
        {
            afterRecognizeTexDraw.text = "";
            afterRecognizeWordTexDraw.text = "";
        }
        else
        {
            afterRecognizeInputField.text = "";
            afterRecognizeWordInputField.text = "";
        }
    }
    /// <summary>
    /// Strokes are cleared first so the next handwriting starts on an empty board. Math results are
    /// appended with a single space between parts; text results are inserted at caretPos.
    /// </summary>
    private void SetCandidateTextToText(string candidateText)
    {
        AllDestroyLine();
        if (currentSelectInputField.tag == WORD_OBJECT_TAG)
        {
            if (mode == "math_formula")
            {
                if (afterRecognizeWordTexDraw.text.Length == 0)
                {
                    afterRecognizeWordTexDraw.text = stringConverter.RemoveSpaceAboutCaretOrUnderbar(candidateText);
                }
                else
                {
                    afterRecognizeWordTexDraw.text = afterRecognizeWordTexDraw.text + " " + stringConverter.RemoveSpaceAboutCaretOrUnderbar(candidateText);
                }
            }
            else //mode != "math_formula"
            {
                string tmpString = afterRecognizeWordInputField.text;
                // Inserts only what still fits under the 30-character cap. With 27 characters
                // present and "abcde" recognized, len is 3 and "abc" is inserted; with 30 or more
                // characters present, len is 0.
                int len = Math.Max(0, Math.Min(candidateText.Length, WORD_RECOGNITION_LIMIT - tmpString.Length));
                candidateText = candidateText.Substring(0, len);
                // If caretPos is past the end of the text, the candidate is appended instead of
                // inserted.
                if (tmpString.Length >= caretPos)
                {
                    afterRecognizeWordInputField.text = tmpString.Substring(0, caretPos) + candidateText.Replace("\n", "") + tmpString.Substring(caretPos);
                }
                else
                {
                    afterRecognizeWordInputField.text = tmpString + candidateText.Replace("\n", "");
                }
                // The caret moves past the inserted text, so consecutive recognitions continue
                // left to right.
                caretPos = caretPos + candidateText.Length;
                ShowCaret(afterRecognizeWordInputField);
            }
        }
        else if (currentSelectInputField.tag == ESSAY_OBJECT_TAG)
        {
            if (mode =="math_formula")
            {
                if (afterRecognizeTexDraw.text.Length == 0)
                {
                    afterRecognizeTexDraw.text = stringConverter.RemoveSpaceAboutCaretOrUnderbar(candidateText);
                }
                else
                {
                    afterRecognizeTexDraw.text = afterRecognizeTexDraw.text + " " + stringConverter.RemoveSpaceAboutCaretOrUnderbar(candidateText);
                }
                // The view scrolls to the bottom after layout so the newly appended formula is
                // visible.
                StartCoroutine(SetScrollBottom());
            }
            else
            {
                string tmpString = afterRecognizeInputField.text; // カーソル位置に認識した文字を挿入する
                if (tmpString.Length >= caretPos)
                {
                    afterRecognizeInputField.text = tmpString.Substring(0, caretPos) + candidateText.Replace("\n", "") + tmpString.Substring(caretPos);
                }
                else
                {
                    afterRecognizeInputField.text = tmpString + candidateText.Replace("\n", "");
                }
                caretPos = caretPos + candidateText.Length;
                ShowCaret(afterRecognizeInputField);
            }
        }
    }
    
    /// <summary>
    /// Waits until the end of the frame so the content has its new height, then sets 0, which is
    /// the bottom of a vertical ScrollRect.
    /// </summary>
    IEnumerator SetScrollBottom()
    {
        yield return new WaitForEndOfFrame();
        afterRecognizeTextScrollView.verticalNormalizedPosition = 0.0f;
    }

    // デバック専用
    /// <summary>
    /// 文字認識の送信内容をファイルで保存するメソッド。
    /// </summary>
    /// <param name="filename">ファイル名</param>

    [Conditional("UNITY_EDITOR")]
    private void UnityEditorSendDataSave(string filename)
    {
        // The Conditional attribute means calls to this method are compiled only when UNITY_EDITOR
        // is defined. The last request body is written under the project's Resources/Json folder
        // only if that file does not exist yet, and localSaveJson is cleared either way.
        string filePath = Application.dataPath + "/Jaltalia/Resources/Json/" + filename + ".json";
        if (!File.Exists(filePath))
        {
            File.WriteAllText(filePath, localSaveJson);
        }


        localSaveJson = "";
    }

    // 入力欄が変わるたびにconvertUrlを切り替えます
    public void ChangeConvertUrl(string control)
    {
        // "math_formula" maps to the "math" segment. Any other value leaves the previous URL
        // unchanged.
        if (control == JAPANESE_PATH)
        {
            MOJI_CONVERT_URL = Setting.MOJI_CONVERT_BASE_URL + "japanese";
        }
        else if (control == ENGLISH_PATH)
        {
            MOJI_CONVERT_URL = Setting.MOJI_CONVERT_BASE_URL + "english";
        }
        else if (control == "math_formula")
        {
            MOJI_CONVERT_URL = Setting.MOJI_CONVERT_BASE_URL + "math";
        }
    }
    /// <summary>
    /// Only the Japanese request uses doc_type, so other modes leave the whiteboard data alone.
    /// </summary>
    private void SetJaDocTypeInfo(string docType)
    {
        if (mode == JAPANESE_PATH)
        {
            textDraw.data.doc_type = docType;
        }
    }

    public void SetMode(string control)
    {
        mode = control;
    }
    /// <summary>
    /// 【重要】文字認識に入力されたものを削除する処理
    /// </summary>
    /// <param name="control"></param>

    public void RemoveText(string control)
    {
        // "all" empties the current edit widget; in math mode it also clears the ten-key canvas if
        // one exists. "one" deletes the character before the caret. For example, "abc" with caret
        // 2 becomes "ac" with caret 1. With the caret at 0 nothing is deleted, but the strokes are
        // still cleared. Math mode ignores "one".
        if (currentSelectInputField != null)
        {
            if (currentSelectInputField.tag == WORD_OBJECT_TAG) //WORD_OBJECT_TAG
            {
                if (control == "all")
                {
                    if (mode == "math_formula")
                    {
                        afterRecognizeWordTexDraw.text = "";
                        tenKeyCanvas?.GetComponent<TenKeyCanvas>()?.Clear();
                    }
                    else
                    {
                        afterRecognizeWordInputField.text = "";
                    }
                }
                else if (control == "one" && mode != "math_formula")
                {
                    if (afterRecognizeWordInputField.text.Length > 0)
                    {
                        var text = afterRecognizeWordInputField.text;
                        if (text.Length != 0 && caretPos != 0 && text.Length >= caretPos)
                        {
                            afterRecognizeWordInputField.text = text.Remove(caretPos - 1, 1);
                            caretPos = caretPos - 1;
                        }
                        AllDestroyLine();
                        ShowCaret(afterRecognizeWordInputField);
                    }
                }
            }
            else if (currentSelectInputField.tag == ESSAY_OBJECT_TAG) //ESSAY_OBJECT_TAG
            {
                if (control == "all")
                {
                    if (mode == "math_formula")
                    {
                        afterRecognizeTexDraw.text = "";
                        tenKeyCanvas?.GetComponent<TenKeyCanvas>()?.Clear();
                    }
                    else
                    {
                        afterRecognizeInputField.text = "";
                    }

                }
                else if (control == "one" && mode != "math_formula")
                {
                    if (afterRecognizeInputField.text.Length > 0)
                    {
                        var text = afterRecognizeInputField.text;
                        if (text.Length != 0 && caretPos != 0 && text.Length >= caretPos)
                        {
                            afterRecognizeInputField.text = text.Remove(caretPos - 1, 1);
                            caretPos = caretPos - 1;
                        }
                        AllDestroyLine();
                        ShowCaret(afterRecognizeInputField);
                    }

                }
            }
        }
    }

    /// <summary>
    /// Focuses the field and then places the caret at caretPos, so typing or the next insert
    /// continues there.
    /// </summary>
    void ShowCaret(TMP_InputField tmpInputField)
    {
        tmpInputField.ActivateInputField();
        tmpInputField.caretPosition = caretPos;
    }

    /// <summary>
    /// Under Setting.IsDrametia the recognize button reads "OK" and the reflect button uses the
    /// kana label.
    /// </summary>
    private void CustomRecogAndWriteText()
    {
        if (Setting.IsDrametia())
        {
            textRecognizeButton.transform.Find("Text (TMP)").GetComponent<TMP_Text>().text = "OK";
            reflectAnswerFieldButton.transform.Find("Text").GetComponent<Text>().text = "けってい";
        }
    }
    /// <summary>
    /// Under Setting.IsDrametia the keyboard/handwriting menu gets fixed sizes and positions and
    /// kana labels. It reads switchButton, so both entries must hold buttons before it runs.
    /// </summary>
    private void CustomRecogMenuPanel()
    {
        if (Setting.IsDrametia())
        {
            RectTransform recogMenuPanelRT = recogMenuPanel.GetComponent<RectTransform>();
            recogMenuPanelRT.sizeDelta = new Vector2(294f, 69.85493f);
            recogMenuPanelRT.anchoredPosition = new Vector2(504, -35);
            RectTransform kbSwitchButtonRT = switchButton["keyboard"].GetComponent<RectTransform>();
            kbSwitchButtonRT.sizeDelta = new Vector2(144.2f, 49.85493f);
            kbSwitchButtonRT.anchoredPosition = new Vector2(-74, 0);
            switchButton["keyboard"].transform.Find("Text (TMP)").GetComponent<TMP_Text>().text = "キーボード";
            RectTransform hwSwitchButtonRT = switchButton["handwriting"].GetComponent<RectTransform>();
            hwSwitchButtonRT.sizeDelta = new Vector2(144.2f, 49.85493f);
            hwSwitchButtonRT.anchoredPosition = new Vector2(74, 0);
            switchButton["handwriting"].transform.Find("Text (TMP)").GetComponent<TMP_Text>().text = "てがき";
            RectTransform r = switchButton["handwriting"].transform.Find("ActiveIcon").GetComponent<RectTransform>();
            r.anchoredPosition = new Vector2(25, 0);
            RectTransform r2 = switchButton["handwriting"].transform.Find("NoActiveIcon").GetComponent<RectTransform>();
            r2.anchoredPosition = new Vector2(25, 0);
        }
    }

    /// <summary>
    /// 文字認識で認識させると、削除ボタンを使用可能にする
    /// </summary>
    private void ChangeremoveTextButtonStatus()
    {
        // The delete-one and delete-all buttons are enabled only while the edit area holds text.
        // Their image and outline colors follow the same state.
        if (CountAfterRecognizeText() == 0)
        {
            removeAllTextButton.interactable = false;
            removeOneTextButton.interactable = false;
            removeTextButtonImage["one"].color = removeOneTextButtonColors["no_active"];
            removeTextButtonImage["all"].color = removeAllTextButtonColors["no_active"];
            removeTextButtonShape["one"].settings.outlineColor = removeOneTextButtonColors["no_active"];
            removeTextButtonShape["all"].settings.outlineColor = removeAllTextButtonColors["no_active"];
        }
        else
        {
            removeAllTextButton.interactable = true;
            removeOneTextButton.interactable = true;
            removeTextButtonImage["one"].color = removeOneTextButtonColors["active"];
            removeTextButtonImage["all"].color = removeAllTextButtonColors["active"];
            removeTextButtonShape["one"].settings.outlineColor = removeOneTextButtonColors["active"];
            removeTextButtonShape["all"].settings.outlineColor = removeAllTextButtonColors["active"];
        }
    }

    /// <summary>
    /// Returns the length of whichever edit widget matches the selected field's tag and the current
    /// mode. A field with neither tag counts as 0.
    /// </summary>
    private int CountAfterRecognizeText()
    {
        string text = "";
        if (currentSelectInputField.tag == WORD_OBJECT_TAG)
        {
            if (mode == "math_formula")
            {
                text = afterRecognizeWordTexDraw.text;
            }
            else
            {
                text = afterRecognizeWordInputField.text;
            }
        }
        else if (currentSelectInputField.tag == ESSAY_OBJECT_TAG)
        {
            if (mode == "math_formula")
            {
                text = afterRecognizeTexDraw.text;
            }
            else
            {
                text = afterRecognizeInputField.text;
            }
        }
        return text.Length;
    }

    /// <summary>
    /// The undo and clear buttons are enabled only while the whiteboard has strokes; their outlines
    /// use the matching active/inactive color.
    /// </summary>
    private void ChangeRecognizeButtonStatus()
    {
        if (textDraw.data.strokes.Count() == 0)
        {
            recognizeDestroyButton.interactable = false;
            recognizeReturnButton.interactable = false;
            recognizeButtonShape["destroy"].settings.outlineColor = recognizeButtonColors["no_active"];
            recognizeButtonShape["return"].settings.outlineColor = recognizeButtonColors["no_active"];

        }
        else
        {
            recognizeDestroyButton.interactable = true;
            recognizeReturnButton.interactable = true;
            recognizeButtonShape["destroy"].settings.outlineColor = recognizeButtonColors["active"];
            recognizeButtonShape["return"].settings.outlineColor = recognizeButtonColors["active"];
        }
    }

    /// <summary>
    /// テンキーを開く為の記述
    /// </summary>
    public void TenKeyEventAddListener(GameObject gameObject, TEXDraw targetTexDraw)
    {
        // The ten-key canvas is created on first use and shared by all fields. Each call adds
        // another PointerClick entry to the given field.
        if (tenKeyCanvas == null) tenKeyCanvas = controller.CreateGameObject(null, "TenKeyCanvas", true).GetComponent<Canvas>();
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener((data) => { OnclickTenKeyCanvas(gameObject, targetTexDraw); });
        gameObject.GetComponent<EventTrigger>().triggers.Add(entry);
    }
    /// <summary>
    /// Handles clicks on FractionDecimal math fields. It opens the ten-key canvas only in keyboard
    /// mode; in handwriting mode OnclickRecognizeInputfield handles the field. The opposite tests
    /// in the two handlers keep any click from opening both canvases.
    /// </summary>
    public void OnclickTenKeyCanvas(GameObject gameObject, TEXDraw targetTexDraw)
    {
        if (controller.JudgeSkipEvent())
        {
            return;
        }
        bool isTenKeyCanvas = false;
        GameObject textArea = gameObject.GetComponent<TMP_InputField>().transform.Find("Text Area").gameObject; //InputField（TMP）＞テキストエリア
        // テンキーキャンバスのいずれかへ抽出チェックします。
        ObjectInfo info = gameObject.GetComponent<ObjectInfo>();
        if (info != null && info.mode != "" && info.mode == "math_formula" && textArea.tag == "FractionDecimal")
        {
            isTenKeyCanvas = true;
        }
        if (isTextRecognizeMode == false && isTenKeyCanvas == true)
        {
            TenKeyCanvas c = tenKeyCanvas.GetComponent<TenKeyCanvas>();
            tenKeyCanvas.gameObject.SetActive(true);
            c.target = targetTexDraw;
            // The kanji flag is refreshed before SetEnabled reads it, so a change to the design
            // setting takes effect on the next opening.
            ChangeTenKeyKanjiEnable();
            c.SetEnabled(true, isTenKeyKanjiEnable, true, true);
            SetTenKeyCanvasPosition();
        }
    }

    /// <summary>
    /// Anchors the ten-key panel to the top-left corner and places it at (1550, -810) from that
    /// corner.
    /// </summary>
    public void SetTenKeyCanvasPosition()
    {
        tenKeyPanelRect = tenKeyCanvas.transform.Find("TenKeyPanel").gameObject.GetComponent<RectTransform>();
        tenKeyPanelRect.anchorMax = new Vector2(0, 1);
        tenKeyPanelRect.anchorMin = new Vector2(0, 1);
        tenKeyPanelRect.anchoredPosition = new Vector2(1550, -810);
    }

    /// <summary>
    /// The first two DEVELOPMENT_DSIGHN values enable the flag and the next two disable it. Any
    /// other value keeps the previous setting, which starts as false.
    /// </summary>
    public void ChangeTenKeyKanjiEnable()
    {
        if (Setting.DEVELOPMENT_DSIGHN == "MITABEX_ORIGINAL" || Setting.DEVELOPMENT_DSIGHN == "MITABEX_MAP_MASTER")
        {
            isTenKeyKanjiEnable = true;
        }
        else if (Setting.DEVELOPMENT_DSIGHN == "QUADEVO_LOWER" || Setting.DEVELOPMENT_DSIGHN == "QUADEVO_UPPER")
        {
            isTenKeyKanjiEnable = false;
        }
    }
    /// <summary>
    /// True if the text is an integer, a decimal or a LaTeX fraction. CreateWordPrefab removes
    /// spaces before calling it, so "\frac {1}{2}" still matches.
    /// </summary>
    private bool JudgeLatexPattern(string textComponent)
    {
        if (Regex.IsMatch(textComponent, patternDecimal) || Regex.IsMatch(textComponent, patternFraction) || Regex.IsMatch(textComponent, patternInteger))
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// Moves the view one step toward the bottom; 1 is the top. For example, 0.55 becomes 0.45.
    /// </summary>
    public void MoveScroll()
    {
        if (0f <= scrollRect.verticalNormalizedPosition)
        {
            scrollRect.verticalNormalizedPosition -= PUSH_DOWN_ARROW_SCROLL_VALUE;
        }
    }

    /// <summary>
    /// The arrow is hidden whenever the scrollbar is hidden, which means the content fits the view.
    /// Otherwise it shows until the position drops below SCROLL_LIMIT, near the bottom.
    /// </summary>
    private void MonitorScrollRect(float value)
    {
        if (scrollbarObj.activeSelf)
        {
            if (SCROLL_LIMIT <= value)
            {
                if (downArrow.activeSelf == false)
                {
                    downArrow.SetActive(true);
                }
            }
            else if (downArrow.activeSelf == true)
            {
                downArrow.SetActive(false);
            }
        }
        else
        {
            downArrow.SetActive(false);
        }
    }

    /// <summary>
    /// Resets the selection indexes and builds the answer area each time the panel is enabled.
    /// manager.CurrentQuestionIndex is 1-based, and AnswerTypeList and JudgementResultList are
    /// indexed by it minus 1.
    /// </summary>
    private void OnEnable()
    {
        manager.CurrentSelectWordInputField = -1;
        manager.CurrentSelectEssayInputField = -1;
        holdCurrentSelectWordInputField = -1;
        holdCurrentSelectEssayInputField = -1;
        // Converts the 1-based question number to the 0-based index used by AnswerTypeList.
        int currentQuestionIndex = manager.CurrentQuestionIndex - 1;
        string qType = manager.QuestionType;
        if (QuestionTypes.Contains(qType))
        {
            SetAppliAnswerDisplay(currentQuestionIndex, qType);
            SetSelfGradeButtonDisplay(currentQuestionIndex);
        }

        // Automatic focus on the first empty field is skipped on the mobile WebGL platform.
        if (!Setting.WEBGL_MOBILE_PLATFORM)
        {
            FocusBlankInputField();
        }
    }

    /// <summary>
    /// Polling runs every frame for supported types. Click tracking pauses in handwriting or math
    /// mode, self-grade buttons are refreshed, choice limits and colors follow manager's
    /// selections, and Tab navigation and the scroll arrow are updated.
    /// </summary>
    private void Update()
    {
        string qType = manager.QuestionType;
        int currentQuestionIndex = manager.CurrentQuestionIndex - 1;
        if (QuestionTypes.Contains(qType))
        {
            if (isTextRecognizeMode == false && mode != "math_formula")
            {
                DisplayClickProcess(qType);
            }
            // Computed once per frame and shared by every essay sub-question of the question.
            bool isForcedIncorrect = IsForcedIncorrect(currentQuestionIndex);
            if (manager.AnswerTypeList.ContainsKey(currentQuestionIndex))
            {
                foreach (KeyValuePair<int, string> x in manager.AnswerTypeList[currentQuestionIndex])
                {
                    int smallQIdx = x.Key;
                    string atype = x.Value;
                    // The self-grade refresh runs when answers are judged and again in preview. If
                    // both flags are set it simply runs twice with the same result.
                    if (manager.JudgeStatus && atype == "C")
                    {
                        ChangeSelfGradeButtonStatus(smallQIdx, atype, isForcedIncorrect);
                    }
                    if (manager.PreviewAnswerDisplayFlag && atype == "C")
                    {
                        ChangeSelfGradeButtonStatus(smallQIdx, atype, isForcedIncorrect);
                    }
                    if (atype == "B")
                    {
                        SelectButtonPushLimitControl(smallQIdx);
                    }
                    // Choice colors are only repainted before judging; once judged,
                    // SetSelectModelAnswer has fixed the graded colors.
                    if (atype == "B" && manager.JudgeStatus == false)
                    {
                        for (int i = 0; i < manager.SelectedAnswerLength[smallQIdx]; i++)
                        {
                            ChangeSelectButtonsColor(smallQIdx, i);
                        }
                    }
                }
            }
            if (!Setting.WEBGL_MOBILE_PLATFORM)
            {
                InputFieldScrollOptimizeProcess();
            }
        }
        if (QuestionTypes.Contains(qType))
        {
            MonitorScrollRect(scrollRect.verticalNormalizedPosition);
        }
    }

    private void LateUpdate()
    {
    }

    /// <summary>
    /// 選択したInputFieldをcurrentSelectObjectに更新する処理
    /// </summary>
    /// <param name="type"></param>
    private void DisplayClickProcess(string type)
    {
        // Uses a 2D raycast from the mouse, so only objects with a Collider2D can become the
        // selected field. Clicks that hit nothing leave the selection unchanged.
        if (QuestionTypes.Contains(type) && Input.GetMouseButtonDown(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction);

            // 記述欄かつ文字入力が開始される処理
            if (hit)
            {
                GameObject tmpObject = hit.transform.gameObject;
                if (tmpObject.tag == WORD_OBJECT_TAG || tmpObject.tag == ESSAY_OBJECT_TAG)
                {
                    currentSelectInputField = hit.transform.gameObject;
                }
                else
                {
                    // Clicks on the recognition canvas keep the current field, so write-back still
                    // targets it; any other hit clears the selection.
                    if (tmpObject.tag != TEXT_REXOGNIZE_OBJECT_TAG)
                    {
                        currentSelectInputField = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// 回答欄の表示メソッドです。(answer_field_setting)
    /// 回答メニューの表示と回答入力欄の作成を行います。
    /// </summary>
    /// <param name="currentQuestionIndex">回答対象の大問番号</param>
    /// <param name="qType">問題タイプ</param>
    private void SetAppliAnswerDisplay(int currentQuestionIndex, string qType)
    {
        // Builds all answer objects for the question in layout order: optional question text, the
        // margin, then each sub-question in AnswerTypeList order. Once judged, model answers are
        // added and input is disabled. The Init* calls must come first, because the create methods
        // Add to the fresh dictionaries.
        if (manager.JudgeStatus == true)
        {
            SetMessageAndDescAndReview(qType);
        }
        // A new Tab list is started on each build, so Tab order follows the objects created now.
        tabMoveInputFieldList = new List<GameObject>();
        InitSelectObjectValue();
        InitWordObjectValue();
        InitEssayObjectValue();
        CreateQuestionWritingField(qType);
        SetMarginSizeDelta();
        if (manager.AnswerTypeList.ContainsKey(currentQuestionIndex))
        {
            foreach (KeyValuePair<int, string> typeList in manager.AnswerTypeList[currentQuestionIndex]) //jp_to_en_answer_foa
            {
                int smallQIdx = typeList.Key;
                string ansType = typeList.Value;
                if (ansType == "A")    // 文章作成(文字入力欄)       Word_answer_foa
                {
                    CreateBranchQuestionNamePrefab(smallQIdx);
                    SetWordAnswerArea(smallQIdx);
                    if (manager.JudgeStatus == true)
                    {
                        SetWordModelAnswer(smallQIdx);
                        // When judged, the word fields are made read-only and their TMP_InputField
                        // components disabled, so they can no longer be edited.
                        foreach (GameObject gameObject in wordAnswerFields[smallQIdx])
                        {
                            gameObject.GetComponent<TMP_InputField>().enabled = false;
                        }
                    }
                }
                else if (ansType == "B")   // 選択肢
                {
                    // The count dictionary is filled before the buttons are built, because
                    // SelectButtonPushLimitControl right after reads both.
                    CreateBranchQuestionNamePrefab(smallQIdx);
                    SetCurrentUserSelectAnswerDict(smallQIdx);
                    SetSelectAnswerArea(smallQIdx);
                    SelectButtonPushLimitControl(smallQIdx);
                    if (manager.JudgeStatus == true)
                    {
                        SetSelectModelAnswer(smallQIdx);
                    }
                }
                else if (ansType == "C")   // 記述(文章入力)　Essay_answer_foa
                {
                    // Essay sub-questions get their name label inside CreateEssayPrefab, once
                    // before each answer, not here.
                    SetEssayAnswerArea(smallQIdx);
                    if (manager.JudgeStatus == true)
                    {
                        SetEssayModelAnswer(smallQIdx);
                        foreach (GameObject gameObject in essayAnswerFields[smallQIdx])
                        {
                            gameObject.GetComponent<TMP_InputField>().enabled = false;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// 回答解説とメッセージ、回答検討メソッドです。
    /// </summary>
    /// <param name="qType">問題タイプ</param>
    private void SetMessageAndDescAndReview(string qType)
    {
        // Both branches set isDisplayed to true, so the review, message and description setup
        // below always runs.
        int currentQuestionIndex = manager.CurrentQuestionIndex - 1;
        bool isDisplayed = true;
        if (manager.PreviewAnswerDisplayFlag)
        {
            isDisplayed = true;
        }
        else
        {
            isDisplayed = true;
        }
        if (isDisplayed == true)
        {
            SetAppliAnswerMessageAndDescAndReview(currentQuestionIndex, qType);
        }
    }
    /// <summary>
    /// SetAppliAnswerMessageAndDescAndReviewメソッドです。(apply_answer_review_message_desc_config)
    /// 解答検討・メッセージ・解説ボタンを設定するものです。
    /// </summary>
    /// <param name="currentQuestionIndex">設問番号</param>
    /// <param name="qType"></param>
    private void SetAppliAnswerMessageAndDescAndReview(int currentQuestionIndex, string qType)
    {

        // Shows the review, message and description buttons for a judged question. The review
        // button is hidden under Setting.IsDrametia. Its check mark mirrors
        // manager.ReviewFlagValues, which is 0-based.
        descAndMessageButton.SetActive(true);
        if (Setting.IsDrametia())
        {
            reviewButton.SetActive(false);
        }
        else
        {
            reviewButton.SetActive(true);
        }
        reviewButton.transform.Find("Text").GetComponent<Text>().text = SentenceController.sentence.DescAndReviewText("review");

        bool reviewFlagValue = manager.ReviewFlagValues[currentQuestionIndex];
        reviewButton.transform.Find("Check").gameObject.SetActive(reviewFlagValue);

        if (!Setting.IsDrametia())
        {
            // The message button is hidden for EC/DC/GC/FC and for one specific WorkBookId.
            // Otherwise it shows only when the PlayerPrefs key equals 1; an unset key reads as 0,
            // so it stays hidden.
            if (qType == "EC" || qType == "DC" || qType == "GC" || qType == "FC" || manager.WorkBookId == "f4d7bd3c-6826-4872-8393-8fc41b85f855")
            {
                messageButton.GetComponent<Button>().enabled = false;
                messageButton.SetActive(false);
            }
            else
            {
                messageButton.GetComponent<Button>().enabled = true;
                if (PlayerPrefs.GetInt("message-button-display") == 1)
                {
                    messageButton.SetActive(true);
                }
                else
                {
                    messageButton.SetActive(false);
                }
            }
        }
        else
        {
            messageButton.SetActive(false);
        }

        // 解説ボタンの表示
        descriptionButton.SetActive(true);
        descriptionButton.transform.Find("Text").GetComponent<Text>().text = SentenceController.sentence.DescAndReviewText("description");

        // 解説が無いときボタンを無効にします。
        Button descriptionImageButton = descriptionButton.GetComponent<Button>();
        GameObject noActivePanelImage = descriptionButton.transform.Find("NoActivePanel").gameObject;
        // The description button is disabled, with its NoActivePanel overlay shown, only when the
        // question has neither explanation text nor an explanation image id.
        if (string.IsNullOrEmpty(manager.ExplanationList[manager.CurrentQuestionIndex - 1].text) && string.IsNullOrEmpty(manager.ExplanationImageIds[manager.CurrentQuestionIndex - 1]))
        {
            descriptionImageButton.interactable = false;
            noActivePanelImage.SetActive(true);
        }
        else
        {
            descriptionImageButton.interactable = true;
            noActivePanelImage.SetActive(false);
        }
    }

    /// <summary>
    /// Colors a field's background as empty or filled. Math fields count the TEXDraw text and
    /// others count the input text, so a field holding only spaces still counts as filled. A null
    /// shape changes nothing.
    /// </summary>
    public void CharacterJudge(Shapes2D.Shape shape, GameObject inputObj)
    {
        int chacterCount = 0;
        var info = inputObj.gameObject.GetComponent<ObjectInfo>();
        if (inputObj.tag == WORD_OBJECT_TAG)
        {
            if (info.mode == "math_formula")
            {
                chacterCount = inputObj.GetComponentInChildren<TEXDraw>().text.Length;
            }
            else
            {
                chacterCount = inputObj.GetComponent<TMP_InputField>().text.Length;
            }
        }
        else if (inputObj.tag == ESSAY_OBJECT_TAG)
        {
            if (info.mode == "math_formula")
            {
                chacterCount = inputObj.gameObject.transform.Find("Scroll View/Viewport/Content/TexDraw").GetComponent<TEXDraw>().text.Length;
            }
            else
            {
                chacterCount = inputObj.GetComponent<TMP_InputField>().text.Length;
            }
        }
        if (shape != null && chacterCount == 0)
        {
            shape.settings.outlineColor = noInputBorderColor;
            shape.settings.fillColor = noInputColor;
        }
        else if (shape != null && chacterCount > 0)
        {
            shape.settings.outlineColor = inputBorderColor;
            shape.settings.fillColor = inputColor;
        }
    }

    /// <summary>
    /// WordAnswerFieldの入力Fieldを触れるかを変更する
    /// </summary>
    /// <param name="isActive">各回答欄の入力可能かを判断する変数</param>
    private void SetWordInteractableValue(bool isActive)
    {
        // Math word fields are always non-interactable, because their value lives in the TEXDraw
        // and is entered through the canvases. Other fields follow isActive. The interactable flag
        // is written only when it changes.
        foreach (KeyValuePair<int, GameObject[]> kv in wordAnswerFields)
        {
            GameObject[] values = kv.Value;
            foreach (GameObject value in values)
            {
                TMP_InputField tmpInputField = value.GetComponent<TMP_InputField>();
                if (value.GetComponent<ObjectInfo>().mode == "math_formula")
                {
                    if (tmpInputField.interactable != false)
                    {
                        tmpInputField.interactable = false;
                    }
                }
                else
                {
                    if (tmpInputField.interactable != isActive)
                    {
                        tmpInputField.interactable = isActive;
                    }
                }
            }
        }
    }

    private void SetEssayInteractableValue(bool isActive)
    {
        // Only text essay fields are switched. Math essay fields, which use a TEXDraw prefab, are
        // skipped.
        foreach (KeyValuePair<int, GameObject[]> kv in essayAnswerFields)
        {
            GameObject[] values = kv.Value;
            foreach (GameObject value in values)
            {
                if (value.GetComponent<ObjectInfo>().mode != "math_formula")
                {
                    TMP_InputField tmpInputField = value.GetComponent<TMP_InputField>();
                    if (tmpInputField.interactable != isActive)
                    {
                        tmpInputField.interactable = isActive;
                    }
                }
            }
        }
    }

    /// <summary>
    /// 大問名があるならプレハブを生成する
    /// </summary>
    private void CreateBranchQuestionNamePrefab(int smallQIdx)
    {
        string qType = manager.QuestionType;
        // Adds a name label and a title margin only when the sub-question has a name. The margin
        // is 14 high for A/B/AB/AC/BC, 25 for C/EC/FC/GC/DC, and keeps the prefab size for any
        // other type.
        if (manager.BranchQuestionName[smallQIdx].Length > 0 && !string.IsNullOrEmpty(manager.BranchQuestionName[smallQIdx]))
        {
            GameObject gameObject = controller.CreateGameObject(content.transform, branchQuestionNamePrefabName, false);
            gameObject.transform.Find("Text").GetComponent<TMP_Text>().text = manager.BranchQuestionName[smallQIdx];
            GameObject coloneMargin = null;
            coloneMargin = controller.CreateGameObject(content.transform, marginPrefabName["title"], false);
            if (qType == "A" || qType == "B" || qType == "AB" || qType == "AC" || qType == "BC")
            {
                coloneMargin.GetComponent<RectTransform>().sizeDelta = new Vector2(645, 14);
            }
            else if (qType == "C" || qType == "EC" || qType == "FC"|| qType == "GC" || qType == "DC")
            {
                coloneMargin.GetComponent<RectTransform>().sizeDelta = new Vector2(645, 25);
            }
        }
    }
    /// <summary>
    /// マージンの大きさを決める処理。
    /// </summary>
    private void SetMarginSizeDelta()
    {
        // The top margin shrinks from 46 to 20 when a question text block is shown above the
        // answers.
        if (manager.HasQuestionWritingField)
        {
            margin.sizeDelta = new Vector2(645, 20);
        }
        else
        {
            margin.sizeDelta = new Vector2(645, 46);
        }
    }
    /// <summary>
    /// 設問欄を生成するメソッド。
    /// </summary>
    /// <param name="qType"></param>
    private void CreateQuestionWritingField(string qType)
    {
        // A・B・C・AB・AC・BCのときのみ設問欄を表示する
        if (qType == "A" || qType == "B" || qType == "C" || qType == "AB" || qType == "AC" || qType == "BC")
        {
            // 設問欄が存在するなら
            if (manager.HasQuestionWritingField)
            {
                // The question title is wrapped in <b> tags so TMP renders it bold. A writing
                // margin follows to separate it from the answers.
                GameObject gameObject = controller.CreateGameObject(content.transform, questionWritingFieldPrefabName, false);
                gameObject.transform.Find("Container/QuestionField/Tittle").GetComponent<TMP_Text>().text = "<b>" + manager.QuestionWritingTitleAndText.title + "</b>";
                gameObject.transform.Find("Container/QuestionField/Text").GetComponent<TMP_Text>().text = manager.QuestionWritingTitleAndText.text;
                controller.CreateGameObject(content.transform, marginPrefabName["writing"], false);
            }
        }
    }
    // 選択肢
    /// <summary>
    /// 選択肢回答欄を扱う辞書を初期化するメソッド。
    /// </summary>
    private void InitSelectObjectValue()
    {
        // Replaces the choice dictionaries before each build. The Add calls in SetSelectAnswerArea
        // and SetCurrentUserSelectAnswerDict would throw if a smallQIdx from an earlier build were
        // still present.
        eachAnswerFieldPanels = new Dictionary<int, List<GameObject[]>>();
        eachSelectedButtons = new Dictionary<int, List<GameObject[]>>();
        eachModelAnswerIcons = new Dictionary<int, List<GameObject[]>>();
        eachModelAnswerTexts = new Dictionary<int, List<GameObject[]>>();
        currentUserSelectAnswers = new Dictionary<int, List<int>>();
    }
    /// <summary>
    /// 選択肢回答欄の生成をするメソッド。
    /// 各選択肢の間にマージンを挿入する。
    /// 模範解答欄で使用するマルバツアイコンを生成。
    /// </summary>
    /// <param name="smallQIdx">枝番</param>
    private void SetSelectAnswerArea(int smallQIdx)
    {
        // Creates one panel per choice for every answer slot, with a margin after each, and
        // records the panel, button, ○/× icon and "correct" label in parallel arrays. Button text
        // is the choice label, and selections are stored and compared by that label.
        int aLength = manager.SelectedAnswerLength[smallQIdx];
        // 1小問あたりの選択肢オブジェクト管理用２次元配列を作る
        List<GameObject[]> answerFieldPanel = new List<GameObject[]>();
        List<GameObject[]> selectedButton = new List<GameObject[]>();
        List<GameObject[]> modelAnswerIcon = new List<GameObject[]>();
        List<GameObject[]> modelAnswerText = new List<GameObject[]>();
        // 解答欄の個数に合わせて生成
        for (int aNum = 0; aNum < aLength; aNum++)
        {
            // aIdx and bIdx are per-iteration copies, so each click lambda keeps its own indexes
            // rather than the loop counters' final values.
            int aIdx = aNum;
            int bLength = manager.EachSelectedLabelCount[smallQIdx][aNum];
            GameObject[] eachFieldPanel = new GameObject[bLength];
            GameObject[] eachButton = new GameObject[bLength];
            GameObject[] eachModelIcon = new GameObject[bLength];
            GameObject[] eachModelText = new GameObject[bLength];
            for (int selectNum = 0; selectNum < bLength; selectNum++)
            {
                int bIdx = selectNum;
                // Builds the name suffix from smallQIdx and 1-based slot and choice numbers; the
                // third choice of the second slot in sub-question 0 is "0-2-3". The child is
                // renamed to match, and the Find that follows relies on that name.
                string selectIndex = string.Format("{0}-{1}-{2}", smallQIdx, aNum + 1, selectNum + 1);
                //オブジェクトの生成
                GameObject cloneAnswerFieldPanel = controller.CreateGameObject(content.transform, selectFieldPrefabName, false);
                cloneAnswerFieldPanel.transform.name = "AnswerFieldPanel" + selectIndex;
                eachFieldPanel[selectNum] = cloneAnswerFieldPanel;
                eachFieldPanel[selectNum].transform.Find("SelectAnswerField").name = "AnswerField" + selectIndex;
                eachFieldPanel[selectNum].GetComponent<HorizontalLayoutGroup>().padding = new RectOffset(0, 0, 0, 0);
                eachFieldPanel[selectNum].SetActive(true);

                eachButton[selectNum] = eachFieldPanel[selectNum].transform.Find("AnswerField" + selectIndex).gameObject;
                eachButton[selectNum].GetComponent<Button>().GetComponentInChildren<Text>().text = manager.EachSelectedLabels[smallQIdx][aNum][selectNum];
                eachButton[selectNum].GetComponent<Button>().onClick.AddListener(() => SelectButtonOnClick(smallQIdx, aIdx, bIdx));
                eachButton[selectNum].SetActive(true);

                eachModelIcon[selectNum] = eachButton[selectNum].transform.Find("ModelAnswerImage").gameObject;
                eachModelIcon[selectNum].SetActive(false);

                eachModelText[selectNum] = eachButton[selectNum].transform.Find("ModelAnswerText").gameObject;
                eachModelText[selectNum].GetComponent<Text>().text = "正解";
                eachModelText[selectNum].GetComponent<Text>().color = colorCodeConverter.GetColor("#FB5656");
                eachModelText[selectNum].SetActive(false);

                // Choice panels are added to the Tab list, but IsTabInputFieldFocused never treats
                // them as focused.
                controller.CreateGameObject(content.transform, marginPrefabName["select"], false);
                tabMoveInputFieldList.Add(eachFieldPanel[selectNum]);
            }
            answerFieldPanel.Add(eachFieldPanel);
            selectedButton.Add(eachButton);
            modelAnswerIcon.Add(eachModelIcon);
            modelAnswerText.Add(eachModelText);
        }
        // Dictionary.Add throws on a duplicate key, so each smallQIdx may be built only once per
        // build.
        eachAnswerFieldPanels.Add(smallQIdx, answerFieldPanel);
        eachSelectedButtons.Add(smallQIdx, selectedButton);
        eachModelAnswerIcons.Add(smallQIdx, modelAnswerIcon);
        eachModelAnswerTexts.Add(smallQIdx, modelAnswerText);
    }

    /// <summary>
    /// 選択肢解答欄ごとのチェック数を初期化する
    /// </summary>
    private void SetCurrentUserSelectAnswerDict(int smallQIdx)
    {
        // Starts every slot at 0. A slot that already has saved selections then differs from
        // manager's count, so the first limit check applies its rule.
        int aLength = manager.SelectedAnswerLength[smallQIdx];
        List<int> counts = new List<int>();
        for (int i = 0; i < aLength; i++)
        {
            counts.Add(0);
        }
        currentUserSelectAnswers.Add(smallQIdx, counts);
    }

    /// <summary>
    /// 選択数の上限に達したら、選ばれていないボタンを押せなくする
    /// </summary>
    private void SelectButtonPushLimitControl(int smallQIdx)
    {
        // Acts only on slots whose selection count changed since the last call. With a limit above
        // 1, reaching the limit disables every unselected choice, and falling below it enables all
        // again. For example, with a limit of 2, picking "ア" and "イ" locks the rest until one is
        // removed. Single-choice slots are handled by SelectButtonPushProc instead.
        for (int aIdx = 0; aIdx < manager.SelectedAnswerLength[smallQIdx]; aIdx++)
        {
            if (currentUserSelectAnswers[smallQIdx][aIdx] != manager.EachUserSelectedAnswers[smallQIdx][aIdx].Count)
            {
                int limit = manager.EachSelectedLimit[smallQIdx][aIdx];
                if (limit > 1)
                {
                    int selectedCount = manager.EachUserSelectedAnswers[smallQIdx][aIdx].Count;
                    if (selectedCount >= limit)
                    {
                        for (int bIdx = 0; bIdx < manager.EachSelectedLabelCount[smallQIdx][aIdx]; bIdx++)
                        {
                            GameObject button = eachSelectedButtons[smallQIdx][aIdx][bIdx];
                            string label = button.GetComponent<Button>().GetComponentInChildren<Text>().text;
                            if (manager.EachUserSelectedAnswers[smallQIdx][aIdx].Contains(label))
                            {
                                button.GetComponent<Button>().interactable = true;
                            }
                            else
                            {
                                button.GetComponent<Button>().interactable = false;
                            }
                        }
                    }
                    else if (limit > selectedCount)
                    {
                        for (int bIdx = 0; bIdx < manager.EachSelectedLabelCount[smallQIdx][aIdx]; bIdx++)
                        {
                            GameObject button = eachSelectedButtons[smallQIdx][aIdx][bIdx];
                            if (!button.GetComponent<Button>().interactable)
                            {
                                button.GetComponent<Button>().interactable = true;
                            }
                        }
                    }
                }
                // The count is stored even when the limit is 1, so an unchanged slot is skipped on
                // later frames.
                currentUserSelectAnswers[smallQIdx][aIdx] = manager.EachUserSelectedAnswers[smallQIdx][aIdx].Count;
            }
        }
    }

    /// <summary>
    /// 選択肢の模範解答を表示する
    /// </summary>
    private void SetSelectModelAnswer(int smallQIdx)
    {
        // For each slot, the model-answer pattern to show is chosen for every choice first, then
        // the buttons are locked and painted. Each choice uses the pattern chosen for it.
        int aLength = manager.SelectedAnswerLength[smallQIdx];
        for (int aIdx = 0; aIdx < aLength; aIdx++)
        {
            List<int> displayPatternIndexes = new List<int>();
            int bLength = manager.EachSelectedLabelCount[smallQIdx][aIdx];
            for (int bIdx = 0; bIdx < bLength; bIdx++)
            {
                displayPatternIndexes.Add(IncorrectAnswerDisplayIndex(smallQIdx, aIdx, bIdx));
            }
            for (int bIdx = 0; bIdx < bLength; bIdx++)
            {
                eachSelectedButtons[smallQIdx][aIdx][bIdx].GetComponent<Button>().interactable = false;
                int patternIndex = displayPatternIndexes[bIdx];
                SelectGradeDisplayJudge(smallQIdx, aIdx, bIdx, patternIndex);
            }
        }
    }

    /// <summary>
    /// Clicks are ignored once judged, so graded selections cannot change.
    /// </summary>
    public void SelectButtonOnClick(int smallQIdx, int aIdx, int bIdx)
    {
        if (!manager.JudgeStatus)
        {
            SelectButtonPushProc(smallQIdx, aIdx, bIdx);
        }
    }

    /// <summary>
    /// Toggles the clicked label in the user's answer list, reduces single-choice slots to that one
    /// label, grades unless NoJudgeFlag is set, and auto-saves. With limit 1 and ["ア"] selected,
    /// pressing "イ" gives ["ア","イ"] and then ["イ"]. Pressing "ア" again when only "ア" is selected
    /// empties the list.
    /// </summary>
    private void SelectButtonPushProc(int smallQIdx, int aIdx, int bIdx)
    {
        // Out-of-range indexes do nothing.
        if (eachSelectedButtons.ContainsKey(smallQIdx) && aIdx < eachSelectedButtons[smallQIdx].Count && bIdx < eachSelectedButtons[smallQIdx][aIdx].Length)
        {
            string selectUserAnswer = eachSelectedButtons[smallQIdx][aIdx][bIdx].GetComponent<Button>().GetComponentInChildren<Text>().text;
            if (!manager.EachUserSelectedAnswers[smallQIdx][aIdx].Contains(selectUserAnswer))
            {
                manager.EachUserSelectedAnswers[smallQIdx][aIdx].Add(selectUserAnswer);
            }
            else
            {
                manager.EachUserSelectedAnswers[smallQIdx][aIdx].Remove(selectUserAnswer);
            }
            // 単一選択なら押したもの以外を外す
            if (manager.EachSelectedLimit[smallQIdx][aIdx] == 1 && manager.EachUserSelectedAnswers[smallQIdx][aIdx].Count > 0)
            {
                // RemoveAll keeps only the label just pressed.
                manager.EachUserSelectedAnswers[smallQIdx][aIdx].RemoveAll((string s) => !s.Equals(selectUserAnswer));
            }
            if (!manager.NoJudgeFlag)
            {
                SelectAnswerJudge(smallQIdx, aIdx, bIdx);
            }
            saveSetting.AutoSave();
        }
    }

    /// <summary>
    /// A slot is correct if any accepted pattern matches: equal size and every model label found
    /// among the user's labels. For example, pattern ["ア","ウ"] and user ["ウ","ア"] give 2 matches
    /// out of 2, so the slot is correct. The result is written to
    /// JudgementResultList[question][smallQIdx][aIdx].
    /// </summary>
    private void SelectAnswerJudge(int smallQIdx, int aIdx, int bIdx)
    {
        int qIdx = manager.CurrentQuestionIndex - 1;
        List<int> matchCounts = new List<int>();
        for (int p = 0; p < manager.PatternLength[smallQIdx][aIdx]; p++)
        {
            matchCounts.Add(0);
            // A pattern of a different size leaves its match count at 0.
            if (manager.EachSelectedModelAnswers[smallQIdx][aIdx][p].Count != manager.EachUserSelectedAnswers[smallQIdx][aIdx].Count)
            {
                manager.JudgementResultList[qIdx][smallQIdx][aIdx] = false;
            }
            else
            {
                for (int m = 0; m < manager.EachSelectedModelAnswers[smallQIdx][aIdx][p].Count; m++)
                {
                    for (int u = 0; u < manager.EachUserSelectedAnswers[smallQIdx][aIdx].Count; u++)
                    {
                        if (manager.EachUserSelectedAnswers[smallQIdx][aIdx][u] == manager.EachSelectedModelAnswers[smallQIdx][aIdx][p][m])
                        {
                            matchCounts[p]++;
                        }
                    }
                }
            }
        }
        List<bool> patternResults = new List<bool>();
        for (int p = 0; p < manager.PatternLength[smallQIdx][aIdx]; p++)
        {
            if (matchCounts[p] == manager.EachSelectedModelAnswers[smallQIdx][aIdx][p].Count)
            {
                patternResults.Add(true);
            }
            else
            {
                patternResults.Add(false);
            }
        }
        // One matching pattern is enough; the order of patterns does not matter.
        if (patternResults.Contains(true))
        {
            manager.JudgementResultList[qIdx][smallQIdx][aIdx] = true;
        }
        else
        {
            manager.JudgementResultList[qIdx][smallQIdx][aIdx] = false;
        }
    }

    /// <summary>
    /// 不正解時に表示する模範解答パターンの番号を求める
    /// </summary>
    private int IncorrectAnswerDisplayIndex(int smallQIdx, int aIdx, int bIdx)
    {
        // Chooses which accepted pattern to show after a wrong answer. It returns the first
        // pattern whose first model label the user picked; otherwise the pattern with the most
        // matching labels, where ties keep the earlier one and no matches give 0. For example,
        // with patterns ["ア","イ"] and ["ウ","エ"] and user ["エ"], the second pattern wins with 1
        // match.
        List<int> matchCounts = new List<int>();
        for (int p = 0; p < manager.EachSelectedModelAnswers[smallQIdx][aIdx].Count; p++)
        {
            int count = 0;
            for (int m = 0; m < manager.EachSelectedModelAnswers[smallQIdx][aIdx][p].Count; m++)
            {
                for (int u = 0; u < manager.EachUserSelectedAnswers[smallQIdx][aIdx].Count; u++)
                {
                    if (manager.EachUserSelectedAnswers[smallQIdx][aIdx][u] == manager.EachSelectedModelAnswers[smallQIdx][aIdx][p][m])
                    {
                        count++;
                        if (m == 0)
                        {
                            return p;
                        }
                    }
                }
            }
            matchCounts.Add(count);
        }
        int maxIndex = 0;
        int maxCount = 0;
        if (matchCounts.Count > 0)
        {
            for (int i = 0; i < matchCounts.Count; i++)
            {
                if (maxCount < matchCounts[i])
                {
                    maxIndex = i;
                    maxCount = matchCounts[i];
                }
            }
        }
        return maxIndex;
    }

    /// <summary>
    /// Colors a slot's choices before judging. Selected labels get the selection color with white
    /// text and the others the neutral color. If nothing in the slot is selected, every choice gets
    /// the empty-slot color.
    /// </summary>
    private void ChangeSelectButtonsColor(int smallQIdx, int ansIdx)
    {
        for (int bIdx = 0; bIdx < manager.EachSelectedLabelCount[smallQIdx][ansIdx]; bIdx++)
        {
            GameObject button = eachSelectedButtons[smallQIdx][ansIdx][bIdx];
            string label = button.GetComponent<Button>().GetComponentInChildren<Text>().text;
            Shapes2D.Shape shape = button.GetComponent<Shapes2D.Shape>();
            if (manager.EachUserSelectedAnswers[smallQIdx][ansIdx].Count > 0)
            {
                if (manager.EachUserSelectedAnswers[smallQIdx][ansIdx].Contains(label))
                {
                    shape.settings.outlineColor = selectBorderColor;
                    shape.settings.fillColor = selectColor;
                    button.GetComponent<Button>().GetComponentInChildren<Text>().color = colorCodeConverter.GetColor("#FFFFFF");
                }
                else
                {
                    shape.settings.outlineColor = otherSelectBorderColor;
                    shape.settings.fillColor = otherSelectColor;
                    button.GetComponent<Button>().GetComponentInChildren<Text>().color = colorCodeConverter.GetColor("#333333");
                }
            }
            else
            {
                shape.settings.outlineColor = allNoSelectBorderColor;
                shape.settings.fillColor = allNoSelectColor;
                button.GetComponent<Button>().GetComponentInChildren<Text>().color = colorCodeConverter.GetColor("#333333");
            }
        }
    }

    /// <summary>
    /// Paints one choice after judging. In a correct slot, chosen labels get the correct colors and
    /// a ○ and the rest stay plain. In a wrong slot the chosen pattern decides: chosen and expected
    /// gets ○, expected but not chosen gets ○ with another fill, chosen but not expected gets ×,
    /// anything else stays plain. With NoJudgeFlag set, no icons are shown.
    /// </summary>
    private void SelectGradeDisplayJudge(int smallQIdx, int aIdx, int bIdx, int incorrectDisplayPatternIndex)
    {
        int qIdx = manager.CurrentQuestionIndex - 1;
        string label = eachSelectedButtons[smallQIdx][aIdx][bIdx].GetComponent<Button>().GetComponentInChildren<Text>().text;
        Shapes2D.Shape shape = eachSelectedButtons[smallQIdx][aIdx][bIdx].GetComponent<Shapes2D.Shape>();
        GameObject icon = eachModelAnswerIcons[smallQIdx][aIdx][bIdx];
        GameObject button = eachSelectedButtons[smallQIdx][aIdx][bIdx];
        List<string> userAnswers = manager.EachUserSelectedAnswers[smallQIdx][aIdx];
        if (!manager.NoJudgeFlag)
        {
            if (manager.JudgementResultList[qIdx][smallQIdx][aIdx])
            {
                if (userAnswers.Contains(label))
                {
                    icon.GetComponentInChildren<Image>().sprite = maruIcon;
                    shape.settings.outlineColor = selectAnswerCorrectBorderColor;
                    shape.settings.fillColor = selectAnswerCorrectColor;
                    button.GetComponentInChildren<Text>().color = colorCodeConverter.GetColor("#333333");
                    icon.SetActive(true);
                    return;
                }
                shape.settings.outlineColor = otherSelectBorderColor;
                shape.settings.fillColor = otherSelectColor;
                button.GetComponentInChildren<Text>().color = colorCodeConverter.GetColor("#333333");
                icon.SetActive(false);
                return;
            }
            // Only the pattern chosen by IncorrectAnswerDisplayIndex is shown, even if another
            // accepted pattern shares some labels.
            var modelAnswers = manager.EachSelectedModelAnswers[smallQIdx][aIdx][incorrectDisplayPatternIndex];
            if (userAnswers.Contains(label) && modelAnswers.Contains(label))
            {
                icon.GetComponentInChildren<Image>().sprite = maruIcon;
                shape.settings.outlineColor = selectAnswerCorrectBorderColor;
                shape.settings.fillColor = selectAnswerCorrectColor;
                button.GetComponentInChildren<Text>().color = colorCodeConverter.GetColor("#333333");
                icon.SetActive(true);
                return;
            }
            if (modelAnswers.Contains(label))
            {
                icon.GetComponentInChildren<Image>().sprite = maruIcon;
                shape.settings.outlineColor = otherSelectAnswerCorrectBorderColor;
                shape.settings.fillColor = otherSelectAnswerCorrectColor;
                button.GetComponentInChildren<Text>().color = colorCodeConverter.GetColor("#333333");
                icon.SetActive(true);
                return;
            }
            if (userAnswers.Contains(label) && !modelAnswers.Contains(label))
            {
                icon.GetComponentInChildren<Image>().sprite = batuIcon;
                shape.settings.outlineColor = allNoSelectBorderColor;
                shape.settings.fillColor = allNoSelectColor;
                button.GetComponentInChildren<Text>().color = colorCodeConverter.GetColor("#333333");
                icon.SetActive(true);
                return;
            }
            shape.settings.outlineColor = otherSelectBorderColor;
            shape.settings.fillColor = otherSelectColor;
            button.GetComponentInChildren<Text>().color = colorCodeConverter.GetColor("#333333");
            icon.SetActive(false);
            return;
        }
        // Reached only with NoJudgeFlag set. Chosen labels are shown in the empty-slot color,
        // without a mark.
        if (userAnswers.Contains(label))
        {
            shape.settings.outlineColor = allNoSelectBorderColor;
            shape.settings.fillColor = allNoSelectColor;
            button.GetComponentInChildren<Text>().color = colorCodeConverter.GetColor("#333333");
        }
        else
        {
            shape.settings.outlineColor = otherSelectBorderColor;
            shape.settings.fillColor = otherSelectColor;
            button.GetComponentInChildren<Text>().color = colorCodeConverter.GetColor("#333333");
        }
        icon.SetActive(false);
    }

    // 記述(単語)
    private void InitWordObjectValue()
    {
        // Replaces every word dictionary before a build, for the same reason as
        // InitSelectObjectValue: CreateWordPrefab Adds to them.
        wordAnswerFieldPanels = new Dictionary<int, GameObject[]>();
        wordContainers = new Dictionary<int, GameObject[]>();
        wordAnswerFields = new Dictionary<int, GameObject[]>();
        wordAnswerFieldsInputTexts = new Dictionary<int, RectTransform[]>();
        wordAnswerFieldsInputTexDraws = new Dictionary<int, RectTransform[]>();
        wordAnswerCaptions = new Dictionary<int, GameObject[]>();
        wordAnswerOutsideCaptionPanels = new Dictionary<int, GameObject[]>();
        wordAnswerOutsideCaptions = new Dictionary<int, GameObject[]>();
        wordModelAnswerPanels = new Dictionary<int, GameObject[]>();
        correctWordTexts = new Dictionary<int, GameObject[]>();
        wordModelAnswerTexts = new Dictionary<int, GameObject[]>();
        wordModelAnswerTexDraws = new Dictionary<int, GameObject[]>();
        wordModelAnswerIcons = new Dictionary<int, GameObject[]>();
        wordModelAnswerMaruWritingIcons = new Dictionary<int, GameObject[]>();
        wordModelAnswerBatuWrintingIcons = new Dictionary<int, GameObject[]>();
        wordAnswerDeleteButtons = new Dictionary<int, Button[]>();
    }

    /// <summary>
    /// Creates the blanks and then arranges their labels in one of four ways, depending on whether
    /// the sub-question has captions before and outside text after its blanks. The delete button
    /// gets the same position in all four cases.
    /// </summary>
    private void SetWordAnswerArea(int smallQIdx)
    {
        CreateWordPrefab(smallQIdx);
        // A list counts as empty only if every entry is "" or every entry is null. A list that
        // mixes "" and null counts as having text.
        bool noCaption = manager.WordAnswerCaptions[smallQIdx].All((string value) => value == "") || manager.WordAnswerCaptions[smallQIdx].All((string value) => value == null);
        bool noOutside = manager.WordAnswerOutside[smallQIdx].All((string value) => value == "") || manager.WordAnswerOutside[smallQIdx].All((string value) => value == null);
        if (noCaption && noOutside)
        {
            for (int i = 0; i < manager.WordInputFieldLength[smallQIdx]; i++)
            {
                wordAnswerCaptions[smallQIdx][i].GetComponent<Text>().text = "";
                wordAnswerCaptions[smallQIdx][i].SetActive(false);
                wordModelAnswerTexts[smallQIdx][i].SetActive(false);
                wordAnswerOutsideCaptions[smallQIdx][i].GetComponent<Text>().text = "";
                wordAnswerOutsideCaptionPanels[smallQIdx][i].SetActive(false);
                wordAnswerOutsideCaptions[smallQIdx][i].SetActive(false);
                wordAnswerDeleteButtons[smallQIdx][i].gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(18, -133);
            }
        }
        else if (noOutside)
        {
            for (int i = 0; i < manager.WordInputFieldLength[smallQIdx]; i++)
            {
                wordAnswerCaptions[smallQIdx][i].GetComponent<Text>().text = manager.WordAnswerCaptions[smallQIdx][i];
                wordAnswerCaptions[smallQIdx][i].SetActive(true);
                wordAnswerOutsideCaptionPanels[smallQIdx][i].SetActive(false);
                wordAnswerOutsideCaptions[smallQIdx][i].SetActive(false);
                wordModelAnswerTexts[smallQIdx][i].SetActive(false);
                wordAnswerDeleteButtons[smallQIdx][i].gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(18, -133);
            }
        }
        else if (noCaption)
        {
            for (int i = 0; i < manager.WordInputFieldLength[smallQIdx]; i++)
            {
                wordAnswerCaptions[smallQIdx][i].GetComponent<Text>().text = "";
                wordAnswerCaptions[smallQIdx][i].SetActive(false);
                Text outsideText = wordAnswerOutsideCaptions[smallQIdx][i].GetComponent<Text>();
                outsideText.text = manager.WordAnswerOutside[smallQIdx][i];
                // Four-character outside text that overflows its box is broken into two lines of
                // two: "abcd" becomes "ab\ncd".
                if (IsNeedsWrap(outsideText) && manager.WordAnswerOutside[smallQIdx][i].Length == 4)
                {
                    outsideText.text = SecondCharacterWrapText(manager.WordAnswerOutside[smallQIdx][i]);
                }
                wordAnswerOutsideCaptionPanels[smallQIdx][i].SetActive(true);
                wordAnswerOutsideCaptions[smallQIdx][i].SetActive(true);
                wordModelAnswerTexts[smallQIdx][i].SetActive(false);
                wordAnswerDeleteButtons[smallQIdx][i].gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(18, -133);
            }
        }
        else
        {
            for (int i = 0; i < manager.WordInputFieldLength[smallQIdx]; i++)
            {
                wordAnswerCaptions[smallQIdx][i].GetComponent<Text>().text = manager.WordAnswerCaptions[smallQIdx][i];
                wordAnswerCaptions[smallQIdx][i].SetActive(true);
                Text outsideText = wordAnswerOutsideCaptions[smallQIdx][i].GetComponent<Text>();
                outsideText.text = manager.WordAnswerOutside[smallQIdx][i];
                if (IsNeedsWrap(outsideText) && manager.WordAnswerOutside[smallQIdx][i].Length == 4)
                {
                    outsideText.text = SecondCharacterWrapText(manager.WordAnswerOutside[smallQIdx][i]);
                }
                wordAnswerOutsideCaptionPanels[smallQIdx][i].SetActive(true);
                wordAnswerOutsideCaptions[smallQIdx][i].SetActive(true);
                wordModelAnswerTexts[smallQIdx][i].SetActive(false);
                wordAnswerDeleteButtons[smallQIdx][i].gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(18, -133);
            }
        }

        for (int i = 0; i < manager.WordInputFieldLength[smallQIdx]; i++)
        {
            // When ○/× icons will be shown (judged, grading on, not Setting.IsDrametia), the text
            // and TEXDraw are indented 50 from the left, away from the icon.
            if (!Setting.IsDrametia() && manager.JudgeStatus && !manager.NoJudgeFlag)
            {
                wordAnswerFieldsInputTexts[smallQIdx][i].offsetMin = new Vector2(50, wordAnswerFieldsInputTexts[smallQIdx][i].offsetMin.y);
                wordAnswerFieldsInputTexDraws[smallQIdx][i].offsetMin = new Vector2(50, wordAnswerFieldsInputTexDraws[smallQIdx][i].offsetMin.y);
            }
            // The placeholder from WordAnswerInside is set only when that text is present. The
            // next line then writes WordInsideAnswerDescription to the child named Placeholder.
            if (!string.IsNullOrEmpty(manager.WordAnswerInside[smallQIdx][i]))
            {
                wordAnswerFields[smallQIdx][i].GetComponentInChildren<TMP_InputField>().placeholder.GetComponent<TMP_Text>().text = manager.WordAnswerInside[smallQIdx][i];
            }
            wordAnswerFields[smallQIdx][i].transform.Find("Text Area/Placeholder").GetComponent<TMP_Text>().text = manager.WordInsideAnswerDescription[smallQIdx][i];
        }
    }

    /// <summary>
    /// Commits a blank's value. The text is trimmed and cut to 30 characters, with 35 characters
    /// becoming the first 30. The TEXDraw text is stored for "Tex" and the input text otherwise,
    /// and then the whole sub-question is graded and saved.
    /// </summary>
    public void GetWordAnswerValue(int smallQIdx, int wordInputFieldNumber, string textType)
    {
        TMP_InputField inputField = null;
        TEXDraw texDraw = null;
        if (wordAnswerFields != null && wordAnswerFields.ContainsKey(smallQIdx) && wordInputFieldNumber < wordAnswerFields[smallQIdx].Length)
        {
            inputField = wordAnswerFields[smallQIdx][wordInputFieldNumber].GetComponent<TMP_InputField>();
            texDraw = inputField.gameObject.GetComponentInChildren<TEXDraw>();
            // Writing the trimmed text back raises onValueChanged, so EditWordAnswerArea runs
            // again for the same blank.
            inputField.text = inputField.text.Trim();
            if (inputField.text.Length > WORD_RECOGNITION_LIMIT)
            {
                inputField.text = inputField.text.Substring(0, WORD_RECOGNITION_LIMIT);
            }
            if (textType == "Tex")
            {
                manager.WordUserAnswers[smallQIdx][wordInputFieldNumber] = texDraw.text;
            }
            else
            {
                manager.WordUserAnswers[smallQIdx][wordInputFieldNumber] = inputField.text;
            }
            EveryConfirmationWordInputFieldSaveProcess(smallQIdx);
        }
    }

    /// <summary>
    /// Runs on each change to a blank. Newlines are removed and the background is recolored. The
    /// value is committed at once only in handwriting mode, on the mobile WebGL platform, or when
    /// the field becomes empty; otherwise onEndEdit commits it.
    /// </summary>
    public void EditWordAnswerArea(int smallQIdx, int wordInputFieldNumber, string textType)
    {
        TMP_InputField inputField = null;
        if (wordAnswerFields != null && wordAnswerFields.ContainsKey(smallQIdx) && wordInputFieldNumber < wordAnswerFields[smallQIdx].Length)
        {
            inputField = wordAnswerFields[smallQIdx][wordInputFieldNumber].GetComponent<TMP_InputField>();
            Shapes2D.Shape shape = inputField.transform.parent.gameObject.GetComponent<Shapes2D.Shape>();
            string text = inputField.text;
            if (text.IndexOf("\n") != -1)
            {
                inputField.text = text.Replace("\n", "");
            }
            CharacterJudge(shape, inputField.gameObject);
            if (isTextRecognizeMode || inputField.text == "" || Setting.WEBGL_MOBILE_PLATFORM)
            {
                GetWordAnswerValue(smallQIdx, wordInputFieldNumber, textType);
            }
        }
    }

    /// <summary>
    /// Grading is skipped when NoJudgeFlag is set, but the answer is still auto-saved.
    /// </summary>
    public void EveryConfirmationWordInputFieldSaveProcess(int smallQIdx)
    {
        if (!manager.NoJudgeFlag)
        {
            WordQuestionJudge(smallQIdx);
        }
        saveSetting.AutoSave();
    }

    /// <summary>
    /// For each blank, creates an answer panel, a model-answer panel and a margin, wires the field,
    /// and stores every part in arrays that are added to the dictionaries at the end. The field's
    /// ObjectInfo records its sub-question, blank, type "A", tag and recognition mode, which the
    /// click, recognition and Tab code read later.
    /// </summary>
    private void CreateWordPrefab(int smallQIdx)
    {
        int length = manager.WordInputFieldLength[smallQIdx];
        GameObject[] answerFieldPanels = new GameObject[length];
        GameObject[] containers = new GameObject[length];
        GameObject[] answerFields = new GameObject[length];
        RectTransform[] inputTexts = new RectTransform[length];
        RectTransform[] inputTexDraws = new RectTransform[length];
        GameObject[] captions = new GameObject[length];
        GameObject[] outsideCaptionPanels = new GameObject[length];
        GameObject[] outsideCaptions = new GameObject[length];
        GameObject[] correctTexts = new GameObject[length];
        GameObject[] modelAnswerPanels = new GameObject[length];
        GameObject[] modelAnswerTexts = new GameObject[length];
        GameObject[] modelAnswerTexDraws = new GameObject[length];
        GameObject[] modelAnswerIcons = new GameObject[length];
        GameObject[] maruWritingIcons = new GameObject[length];
        GameObject[] batuWritingIcons = new GameObject[length];
        Button[] deleteButtons = new Button[length];
        for (int i = 0; i < length; i++)
        {
            // inputNum is a per-iteration copy for the lambdas below.
            int inputNum = i;
            string number = string.Format("{0}-{1}", smallQIdx, i + 1);
            answerFieldPanels[i] = controller.CreateGameObject(content.transform, wordAnswerFieldPanelPrefabName, false);
            SetWordAnswerFieldPanel(answerFieldPanels[i].transform, number);
            modelAnswerPanels[i] = controller.CreateGameObject(content.transform, wordModelAnswerPanelPrefabName, false);
            SetWordModelAnswerPanel(modelAnswerPanels[i].transform, number);
            GameObject wordMargin = controller.CreateGameObject(content.transform, marginPrefabName["word"], false);
            SetWordMargin(wordMargin);

            correctTexts[i] = modelAnswerPanels[i].transform.Find("CorrectWordText").gameObject;
            correctTexts[i].GetComponent<Text>().text = SentenceController.sentence.JudgeText("correct") + ":";
            modelAnswerTexts[i] = modelAnswerPanels[i].transform.Find("WordModelAnswerText").gameObject;
            modelAnswerTexDraws[i] = modelAnswerPanels[i].transform.Find("WordModelAnswerTexDraw").gameObject;
            captions[i] = answerFieldPanels[i].transform.Find("AnswerCaption").gameObject;
            containers[i] = answerFieldPanels[i].transform.Find("Container").gameObject;
            Transform containerTransform = containers[i].transform;
            answerFields[i] = containerTransform.Find("AnswerField").gameObject;
            GameObject answerField = answerFields[i];
            // The click handler is added before the ObjectInfo is filled in; it only reads
            // ObjectInfo when a click happens.
            RecognizeEventAddListener(answerField);

            ObjectInfo info = answerField.GetComponent<ObjectInfo>();
            info.smallQIdx = smallQIdx;
            info.ansIdx = inputNum;
            info.type = "A";
            info.tag = WORD_OBJECT_TAG;
            info.name = answerField.name;
            // A sub-question without a recognition type falls back to "japanese".
            if (manager.CharacterRecognitionType.ContainsKey(smallQIdx))
            {
                info.mode = manager.CharacterRecognitionType[smallQIdx];
            }
            else
            {
                info.mode = "japanese";
            }
            tabMoveInputFieldList.Add(answerField);

            modelAnswerIcons[i] = answerField.transform.Find("ModelAnswerImage").gameObject;
            modelAnswerIcons[i].SetActive(false);
            maruWritingIcons[i] = answerField.transform.Find("ModelAnswerMaruWriting").gameObject;
            maruWritingIcons[i].SetActive(false);
            batuWritingIcons[i] = answerField.transform.Find("ModelAnswerBatuWriting").gameObject;
            batuWritingIcons[i].SetActive(false);

            TMP_InputField inputField = answerField.GetComponent<TMP_InputField>();
            Shapes2D.Shape shape = inputField.transform.parent.gameObject.GetComponent<Shapes2D.Shape>();
            // onValueChanged colors the field and may commit early; onEndEdit always commits. The
            // TEXDraw callback below sends math changes through the same EditWordAnswerArea with
            // "Tex".
            inputField.onValueChanged.AddListener((string a) => EditWordAnswerArea(smallQIdx, inputNum, "normal"));
            inputField.onEndEdit.AddListener((string a) => GetWordAnswerValue(smallQIdx, inputNum, "normal"));
            GameObject textArea = inputField.transform.Find("Text Area").gameObject;
            RectTransform texDrawRect = inputField.transform.Find("Text Area/TexDraw").GetComponent<RectTransform>();
            TEXDraw texDraw = texDrawRect.GetComponent<TEXDraw>();
            texDrawRect.GetComponent<TEXDrawCustom>().SetOnChangeCallback(EditWordAnswerArea, smallQIdx, inputNum, "Tex");
            foreach (WordTexts modelAnswer in manager.WordModelAnswers[smallQIdx][i])
            {
                // 数字・小数・分数の解答ならテンキー入力の対象にする
                if (info.mode == "math_formula" && JudgeLatexPattern(modelAnswer.value.Replace(" ", "")))
                {
                    // Numeric math blanks get the FractionDecimal tag on the Text Area and a
                    // ten-key click handler. OnclickRecognizeInputfield reads that tag to leave
                    // them out of the handwriting canvas in keyboard mode.
                    textArea.tag = "FractionDecimal";
                    TenKeyEventAddListener(answerField, texDraw);
                }
            }

            outsideCaptionPanels[i] = containerTransform.Find("AnswerField/OutsideDescriptionPanel").gameObject;
            Transform outsidePanelTransform = outsideCaptionPanels[i].transform;
            outsideCaptions[i] = outsidePanelTransform.Find("OutsideDescription").gameObject;
            inputTexts[i] = answerField.transform.Find("Text Area/Text").GetComponent<RectTransform>();
            inputTexDraws[i] = texDrawRect;
            // Restores a saved answer before the first coloring, so filled blanks show as filled.
            SetUserWordAnswer(inputField, texDraw, info, smallQIdx, i);
            CharacterJudge(shape, inputField.gameObject);
            // manager.WordMaxCharacter limits typing in the field itself; GetWordAnswerValue also
            // cuts to 30 characters.
            answerField.GetComponent<TMP_InputField>().characterLimit = manager.WordMaxCharacter;
            answerFieldPanels[i].SetActive(true);
            answerFields[i].SetActive(true);

            Button deleteButton = containers[i].transform.Find("DeleteAnswerButton").GetComponent<Button>();
            deleteButtons[i] = deleteButton;
            // The lambda captures this blank's mode and widgets. Clearing the text fires the usual
            // change handlers, so the empty value is committed.
            deleteButton.onClick.AddListener(() => DeletewordAnswer(info.mode, inputField, texDraw));
            if (manager.JudgeStatus)
            {
                deleteButton.gameObject.SetActive(false);
            }
        }
        // Dictionary.Add throws if this smallQIdx was already built in the current build.
        wordAnswerFieldPanels.Add(smallQIdx, answerFieldPanels);
        wordAnswerFields.Add(smallQIdx, answerFields);
        wordAnswerFieldsInputTexts.Add(smallQIdx, inputTexts);
        wordAnswerFieldsInputTexDraws.Add(smallQIdx, inputTexDraws);
        wordAnswerCaptions.Add(smallQIdx, captions);
        wordAnswerOutsideCaptionPanels.Add(smallQIdx, outsideCaptionPanels);
        wordAnswerOutsideCaptions.Add(smallQIdx, outsideCaptions);
        wordModelAnswerPanels.Add(smallQIdx, modelAnswerPanels);
        wordContainers.Add(smallQIdx, containers);
        wordModelAnswerIcons.Add(smallQIdx, modelAnswerIcons);
        wordModelAnswerMaruWritingIcons.Add(smallQIdx, maruWritingIcons);
        wordModelAnswerBatuWrintingIcons.Add(smallQIdx, batuWritingIcons);
        correctWordTexts.Add(smallQIdx, correctTexts);
        wordModelAnswerTexts.Add(smallQIdx, modelAnswerTexts);
        wordModelAnswerTexDraws.Add(smallQIdx, modelAnswerTexDraws);
        wordAnswerDeleteButtons.Add(smallQIdx, deleteButtons);
    }

    private void DeletewordAnswer(string mode, TMP_InputField field, TEXDraw texDraw)
    {
        if (mode == "math_formula")
        {
            texDraw.text = "";
        }
        else
        {
            field.text = "";
        }
        // The ten-key canvas is cleared too, if it exists, so it does not still hold the deleted
        // value.
        tenKeyCanvas?.GetComponent<TenKeyCanvas>()?.Clear();
    }

    private void SetUserWordAnswer(TMP_InputField inputField, TEXDraw texDraw, ObjectInfo info, int smallQIdx, int i)
    {
        // An empty saved-answer array means nothing was saved, so the visible widget for the mode
        // is blanked. When the array is present, math answers go to the TEXDraw and others to the
        // input field, and the other widget is emptied.
        if (manager.WordUserAnswers[smallQIdx].Length != 0)
        {
            if (info.mode == "math_formula")
            {
                inputField.text = "";
                texDraw.text = manager.WordUserAnswers[smallQIdx][i];
            }
            else
            {
                texDraw.text = "";
                inputField.text = manager.WordUserAnswers[smallQIdx][i];
            }
        }
        else if (info.mode == "math_formula")
        {
            texDraw.text = "";
        }
        else
        {
            inputField.text = "";
        }
    }

    /// <summary>
    /// Gives the panel a numbered name and resets its children to fixed names. CreateWordPrefab
    /// later finds those children by these names.
    /// </summary>
    private void SetWordAnswerFieldPanel(Transform wordAnswerFieldPanelTr, string number)
    {
        wordAnswerFieldPanelTr.name = "AnswerFieldPanel" + number;
        wordAnswerFieldPanelTr.Find("AnswerCaption").name = "AnswerCaption";
        wordAnswerFieldPanelTr.Find("Container/AnswerField").name = "AnswerField";
        wordAnswerFieldPanelTr.Find("Container/AnswerField/OutsideDescriptionPanel").name = "OutsideDescriptionPanel";
        wordAnswerFieldPanelTr.Find("Container/AnswerField/OutsideDescriptionPanel/OutsideDescription").name = "OutsideDescription";
    }

    private void SetWordModelAnswerPanel(Transform wordModelAnswerPanelTr, string number)
    {
        wordModelAnswerPanelTr.name = "WordModelAnswerPanel";
        wordModelAnswerPanelTr.Find("WordModelAnswerText").name = "WordModelAnswerText";
    }

    /// <summary>
    /// The margin after each blank is shown only when judged, which is when the model-answer row
    /// below it is visible.
    /// </summary>
    private void SetWordMargin(GameObject coloneWordObject3)
    {
        if (manager.JudgeStatus)
        {
            coloneWordObject3.SetActive(true);
        }
        else
        {
            coloneWordObject3.SetActive(false);
        }
    }

    /// <summary>
    /// 2文字ごとに改行を入れる
    /// </summary>
    private string SecondCharacterWrapText(string outSideText)
    {
        // Inserts "\n" at index 2 and then advances i by i+1. For the four-character texts it is
        // called with, "abcd" becomes "ab\ncd", and the loop stops because i becomes 5.
        StringBuilder sb = new StringBuilder(outSideText);
        for (int i = 2; i < sb.Length; i += "\n".Length + i)
        {
            sb.Insert(i, "\n");
        }
        return sb.ToString();
    }

    /// <summary>
    /// True when the text needs more width than its RectTransform has, as measured by
    /// preferredWidth.
    /// </summary>
    private bool IsNeedsWrap(Text text)
    {
        float width = text.rectTransform.rect.size.x;
        float preferredWidth = text.preferredWidth;
        return width < preferredWidth;
    }

    /// <summary>
    /// Shows the model-answer row of a blank. The text width depends on the label layout: 627 with
    /// no labels or only outside text, 564 with only captions, 560 with both. Math answers use the
    /// TEXDraw, centred without top padding; text answers are top-left with 15 padding.
    /// </summary>
    private void SetWordModelAnswerTextPositionOpt(int smallQIdx, int i)
    {
        bool noCaption = manager.WordAnswerCaptions[smallQIdx].All((string value) => value == "") || manager.WordAnswerCaptions[smallQIdx].All((string value) => value == null);
        bool noOutside = manager.WordAnswerOutside[smallQIdx].All((string value) => value == "") || manager.WordAnswerOutside[smallQIdx].All((string value) => value == null);
        float textWidth;
        if (noCaption && noOutside)
        {
            textWidth = 627;
        }
        else if (noOutside)
        {
            textWidth = 564;
        }
        else if (noCaption)
        {
            textWidth = 627;
        }
        else
        {
            textWidth = 560;
        }

        wordModelAnswerPanels[smallQIdx][i].SetActive(true);
        correctWordTexts[smallQIdx][i].SetActive(true);
        if (manager.CharacterRecognitionType[smallQIdx] == "math_formula")
        {
            wordModelAnswerTexts[smallQIdx][i].SetActive(false);
            wordModelAnswerTexDraws[smallQIdx][i].SetActive(true);
        }
        else
        {
            wordModelAnswerTexts[smallQIdx][i].SetActive(true);
            wordModelAnswerTexDraws[smallQIdx][i].SetActive(false);
            wordModelAnswerTexts[smallQIdx][i].GetComponent<RectTransform>().sizeDelta = new Vector2(textWidth, 55);
        }

        HorizontalLayoutGroup layoutGroup = wordModelAnswerPanels[smallQIdx][i].GetComponent<HorizontalLayoutGroup>();
        Text correctText = correctWordTexts[smallQIdx][i].GetComponent<Text>();
        LayoutElement layoutElement = correctWordTexts[smallQIdx][i].GetComponent<LayoutElement>();
        // The "correct" label is 55 wide for one DEVELOPMENT_DSIGHN value and 95 for all others.
        if (Setting.DEVELOPMENT_DSIGHN == "MITABEX_ORIGINAL")
        {
            layoutElement.minWidth = 55;
        }
        else
        {
            layoutElement.minWidth = 95;
        }
        if (manager.CharacterRecognitionType[smallQIdx] == "math_formula")
        {
            correctText.alignment = TextAnchor.MiddleCenter;
            layoutGroup.padding.top = 0;
        }
        else
        {
            correctText.alignment = TextAnchor.UpperLeft;
            layoutGroup.padding.top = 15;
        }
    }

    /// <summary>
    /// Works on direct children of the content by tag, not through the dictionaries.
    /// </summary>
    private void SetActiveAllWordAnswerObject(bool isActive)
    {
        foreach (Transform child in contentTransform)
        {
            if (child.tag == "WordAnswerField" || child.tag == "OutsideDescription")
            {
                child.gameObject.SetActive(isActive);
            }
        }
    }

    private void SetActiveAllWordModelAnswerObject(bool isActive)
    {
        foreach (Transform child in contentTransform)
        {
            if (child.tag == "WordModelAnswer")
            {
                child.gameObject.SetActive(isActive);
            }
        }
    }

    /// <summary>
    /// Grades every blank of a sub-question in three passes. First each answer is normalised with
    /// EditText and judged on its own. Then blanks with a no-particular-order flag are re-judged
    /// and matched to a model-answer index. Finally a repeated correct answer inside one group is
    /// marked wrong. The passes must run in this order, because later ones read what earlier ones
    /// wrote.
    /// </summary>
    public void WordQuestionJudge(int smallQIdx)
    {
        int length = manager.WordInputFieldLength[smallQIdx];
        for (int i = 0; i < length; i++)
        {
            // The normalised answer is written back to manager, so it is also what gets saved.
            manager.WordUserAnswers[smallQIdx][i] = stringConverter.EditText(manager.WordUserAnswers[smallQIdx][i]);
            WordAnswerJudge(smallQIdx, i);
        }
        for (int i = 0; i < length; i++)
        {
            if (manager.NoPerticularFlag[smallQIdx][i])
            {
                WordGroupAnswerJudge(smallQIdx, i);
            }
        }
        for (int i = 0; i < length; i++)
        {
            if (manager.NoPerticularFlag[smallQIdx][i])
            {
                CorrectGroupIndexCalc(smallQIdx, i);
            }
        }
        SameGroupIndexJudge(smallQIdx);
    }

    /// <summary>
    /// Marks a blank wrong when it repeats the answer of an earlier blank in its group. Group
    /// entries are 1-based blank numbers: for group [1,2], blank index 1 is compared with blank
    /// index 0.
    /// </summary>
    private void SameGroupAnswerJudge(int smallQIdx, int ansIdx)
    {
        int qIdx = manager.CurrentQuestionIndex - 1;
        for (int i = 0; i < manager.NoPerticularGroup[smallQIdx][ansIdx].Length; i++)
        {
            int groupNumber = manager.NoPerticularGroup[smallQIdx][ansIdx][i];
            if (ansIdx > groupNumber - 1 && manager.WordUserAnswers[smallQIdx][ansIdx] == manager.WordUserAnswers[smallQIdx][groupNumber - 1])
            {
                manager.JudgementResultList[qIdx][smallQIdx][ansIdx] = false;
            }
        }
    }

    /// <summary>
    /// Records which model answer the user matched, by exact value or spelling variant, or -1 if
    /// none. If several match, the last one wins.
    /// </summary>
    private void CorrectGroupIndexCalc(int smallQIdx, int ansIdx)
    {
        manager.WordCorrectGroupIndex[smallQIdx][ansIdx] = -1;
        for (int i = 0; i < manager.WordModelAnswers[smallQIdx][ansIdx].Length; i++)
        {
            if (manager.WordModelAnswers[smallQIdx][ansIdx][i].value.Equals(manager.WordUserAnswers[smallQIdx][ansIdx]) || manager.EachAnswerSpellingInconcistencies[smallQIdx][ansIdx][i].Contains(manager.WordUserAnswers[smallQIdx][ansIdx]))
            {
                manager.WordCorrectGroupIndex[smallQIdx][ansIdx] = i;
            }
        }
    }

    /// <summary>
    /// 順不同グループ内で同じ正解を重複して答えた場合は不正解にする
    /// </summary>
    private void SameGroupIndexJudge(int smallQIdx)
    {
        // Compares each matched blank with every later one. If both are in the same group and
        // matched the same model answer, the later blank is made wrong. For example, with blanks 0
        // and 1 in one group, both accepting "A" or "B", answers "A" and "A" leave blank 0 correct
        // and blank 1 wrong.
        int qIdx = manager.CurrentQuestionIndex - 1;
        for (int prev = 0; prev < manager.WordCorrectGroupIndex[smallQIdx].Count - 1; prev++)
        {
            if (manager.WordCorrectGroupIndex[smallQIdx][prev] != -1)
            {
                for (int next = prev + 1; next < manager.WordCorrectGroupIndex[smallQIdx].Count; next++)
                {
                    if (NoPerticularGroupCheck(smallQIdx, prev, next) && manager.WordCorrectGroupIndex[smallQIdx][next] != -1)
                    {
                        if (manager.WordCorrectGroupIndex[smallQIdx][prev].Equals(manager.WordCorrectGroupIndex[smallQIdx][next]))
                        {
                            manager.JudgementResultList[qIdx][smallQIdx][next] = false;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Two blanks are in the same group when their group arrays are equal element by element and
    /// neither is empty.
    /// </summary>
    private bool NoPerticularGroupCheck(int smallQIdx, int prevCorrectIdx, int correctIdx)
    {
        bool isSameGroup = false;
        if (manager.NoPerticularGroup[smallQIdx][prevCorrectIdx].SequenceEqual(manager.NoPerticularGroup[smallQIdx][correctIdx]) && manager.NoPerticularGroup[smallQIdx][prevCorrectIdx].Length != 0 && manager.NoPerticularGroup[smallQIdx][correctIdx].Length != 0)
        {
            isSameGroup = true;
        }
        return isSameGroup;
    }

    /// <summary>
    /// Correct if the answer equals a model answer (after space removal in math mode) or any
    /// spelling variant, with spaces ignored on both sides. For example, "New York" is accepted for
    /// the variant "NewYork".
    /// </summary>
    private void WordAnswerJudge(int smallQIdx, int ansIdx)
    {
        int qIdx = manager.CurrentQuestionIndex - 1;
        if (CheckWordUserAnswerContained(smallQIdx, ansIdx))
        {
            manager.JudgementResultList[qIdx][smallQIdx][ansIdx] = true;
            return;
        }
        for (int i = 0; i < manager.WordModelAnswers[smallQIdx][ansIdx].Length; i++)
        {
            if (manager.EachAnswerSpellingInconcistencies[smallQIdx][ansIdx][i].Select((string x) => x.Replace(" ", "")).Contains(manager.WordUserAnswers[smallQIdx][ansIdx].Replace(" ", "")))
            {
                manager.JudgementResultList[qIdx][smallQIdx][ansIdx] = true;
                return;
            }
        }
        manager.JudgementResultList[qIdx][smallQIdx][ansIdx] = false;
    }

    /// <summary>
    /// In math mode this removes spaces from the model answers and the user's answer in place, so
    /// later comparisons and the saved answer see the space-free text.
    /// </summary>
    private bool CheckWordUserAnswerContained(int smallQIdx, int ansIdx)
    {
        bool isContained = false;
        foreach (WordTexts modelAnswer in manager.WordModelAnswers[smallQIdx][ansIdx])
        {
            if (wordAnswerFields[smallQIdx][ansIdx].GetComponent<ObjectInfo>().mode == "math_formula")
            {
                modelAnswer.value = modelAnswer.value.Replace(" ", "");
                manager.WordUserAnswers[smallQIdx][ansIdx] = manager.WordUserAnswers[smallQIdx][ansIdx].Replace(" ", "");
            }
            if (modelAnswer.value == manager.WordUserAnswers[smallQIdx][ansIdx])
            {
                isContained = true;
            }
        }
        return isContained;
    }

    /// <summary>
    /// Like WordAnswerJudge, but spelling variants must match including spaces.
    /// </summary>
    private void WordGroupAnswerJudge(int smallQIdx, int ansIdx)
    {
        int qIdx = manager.CurrentQuestionIndex - 1;
        if (CheckWordUserAnswerContained(smallQIdx, ansIdx))
        {
            manager.JudgementResultList[qIdx][smallQIdx][ansIdx] = true;
            return;
        }
        for (int i = 0; i < manager.WordModelAnswers[smallQIdx][ansIdx].Length; i++)
        {
            if (manager.EachAnswerSpellingInconcistencies[smallQIdx][ansIdx][i].Contains(manager.WordUserAnswers[smallQIdx][ansIdx]))
            {
                manager.JudgementResultList[qIdx][smallQIdx][ansIdx] = true;
                return;
            }
        }
        manager.JudgementResultList[qIdx][smallQIdx][ansIdx] = false;
    }

    /// <summary>
    /// Shows a ○ or × for each graded blank, gives wrong blanks the incorrect colors, shows the
    /// model answer, and makes the field read-only. With NoJudgeFlag set, only the model answers
    /// are shown, without marks.
    /// </summary>
    private void SetWordModelAnswer(int smallQIdx)
    {
        int length = manager.WordInputFieldLength[smallQIdx];
        int qIdx = manager.CurrentQuestionIndex - 1;
        if (!manager.NoJudgeFlag)
        {
            for (int i = 0; i < length; i++)
            {
                if (manager.JudgementResultList[qIdx][smallQIdx][i])
                {
                    wordModelAnswerIcons[smallQIdx][i].GetComponentInChildren<Image>().sprite = maruIcon;
                    wordModelAnswerMaruWritingIcons[smallQIdx][i].SetActive(true);
                }
                else
                {
                    wordModelAnswerIcons[smallQIdx][i].GetComponentInChildren<Image>().sprite = batuIcon;
                    Shapes2D.Shape shape = wordContainers[smallQIdx][i].GetComponent<Shapes2D.Shape>();
                    shape.settings.outlineColor = incorrectAnswerBorderColor;
                    shape.settings.fillColor = incorrectAnswerColor;
                    wordModelAnswerBatuWrintingIcons[smallQIdx][i].SetActive(true);
                }
                ControlWordModelAnswer(smallQIdx, i);
                wordModelAnswerIcons[smallQIdx][i].GetComponent<RectTransform>().sizeDelta = new Vector2(34, 35);
                CustomIcon(smallQIdx, i);
                wordAnswerFields[smallQIdx][i].GetComponent<TMP_InputField>().readOnly = true;
            }
            return;
        }
        // Without grading, the icons stay hidden but the model answers are still shown.
        for (int i = 0; i < length; i++)
        {
            wordModelAnswerIcons[smallQIdx][i].SetActive(false);
            wordModelAnswerPanels[smallQIdx][i].SetActive(true);
            ControlWordModelAnswer(smallQIdx, i);
            wordAnswerFields[smallQIdx][i].GetComponent<TMP_InputField>().readOnly = true;
        }
    }

    /// <summary>
    /// Outside Setting.IsDrametia the image icon is used and the hand-drawn ○/× icons set just
    /// before are hidden again. Under Setting.IsDrametia the hand-drawn icons stay.
    /// </summary>
    private void CustomIcon(int smallQIdx, int i)
    {
        if (!Setting.IsDrametia())
        {
            wordModelAnswerIcons[smallQIdx][i].SetActive(true);
            wordModelAnswerMaruWritingIcons[smallQIdx][i].SetActive(false);
            wordModelAnswerBatuWrintingIcons[smallQIdx][i].SetActive(false);
        }
    }

    /// <summary>
    /// Math model answers go, without spaces, into the TEXDraw, which is made 70 high when the
    /// answer contains a fraction. Text answers go into the Text, and the panel grows to 691×104
    /// when the text overflows. Both use the same blue text color.
    /// </summary>
    private void ControlWordModelAnswer(int smallQIdx, int i)
    {
        SetWordModelAnswerTextPositionOpt(smallQIdx, i);
        if (manager.CharacterRecognitionType[smallQIdx] == "math_formula")
        {
            TEXDraw texDraw = wordModelAnswerTexDraws[smallQIdx][i].gameObject.GetComponent<TEXDraw>();
            texDraw.text = manager.WordModelAnswerDisplayText[smallQIdx][i].Replace(" ", "");
            // Any answer containing "frac" gets the taller row, since a stacked fraction needs
            // more height.
            if (IsNeedsMathWrap(texDraw.text))
            {
                Vector2 texDrawSize = wordModelAnswerTexDraws[smallQIdx][i].GetComponent<RectTransform>().sizeDelta;
                texDrawSize.y = 70;
                wordModelAnswerTexDraws[smallQIdx][i].GetComponent<RectTransform>().sizeDelta = texDrawSize;
                Vector2 correctTextSize = correctWordTexts[smallQIdx][i].GetComponent<RectTransform>().sizeDelta;
                correctTextSize.y = 70;
                correctWordTexts[smallQIdx][i].GetComponent<RectTransform>().sizeDelta = correctTextSize;
            }
            wordModelAnswerTexDraws[smallQIdx][i].gameObject.GetComponent<TEXDraw>().color = colorCodeConverter.GetColor("#2878DC");
            return;
        }
        Text modelAnswerText = wordModelAnswerTexts[smallQIdx][i].gameObject.GetComponent<Text>();
        modelAnswerText.text = manager.WordModelAnswerDisplayText[smallQIdx][i];
        if (IsNeedsWrap(modelAnswerText))
        {
            wordModelAnswerPanels[smallQIdx][i].GetComponent<RectTransform>().sizeDelta = new Vector2(691, 104);
            wordModelAnswerTexts[smallQIdx][i].GetComponent<RectTransform>().anchoredPosition = new Vector2(72, -52);
            wordModelAnswerTexts[smallQIdx][i].GetComponent<RectTransform>().sizeDelta = new Vector2(560, 104);
        }
        wordModelAnswerTexts[smallQIdx][i].gameObject.GetComponent<Text>().color = colorCodeConverter.GetColor("#2878DC");
    }

    /// <summary>
    /// Only checks for the substring "frac", so any LaTeX fraction counts.
    /// </summary>
    private bool IsNeedsMathWrap(string str)
    {
        bool isNeedsWrap = false;
        if (str.Contains("frac"))
        {
            isNeedsWrap = true;
        }
        return isNeedsWrap;
    }

    // 記述(文章)
    private void InitEssayObjectValue()
    {
        // Replaces the essay dictionaries before a build, because CreateEssayPrefab Adds to them.
        essayAnswerFields = new Dictionary<int, GameObject[]>();
        essayModelAnswerTexts = new Dictionary<int, GameObject[]>();
        essayCharacterLengthTexts = new Dictionary<int, GameObject[]>();
        selfGradePanels = new Dictionary<int, GameObject[]>();
    }

    /// <summary>
    /// For each essay answer this creates, in layout order, a hidden self-grade panel, the
    /// sub-question name, the answer field and its margins, and a hidden model-answer block. Text
    /// sub-questions use a TMP input field with a character counter; math ones use a TEXDraw field
    /// whose change callback commits at once. Each field's ObjectInfo records its indexes, type "C"
    /// and mode for the click and recognition code.
    /// </summary>
    private void CreateEssayPrefab(int smallQIdx)
    {
        int length = manager.EssayAnswerLength[smallQIdx];
        GameObject[] answerFields = new GameObject[length];
        GameObject[] modelAnswerTexts = new GameObject[length];
        GameObject[] characterLengthTexts = new GameObject[length];
        GameObject[] gradePanels = new GameObject[length];
        for (int i = 0; i < length; i++)
        {
            // Unlike word blanks, the name suffix uses the 0-based answer index.
            string number = string.Format("{0}-{1}", smallQIdx, i);
            int inputNum = i;
            int btnIdx = i;

            // 自己採点パネル
            GameObject cloneObject = controller.CreateGameObject(content.transform, selfGradeButtonPrefabName, false);
            cloneObject.transform.name = string.Format("SelfGradePanel{0}", i + 1);
            // The two self-grade buttons pass true or false with this answer's indexes. btnIdx is
            // a per-iteration copy for the lambdas.
            gradePanels[i] = cloneObject;
            Text selfGradeText = gradePanels[i].transform.Find("SelfGradeText").gameObject.GetComponent<Text>();
            // CustomSelfGradeTextAndFontSize returns the font size as a string, which int.Parse
            // turns into a number.
            selfGradeText.text = CustomSelfGradeTextAndFontSize()["text"];
            selfGradeText.fontSize = int.Parse(CustomSelfGradeTextAndFontSize()["font_size"]);
            Button correct = gradePanels[i].transform.Find("Correct").gameObject.GetComponent<Button>();
            correct.transform.Find("Text").GetComponent<Text>().text = SentenceController.sentence.JudgeText("correct");
            CustomSelfGradeRect(correct.GetComponent<RectTransform>());
            Button incorrect = gradePanels[i].transform.Find("Incorrect").gameObject.GetComponent<Button>();
            incorrect.transform.Find("Text").GetComponent<Text>().text = SentenceController.sentence.JudgeText("incorrect");
            CustomSelfGradeRect(incorrect.GetComponent<RectTransform>());
            correct.onClick.AddListener(() => SelfGradeButtonOnClick(true, smallQIdx, btnIdx));
            incorrect.onClick.AddListener(() => SelfGradeButtonOnClick(false, smallQIdx, btnIdx));
            gradePanels[i].SetActive(false);
            // Called once per answer, so a sub-question with several essay answers shows its name
            // before each one.
            CreateBranchQuestionNamePrefab(smallQIdx);

            // A sub-question missing from CharacterRecognitionType takes this text branch, because
            // only the math branch checks for "math_formula".
            if (manager.CharacterRecognitionType[smallQIdx] != "math_formula")
            {
                cloneObject = controller.CreateGameObject(content.transform, essayFieldPrefabName, false);
                cloneObject.transform.name = "AnswerField" + number;
                answerFields[i] = cloneObject;
                RecognizeEventAddListener(answerFields[i]);
                tabMoveInputFieldList.Add(answerFields[i]);
                TMP_InputField TMP_inputField = answerFields[i].GetComponent<TMP_InputField>();
                Shapes2D.Shape shape = TMP_inputField.transform.gameObject.GetComponent<Shapes2D.Shape>();
                ObjectInfo info = answerFields[i].GetComponent<ObjectInfo>();
                info.smallQIdx = smallQIdx;
                info.ansIdx = inputNum;
                info.type = "C";
                info.tag = ESSAY_OBJECT_TAG;
                info.name = answerFields[i].name;
                if (manager.CharacterRecognitionType.ContainsKey(smallQIdx))
                {
                    info.mode = manager.CharacterRecognitionType[smallQIdx];
                }
                else
                {
                    info.mode = "japanese";
                }
                // onValueChanged updates color and count and may commit early; onEndEdit always
                // commits.
                TMP_inputField.onValueChanged.AddListener((string a) => EssayEditAnswerArea(smallQIdx, inputNum, "normal"));
                TMP_inputField.onEndEdit.AddListener((string a) => EssayGetAnswerValue(smallQIdx, inputNum, "normal"));
                answerFields[i].SetActive(true);

                // 文字数表示
                characterLengthTexts[i] = answerFields[i].transform.Find("EssayCharacterLengthText1").gameObject;
                characterLengthTexts[i].transform.name = "EssayCharacterLengthText" + number;
                // The counter starts from the saved answer's length. For example, "120/100"
                // appears in the warning color.
                string characterText = CustomCharacterText(manager.EssayUserAnswers[smallQIdx][i].Length, manager.EachEssayMaxCharacter[smallQIdx][i]);
                Text lengthText = characterLengthTexts[i].GetComponent<Text>();
                lengthText.text = characterText;
                ChangeCharacterLengthTextColor(lengthText, manager.EssayUserAnswers[smallQIdx][i].Length, manager.EachEssayMaxCharacter[smallQIdx][i]);
                characterLengthTexts[i].SetActive(true);

                // Margins go above and below the model answer, and they exist even before judging.
                cloneObject = controller.CreateGameObject(content.transform, marginPrefabName["essay"], false);
                cloneObject.GetComponent<RectTransform>().sizeDelta = new Vector2(645, 14);
                cloneObject = controller.CreateGameObject(content.transform, essayModelAnswerPrefabName, false);
                cloneObject.transform.name = string.Format("EssayModelAnswer{0}", i + 1);
                modelAnswerTexts[i] = cloneObject;
                modelAnswerTexts[i].SetActive(false);
                controller.CreateGameObject(content.transform, marginPrefabName["essay"], false);
                controller.CreateGameObject(content.transform, marginPrefabName["essay"], false);

                SetUserEssayAnswer(TMP_inputField, info, smallQIdx, i);
                CharacterJudge(shape, TMP_inputField.gameObject);
                // The typing limit of 999 is far above typical maximums, so going over
                // EachEssayMaxCharacter is allowed and shown only through the counter color.
                TMP_inputField.characterLimit = 999;
                Button deleteButton = answerFields[i].transform.Find("DeleteEssayAnswerButton").GetComponent<Button>();
                // The lambda captures this answer's mode and field. Clearing the text fires the
                // edit handlers, which commit the empty value.
                deleteButton.onClick.AddListener(() => DeleteEssayAnswer(info.mode, TMP_inputField, null));
                if (manager.JudgeStatus)
                {
                    deleteButton.gameObject.SetActive(false);
                }
            }
            else
            {
                cloneObject = controller.CreateGameObject(content.transform, essayTEXDrawPrefabName, false);
                cloneObject.transform.name = "AnswerField" + number;
                answerFields[i] = cloneObject;
                RecognizeEventAddListener(answerFields[i]);
                tabMoveInputFieldList.Add(answerFields[i]);
                GameObject answerField = answerFields[i].gameObject;
                Shapes2D.Shape shape = answerFields[i].GetComponent<Shapes2D.Shape>();
                ObjectInfo info = answerFields[i].GetComponent<ObjectInfo>();
                info.smallQIdx = smallQIdx;
                info.ansIdx = inputNum;
                info.type = "C";
                info.tag = ESSAY_OBJECT_TAG;
                info.name = answerFields[i].name;
                if (manager.CharacterRecognitionType.ContainsKey(smallQIdx))
                {
                    info.mode = manager.CharacterRecognitionType[smallQIdx];
                }
                else
                {
                    // This fallback is used only when the sub-question has no recognition type,
                    // which this branch does not reach.
                    info.mode = "math_formula";
                }
                GameObject texDrawObject = answerField.transform.Find("Scroll View/Viewport/Content/TexDraw").gameObject;
                TEXDraw texDraw = texDrawObject.GetComponent<TEXDraw>();
                // TEXDraw changes go straight to EssayGetAnswerValue with "Tex", skipping the edit
                // step the text fields use.
                texDrawObject.GetComponent<TEXDrawCustom>().SetOnChangeCallback(EssayGetAnswerValue, smallQIdx, inputNum, "Tex");

                cloneObject = controller.CreateGameObject(content.transform, marginPrefabName["essay"], false);
                cloneObject.GetComponent<RectTransform>().sizeDelta = new Vector2(645, 14);
                cloneObject = controller.CreateGameObject(content.transform, essayModelAnswerPrefabName, false);
                cloneObject.transform.name = string.Format("EssayModelAnswer{0}", i + 1);
                modelAnswerTexts[i] = cloneObject;
                modelAnswerTexts[i].SetActive(false);
                controller.CreateGameObject(content.transform, marginPrefabName["essay"], false);
                controller.CreateGameObject(content.transform, marginPrefabName["essay"], false);

                SetUserEssayAnswerTEXdraw(texDraw, info, smallQIdx, i);
                CharacterJudge(shape, answerField);
                Button deleteButton = answerFields[i].transform.Find("DeleteEssayAnswerButton").GetComponent<Button>();
                deleteButton.onClick.AddListener(() => DeleteEssayAnswer(info.mode, null, texDraw));
                if (manager.JudgeStatus)
                {
                    deleteButton.gameObject.SetActive(false);
                }
            }
        }
        // Dictionary.Add throws if this smallQIdx was already built in the current build.
        essayAnswerFields.Add(smallQIdx, answerFields);
        essayModelAnswerTexts.Add(smallQIdx, modelAnswerTexts);
        essayCharacterLengthTexts.Add(smallQIdx, characterLengthTexts);
        selfGradePanels.Add(smallQIdx, gradePanels);
    }

    /// <summary>
    /// Clears the widget matching the mode and the ten-key canvas. The caller passes the widget for
    /// that mode and null for the other.
    /// </summary>
    private void DeleteEssayAnswer(string mode, TMP_InputField field = null, TEXDraw texDraw = null)
    {
        if (mode == "math_formula")
        {
            texDraw.text = "";
        }
        else
        {
            field.text = "";
        }
        tenKeyCanvas?.GetComponent<TenKeyCanvas>()?.Clear();
    }

    /// <summary>
    /// Sets up the self-grade buttons once when the panel is enabled. Update repeats the same calls
    /// every frame.
    /// </summary>
    private void SetSelfGradeButtonDisplay(int currentQuestionIndex)
    {
        bool isForcedIncorrect = IsForcedIncorrect(currentQuestionIndex);
        if (manager.AnswerTypeList.ContainsKey(currentQuestionIndex))
        {
            foreach (KeyValuePair<int, string> kv in manager.AnswerTypeList[currentQuestionIndex])
            {
                int smallQIdx = kv.Key;
                string atype = kv.Value;
                // Runs when judged and again in preview; if both flags are set it runs twice with
                // the same result.
                if (manager.JudgeStatus && atype == "C")
                {
                    ChangeSelfGradeButtonStatus(smallQIdx, atype, isForcedIncorrect);
                }
                if (manager.PreviewAnswerDisplayFlag && atype == "C")
                {
                    ChangeSelfGradeButtonStatus(smallQIdx, atype, isForcedIncorrect);
                }
            }
        }
    }

    private void SetUserEssayAnswer(TMP_InputField field, ObjectInfo info, int smallQIdx, int aIdx)
    {
        // An empty saved-answer array means nothing was saved, so the field starts empty.
        if (manager.EssayUserAnswers[smallQIdx].Length != 0)
        {
            field.text = manager.EssayUserAnswers[smallQIdx][aIdx];
        }
        else
        {
            field.text = "";
        }
    }

    private void SetUserEssayAnswerTEXdraw(TEXDraw texDraw, ObjectInfo info, int smallQIdx, int aIdx)
    {
        if (manager.EssayUserAnswers[smallQIdx].Length != 0)
        {
            texDraw.text = manager.EssayUserAnswers[smallQIdx][aIdx];
        }
        else
        {
            texDraw.text = "";
        }
    }

    /// <summary>
    /// Commits an essay answer. TEXDraw text is stored as is. Input text is trimmed, shown trimmed,
    /// and stored after StringConverter.EditText. Both recolor the field and auto-save; essays are
    /// graded only through the self-grade buttons.
    /// </summary>
    public void EssayGetAnswerValue(int smallQIdx, int ansIdx, string textType)
    {
        TMP_InputField inputField = null;
        TEXDraw texDraw = null;
        Shapes2D.Shape shape = null;
        if (essayAnswerFields != null && essayAnswerFields.ContainsKey(smallQIdx) && ansIdx < essayAnswerFields[smallQIdx].Length)
        {
            // "Tex" is passed by the TEXDraw callback of math essay fields, and every other value
            // means a text field.
            if (textType == "Tex")
            {
                texDraw = essayAnswerFields[smallQIdx][ansIdx].transform.Find("Scroll View/Viewport/Content/TexDraw").GetComponent<TEXDraw>();
                shape = essayAnswerFields[smallQIdx][ansIdx].GetComponent<Shapes2D.Shape>();
                manager.EssayUserAnswers[smallQIdx][ansIdx] = texDraw.text;
                CharacterJudge(shape, shape.gameObject);
            }
            else
            {
                inputField = essayAnswerFields[smallQIdx][ansIdx].GetComponent<TMP_InputField>();
                shape = inputField.transform.gameObject.GetComponent<Shapes2D.Shape>();
                // Writing back the trimmed text raises onValueChanged, so EssayEditAnswerArea runs
                // again.
                inputField.text = inputField.text.Trim();
                manager.EssayUserAnswers[smallQIdx][ansIdx] = stringConverter.EditText(inputField.text);
                CharacterJudge(shape, inputField.gameObject);
            }
            EveryConfirmationEssayInputFieldSaveProcess();
        }
    }

    /// <summary>
    /// Runs on each keystroke. The field is recolored and the counter updated. The answer is
    /// committed at once only in handwriting mode, on the mobile WebGL platform, or when the field
    /// is empty.
    /// </summary>
    public void EssayEditAnswerArea(int smallQIdx, int ansIdx, string textType)
    {
        if (essayAnswerFields.ContainsKey(smallQIdx) && ansIdx < essayAnswerFields[smallQIdx].Length)
        {
            TMP_InputField inputField = essayAnswerFields[smallQIdx][ansIdx].GetComponent<TMP_InputField>();
            Shapes2D.Shape shape = inputField.transform.gameObject.GetComponent<Shapes2D.Shape>();
            CharacterJudge(shape, inputField.gameObject);
            int characterLength = inputField.text.Length;
            CharacterLengthText(smallQIdx, ansIdx, characterLength);
            if (isTextRecognizeMode || inputField.text == "" || Setting.WEBGL_MOBILE_PLATFORM)
            {
                EssayGetAnswerValue(smallQIdx, ansIdx, textType);
            }
        }
    }

    /// <summary>
    /// Only text essay answers have counters; a missing smallQIdx or out-of-range index does
    /// nothing.
    /// </summary>
    private void CharacterLengthText(int smallQIdx, int ansIdx, int characterLength)
    {
        if (essayCharacterLengthTexts.ContainsKey(smallQIdx) && ansIdx < essayCharacterLengthTexts[smallQIdx].Length)
        {
            Text lengthText = essayCharacterLengthTexts[smallQIdx][ansIdx].GetComponent<Text>();
            lengthText.text = CustomCharacterText(characterLength, manager.EachEssayMaxCharacter[smallQIdx][ansIdx]);
            ChangeCharacterLengthTextColor(lengthText, characterLength, manager.EachEssayMaxCharacter[smallQIdx][ansIdx]);
        }
    }

    /// <summary>
    /// The warning color appears only above the maximum; exactly at the maximum uses the normal
    /// color.
    /// </summary>
    private void ChangeCharacterLengthTextColor(Text characterLengthText, int characterLength, int maxCharacter)
    {
        if (characterLength > maxCharacter)
        {
            characterLengthText.color = inputEssayCharacterTextColor;
        }
        else
        {
            characterLengthText.color = noInputEssayCharacterTextColor;
        }
    }

    /// <summary>
    /// Essay answers are saved without automatic grading.
    /// </summary>
    public void EveryConfirmationEssayInputFieldSaveProcess()
    {
        saveSetting.AutoSave();
    }

    private void SetEssayAnswerArea(int smallQIdx)
    {
        CreateEssayPrefab(smallQIdx);
    }

    /// <summary>
    /// Once judged, every answer shows its self-grade buttons and a model-answer block. Each block
    /// shows the "correct" label followed by the first entry of EssayModelAnswers for the
    /// sub-question. Text fields become read-only, and math answers are shown in a TEXDraw.
    /// </summary>
    private void SetEssayModelAnswer(int smallQIdx)
    {
        int length = manager.EssayAnswerLength[smallQIdx];
        for (int i = 0; i < length; i++)
        {
            GameObject answerField = essayAnswerFields[smallQIdx][i];
            GameObject gradePanel = selfGradePanels[smallQIdx][i];
            GameObject modelAnswer = essayModelAnswerTexts[smallQIdx][i];
            gradePanel.SetActive(true);
            gradePanel.transform.Find("SelfGradeText").gameObject.SetActive(true);
            gradePanel.transform.Find("Correct").gameObject.SetActive(true);
            gradePanel.transform.Find("Incorrect").gameObject.SetActive(true);
            if (manager.CharacterRecognitionType[smallQIdx] != "math_formula")
            {
                GameObject modelAnswerText = modelAnswer.transform.Find("Viewport/Content/Text_TMP").gameObject;
                // Index 0 is used for every answer index i, so each answer of a sub-question shows
                // the same model text.
                modelAnswerText.GetComponent<TMP_Text>().text = SentenceController.sentence.JudgeText("correct") + "：" + manager.EssayModelAnswers[smallQIdx][0];
                modelAnswer.SetActive(true);
                modelAnswerText.SetActive(true);
                answerField.GetComponent<TMP_InputField>().readOnly = true;
            }
            else
            {
                GameObject modelAnswerTexDraw = modelAnswer.transform.Find("Viewport/Content/TexDraw").gameObject;
                modelAnswerTexDraw.GetComponent<TEXDraw>().text = SentenceController.sentence.JudgeText("correct") + "：" + manager.EssayModelAnswers[smallQIdx][0];
                modelAnswer.SetActive(true);
                modelAnswerTexDraw.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Records the user's self-grade for one essay answer. SelfGradeStatusEachQuestion uses the
    /// 1-based question number and is marked only if that entry already exists. The result is
    /// written to JudgementResultList, the button colors swap, and the review flag is set to the
    /// opposite of the grade. The review is saved before the auto-save.
    /// </summary>
    public void SelfGradeButtonOnClick(bool isCorrect, int smallQIdx, int answerIdx)
    {
        int questionIndex = manager.CurrentQuestionIndex;
        if (selfGradePanels.ContainsKey(smallQIdx) && answerIdx < selfGradePanels[smallQIdx].Length)
        {
            if (manager.SelfGradeStatusEachQuestion.ContainsKey(questionIndex) && manager.SelfGradeStatusEachQuestion[questionIndex].ContainsKey(smallQIdx))
            {
                manager.SelfGradeStatusEachQuestion[questionIndex][smallQIdx][answerIdx] = true;
            }
            GameObject correct = selfGradePanels[smallQIdx][answerIdx].transform.Find("Correct").gameObject;
            GameObject incorrect = selfGradePanels[smallQIdx][answerIdx].transform.Find("Incorrect").gameObject;
            Image correctIcon = correct.transform.Find("Icon").GetComponent<Image>();
            Image incorrectIcon = incorrect.transform.Find("Icon").GetComponent<Image>();
            Shapes2D.Shape correctShape = correct.GetComponent<Shapes2D.Shape>();
            Shapes2D.Shape incorrectShape = incorrect.GetComponent<Shapes2D.Shape>();
            Text correctText = correct.transform.Find("Text").GetComponent<Text>();
            Text incorrectText = incorrect.transform.Find("Text").GetComponent<Text>();
            if (isCorrect)
            {
                EssayJudgementUpdate(questionIndex, smallQIdx, answerIdx, true);
                SelfGradeCorrectButtonDisplay(correctIcon, correctText, correctShape, incorrectIcon, incorrectText, incorrectShape);
                // ReviewFlagValues is 0-based, hence questionIndex - 1. Grading correct clears the
                // review mark; grading incorrect sets it.
                manager.ReviewFlagValues[questionIndex - 1] = false;
            }
            else
            {
                EssayJudgementUpdate(questionIndex, smallQIdx, answerIdx, false);
                SelfGradeIncorrectButtonDisplay(correctIcon, correctText, correctShape, incorrectIcon, incorrectText, incorrectShape);
                manager.ReviewFlagValues[questionIndex - 1] = true;
            }
            // controller.ReviewSaveProcess stores the review flag before SaveSetting.AutoSave
            // runs.
            controller.ReviewSaveProcess(questionIndex - 1);
            saveSetting.AutoSave();
            manager.PushSelfGradeButtonFlag = true;
        }
    }

    /// <summary>
    /// Shows ○ as the chosen grade and × as not chosen. Outline, fill, shadow, icon and text color
    /// all change together.
    /// </summary>
    private void SelfGradeCorrectButtonDisplay(Image correctIcon, Text correctText, Shapes2D.Shape correctShape, Image incorrectIcon, Text incorrectText, Shapes2D.Shape incorrectShape)
    {
        correctShape.settings.outlineColor = selfGradeCorrectActiveColor;
        correctShape.settings.fillColor = selfGradeCorrectActiveColor;
        correctShape.settings.fillColor2 = selfGradeCorrectActiveColor_shadow;
        correctIcon.sprite = maru_active;
        correctText.color = selfGradeCorrectActiveTextColor;
        incorrectShape.settings.outlineColor = selfGradeIncorrectInactiveColor;
        incorrectShape.settings.fillColor = selfGradeIncorrectInactiveColor;
        incorrectShape.settings.fillColor2 = selfGradeIncorrectInactiveColor_shadow;
        incorrectIcon.sprite = batu_inactive;
        incorrectText.color = selfGradeIncorrectInactiveTextColor;
    }

    /// <summary>
    /// Shows × as the chosen grade and ○ as not chosen.
    /// </summary>
    private void SelfGradeIncorrectButtonDisplay(Image correctIcon, Text correctText, Shapes2D.Shape correctShape, Image incorrectIcon, Text incorrectText, Shapes2D.Shape incorrectShape)
    {
        correctShape.settings.outlineColor = selfGradeCorrectInactiveColor;
        correctShape.settings.fillColor = selfGradeCorrectInactiveColor;
        correctShape.settings.fillColor2 = selfGradeCorrectInactiveColor_shadow;
        correctIcon.sprite = maru_inactive;
        correctText.color = selfGradeCorrectInactiveTextColor;
        incorrectShape.settings.outlineColor = selfGradeIncorrectActiveColor;
        incorrectShape.settings.fillColor = selfGradeIncorrectActiveColor;
        incorrectShape.settings.fillColor2 = selfGradeIncorrectActiveColor_shadow;
        incorrectIcon.sprite = batu_active;
        incorrectText.color = selfGradeIncorrectActiveTextColor;
    }

    /// <summary>
    /// Writes only when the sub-question and answer index exist in the 0-based result list;
    /// otherwise nothing happens.
    /// </summary>
    private void EssayJudgementUpdate(int currentQuestionIndex, int smallQIdx, int answerIdx, bool result)
    {
        if (manager.JudgementResultList[currentQuestionIndex - 1].ContainsKey(smallQIdx) && answerIdx < manager.JudgementResultList[currentQuestionIndex - 1][smallQIdx].Count)
        {
            manager.JudgementResultList[currentQuestionIndex - 1][smallQIdx][answerIdx] = result;
        }
    }

    /// <summary>
    /// Called from Update every frame while judged or in preview. It paints each essay answer's
    /// self-grade buttons and sets whether they react. Graded answers show their stored result,
    /// empty answers are forced wrong, and the rest show both buttons neutral. The rules after that
    /// can only disable the buttons.
    /// </summary>
    private void ChangeSelfGradeButtonStatus(int smallQIdx, string atype, bool isForcedIncorrect)
    {
        int questionIndex = manager.CurrentQuestionIndex;
        if (manager.EssayAnswerLength.ContainsKey(smallQIdx))
        {
            for (int i = 0; i < manager.EssayAnswerLength[smallQIdx]; i++)
            {
                correctButton = selfGradePanels[smallQIdx][i].gameObject.transform.Find("Correct").gameObject;
                incorrectButton = selfGradePanels[smallQIdx][i].gameObject.transform.Find("Incorrect").gameObject;
                Image correctIcon = correctButton.transform.Find("Icon").GetComponent<Image>();
                Image incorrectIcon = incorrectButton.transform.Find("Icon").GetComponent<Image>();
                Text correctText = correctButton.transform.Find("Text").GetComponent<Text>();
                Text incorrectText = incorrectButton.transform.Find("Text").GetComponent<Text>();
                bool isSelfGradeFinish = IsSelfGradeFinish(questionIndex, smallQIdx, i);
                Shapes2D.Shape correctShape = correctButton.GetComponent<Shapes2D.Shape>();
                Shapes2D.Shape incorrectShape = incorrectButton.GetComponent<Shapes2D.Shape>();
                // Both checks read the same stored result, so exactly one display is applied.
                if (isSelfGradeFinish)
                {
                    if (manager.JudgementResultList[questionIndex - 1][smallQIdx][i])
                    {
                        SelfGradeCorrectButtonDisplay(correctIcon, correctText, correctShape, incorrectIcon, incorrectText, incorrectShape);
                    }
                    if (!manager.JudgementResultList[questionIndex - 1][smallQIdx][i])
                    {
                        SelfGradeIncorrectButtonDisplay(correctIcon, correctText, correctShape, incorrectIcon, incorrectText, incorrectShape);
                    }
                }
                else if (string.IsNullOrEmpty(manager.EssayUserAnswers[smallQIdx][i]))
                {
                    // 未回答は不正解扱い
                    manager.JudgementResultList[questionIndex - 1][smallQIdx][i] = false;
                    SelfGradeIncorrectButtonDisplay(correctIcon, correctText, correctShape, incorrectIcon, incorrectText, incorrectShape);
                }
                else
                {
                    // An answer with text that has not been graded shows both buttons inactive,
                    // waiting for the user.
                    NotSelfGradeButtonDisplay(correctIcon, correctText, correctShape, incorrectIcon, incorrectText, incorrectShape);
                }
                // When JudgeTypes marks the question and another sub-question is wrong, the essay
                // is forced wrong and locked. PushSelfGradeButtonFlag is also set, the same way a
                // button press sets it.
                if (manager.JudgeTypes[questionIndex - 1])
                {
                    if (isForcedIncorrect)
                    {
                        correctButton = selfGradePanels[smallQIdx][i].gameObject.transform.Find("Correct").gameObject;
                        incorrectButton = selfGradePanels[smallQIdx][i].gameObject.transform.Find("Incorrect").gameObject;
                        correctButton.GetComponent<Button>().enabled = false;
                        incorrectButton.GetComponent<Button>().enabled = false;
                        SelfGradeIncorrectButtonDisplay(correctIcon, correctText, correctShape, incorrectIcon, incorrectText, incorrectShape);
                        manager.JudgementResultList[questionIndex - 1][smallQIdx][i] = false;
                        manager.PushSelfGradeButtonFlag = true;
                    }
                    else
                    {
                        correctButton.GetComponent<Button>().enabled = true;
                        incorrectButton.GetComponent<Button>().enabled = true;
                    }
                }
                // Empty answers and preview mode disable both buttons. These checks come last, so
                // they override the enabling above.
                if (manager.EssayUserAnswers[smallQIdx][i] == "")
                {
                    correctButton.GetComponent<Button>().enabled = false;
                    incorrectButton.GetComponent<Button>().enabled = false;
                }
                if (manager.PreviewAnswerDisplayFlag)
                {
                    correctButton.GetComponent<Button>().enabled = false;
                    incorrectButton.GetComponent<Button>().enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Both buttons inactive: the state before the user has graded.
    /// </summary>
    private void NotSelfGradeButtonDisplay(Image correctIcon, Text correctText, Shapes2D.Shape correctShape, Image incorrectIcon, Text incorrectText, Shapes2D.Shape incorrectShape)
    {
        correctShape.settings.outlineColor = selfGradeCorrectInactiveColor;
        correctShape.settings.fillColor = selfGradeCorrectInactiveColor;
        correctShape.settings.fillColor2 = selfGradeCorrectInactiveColor_shadow;
        correctIcon.sprite = maru_inactive;
        correctText.color = selfGradeCorrectInactiveTextColor;
        incorrectShape.settings.outlineColor = selfGradeIncorrectInactiveColor;
        incorrectShape.settings.fillColor = selfGradeIncorrectInactiveColor;
        incorrectShape.settings.fillColor2 = selfGradeIncorrectInactiveColor_shadow;
        incorrectIcon.sprite = batu_inactive;
        incorrectText.color = selfGradeIncorrectInactiveTextColor;
    }

    /// <summary>
    /// 記述以外の小問に不正解があれば、自己採点を強制的に不正解にする
    /// </summary>
    private bool IsForcedIncorrect(int currentQuestionIndex)
    {
        // True if any non-essay sub-question of the question has a wrong result. When that
        // sub-question has a self-grade status entry, it counts only once every entry of that
        // status is true. The status dictionary uses the 1-based question number, hence
        // currentQuestionIndex + 1, while JudgementResultList uses the 0-based index.
        bool isForcedIncorrect = false;
        if (manager.AnswerTypeList.ContainsKey(currentQuestionIndex))
        {
            foreach (KeyValuePair<int, string> kv in manager.AnswerTypeList[currentQuestionIndex])
            {
                int smallQIdx = kv.Key;
                if (kv.Value != "C")
                {
                    if (manager.SelfGradeStatusEachQuestion.ContainsKey(currentQuestionIndex + 1) && manager.SelfGradeStatusEachQuestion[currentQuestionIndex + 1].ContainsKey(smallQIdx))
                    {
                        if (manager.SelfGradeStatusEachQuestion[currentQuestionIndex + 1][smallQIdx].All((bool value) => value))
                        {
                            if (!manager.JudgementResultList[currentQuestionIndex][smallQIdx].All((bool value) => value))
                            {
                                isForcedIncorrect = true;
                            }
                        }
                    }
                    else if (!manager.JudgementResultList[currentQuestionIndex][smallQIdx].All((bool value) => value))
                    {
                        // With no self-grade status for that sub-question, any false result forces
                        // the essay to be wrong.
                        isForcedIncorrect = true;
                    }
                }
            }
        }
        return isForcedIncorrect;
    }

    /// <summary>
    /// True only when a status entry exists for the 1-based question and sub-question and the
    /// answer's flag is set.
    /// </summary>
    private bool IsSelfGradeFinish(int currentQuestionIndex, int smallQIdx, int i)
    {
        bool isFinish = false;
        if (manager.SelfGradeStatusEachQuestion.ContainsKey(currentQuestionIndex) && manager.SelfGradeStatusEachQuestion[currentQuestionIndex].ContainsKey(smallQIdx) && manager.SelfGradeStatusEachQuestion[currentQuestionIndex][smallQIdx][i])
        {
            isFinish = true;
        }
        return isFinish;
    }

    private string CustomCharacterText(int characterLength, int maxCharacter)
    {
        if (Setting.CheckUIType() == "drametia_lower")
        {
            return "もじカウント :\u3000" + characterLength + "/" + maxCharacter + "もじ";
        }
        return "文字カウント :\u3000" + characterLength + "/" + maxCharacter + "文字";
    }

    /// <summary>
    /// Returns the instruction text and font size for the UI type. Both lower and upper variants,
    /// and one specific WorkBookId, use 17; the default uses 24.
    /// </summary>
    private Dictionary<string, string> CustomSelfGradeTextAndFontSize()
    {
        Dictionary<string, string> textAndFontSize = new Dictionary<string, string>();
        if (Setting.CheckUIType() == "drametia_lower")
        {
            textAndFontSize.Add("text", "せいかいの れいを みて\nじぶんで こたえあわせを しよう");
            textAndFontSize.Add("font_size", "17");
        }
        else if (Setting.CheckUIType() == "drametia_upper" || manager.WorkBookId == "f4d7bd3c-6826-4872-8393-8fc41b85f855")
        {
            textAndFontSize.Add("text", "せいかいのれいを見て\n自分で答え合わせしよう");
            textAndFontSize.Add("font_size", "17");
        }
        else
        {
            textAndFontSize.Add("text", "正解例を参考に自己採点しよう");
            textAndFontSize.Add("font_size", "24");
        }
        return textAndFontSize;
    }

    /// <summary>
    /// Under Setting.IsDrametia only the vertical position changes, to -98.
    /// </summary>
    private void CustomSelfGradeRect(RectTransform selfGradeRect)
    {
        if (Setting.IsDrametia())
        {
            selfGradeRect.anchoredPosition = new Vector2(selfGradeRect.anchoredPosition.x, -98);
        }
    }

    // タブキーでの入力欄移動
    private void InputFieldScrollOptimizeProcess()
    {
        // Runs only while a word or essay field is selected, so Tab does nothing after a click
        // clears the selection.
        if (currentSelectInputField != null)
        {
            WindowsInputFieldTabMoveProcess();
            InputFieldTabMoveScroll();
        }
    }

    private void WindowsInputFieldTabMoveProcess()
    {
        int compositionLength = Input.compositionString.Length;
        // Tab is ignored while IME composition text is pending, so a Tab used to confirm a
        // conversion does not move focus.
        if (Input.GetKeyDown(KeyCode.Tab) && compositionLength <= 0)
        {
            TabPushInputFieldCursorMove();
        }
    }

    /// <summary>
    /// Choice panels tagged SelectAnswerField never count as focused.
    /// </summary>
    private bool IsTabInputFieldFocused(GameObject tabMoveInputField)
    {
        bool isFocused = false;
        TMP_InputField inputField = tabMoveInputField.GetComponent<TMP_InputField>();
        if (inputField != null && inputField.isFocused)
        {
            isFocused = true;
        }
        if (tabMoveInputField.tag == "SelectAnswerField")
        {
            isFocused = false;
        }
        return isFocused;
    }

    /// <summary>
    /// Finds the first focused field in the Tab list and scrolls only when that index differs from
    /// the last frame. Index 0 resets the content to the top. Other indexes map to a normalized
    /// position: with 10 entries, index 3 gives 1 - 3/9 ≈ 0.667.
    /// </summary>
    private void InputFieldTabMoveScroll()
    {
        int focusedIndex = -1;
        for (int i = 0; i < tabMoveInputFieldList.Count; i++)
        {
            if (IsTabInputFieldFocused(tabMoveInputFieldList[i]))
            {
                focusedIndex = i;
                break;
            }
        }
        if (saveSelectInputField != focusedIndex)
        {
            if (focusedIndex != -1)
            {
                Vector2 contentPosition = content.GetComponent<RectTransform>().anchoredPosition;
                if (focusedIndex == 0)
                {
                    content.GetComponent<RectTransform>().anchoredPosition = new Vector2(contentPosition.x, 0);
                }
                else if (0f <= scrollRect.verticalNormalizedPosition)
                {
                    scrollRect.verticalNormalizedPosition = Mathf.Clamp01(1f - focusedIndex / (tabMoveInputFieldList.Count - 1f));
                }
            }
            saveSelectInputField = focusedIndex;
        }
    }

    /// <summary>
    /// Finds the selected field in the Tab list by its sub-question and answer index and activates
    /// the next entry, wrapping from the last entry to the first word or essay field.
    /// </summary>
    private void TabPushInputFieldCursorMove()
    {
        int lastInputIdx = tabMoveInputFieldList.Count - 1;
        int firstInputIdx = GetFirstInputIndex();
        ObjectInfo currentInfo = currentSelectInputField.GetComponent<ObjectInfo>();
        for (int i = 0; i < tabMoveInputFieldList.Count; i++)
        {
            ObjectInfo info = tabMoveInputFieldList[i].GetComponent<ObjectInfo>();
            if (currentInfo.smallQIdx == info.smallQIdx && currentInfo.ansIdx == info.ansIdx)
            {
                if (TargetInputFieldActivate(i, firstInputIdx, lastInputIdx))
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Returns the first word or essay field in the Tab list, skipping choice panels; if there is
    /// none, 0.
    /// </summary>
    private int GetFirstInputIndex()
    {
        int firstIndex = 0;
        for (int i = 0; i < tabMoveInputFieldList.Count; i++)
        {
            if (tabMoveInputFieldList[i].tag == WORD_OBJECT_TAG || tabMoveInputFieldList[i].tag == ESSAY_OBJECT_TAG)
            {
                firstIndex = i;
                break;
            }
        }
        return firstIndex;
    }

    /// <summary>
    /// Both branches activate a field and return true, so the first match ends the search.
    /// </summary>
    private bool TargetInputFieldActivate(int inputNum, int firstInputIdx, int lastInputIdx)
    {
        bool isActivated = false;
        if (inputNum == lastInputIdx)
        {
            currentSelectInputField = tabMoveInputFieldList[firstInputIdx];
            currentSelectInputField.GetComponent<TMP_InputField>().ActivateInputField();
            isActivated = true;
        }
        else
        {
            currentSelectInputField = tabMoveInputFieldList[inputNum + 1];
            currentSelectInputField.GetComponent<TMP_InputField>().ActivateInputField();
            isActivated = true;
        }
        return isActivated;
    }

    /// <summary>
    /// 未入力の入力欄へフォーカスを当てる
    /// </summary>
    private void FocusBlankInputField()
    {
        // Focuses the first empty word or essay field, in AnswerTypeList order. It stops at the
        // first choice sub-question that still has an empty slot, so focus never jumps past an
        // unanswered choice. It does nothing in handwriting mode or for types outside
        // FocusTargetQuestionTypes.
        if (!FocusTargetQuestionTypes.Contains(manager.QuestionType))
        {
            return;
        }
        if (isTextRecognizeMode)
        {
            return;
        }
        int currentQuestionIndex = manager.CurrentQuestionIndex - 1;
        foreach (KeyValuePair<int, string> kv in manager.AnswerTypeList[currentQuestionIndex])
        {
            if (kv.Value == "B")
            {
                // 未選択の選択肢があればそこで止める
                if (!manager.EachUserSelectedAnswers.ContainsKey(kv.Key) || manager.EachUserSelectedAnswers[kv.Key].Any((List<string> value) => value.Count == 0))
                {
                    return;
                }
                continue;
            }
            // Types other than A, B and C are skipped.
            GameObject[] fields;
            if (kv.Value == "A")
            {
                fields = wordAnswerFields[kv.Key];
            }
            else if (kv.Value == "C")
            {
                fields = essayAnswerFields[kv.Key];
            }
            else
            {
                continue;
            }
            foreach (GameObject field in fields)
            {
                TMP_InputField inputField = field.GetComponent<TMP_InputField>();
                // Only TMP input fields are checked. Math essay fields have no TMP_InputField, so
                // this test skips them.
                if (inputField != null && string.IsNullOrEmpty(inputField.text))
                {
                    inputField.ActivateInputField();
                    currentSelectInputField = field;
                    // The scroll target is proportional to the sub-question's position: with 4
                    // sub-questions, key 2 gives 1 - 2/3 ≈ 0.333.
                    float position = Mathf.Clamp01(1f - kv.Key / (manager.AnswerTypeList[currentQuestionIndex].Count - 1f));
                    StartCoroutine(UpdateScrollPosition(position));
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Nothing happens when the target is the top (1) or the content fits without a scrollbar.
    /// Otherwise the position is set, the loop waits one frame at a time until layout moves it
    /// away, and then the target is set once more.
    /// </summary>
    private IEnumerator UpdateScrollPosition(float verticalNormalizedPosition)
    {
        if (verticalNormalizedPosition == 1f || !scrollbarObj.activeSelf)
        {
            yield break;
        }
        scrollRect.verticalNormalizedPosition = verticalNormalizedPosition;
        // レイアウト更新で位置が戻されるまで待ってから再設定する
        do
        {
            yield return null;
        } while (scrollRect.verticalNormalizedPosition == verticalNormalizedPosition);
        scrollRect.verticalNormalizedPosition = verticalNormalizedPosition;
    }

    /// <summary>
    /// Drops every cached reference when the component is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        manager = null;
        controller = null;
        colorCodeConverter = null;
        stringConverter = null;
        recognizePopupMoveHandler = null;
        currentUserSelectAnswers = null;
        contentTransform = null;
        content = null;
        margin = null;
        descAndMessageButton = null;
        reviewButton = null;
        descriptionButton = null;
        messageButton = null;
        commonAnswerPanel = null;
        answerMenuPanel = null;
        toggleAnswerField = null;
        selectFieldPrefab = null;
        eachAnswerFieldPanels = null;
        eachSelectedButtons = null;
        eachModelAnswerIcons = null;
        eachModelAnswerTexts = null;
        essayAnswerFields = null;
        essayModelAnswerTexts = null;
        essayCharacterLengthTexts = null;
        selfGradePanels = null;
        correctButton = null;
        incorrectButton = null;
        wordAnswerFieldPanels = null;
        wordAnswerFields = null;
        wordAnswerFieldsInputTexts = null;
        wordAnswerFieldsInputTexDraws = null;
        wordAnswerCaptions = null;
        wordAnswerOutsideCaptionPanels = null;
        wordModelAnswerPanels = null;
        wordContainers = null;
        correctWordTexts = null;
        wordModelAnswerTexts = null;
        wordModelAnswerTexDraws = null;
        wordModelAnswerIcons = null;
        wordModelAnswerMaruWritingIcons = null;
        wordAnswerDeleteButtons = null;
        saveSetting = null;
        currentSelectInputField = null;
        tabMoveInputFieldList = null;
        scrollRect = null;
        scrollbarObj = null;
        downArrow = null;
        maruIcon = null;
        batuIcon = null;
        maru_active = null;
        maru_inactive = null;
        batu_active = null;
        batu_inactive = null;
        recogMenuPanel = null;
        ca = null;
        textRecognizeCanvas = null;
        recogPanelRect = null;
        textDraw = null;
        recognizeCloseButton = null;
        textRecognizeButton = null;
        recognizeReturnButton = null;
        recognizeDestroyButton = null;
        removeAllTextButton = null;
        recogPrevDescription = null;
        recogAfterDescription = null;
        afterRecognizePanel = null;
        afterRecognizeContent = null;
        afterRecognizeTexDraw = null;
        afterRecognizeInputField = null;
        afterRecognizeWordContent = null;
        afterRecognizeWordInputField = null;
        afterRecognizeWordTexDraw = null;
        reflectAnswerFieldButton = null;
        afterRecognizeTextScrollView = null;
        afterRecognizeTextScrollbar = null;
        ruledLinePanel = null;
        englishRuledLinePanel1 = null;
        englishRuledLinePanel2 = null;
        localSaveJson = null;
        tenKeyCanvas = null;
        tenKeyPanelRect = null;
    }
}
