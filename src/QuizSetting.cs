/*
 * Builds the study screen for a bundle of questions and fills the shared Manager with the data
 * derived from that bundle. QuestionInit finds the sibling setting components and instantiates
 * every named canvas prefab, caching the panels it later toggles. It then reads the bundle JSON
 * from a review, study or preview data object, parses it, and writes per-question arrays, lists
 * and dictionaries onto the Manager, indexed by question position. Image ids gathered on the way
 * are resolved from info files on the device; audio ids go through a media API request whose
 * callbacks end in FinishLoadingMedia. FinishLoadingMedia hides every panel, sets up the current
 * question through the type-specific setting components, restores saved answers, and turns on only
 * the canvases and panels that question type needs, with their sorting orders.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using BestHTTP;
using UnityEngine.Networking;
using System.Net.Http;
using ImaginationOverflow.UniversalDeepLinking;

/// <summary>
/// Every screen method depends on panel fields that InitSceneUsedObject assigns. Those fields are
/// null until QuestionInit has run, so nothing here can be called before it. Most derived state is
/// written to the Manager rather than kept in this component.
/// </summary>
public class QuizSetting : MonoBehaviour
{
    /// <summary>
    /// Parsed bundle for the whole session, set in QuestionInit. QuestionPanelInitialize indexes
    /// json.questions with the 1-based current index minus one, so it must be set before any screen
    /// is built.
    /// </summary>
    [SerializeField] public QuestionBundleData json;

    /// <summary>
    /// Receives nearly everything QuestionInit derives: per-question arrays sized to QuestionCount
    /// and dictionaries keyed by question position.
    /// </summary>
    private Manager manager;

    private WorkbooksManager wb;

    private Controller c;

    private StreamWriter writer;

    private SelectSetting ss;

    private WordSetting ws;

    private EssaySetting es;

    private MarkerSetting ms;

    private TapSetting ts;

    private FreelineSetting fs;

    private DNDSetting ds;

    private CombiSetting cs;

    // イラストを読み込んだらいろんな色を変えるための準備 
    private Jaltalia.ColorCodeConverter colorCodeConverter;
    private Jaltalia.StringConverter stringConverter;

    /// <summary>
    /// Maps each prefab name to the Canvas on its instance. SetSceneObject adds an entry only the
    /// first time a name is seen. SetCanvasSortOrder, DrawSkillCanvasSortOrder and
    /// BackgroundSetting look canvases up here by name.
    /// </summary>
    private Dictionary<string, Canvas> canvasDict; 

    /// <summary>
    /// InitSceneUsedObject instantiates each of these once, in this order, and SetCanvasSortOrder
    /// walks the same array. A new canvas added here needs a branch in SetSceneObject if its child
    /// panels are to be cached.
    /// </summary>
    private string[] sceneUsedPrefabNames = {
        "AudioCanvas",
        "BackgroundCanvas",
        "CombiCanvas",
        "ContentCanvas",
        "DNDCanvas",
        "DNDFooterCanvas",
        "ExpAndLinkPopupCanvas",
        "FooterCanvas",
        "FooterPopupCanvas",
        "GradeResultCanvas",
        "HeaderCanvas",
        "MarkerCanvas",
        "MemoDisplayButtonCanvas",
        "MessageCanvas",
        "NoSkillAnswerCanvas",
        "PencilFooterCanvas",
        "SkillQuestionPopupCanvas",
        "TutorialCanvas",
        "SkillImageScaleHeaderCanvas",
        "OnlySkillBackgroundCanvas",
        "MultiSkillBackgroundCanvas",
        "SkillImageCanvas",
        "SkillQuestionTitlePanelCanvas",
        "SkillQuestionPanelCanvas",
        "NoSkillQuestionTitleCanvas",
    };

    /// <summary>
    /// SetCanvasSortOrder skips these names, so they keep the orders SetSceneObject gave them.
    /// Those are 10 for the background, 100 for the popups, message and tutorial, and 0 for the
    /// scale header. The one exception is BackgroundCanvas, which is raised to 80 whenever the
    /// grade result canvas is in the used list.
    /// </summary>
    private string[] notSetPrefabNames = {
        "BackgroundCanvas",
        "ExpAndLinkPopupCanvas",
        "FooterPopupCanvas",
        "MessageCanvas",
        "SkillQuestionPopupCanvas",
        "TutorialCanvas",
        "SkillImageScaleHeaderCanvas",
    };

    private string[] drawPrefabNames = {
        "OnlySkillBackgroundCanvas",
        "SkillImageCanvas",
        "MultiSkillBackgroundCanvas",
    };


    // 色のカラーコード
    private Color headerColor_answer;
    /// <summary>
    /// BackgroundSetting chooses between the _answer and _grade colors using manager.JudgeStatus.
    /// </summary>
    private Color mainColor_answer;
    private Color footerColor_answer;
    private Color headerColor_grade;
    private Color mainColor_grade;
    private Color footerColor_grade;

    // 必要なオブジェクト
    private GameObject commonContent;
    private GameObject skillContent;
    private GameObject gradeButton;
    private GameObject commonAnswersPanel;
    private GameObject noSkillQuestionBg;
    private GameObject noSkillQuestionAnswerMenuPanel;
    private GameObject footer;
    private GameObject pencilFooter;
    private GameObject dragDropScreen;
    private GameObject markerScreen;
    private GameObject questionTitlePanel;
    private GameObject questionPanel;
    private GameObject skillQuestionTitlePanel;
    private GameObject skillQuestionPanel;
    private GameObject connectLineScreen;
    private GameObject multiDragDropFooter;
    private GameObject skillImageScaleHeaderBg;
    private GameObject audioContainer;
    private GameObject memoDisplayButton;
    /// <summary>
    /// Distinct, non-empty image ids gathered across all processed questions, in the order first
    /// met. The Contains checks before each Add keep duplicates out.
    /// </summary>
    private List<string> paramImageIds;
    /// <summary>
    /// Distinct, non-empty audio ids gathered the same way. Whether this list is empty decides if
    /// QuestionInit sends the audio request at all.
    /// </summary>
    private List<string> paramAudioIds;

    private string cbtIconPath = "Images/List/cbt_logo_1";

    /// <summary>
    /// Set to true only as the last step of FinishLoadingMedia.
    /// </summary>
    private bool isLoadingImageFinished = false;

    // 背景色用
    private Image osbg_header;
    /// <summary>
    /// Images on OnlySkillBackgroundCanvas, found by child name in SetSceneObject and recolored in
    /// BackgroundSetting.
    /// </summary>
    private Image osbg_main1;
    private Image osbg_main2;
    private Image osbg_main3;
    private Image osbg_main4;
    private Image osbg_footer;
    private Image bg_header;
    private Image bg_main;
    private Image bg_footer;

    /// <summary>
    /// Images on MultiSkillBackgroundCanvas, found and recolored the same way as the osbg_ set.
    /// </summary>
    private Image msbg_header;
    private Image msbg_main1;
    private Image msbg_main2;
    private Image msbg_main3;
    private Image msbg_main4;
    private Image msbg_footer;
    
    // シングル補助ボード・タップの図版のcanvas
    private GameObject singleFreelineImagePanel;
    /// <summary>
    /// Children of SkillImageCanvas under "Screen". One panel is turned on per drawing or tap
    /// question type.
    /// </summary>
    private GameObject multiFreelineImagePanel;
    private GameObject singleTapImagePanel;
    private GameObject multiTapImagePanel;
    
    // 画面生成時の処理 通常問題作成と選択式問題、下線穴埋め問題、記述式作問の処理分岐
    public void QuestionInit()
    {
        // Each FindObjectOfType returns the first active instance of that type in the loaded
        // scenes, or null if there is none. A missing component leaves its field null until
        // something here dereferences it.
        this.manager = FindObjectOfType<Manager>();
        this.wb = FindObjectOfType<WorkbooksManager>();
        this.ss = FindObjectOfType<SelectSetting>();
        this.ws = FindObjectOfType<WordSetting>();
        this.es = FindObjectOfType<EssaySetting>();
        this.ms = FindObjectOfType<MarkerSetting>();
        this.ts = FindObjectOfType<TapSetting>();
        this.fs = FindObjectOfType<FreelineSetting>();
        this.ds = FindObjectOfType<DNDSetting>();
        this.cs = FindObjectOfType<CombiSetting>();
        this.c = FindObjectOfType<Controller>();


        // 色のカラーコード変換用インスタンス
        this.colorCodeConverter = new Jaltalia.ColorCodeConverter();
        this.stringConverter = new Jaltalia.StringConverter();

        // 使われているcanvasの辞書
        this.canvasDict = new Dictionary<string, Canvas>(); 

        // 回答時の色
        this.headerColor_answer = this.colorCodeConverter.GetColor("#F5F6FA"); // ヘッダー
        this.mainColor_answer = this.colorCodeConverter.GetColor("#F5F6FA");	 // メイン
        this.footerColor_answer = this.colorCodeConverter.GetColor("#565F70"); // フッター

        // 採点時の色
        this.headerColor_grade = this.colorCodeConverter.GetColor("#565F70");
        this.mainColor_grade = this.colorCodeConverter.GetColor("#565F70");
        this.footerColor_grade = this.colorCodeConverter.GetColor("#565F70");

        // The order is required. InitSceneUsedObject creates the panels that CloseDisplay hides.
        // ReviewDisplayJudgeProcess sets ReviewDisplayFlag, which StudySceneJsonDataText reads to
        // pick its data source.
        InitSceneUsedObject();
        CloseDisplay();
        ReviewDisplayJudgeProcess();

        string studySceneJsonDataText = "";
        studySceneJsonDataText = StudySceneJsonDataText();

        // 学習画面のデータがなければログインシーンへ
        if(string.IsNullOrEmpty(studySceneJsonDataText))
        {
            // The WorkbooksManager object is destroyed before the fade to the login scene, which
            // uses a 0.25 duration. The return also skips the media lookups below.
            Destroy(GameObject.Find("WorkbooksManager"));
            FadeManager.Instance.LoadScene("LoginScene2", 0.25f);
            return;
        }
        else{
            // JsonUtility fills only the QuestionBundleData fields whose names match keys in the
            // text. The raw text is kept on the Manager as well.
            this.json = JsonUtility.FromJson<QuestionBundleData>(studySceneJsonDataText);
            manager.QuestionJsonStr = studySceneJsonDataText;
            
            // Must run before the setters below. It allocates LinkTitles, Links, DrillPlanetLinks
            // and the per-question arrays and dictionaries they write into, and it sets
            // QuestionCount, which bounds the loop.
            InithializeCommonValue();
            SetExternalLinkList();
            SetDrillPlanetLinkList();

            List<Questions> questions = this.json.questions;
            SetQuestionGroupList(questions);
        
            // 画像とオーディオの情報取得
            manager.AllImageUrls = new Dictionary<string, string>();
            // Recreated empty before the loop, because SetImageIdsAndParam already adds heights
            // and widths while scanning info files.
            manager.AllImageHeight = new Dictionary<string, float>();
            manager.AllImageWidth = new Dictionary<string, float>();
            manager.AllAudioUrls = new Dictionary<string, string>();
            this.paramImageIds = new List<string>();
            this.paramAudioIds = new List<string>();

            // qIdx is the question's position in json.questions. The loop stops at QuestionCount,
            // so with 14 questions only positions 0 through 9 get entries and the rest are left
            // out of every per-question collection.
            int qIdx = 0;
            foreach (Questions q in questions)
            {
                if (qIdx >= manager.QuestionCount)
                {
                    break;
                }
                // Several setters use Dictionary.Add keyed by qIdx, which throws on a duplicate
                // key. Running this loop again without InithializeCommonValue recreating the
                // dictionaries would therefore fail.
                SetEvaluationAxesList(q, qIdx);
                SetExplanationList(q, qIdx);
                SetQuestionTypes(q, qIdx);
                SetJudgeTypes(q, qIdx);
                SetContactPopupButton(q, qIdx);
                SetAnswerResultList(q, qIdx);  
                SetNoJudgeFlags(q, qIdx);
                SetImageIdsAndParam(q, qIdx);
                SetAnswerTypeList(q, qIdx);
                qIdx++;
            }
        }

        // Reads device info files for every collected image id; this makes no network request.
        GetImageInfo();
        // The media request is made only when some question has audio. Its success and error
        // callbacks both lead to FinishLoadingMedia, which builds the first question's screen.
        if (this.paramAudioIds.Count > 0)
        {
            GetAudioInfo();
        }
    }
    
    // 回答成績画面から外部リンクとプリントリンクの設定
    private void SetExternalLinkList()
    {
        // Positions match one for one: InithializeCommonValue sized LinkTitles and Links to
        // external_link_params.links.Length, so link n goes to index n.
        int linkIdx = 0;
        foreach (Links randomLinks in this.json.external_link_params.links)
        {
            string title = randomLinks.title;
            string link = randomLinks.link;
            manager.LinkTitles[linkIdx] = title;
            manager.Links[linkIdx] = link;
            linkIdx++;
        }
    }

    /// <summary>
    /// Copies each question's external_link into DrillPlanetLinks by question position, stopping at
    /// the array length of 10. With 12 questions only the first 10 links are kept; a null or empty
    /// link is copied as it is.
    /// </summary>
    private void SetDrillPlanetLinkList()
    {
        int linkIdx = 0;
        foreach (Questions q in this.json.questions)
        {
            if (linkIdx >= manager.DrillPlanetLinks.Length)
            {
                break;
            }
            string link = q.external_link;
            manager.DrillPlanetLinks[linkIdx] = link;
            linkIdx++;
        }
    }

    /// <summary>
    /// Adds one empty list for every question, not only the first QuestionCount. In review mode, or
    /// when the bundle has no groups, every entry stays empty. Otherwise the entry at each group's
    /// own question index is replaced by the indexes of its member questions. Both kinds of index
    /// are resolved through GetQuestionIndexFromQuestionId, and a later group that resolves to the
    /// same key index overwrites an earlier one.
    /// </summary>
    private void SetQuestionGroupList(List<Questions> questions)
    {
        List<QuestionGroups> questionGroups = this.json.question_groups;
        int groupLen = questionGroups.Count;
        for (int i = 0; i < questions.Count; i++)
        {
            manager.QuestionGroup.Add(new List<int>());
        }

        if (groupLen > 0 && !manager.ReviewDisplayFlag)
        {
            foreach(QuestionGroups group in questionGroups)
            {
                int key_qIdx = this.c.GetQuestionIndexFromQuestionId(questions, group.id); 
                List<QuestionGroup> value = group.question_group;
                List<int> valueList = new List<int>();
                foreach(QuestionGroup listGroup in value)
                {
                    int qIdx = this.c.GetQuestionIndexFromQuestionId(questions, listGroup.id); 
                    valueList.Add(qIdx);
                }
                manager.QuestionGroup[key_qIdx] = valueList;
            }
        }
    }

    /// <summary>
    /// QuestionTypes has QuestionCount slots, and the calling loop keeps qIdx below that.
    /// </summary>
    private void SetQuestionTypes(Questions q, int qIdx)
    {
        manager.QuestionTypes[qIdx] = q.type;
    }

    /// <summary>
    /// This appends, so an entry's position in EvaluationAxes equals qIdx only because the calling
    /// loop visits questions in order from 0.
    /// </summary>
    private void SetEvaluationAxesList(Questions q, int qIdx)
    {
        List<int> axes = q.evaluation_axis;
        manager.EvaluationAxes.Add(axes.ToArray());
    }

    /// <summary>
    /// LaTeX-flagged explanations are converted for display before being stored under qIdx.
    /// </summary>
    private void SetExplanationList(Questions q, int qIdx)
    {
        Explanation explanation = q.explanation;
        if (explanation.is_latex)
        {
            explanation.text = this.stringConverter.EditLaTexTextForDisplay(q.explanation.text);
        }
        manager.ExplanationList.Add(qIdx, explanation);
    }

    /// <summary>
    /// Only the six two-letter types ending in "C" get a value from IsDepOnQuestion; every other
    /// type is stored as false.
    /// </summary>
    private void SetJudgeTypes(Questions q, int qIdx)
    {
        string qType = q.type;
        if (qType == "AC" ||
            qType == "BC" ||
            qType == "DC" ||
            qType == "GC" ||
            qType == "EC" ||
            qType == "FC")
        {
            manager.JudgeTypes[qIdx] = this.c.IsDepOnQuestion(q, qType);
        }
        else
        {
            manager.JudgeTypes[qIdx] = false;
        }
    }

    /// <summary>
    /// An empty or null message title falls back to a fixed default title. Both lists are appended
    /// in question order, so list index equals qIdx. LaTeX-flagged content is converted before it
    /// is stored.
    /// </summary>
    private void SetContactPopupButton(Questions q, int qIdx)
    {
        string title = q.message.title;
        if (!string.IsNullOrEmpty(title))
        {
            manager.ContactColumnPopupTitle.Add(title);
        }
        else 
        {
            manager.ContactColumnPopupTitle.Add("連絡欄");
        }
        
        PopupMessage popupMessage = q.message;
        if (q.message.is_latex)
        {
            popupMessage.content = this.stringConverter.EditLaTexTextForDisplay(q.message.content);
        }
        manager.ContactColumnPopupMessage.Add(popupMessage);
    }

    private void SetNoJudgeFlags(Questions q, int qIdx)
    {
        manager.NoJudgeFlags[qIdx] = this.c.IsNoJudgeQuestion(q);
    }

    /// <summary>
    /// Builds empty grading slots per question: for each answer field, a list of false values whose
    /// length comes from EachTypeAnswersCount. Fields of type A, B or C get an entry at any index.
    /// D, E, F, G and H fields get one only at field index 0; later ones are skipped. A G field at
    /// index 0 also gets a list of true values, one per dummy panel.
    /// </summary>
    private void SetAnswerResultList(Questions q, int qIdx)
    {
        List<AnswerFields> answerFields = q.answer_fields;
        Dictionary<int, List<bool>> correctAnswerResultDict = new Dictionary<int, List<bool>>();
        Dictionary<int, List<bool>> dummyAnswerResultDict = new Dictionary<int, List<bool>>();
        for (int qdx = 0; qdx < answerFields.Count; qdx++)
        {
            List<bool> list = new List<bool>();
            AnswerFields answerField = answerFields[qdx];

            int fieldCount = c.EachTypeAnswersCount(answerField, false, false);
            for (int fieldIdx=0; fieldIdx<fieldCount; fieldIdx++)
            {
                list.Add(false);
            }

            string answerType = answerField.type;
            // Example: a first G field counting 4 answers with 2 dummy panels gives correct {0:
            // [false, false, false, false]} and dummy {0: [true, true]}. With 0 dummy panels the
            // dummy dictionary stays empty.
            if (answerType == "G" && qdx == 0)
            {
                correctAnswerResultDict.Add(qdx, list);
                List<Areas> areas = answerField.areas;
                int dummyPanelCount = this.c.DummyPanelCount(areas);
                List<bool> dummyList = new List<bool>();
                for (int dummyIdx=0; dummyIdx<dummyPanelCount; dummyIdx++)
                {
                    dummyList.Add(true);
                }
                if (dummyPanelCount > 0)
                {
                    dummyAnswerResultDict.Add(qdx, dummyList);
                }
            }
            else if ((answerType == "D" || answerType == "E" || answerType == "F" || answerType == "H") && qdx == 0)
            {
                correctAnswerResultDict.Add(qdx, list);
            }
            else if (answerType == "A" || answerType == "B" || answerType == "C")
            {
                correctAnswerResultDict.Add(qdx, list);
            }
        }

        // Both dictionaries are added even when empty, so every processed qIdx has a key in both
        // results.
        manager.JudgementResultList.Add(qIdx, correctAnswerResultDict);
        manager.DummyDropAnswerResultList.Add(qIdx, dummyAnswerResultDict);
    }
    
    /// <summary>
    /// Records each answer field's type string under its field index, for every field regardless of
    /// type.
    /// </summary>
    private void SetAnswerTypeList(Questions q, int qIdx)
    {
        List<AnswerFields> answerFields = q.answer_fields;
        Dictionary<int, string> answerTypeDict = new Dictionary<int, string>();
        for (int qdx = 0; qdx < answerFields.Count; qdx++)
        {
            AnswerFields answerField = answerFields[qdx];
            answerTypeDict.Add(qdx, answerField.type);
        }
        manager.AnswerTypeList.Add(qIdx, answerTypeDict);
    }

    /// <summary>
    /// Collects the media ids one question uses and records them per question on the Manager. New
    /// non-empty ids are added to paramImageIds or paramAudioIds, and sizes are then read from
    /// local info files.
    /// </summary>
    private void SetImageIdsAndParam(Questions q, int qIndex)
    {
        string qType = q.type;
        string imageId = "";
        // Where the main image id comes from depends on the type. A, B, C, AB, AC and BC use
        // q.image. E, F, G, EC, FC and GC use the first answer field's image. Any other type
        // records the empty string.
        if (qType == "A" || qType == "B" || qType == "C" || qType == "AB" || qType == "AC" || qType == "BC")
        {
            imageId = q.image;
            if (!string.IsNullOrEmpty(imageId) && !this.paramImageIds.Contains(imageId))
            {
                this.paramImageIds.Add(imageId);
            }
        }
        else if (qType == "E" || qType == "F" || qType == "G" || qType == "EC" || qType == "FC" || qType == "GC")
        {
            imageId = q.answer_fields[0].image;
            if (!string.IsNullOrEmpty(imageId) && !this.paramImageIds.Contains(imageId))
            {
                this.paramImageIds.Add(imageId);
            }
        }
        // An entry is stored even when the id is empty, so every processed question has a key.
        manager.DefaultImageIds.Add(qIndex, imageId);

        // The same local is reused for the audio id. AudioPanelActiveCheck later shows the player
        // only if this id is a key in AllAudioUrls.
        imageId = q.audio;
        if (!string.IsNullOrEmpty(imageId) && !this.paramAudioIds.Contains(imageId))
        {
            this.paramAudioIds.Add(imageId);
        }
        manager.AudioIds.Add(qIndex, imageId);
        
        imageId = q.explanation_image;
        if (!string.IsNullOrEmpty(imageId) && !this.paramImageIds.Contains(imageId))
        {
            this.paramImageIds.Add(imageId);
        }
        manager.ExplanationImageIds.Add(qIndex, imageId);


        // With no footer images the list holds one empty string, so every FooterImageIds entry has
        // at least one element. Otherwise ids are listed in footer order, empty ones included, and
        // only non-empty ids reach paramImageIds.
        List<string> footerIds = new List<string>();
        if (q.footer_images.Count == 0)
        {
            footerIds.Add("");
        }
        else 
        {
            List<FooterImages> footerList = q.footer_images;
            foreach (FooterImages footerImage in footerList)
            {
                imageId = footerImage.id;
                footerIds.Add(imageId);
                if (!string.IsNullOrEmpty(imageId) && !this.paramImageIds.Contains(imageId))
                {
                    this.paramImageIds.Add(imageId);
                }
            }
        }
        manager.FooterImageIds.Add(qIndex, footerIds);

        // ドラッグ&ドロップで図版があるか
        List<string> dragImageIds = new List<string>();
        // Only G and GC questions are scanned. Each panel of every G-type field adds its data when
        // its type is "image", and null otherwise, so list positions follow panel order across
        // those fields.
        if (qType == "G" || qType == "GC")
        {
            foreach (AnswerFields answerField in q.answer_fields)
            {
                if (answerField.type == "G")
                {
                    List<Panels> panels = answerField.panels;
                    foreach (Panels panel in panels)
                    {
                        if (panel.type == "image")
                        {
                            imageId = panel.data;
                        }
                        else
                        {
                            imageId = null;
                        }
                        dragImageIds.Add(imageId);
                        if (!string.IsNullOrEmpty(imageId) && !this.paramImageIds.Contains(imageId))
                        {
                            this.paramImageIds.Add(imageId);
                        }
                    }
                }
            }
        }
        manager.DragImageIds.Add(qIndex, dragImageIds);

        // 線引きで図版があるか
        Dictionary<int, string> connectLineUpperImageIds = new Dictionary<int, string>();
        Dictionary<int, string> connectLineLowerImageIds = new Dictionary<int, string>();
        // For H questions the dictionaries are keyed by a panel's position within the upper or
        // lower list. Non-image panels leave no key. When several fields have an image at the same
        // position, the first field's image id is kept.
        if (qType == "H")
        {
            foreach (AnswerFields answerField in q.answer_fields)
            {
                int panelCount = 0;
                foreach (Upper upper in answerField.upper)
                {
                    if (upper.type == "image")
                    {
                        imageId = upper.data;

                        if (!connectLineUpperImageIds.ContainsKey(panelCount))
                        {
                            connectLineUpperImageIds.Add(panelCount, imageId);
                        }

                        if (!string.IsNullOrEmpty(imageId) && !this.paramImageIds.Contains(imageId))
                        {
                            this.paramImageIds.Add(imageId);
                        }
                    }
                    panelCount++;
                }

                int tPanelCount = 0;
                foreach (Lower lower in answerField.lower)
                {
                    if (lower.type == "image")
                    {
                        imageId = lower.data;
                        if (!connectLineLowerImageIds.ContainsKey(tPanelCount))
                        {
                            connectLineLowerImageIds.Add(tPanelCount, imageId);
                        }
                        if (!string.IsNullOrEmpty(imageId) && !this.paramImageIds.Contains(imageId))
                        {
                            this.paramImageIds.Add(imageId);
                        }
                    }
                    tPanelCount++;
                }
            }
        }
        manager.ConnectLineUpperImageIds.Add(qIndex, connectLineUpperImageIds);
        manager.ConnectLineLowerImageIds.Add(qIndex, connectLineLowerImageIds);
        
        // 端末内に保存されいてる画像データからInfoの情報を取得
        string ImageInfoPath = Jaltalia.JaltaliaPath.ImageInfoPath() ;
        // Runs over every id collected so far, including those from earlier questions.
        // Directory.GetFiles searches subfolders and throws if the info directory does not exist.
        // The first matching file is read, and the ContainsKey checks keep the first size recorded
        // for an id.
        for (int pIdx = 0; pIdx < this.paramImageIds.Count; pIdx++)
        {
            string[] files = Directory.GetFiles(ImageInfoPath, this.paramImageIds[pIdx] + ".json", System.IO.SearchOption.AllDirectories);
            if (files.Length > 0)
            {
                // Jsonファイルの読み込み
                string jsonImageInfo = File.ReadAllText( files[0] );

                Jaltalia.Media getImageData = JsonUtility.FromJson<Jaltalia.Media>(jsonImageInfo);
                string id = getImageData.id;
                string url = getImageData.url;
                float height = getImageData.meta.height;
                float width = getImageData.meta.width;
                if (!manager.AllImageHeight.ContainsKey(id))
                {
                    manager.AllImageHeight.Add(id, height);
                }
                if (!manager.AllImageWidth.ContainsKey(id))
                {
                    manager.AllImageWidth.Add(id, width);
                }
            }
        }
    }

    /// <summary>
    /// Each name yields a GameObject that is renamed to the prefab name and registered through
    /// SetSceneObject. Later code finds panels through the cached fields, not by searching the
    /// scene.
    /// </summary>
    private void InitSceneUsedObject()
    {
        // dialog_chapter.prefab で子オブジェクトを使用しているが、バグの要因になっているため対策
        GameObject.Find("Canvas_CommonDialog").GetComponent<Canvas>().sortingOrder = 1000;

        foreach(string prefabName in this.sceneUsedPrefabNames)
        {
            GameObject prefab = this.c.CreateGameObject(null, prefabName, true);
            prefab.transform.name = prefabName;
            SetSceneObject(prefabName, prefab);
        }
    }

    /// <summary>
    /// Registers a prefab's Canvas under its name on first sight and caches child panels by fixed
    /// paths. If a child is renamed in the prefab, Find returns null and the .gameObject access
    /// throws. Sorting orders assigned here are defaults; SetCanvasSortOrder overrides them for
    /// names not in notSetPrefabNames.
    /// </summary>
    private void SetSceneObject(string prefabName, GameObject prefab)
    {
        if (!this.canvasDict.ContainsKey(prefabName))
        {
            this.canvasDict.Add(prefabName, prefab.GetComponent<Canvas>());
        }

        // The two if-chains cover disjoint names, so each prefab matches at most one branch.
        // NoSkillQuestionTitleCanvas and SkillQuestionTitlePanelCanvas both use a child named
        // QuestionTextTitlePanel, taken from their own instances.
        if (prefabName == "AudioCanvas")
        {
            this.audioContainer = prefab.transform.Find("AudioContainer").gameObject; 
        }
        else if (prefabName == "MemoDisplayButtonCanvas")
        {
            this.memoDisplayButton = prefab.transform.Find("MemoDisplayButton").gameObject; 
        }
        else if (prefabName == "NoSkillQuestionTitleCanvas")
        {
            this.questionTitlePanel = prefab.transform.Find("QuestionTextTitlePanel").gameObject; 
        }
        else if (prefabName == "SkillQuestionTitlePanelCanvas")
        {
            this.skillQuestionTitlePanel = prefab.transform.Find("QuestionTextTitlePanel").gameObject; 
        }
        else if (prefabName == "SkillQuestionPanelCanvas")
        {
            this.skillQuestionPanel = prefab.transform.Find("SkillQuestionPanel").gameObject; 
        }

        if (prefabName == "OnlySkillBackgroundCanvas")
        {
            // Order 0 until SetCanvasSortOrder raises it to 40 for E and F questions.
            prefab.GetComponent<Canvas>().sortingOrder = 0;
            this.osbg_header = prefab.transform.Find("HeaderColor").gameObject.GetComponent<Image>();
            this.osbg_main1 = prefab.transform.Find("MainColor1").gameObject.GetComponent<Image>();
            this.osbg_main2 = prefab.transform.Find("MainColor2").gameObject.GetComponent<Image>();
            this.osbg_main3 = prefab.transform.Find("MainColor3").gameObject.GetComponent<Image>();
            this.osbg_main4 = prefab.transform.Find("MainColor4").gameObject.GetComponent<Image>();
            this.osbg_footer = prefab.transform.Find("FooterColor").gameObject.GetComponent<Image>();
        }
        else if (prefabName == "MultiSkillBackgroundCanvas")
        {
            prefab.GetComponent<Canvas>().sortingOrder = 0;
            this.msbg_header = prefab.transform.Find("HeaderColor").gameObject.GetComponent<Image>();
            this.msbg_main1 = prefab.transform.Find("MainColor1").gameObject.GetComponent<Image>();
            this.msbg_main2 = prefab.transform.Find("MainColor2").gameObject.GetComponent<Image>();
            this.msbg_main3 = prefab.transform.Find("MainColor3").gameObject.GetComponent<Image>();
            this.msbg_main4 = prefab.transform.Find("MainColor4").gameObject.GetComponent<Image>();
            this.msbg_footer = prefab.transform.Find("FooterColor").gameObject.GetComponent<Image>();
        }
        else if (prefabName == "SkillImageCanvas")
        {
            // All four image panels sit under "Screen". CloseDisplay hides them, and the screen
            // setters turn on one of them by question type.
            this.singleFreelineImagePanel = prefab.transform.Find("Screen/SingleFreelineImagePanel").gameObject; 
            this.singleTapImagePanel = prefab.transform.Find("Screen/SingleTapImagePanel").gameObject;
            this.multiFreelineImagePanel = prefab.transform.Find("Screen/MultiFreelineImagePanel").gameObject; 
            this.multiTapImagePanel = prefab.transform.Find("Screen/MultiTapImagePanel").gameObject;
        }
        else if (prefabName == "BackgroundCanvas")
        {
            // Order 10 stays until a used list containing GradeResultCanvas makes
            // SetCanvasSortOrder raise it to 80.
            prefab.GetComponent<Canvas>().sortingOrder = 10;
            this.bg_header = prefab.transform.Find("HeaderColor").gameObject.GetComponent<Image>();
            this.bg_main = prefab.transform.Find("MainColor").gameObject.GetComponent<Image>();
            this.bg_footer = prefab.transform.Find("FooterColor").gameObject.GetComponent<Image>();
        }
        else if (prefabName == "SkillImageScaleHeaderCanvas")
        {
            prefab.GetComponent<Canvas>().sortingOrder = 0;
            this.skillImageScaleHeaderBg = prefab.transform.Find("HeaderBg").gameObject; 
        }
        else if (prefabName == "CombiCanvas")
        {
            this.connectLineScreen = prefab.transform.Find("ConnectLineScreen").gameObject; 
        }
        else if (prefabName == "ContentCanvas")
        {
            this.questionPanel = prefab.transform.Find("QuestionPanel").gameObject; 
            // Content holds the non-skill question content and SkillContent holds the EC, FC, DC
            // and GC content. SetNoSkillAndMultiQuestionScreen turns on one of the two.
            this.commonContent = prefab.transform.Find("QuestionPanel/QuestionInfo/Content").gameObject;
            this.skillContent = prefab.transform.Find("QuestionPanel/QuestionInfo/SkillContent").gameObject;
        }
        else if (prefabName == "DNDCanvas")
        {
            this.dragDropScreen = prefab.transform.Find("DragDropScreen").gameObject; 
        }
        else if (prefabName == "DNDFooterCanvas")
        {
            this.multiDragDropFooter = prefab.transform.Find("MultiDragDropFooter").gameObject; 
        }
        // 説明用ポップアップ
        else if (prefabName == "ExpAndLinkPopupCanvas")
        {
            prefab.GetComponent<Canvas>().sortingOrder = 100;
        }
        else if (prefabName == "FooterCanvas")
        {
            this.footer = prefab.transform.Find("Footer").gameObject; 
        }
        else if (prefabName == "FooterPopupCanvas")
        {
            prefab.GetComponent<Canvas>().sortingOrder = 100;
        }
        else if (prefabName == "GradeResultCanvas")
        {
            // At 200 this is the highest default here, above the popups at 100. SetCanvasSortOrder
            // resets it to 0, or to 90 when it is used.
            prefab.GetComponent<Canvas>().sortingOrder = 200;
        }
        else if (prefabName == "HeaderCanvas")
        {
            // InithializeCommonValue turns this button on when saved answers are being shown.
            this.gradeButton = prefab.transform.Find("Header/GradeButtonPanel/GradeButton").gameObject; 
        }
        else if (prefabName == "MarkerCanvas")
        {
            this.markerScreen = prefab.transform.Find("MarkerScreen").gameObject;
        }
        else if (prefabName == "MessageCanvas")
        {
            prefab.GetComponent<Canvas>().sortingOrder = 100;
        }
        else if (prefabName == "NoSkillAnswerCanvas")
        {
            this.commonAnswersPanel = prefab.transform.Find("CommonAnswerPanel").gameObject; 
            this.noSkillQuestionBg = prefab.transform.Find("Bg").gameObject; 
            this.noSkillQuestionAnswerMenuPanel = prefab.transform.Find("AnswerMenuPanel").gameObject; 
        }
        else if (prefabName == "PencilFooterCanvas")
        {
            this.pencilFooter = prefab.transform.Find("PencilFooter").gameObject; 
        }
        else if (prefabName == "SkillQuestionPopupCanvas")
        {
            prefab.GetComponent<Canvas>().sortingOrder = 100;
        }
        else if (prefabName == "TutorialCanvas")
        {
            prefab.GetComponent<Canvas>().sortingOrder = 100;
        }
    }

    // 画面の背景色を設定
    public void BackgroundSetting()
    {
        string qType = manager.QuestionType;
        // Each background set is recolored as a whole: the grading palette when JudgeStatus is
        // true, the answering palette otherwise. QuestionPanelInitialize calls this for every
        // question, so moving between questions or into grading refreshes the colors.
        if (this.canvasDict.ContainsKey("OnlySkillBackgroundCanvas"))
        {
            if (manager.JudgeStatus)
            {
                this.osbg_header.color = this.headerColor_grade;
                this.osbg_main1.color = this.mainColor_grade;
                this.osbg_main2.color = this.mainColor_grade;
                this.osbg_main3.color = this.mainColor_grade;
                this.osbg_main4.color = this.mainColor_grade;
                this.osbg_footer.color = this.footerColor_grade;
            }
            else 
            {
                this.osbg_header.color = this.headerColor_answer;
                this.osbg_main1.color = this.mainColor_answer;
                this.osbg_main2.color = this.mainColor_answer;
                this.osbg_main3.color = this.mainColor_answer;
                this.osbg_main4.color = this.mainColor_answer;
                this.osbg_footer.color = this.footerColor_answer;
            }
        }
        if (this.canvasDict.ContainsKey("MultiSkillBackgroundCanvas"))
        {
            if (manager.JudgeStatus)
            {
                this.msbg_header.color = this.headerColor_grade;
                this.msbg_main1.color = this.mainColor_grade;
                this.msbg_main2.color = this.mainColor_grade;
                this.msbg_main3.color = this.mainColor_grade;
                this.msbg_main4.color = this.mainColor_grade;
                this.msbg_footer.color = this.footerColor_grade;
            }
            else 
            {
                this.msbg_header.color = this.headerColor_answer;
                this.msbg_main1.color = this.mainColor_answer;
                this.msbg_main2.color = this.mainColor_answer;
                this.msbg_main3.color = this.mainColor_answer;
                this.msbg_main4.color = this.mainColor_answer;
                this.msbg_footer.color = this.footerColor_answer;
            }
        }

        if (this.canvasDict.ContainsKey("BackgroundCanvas"))
        {
            if (manager.JudgeStatus)
            {
                this.bg_header.color = this.headerColor_grade;
                this.bg_main.color = this.mainColor_grade;
                this.bg_footer.color = this.footerColor_grade;
            }
            else 
            {
                this.bg_header.color = this.headerColor_answer;
                this.bg_main.color = this.mainColor_answer;
                this.bg_footer.color = this.footerColor_answer;
            }
        }
    }

    // 不使用の場合はオフに、該当する場合オンに
    public void SetCanvasSortOrder(List<string> usedPrefabNames)
    {
        // Computed once before the loop, because the overrides inside the loop depend on the whole
        // used list, not on the name being visited.
        bool usedGradeResultScreen = usedPrefabNames.Contains("GradeResultCanvas");
        bool usedSkillImageCanvas = usedPrefabNames.Contains("SkillImageCanvas");
        bool usedOnlySkillBackgroundCanvas = usedPrefabNames.Contains("OnlySkillBackgroundCanvas");
        bool usedMultiSkillBackgroundCanvas = usedPrefabNames.Contains("MultiSkillBackgroundCanvas");

        // Base rule for names not in notSetPrefabNames: a used canvas gets 50 (51 for the three
        // question-text canvases) and an unused one gets 0. The overrides after it run in the same
        // iteration and win. Example for an E question: SkillQuestionPanelCanvas 51,
        // PencilFooterCanvas 50, SkillImageCanvas 30, OnlySkillBackgroundCanvas 40, DNDCanvas 0,
        // AudioCanvas 70.
        foreach (string prefabName in this.sceneUsedPrefabNames)
        {
            // The skip only stops the current name from being set. BackgroundCanvas is still
            // written through its own key from inside other names' iterations.
            bool isNotSetPrefabName = this.notSetPrefabNames.Contains(prefabName);
            bool isUsedPrefabName = usedPrefabNames.Contains(prefabName);
            bool hasCanvasKey = this.canvasDict.ContainsKey(prefabName);
            if (isNotSetPrefabName == false)
            {
                if (isUsedPrefabName && hasCanvasKey)
                {
                    // The three question-text canvases sit one step above the other used canvases,
                    // so the question text draws in front of content at 50.
                    if (prefabName == "SkillQuestionPanelCanvas" || prefabName == "NoSkillQuestionTitleCanvas" || prefabName == "SkillQuestionTitlePanelCanvas")
                    {
                        this.canvasDict[prefabName].sortingOrder = 51;
                    }
                    else 
                    {
                        this.canvasDict[prefabName].sortingOrder = 50;
                    }
                }
                else
                {
                    if (hasCanvasKey) 
                    {
                        this.canvasDict[prefabName].sortingOrder = 0;
                    }
                }

                // When a caller's list includes GradeResultCanvas, the background goes to 80, and
                // the header and grade result canvases go to 90, above every other order this loop
                // sets.
                if (usedGradeResultScreen)
                {
                    if (this.canvasDict.ContainsKey("BackgroundCanvas"))
                    {
                        this.canvasDict["BackgroundCanvas"].sortingOrder = 80;
                    }

                    if (prefabName == "HeaderCanvas" || prefabName == "GradeResultCanvas")
                    {
                        this.canvasDict[prefabName].sortingOrder = 90;
                    }
                }

                // Used image and skill background canvases are lowered from 50: the image to 30
                // and the background to 40, so the background draws in front of the image.
                if (usedSkillImageCanvas)
                {
                    if (prefabName == "SkillImageCanvas")
                    {
                        this.canvasDict[prefabName].sortingOrder = 30;
                    }
                }

                if (usedOnlySkillBackgroundCanvas)
                {
                    if (prefabName == "OnlySkillBackgroundCanvas")
                    {
                        // 図版
                        this.canvasDict[prefabName].sortingOrder = 40;
                    }
                }
                if (usedMultiSkillBackgroundCanvas)
                {
                    if (prefabName == "MultiSkillBackgroundCanvas")
                    {
                        // 図版
                        this.canvasDict[prefabName].sortingOrder = 40;
                    }
                }
                // Audio and memo canvases end at 70 whether used or not, because this runs after
                // the base rule set 50 or 0.
                if (prefabName == "AudioCanvas")
                {
                    this.canvasDict[prefabName].sortingOrder = 70;
                }
                if (prefabName == "MemoDisplayButtonCanvas")
                {
                    this.canvasDict[prefabName].sortingOrder = 70;
                }
            }
        }
    }

    // 該当のキャンバスにsortingOrderをセットする
    private void DrawSkillCanvasSortOrder(string prefabName)
    {
        // Applies the same 30 and 40 values as SetCanvasSortOrder to one canvas, leaving other
        // names untouched. The indexer throws KeyNotFoundException if the name was never
        // registered.
        if (prefabName == "SkillImageCanvas")
        {
            this.canvasDict[prefabName].sortingOrder = 30;
        }
        else if (prefabName == "OnlySkillBackgroundCanvas" || prefabName == "MultiSkillBackgroundCanvas")
        {
            this.canvasDict[prefabName].sortingOrder = 40;
        }
    }

    // 先生用画面閲覧時
    public void ReviewDisplayJudgeProcess()
    {
        // The flag changes only when the review button object exists. Without it,
        // ReviewDisplayFlag keeps whatever value the Manager already had.
        GameObject isReview = GameObject.Find("isReviewButton");
        if (isReview)
        {
            ReviewButtonData reviewButtonData = isReview.GetComponent<ReviewButtonData>();
            manager.ReviewDisplayFlag = reviewButtonData.is_review_button;
        }
    }
    /// <summary>
    /// Returns the bundle JSON for the screen, or "" when no source has data. In review mode it
    /// serializes the review data object chosen by the stored index. Otherwise it serializes the
    /// study data singleton, or failing that the preview data when it holds at least one question.
    /// </summary>
    public string StudySceneJsonDataText()
    {
        string studySceneJsonDataText = "";

        GameObject studySceneData = null;
        if (manager.ReviewDisplayFlag)
        {
            int objIdx = 0;
            if (PlayerPrefs.HasKey("ReviewDataIndex"))
            {
                // Example: a stored ReviewDataIndex of 2 looks for ReviewStudyDataObject2.
                objIdx = PlayerPrefs.GetInt("ReviewDataIndex");
            }
            else
            {
                // The default 0 is written back so the key exists from then on.
                PlayerPrefs.SetInt("ReviewDataIndex", objIdx);
            }
            string objName = string.Format("ReviewStudyDataObject{0}", objIdx);
            studySceneData = GameObject.Find(objName);

            if (studySceneData)
            {
                studySceneJsonDataText = JsonUtility.ToJson(studySceneData.GetComponent<StudySceneReviewData>());
            }
            else
            {
                // When the indexed object is absent, the stored index is reset to 0 and object 0
                // is used.
                PlayerPrefs.SetInt("ReviewDataIndex", 0);
                studySceneData = GameObject.Find("ReviewStudyDataObject0");
                studySceneJsonDataText = JsonUtility.ToJson(studySceneData.GetComponent<StudySceneReviewData>());
            }
        }
        else
        {
            manager.ReviewDisplayFlag = false;

            studySceneData = StudySceneData.Instance;
            if (studySceneData) {
                studySceneJsonDataText = JsonUtility.ToJson(studySceneData.GetComponent<StudySceneData>());
            }
            // Web の作問画面からのプレビュー
            else if (PreviewLoadSceneData.Instance && PreviewLoadSceneData.Instance.GetComponent<PreviewLoadSceneData>().questions.Count > 0) {
                // Chosen only after the study data singleton is missing, and only when the preview
                // holds questions. An empty preview returns "", which sends QuestionInit to the
                // login scene.
                studySceneJsonDataText = JsonUtility.ToJson(PreviewLoadSceneData.Instance.GetComponent<PreviewLoadSceneData>());
            }
        }
        
        return studySceneJsonDataText;
    }

    // 基本情報の初期化 回答成績画面から
    public void InithializeCommonValue()
    {
        // Saved-answer display is switched on only when both the file name and the save data are
        // non-empty and this is not teacher review. Otherwise both Manager values are cleared to
        // "".
        if (!string.IsNullOrEmpty(this.json.file_name) && !string.IsNullOrEmpty(this.json.save_data))
        {
            manager.AnswerDataFileName = this.json.file_name;
            manager.AnswerDataJson = this.json.save_data;

            // 回答データがあれば回答確認
            if (!manager.ReviewDisplayFlag) {
                manager.PreviewAnswerDisplayFlag = true;
            }
        }
        else 
        {
            manager.AnswerDataFileName = "";
            manager.AnswerDataJson = "";
        }

        // The index is 1-based, so 1 starts at the first question. The flag may also be true from
        // an earlier value on the Manager.
        if (manager.PreviewAnswerDisplayFlag)
        {
            // 回答確認画面では頭から
            manager.CurrentQuestionIndex = 1;
            this.gradeButton.SetActive(true);
        }

        // At most 10 questions are used. A bundle of 7 gives QuestionCount 7, one of 15 gives 10,
        // and every per-question array below takes this length.
        if(this.json.questions.Count <= 10)
        {
            manager.QuestionCount = this.json.questions.Count;
        }
        else
        {
            manager.QuestionCount = 10;
        }

        manager.WorkBookId = this.json.workbook_id;
        manager.BlockId = this.json.block_id;
        manager.ChapterId = this.json.chapter_id;
        manager.SectionId = this.json.section_id;
        manager.TermId = this.json.term_id;
        manager.WorkbookTitle = this.json.workbook_name;
        manager.BlockTitle = this.json.block_name;
        manager.ChapterTitle = this.json.chapter_name;
        manager.SectionTitle = this.json.section_name;
        manager.TermTitle = this.json.term_name;
        manager.IsOriginalQuestionBundle = this.json.is_original_question_bundle;
        manager.QuestionBundleId = this.json.question_bundle_id;
        // The link arrays are sized to the link count so SetExternalLinkList can fill them by
        // position.
        manager.LinksCount = this.json.external_link_params.links.Length;
        manager.LinkTitles = new string[manager.LinksCount];
        manager.Links = new string[manager.LinksCount];
        // Fixed at 10 to match the QuestionCount cap, which also bounds SetDrillPlanetLinkList.
        manager.DrillPlanetLinks = new string[10];
        manager.WordMaxCharacter = 100; // 単語問題・穴埋め問題の最大値 

        // New arrays start all false or zero, discarding any values the Manager held before.
        manager.FlagValues = new bool[manager.QuestionCount];
        manager.ReviewFlagValues = new bool[manager.QuestionCount];
        manager.UnChangedreviewFlags = new bool[manager.QuestionCount];
        manager.ReactionNumbers = new int[manager.QuestionCount];
        manager.QuestionTypes = new string[manager.QuestionCount];
        manager.JudgeTypes = new bool[manager.QuestionCount];
        manager.MessageSendCount = new int[manager.QuestionCount];
        manager.ContactColumnPopupTitle = new List<string>();
        manager.ContactColumnPopupMessage = new List<PopupMessage>();
        manager.UserAnswerStatus = new bool[manager.QuestionCount];
        manager.IsAllSmallQuestionAnswer = new bool[manager.QuestionCount];
        // 画面遷移時のみ
        manager.UserDisplayQuestion = Enumerable.Repeat(false, manager.QuestionCount).ToList();
        manager.EvaluationAxes = new List<int[]>();
        manager.TapUserAnswerEachQuestion = new Dictionary<int, List<List<Vector2>>>();
        manager.ConnectLineUserAnswerTopEachQuestion = new Dictionary<int, List<int>>();
        manager.ConnectLineUserAnswerBottomEachQuestion = new Dictionary<int, List<int>>();

        manager.ModalWindowFlag = false;
        manager.UnscoredProblemNumberList = new List<int>();
        manager.DisplayGradeResultScreenFlg = false;
        manager.InputFieldSelectFlag = false; //マークダウンキーボード起動要否判定フラグ
        // この値はReviewやローカル動作ができるかどうかにも関わるので、saveSettingから0クリアを外しました
        manager.PenCount = 0;
        manager.SelfGradeStatusFlg = false;
        // Recreated empty so the Dictionary.Add calls in QuestionInit's loop start without
        // existing keys.
        manager.JudgementResultList = new Dictionary<int, Dictionary<int, List<bool>>>();
        manager.DummyDropAnswerResultList = new Dictionary<int, Dictionary<int, List<bool>>>();
        manager.ExplanationList = new Dictionary<int, Explanation>();
        manager.AudioIds = new Dictionary<int, string>();
        manager.ExplanationImageIds = new Dictionary<int, string>();
        manager.NoJudgeFlags = new bool[manager.QuestionCount];
        manager.QuestionGroup = new List<List<int>>();
        manager.EssayCharacterLimitOverNumberList = new List<int>();
        manager.DefaultImageIds = new Dictionary<int, string>();
        manager.FooterImageIds = new Dictionary<int, List<string>>();
        manager.DragImageIds = new Dictionary<int, List<string>>();
        manager.ConnectLineUpperImageIds = new Dictionary<int, Dictionary<int, string>>();
        manager.ConnectLineLowerImageIds = new Dictionary<int, Dictionary<int, string>>();
        manager.AnswerTypeList = new Dictionary<int, Dictionary<int, string>>();
        // いい感じのところに待避
        if (string.IsNullOrEmpty(this.json.answer_input_method)) {
            manager.AnswerInputMethod = "keyboard";
        }
        else 
        {
            manager.AnswerInputMethod = this.json.answer_input_method;
        }

        // メモが存在しているか
        manager.HasMemo = this.json.has_memo;
        
        // 問題にメモがあるとき
        if (manager.HasMemo)
        {
            // Visibility is decided once per bundle here; CloseDisplay does not touch this button.
            this.memoDisplayButton.SetActive(true);
        }
        else 
        {
            this.memoDisplayButton.SetActive(false);
        }

        // Memo and writing point stores start empty for every bundle.
        manager.MemoUserPoints = new Dictionary<int, Dictionary<int, List<Vector2>>>();
        manager.QuestionWritingUserPoints = new Dictionary<int, Dictionary<int, List<Vector2>>>();
        manager.QuestionWritingUserImages = new Dictionary<int, WritingImage>();
    }

    /// <summary>
    /// Hides every cached panel except the memo button, so the screen setters start from a blank
    /// layout. It needs InitSceneUsedObject to have run, and it must not run after
    /// DestroyStudySceneObjects, which nulls these fields.
    /// </summary>
    public void CloseDisplay()
    {
        // 最初は各画面を非表示
        this.commonContent.SetActive(false);
        this.skillContent.SetActive(false);
        this.questionTitlePanel.SetActive(false);
        this.questionPanel.SetActive(false);
        this.footer.SetActive(false);

        this.commonAnswersPanel.SetActive(false);
        this.noSkillQuestionBg.SetActive(false);
        this.noSkillQuestionAnswerMenuPanel.SetActive(false);
        this.dragDropScreen.SetActive(false);
        this.pencilFooter.SetActive(false);
        this.markerScreen.SetActive(false);
        this.connectLineScreen.SetActive(false);
        this.multiDragDropFooter.SetActive(false);

        // 補助ボード
        this.singleFreelineImagePanel.SetActive(false);
        this.singleTapImagePanel.SetActive(false);
        this.multiFreelineImagePanel.SetActive(false);
        this.multiTapImagePanel.SetActive(false);

        this.skillImageScaleHeaderBg.SetActive(false);
        this.skillQuestionPanel.SetActive(false);
        this.skillQuestionTitlePanel.SetActive(false);
        this.audioContainer.SetActive(false);
    }

    // 画面生成初期値
    public void QuestionPanelInitialize()
    {
        // CurrentQuestionIndex is 1-based; an index of 3 selects json.questions[2]. An index
        // outside UserDisplayQuestion is not marked as viewed, but json.questions is still indexed
        // with it.
        int qIdx = manager.CurrentQuestionIndex - 1; //指定問題番号
        SetUserDisplayQuestion(qIdx);

        Questions q = json.questions[qIdx];
        BackgroundSetting();

        // 問題文やスキル情報の入力フォームを作成
        string qType = q.type;
        // The type is stored before the empty check, so an untyped question leaves QuestionType
        // empty and skips all per-field setup.
        manager.QuestionType = q.type;

        if (string.IsNullOrEmpty(qType))
        {
            return;
        }

        InitEachQuestionValue(q);
    }

    // 閲覧ずみ画面 
    private void SetUserDisplayQuestion(int cIdx)
    {
        if (0 <= cIdx && cIdx < manager.UserDisplayQuestion.Count)
        {
            manager.UserDisplayQuestion[cIdx] = true;
        }
    }

    private void InitEachQuestionValue(Questions q)
    {
        // 画像DLサムネイル数をリセット
        manager.SumQuestionImageCount = 0;
        manager.SumImageLoadComplete = 0;
        // The question image counts toward the download total only for types other than D, E, F, G
        // and H. Example: an A question with an image and 2 footer images ends at 3, the footer
        // two being added in InitFooterValue.
        if (!string.IsNullOrEmpty(q.image) && 
            q.type != "D" && 
            q.type != "E" && 
            q.type != "F" && 
            q.type != "G" && 
            q.type != "H")
        {
            manager.SumQuestionImageCount++;
        }

        // The order matters: InitFooterValue clears QuestionTextModalFlag, and SetTextModalFlag
        // sets it afterwards. Swapping the two would always leave the flag false.
        InitFooterValue(q);
        SetQuestionSortOrder(q.type, q);
        SetNoJudgeFlag(q);
        InitTitleAndText(q);
        SetTextModalFlag(q.type);
        InitWritingTitleAndText(q);

        List<AnswerFields> answerFieldsList = q.answer_fields;

        // 初期化 キーをIndex 値を入力した欄の数として設定
        manager.WordInputFieldLength = new Dictionary<int, int>();

        // 初期化 キーをIndex　値を選択肢エリア数として設定
        manager.SelectedAnswerLength = new Dictionary<int, int>();

        // 初期化 キーをIndex 値をエリアとして設定 記述式はエリアが1個だけのため 0に設定
        manager.EssayAnswerLength = new Dictionary<int, int>();

        manager.BranchQuestionName = new List<string>();

        // 今使っていない
        manager.CharacterRecognitionType = new Dictionary<int, string>();

        // Resets the word, select and essay values before the loop, because the per-field setters
        // fill them field by field.
        InitNoSkillQuestionSmallQValue();
        // For each field: record its count under the field index, append its title, then run its
        // type's setter. Field index n lines up across WordInputFieldLength, BranchQuestionName
        // and the setters' aIdx.
        for (int idx=0; idx < answerFieldsList.Count; idx++)
        {
            AnswerFields answerFields = answerFieldsList[idx]; 
            InitEachTypeAnswerFieldCount(answerFields, idx);
            SetBranchQuestionName(answerFields); // 選択問題
            
            SetEachAnswerFieldsValue(answerFields, idx);
        }
    }

    private void SetBranchQuestionName(AnswerFields a)
    {
        // The list is recreated per question, so entry n is field n's title.
        manager.BranchQuestionName.Add(a.title);
    }

    private void InitNoSkillQuestionSmallQValue()
    {
        ws.InitWordValue();
        ss.InitSelectValue();
        es.InitEssayValue();
    }

    private void SetEachAnswerFieldsValue(AnswerFields a, int aIdx)
    {
        // A, B and C fields are set up at any index. For D, E, F, G and H only the field at index
        // 0 is set up and the rest are skipped. An unknown type does nothing.
        string answerFieldType = a.type;
        switch(answerFieldType)
        {
            // 単語問題や穴埋め問題の作成処理
            case "A":
                // Word fields need InitWordDataSecure before SetWordData for the same index.
                ws.InitWordDataSecure(aIdx);
                ws.SetWordData(a, aIdx);
                break;
            case "B":
                ss.SetSelectData(a, aIdx);
                break;
            case "C":
                es.SetEssayData(a, aIdx);
                break;
            // 補助ボード系 ドラッグ＆ドロップ
            case "G":
                // 解答形式は1つだけなのでそれ以外は処理を飛ばす
                if (aIdx == 0) {
                    ds.InitDNDValue(a, aIdx);
                    ds.SetDNDData(a, aIdx);
                }
                break;
            // スキル問題 補助ボード なぞり, 任意タッチ
            case "D":
                // 解答形式は1つだけなのでそれ以外は処理を飛ばす
                if (aIdx == 0) {
                    ms.InitMarkerValue(a, aIdx);
                    ms.SetMarkerData(a, aIdx);
                }
                break;
            case "F":
                // 解答形式は1つだけなのでそれ以外は処理を飛ばす
                if (aIdx == 0) {
                    fs.InitFreelineValue(a, aIdx);
                    fs.SetFreelineData(a, aIdx);
                }
                break;
            case "E":
                // 解答形式は1つだけなのでそれ以外は処理を飛ばす
                if (aIdx == 0) {
                    ts.InitTapValue(a, aIdx);
                    ts.SetTapData(a, aIdx);
                }
                break;
            case "H":
                // 解答形式は1つだけなのでそれ以外は処理を飛ばす
                if (aIdx == 0) {
                    cs.InitCombiValue(a, aIdx);
                    cs.SetCombiData(a, aIdx);
                }
                break;
        }
    }

    private void InitEachTypeAnswerFieldCount(AnswerFields a, int aIdx)
    {
        // The answer count comes from EachTypeAnswersCount; G also asks for its dummy count with
        // the third argument true. Example: an E field at index 0 with 3 answers sets PenCount and
        // TapAnswerFieldCount to 3. D and H fields set PenCount to 1. A, B and C fields leave
        // PenCount as it was.
        string answerFieldType = a.type;
        int fieldCountVal = this.c.EachTypeAnswersCount(a, false, false);

        if (answerFieldType == "A")
        {
            manager.WordInputFieldLength.Add(aIdx, fieldCountVal);
        }
        else if (answerFieldType == "B")
        {
            manager.SelectedAnswerLength.Add(aIdx, fieldCountVal);
        }
        else if (answerFieldType == "C")
        {
            // An essay field always records 1 for its single area, regardless of the computed
            // count.
            manager.EssayAnswerLength.Add(aIdx, 1);
        }
        else if (answerFieldType == "D" && aIdx == 0) 
        {
            manager.PenCount = 1;
        }
        else if (answerFieldType == "E" && aIdx == 0)
        {
            manager.PenCount = fieldCountVal;
            manager.TapAnswerFieldCount = fieldCountVal;
        }
        else if (answerFieldType == "F" && aIdx == 0) 
        {
            manager.PenCount = fieldCountVal;
            manager.FreelineAnswerFieldCount = fieldCountVal;
        } 
        else if (answerFieldType == "G" && aIdx == 0) 
        {
            manager.DragDropAnswerCount = fieldCountVal;
            manager.DummyDragDropAnswerCount = this.c.EachTypeAnswersCount(a, false, true); 
        }
        else if (answerFieldType == "H" && aIdx == 0) 
        {
            manager.PenCount = 1;
            manager.ConnectLineAnswerFieldCount = 1;
        }
    }
    
    private void SetTextModalFlag(string qtype)
    {
        // These are the same six types SetJudgeTypes treats specially. Every other type clears the
        // flag.
        if(qtype == "AC" || qtype == "BC" || qtype == "DC" || qtype == "EC" || qtype == "FC" ||qtype == "GC")
        {
            manager.QuestionTextModalFlag = true;
        }
        else
        {
            manager.QuestionTextModalFlag = false; //文面確認がいるくえすちょん
        }
    }

    private void InitFooterValue(Questions q)
    {
        // The footer arrays are sized to this question's image count. Only captions are filled
        // here; names, thumbnails and URLs are left for later. The previous-image button starts
        // disabled, and each footer image adds one to SumQuestionImageCount.
        manager.FooterImageCount = q.footer_images.Count;
        manager.FooterImageNames = new string[manager.FooterImageCount];
        manager.FooterThumbnailNames = new string[manager.FooterImageCount];
        manager.FooterThumbnailUrls = new string[manager.FooterImageCount];
        manager.FooterImageCaptions = new string[manager.FooterImageCount];
        GameObject prevButton = this.footer.transform.Find("PrevImageButton").gameObject;
        prevButton.GetComponent<Button>().interactable = false;
        manager.QuestionTextModalFlag = false; //文面確認がいるくえすちょん
        for (int fIdx=0; fIdx<manager.FooterImageCount; fIdx++)
        {
            manager.SumQuestionImageCount++;
            manager.FooterImageCaptions[fIdx] = q.footer_images[fIdx].title;
        }
    }

    private void InitTitleAndText(Questions q)
    {
        // The title is copied as is. LaTeX-flagged description text is converted before the
        // description is stored as QuestionText.
        manager.QuestionTitle = q.title;
        Description questionText = q.description;
        if (q.description.is_latex)
        {
            questionText.text = this.stringConverter.EditLaTexTextForDisplay(q.description.text);
        }
        manager.QuestionText = questionText;
    }

    private void InitWritingTitleAndText(Questions q)
    {
        // Always clears the writing-field flag; this method reads nothing from the question.
        manager.HasQuestionWritingField = false;
    }

    // 選択肢問題でコンテンツの並び順の作成 ここは一旦いいや
    private void SetQuestionSortOrder(string qType, Questions q)
    {
        // Only AB questions set the order, taken from the first field's type: A first gives "AB",
        // B first gives "BA". Any other case leaves QuestionSortOrder unchanged from the previous
        // question.
        if (qType == "AB") {
            if (q.answer_fields[0].type == "A")
            {
                manager.QuestionSortOrder = "AB";
            }
            else if (q.answer_fields[0].type == "B")
            {
                manager.QuestionSortOrder = "BA";
            }
        }
    }

    private void SetNoJudgeFlag(Questions q)
    {
        // Stores IsNoJudgeQuestion for the current question only, separate from the per-question
        // NoJudgeFlags array.
        if (this.c.IsNoJudgeQuestion(q))
        {
            manager.NoJudgeFlag = true;
        }
        else
        {
            manager.NoJudgeFlag = false;
        }
    }

    // 問題に必要な画像ファイル情報を取得する
    private void GetImageInfo()
    {
        // Looks for each id's info file directly under the info path, with no subfolder search.
        // The file's name, not a URL, is stored in AllImageUrls. Sizes already recorded by
        // SetImageIdsAndParam are kept, because SetAllImageInfoValue keeps the first value.
        for (int pIdx = 0; pIdx < this.paramImageIds.Count; pIdx++)
        {
            // 端末上に保存したファイル名と指定したファイル名が一致したファイルが存在するか
            string imageInfoDataPath = Jaltalia.JaltaliaPath.ImageInfoPath() + this.paramImageIds[pIdx] + ".json";
            if (File.Exists(imageInfoDataPath))
            {
                // Jsonファイルの読み込み
                string jsonImageInfo = File.ReadAllText(imageInfoDataPath);
                
                Jaltalia.Media getImageData = JsonUtility.FromJson<Jaltalia.Media>(jsonImageInfo);
                string getId = getImageData.id;
                string getName = getImageData.name;
                float getHeight = getImageData.meta.height;
                float getWidth = getImageData.meta.width;
                
                SetAllImageInfoValue(getId, getName, getHeight, getWidth);
            }
        }
    }

    // メディア情報の取得メソッド
    private void OnMediaSuccess(JsonNode node, string resText = null)
    {
        // Expects a "media" array whose items have id, url and meta height and width. The integer
        // sizes are widened to float. Afterwards it either finishes loading or goes on to request
        // audio.
        JsonNode media = node["media"];
        foreach (JsonNode param in media)
        {
            string getId = param["id"].GetString();
            string getUrl = param["url"].GetString();
            float getHeight = param["meta"]["height"].GetInt();
            float getWidth = param["meta"]["width"].GetInt();
                                    
            SetAllImageInfoValue(getId, getUrl, getHeight, getWidth);
        }

        if (this.paramAudioIds.Count == 0)
        {
            FinishLoadingMedia();
            return;
        }
        GetAudioInfo();
    }

    private void SetAllAudioInfoValue(string id, string urlOrName)
    {
        // The first URL recorded for an id is kept; later ones for the same id are ignored.
        if (!manager.AllAudioUrls.ContainsKey(id))
        {
            manager.AllAudioUrls.Add(id, urlOrName);
        }
    }

    private void SetAllImageInfoValue(string id, string urlOrName, float height, float width)
    {
        // Each of the three dictionaries is checked on its own, so an id that already has a height
        // from the file scan still gets its URL here.
        if (!manager.AllImageUrls.ContainsKey(id))
        {
            manager.AllImageUrls.Add(id, urlOrName);
        }
        if (!manager.AllImageHeight.ContainsKey(id))
        {
            manager.AllImageHeight.Add(id, height);
        }
        if (!manager.AllImageWidth.ContainsKey(id))
        {
            manager.AllImageWidth.Add(id, width);
        }
    }

    // メディア情報の取得に失敗した時のメソッド
    private void OnMediaError(string resText)
    {
        // A failed request still finishes loading. The screen is built with whatever media
        // resolved, and audio that did not resolve keeps the player hidden.
        FinishLoadingMedia();
    }
    private IEnumerator CustomOnMediaError()
    {
        // Waits one frame before running the error path.
        yield return null;
        OnMediaError(null);
    }

    // 音声の情報を取得する
    private void GetAudioInfo()
    {
        // 画面の表示は音声情報の取得後（FinishLoadingMedia）
        manager.RequestStartFlag = true;
        // Ids are sent as repeated query parameters: ["a1", "a2"] becomes "?ids=a1&ids=a2".
        // RequestStartFlag stays true until FinishLoadingMedia clears it.
        var accessToken = new Jaltalia.AccessToken();
        accessToken.load();
        new Jaltalia.Api(false).CallGet(Jaltalia.ApiCode.MEDIA, "GET", new string[] { "?ids=" + string.Join("&ids=", this.paramAudioIds) }, OnMediaAudioSuccess, OnMediaError, accessToken, null);
    }
    // DLした音声データの情報を取る
    private void OnMediaAudioSuccess(JsonNode node, string resText = null)
    {
        // Records only id and URL for each returned item, then builds the screen.
        JsonNode media = node["media"];
        foreach (JsonNode param in media)
        {
            string getId = param["id"].GetString();
            string getUrl = param["url"].GetString();
                                    
            SetAllAudioInfoValue(getId, getUrl);
        }
        FinishLoadingMedia();
    }

    private void FinishLoadingMedia()
    {
        // Runs on both success and failure. The order matters: panels are hidden first, then the
        // question's values are filled, then AutoLoad restores saved answers, and only then are
        // the canvases and panels for the type turned on.
        manager.RequestStartFlag = false;
        // As a move between questions does: the answer panel is rebuilt (OnEnable) for the fields AutoLoad clears.
        CloseDisplay();
        QuestionPanelInitialize();
        FindObjectOfType<SaveSetting>().AutoLoad();
        InitializeDisplay();
        this.isLoadingImageFinished = true;
    }

    // 画面レイアウトの配置を問題単位で決めていく
    public void InitializeDisplay()
    {
        // Each case lists the canvases that question type draws. SetCanvasSortOrder raises those
        // and drops the rest to 0, and a screen setter then turns on the panels. Every list
        // includes HeaderCanvas, MemoDisplayButtonCanvas and AudioCanvas. A type with no case
        // changes neither orders nor panels.
        c.ChangeTargetFrameRate(false);

        List<string> usedCanvasNames = new List<string>();
        string qType = manager.QuestionType;
        switch (qType)
        {
            // A
            case "A":
            // B
            case "B":
            // C
            case "C":
            // AC
            case "AC":
            // AB
            case "AB":
            // BC
            case "BC":
                usedCanvasNames.Add("NoSkillQuestionTitleCanvas");
                usedCanvasNames.Add("ContentCanvas");
                usedCanvasNames.Add("FooterCanvas");
                usedCanvasNames.Add("HeaderCanvas");
                usedCanvasNames.Add("NoSkillAnswerCanvas");
                usedCanvasNames.Add("AudioCanvas");
                usedCanvasNames.Add("MemoDisplayButtonCanvas");
                SetCanvasSortOrder(usedCanvasNames);
                SetNoSkillAndMultiQuestionScreen();
                break;
            // EC
            case "EC":
            case "FC":
                usedCanvasNames.Add("NoSkillQuestionTitleCanvas");
                usedCanvasNames.Add("ContentCanvas");
                usedCanvasNames.Add("PencilFooterCanvas");
                usedCanvasNames.Add("HeaderCanvas");
                usedCanvasNames.Add("NoSkillAnswerCanvas");
                usedCanvasNames.Add("MultiSkillBackgroundCanvas");
                usedCanvasNames.Add("SkillImageCanvas");
                usedCanvasNames.Add("MemoDisplayButtonCanvas");
                usedCanvasNames.Add("AudioCanvas");
                SetCanvasSortOrder(usedCanvasNames);
                SetNoSkillAndMultiQuestionScreen();
                break;
            // DC
            case "DC":
                usedCanvasNames.Add("NoSkillQuestionTitleCanvas");
                usedCanvasNames.Add("ContentCanvas");
                usedCanvasNames.Add("PencilFooterCanvas");
                usedCanvasNames.Add("HeaderCanvas");
                usedCanvasNames.Add("NoSkillAnswerCanvas");
                usedCanvasNames.Add("MemoDisplayButtonCanvas");
                usedCanvasNames.Add("AudioCanvas");
                SetCanvasSortOrder(usedCanvasNames);
                SetNoSkillAndMultiQuestionScreen();
                break;
            // GC
            case "GC":
                usedCanvasNames.Add("NoSkillQuestionTitleCanvas");
                usedCanvasNames.Add("ContentCanvas");
                usedCanvasNames.Add("DNDFooterCanvas");
                usedCanvasNames.Add("HeaderCanvas");
                usedCanvasNames.Add("NoSkillAnswerCanvas");
                usedCanvasNames.Add("MemoDisplayButtonCanvas");
                usedCanvasNames.Add("AudioCanvas");
                SetCanvasSortOrder(usedCanvasNames);
                SetNoSkillAndMultiQuestionScreen();
                break;
            // G
            case "G":
                usedCanvasNames.Add("SkillQuestionPanelCanvas");
                usedCanvasNames.Add("SkillQuestionTitlePanelCanvas");
                usedCanvasNames.Add("ContentCanvas");
                usedCanvasNames.Add("DNDCanvas");
                usedCanvasNames.Add("HeaderCanvas");
                usedCanvasNames.Add("MemoDisplayButtonCanvas");
                usedCanvasNames.Add("AudioCanvas");
                SetCanvasSortOrder(usedCanvasNames);
                SetDNDScreen();
                break;
            // D
            case "D":
                usedCanvasNames.Add("SkillQuestionPanelCanvas");
                usedCanvasNames.Add("SkillQuestionTitlePanelCanvas");
                usedCanvasNames.Add("PencilFooterCanvas");
                usedCanvasNames.Add("MarkerCanvas");
                usedCanvasNames.Add("HeaderCanvas");
                usedCanvasNames.Add("MemoDisplayButtonCanvas");
                usedCanvasNames.Add("AudioCanvas");
                SetCanvasSortOrder(usedCanvasNames);
                SetMarkerScreen();
                break;
            // E, F
            case "E":
            case "F":
                usedCanvasNames.Add("SkillQuestionPanelCanvas");
                usedCanvasNames.Add("SkillQuestionTitlePanelCanvas");
                usedCanvasNames.Add("PencilFooterCanvas");
                usedCanvasNames.Add("HeaderCanvas");
                usedCanvasNames.Add("OnlySkillBackgroundCanvas");
                usedCanvasNames.Add("SkillImageCanvas");
                usedCanvasNames.Add("MemoDisplayButtonCanvas");
                usedCanvasNames.Add("AudioCanvas");
                SetCanvasSortOrder(usedCanvasNames);
                SetDrawSkillQuestionScreen(qType);
                break;
            case "H":
                usedCanvasNames.Add("SkillQuestionPanelCanvas");
                usedCanvasNames.Add("SkillQuestionTitlePanelCanvas");
                usedCanvasNames.Add("PencilFooterCanvas");
                usedCanvasNames.Add("CombiCanvas");
                usedCanvasNames.Add("HeaderCanvas");
                usedCanvasNames.Add("MemoDisplayButtonCanvas");
                usedCanvasNames.Add("AudioCanvas");
                SetCanvasSortOrder(usedCanvasNames);
                SetCombiLineScreen();
                break;
        }
    }

    // スキル問題用共通画面のオン/オフ
    private void SetSkillCommonPanel(bool isActive)
    {
        // The skill title and question panels are always switched together.
        this.skillQuestionTitlePanel.SetActive(isActive);
        this.skillQuestionPanel.SetActive(isActive);
    }

    // 4択答えのみ
    public void SetNoSkillAndMultiQuestionScreen()
    {
        // Shared by the non-skill types and the two-letter skill types. The title panel, the
        // answer panels and the question panel always go on. The content and footer chosen then
        // depend on the type.
        string qType = manager.QuestionType;
        this.questionTitlePanel.SetActive(true);
        AudioPanelActiveCheck();
        SetSkillCommonPanel(false);
        this.questionPanel.SetActive(true);

        // 縦向きにしたことで一塊で表示してしまうので、一旦透過してしまうのが良さそう
        if (qType == "DC" || qType == "GC")
        {
            // DC and GC make the panel's image fully transparent. The other types restore full
            // alpha, because the same panel is reused from question to question.
            this.questionPanel.GetComponent<Image>().color = new Color32(255,255,255,0);
        }
        else
        {
            this.questionPanel.GetComponent<Image>().color = new Color32(255,255,255,255);
        }
       
        if (qType == "A" || qType == "B" || qType == "C" || qType == "AC" || qType == "AB" || qType == "BC")
        {
            this.commonContent.SetActive(true);
            this.footer.SetActive(true);
        }
        else if (qType == "EC" || qType == "FC" || qType == "DC") 
        {
            this.skillContent.SetActive(true);
            this.pencilFooter.SetActive(true);
            // FC and EC turn the question panel off again just after it was turned on, and show
            // the multi image panel instead.
            if (qType == "FC")
            {
                this.multiFreelineImagePanel.SetActive(true);
                this.questionPanel.SetActive(false);
            }
            else if (qType == "EC")
            {
                this.multiTapImagePanel.SetActive(true);
                this.questionPanel.SetActive(false);
            }
        }
        else if (qType == "GC")
        {
            this.skillContent.SetActive(true);
            this.multiDragDropFooter.SetActive(true);
        }

        this.commonAnswersPanel.SetActive(true);
        this.noSkillQuestionBg.SetActive(true);
        this.noSkillQuestionAnswerMenuPanel.SetActive(true);
    }

    // プレイヤー表示
    public void AudioPanelActiveCheck()
    {
        // The player shows only when the current question has an audio id and that id resolved to
        // a URL. An empty id, or a failed request, keeps it hidden.
        if (manager.AudioIds.ContainsKey(manager.CurrentQuestionIndex - 1) && manager.AllAudioUrls.ContainsKey(manager.AudioIds[manager.CurrentQuestionIndex - 1]))
        {            
            SetAudioContainerPosition();
            this.audioContainer.SetActive(true);
        }
        else 
        {
            this.audioContainer.SetActive(false);
        }
    }

    // 正解表示状態でメモがあるかどうかで音声の位置が変わる
    private void SetAudioContainerPosition()
    {
        // Example: an E question while grading goes to (-690, -260). An A question while grading
        // with a memo goes to (-580, -360), and without a memo to (-690, -360).
        if (manager.JudgeStatus && !NoSkillQuestionTypes.Contains(manager.QuestionType))
        {
            this.audioContainer.transform.localPosition = new Vector2(-690, -260);
        }
        else 
        {
            if (manager.HasMemo)
            {
                this.audioContainer.transform.localPosition = new Vector2(-580, -360);
            }
            else 
            {
                this.audioContainer.transform.localPosition = new Vector2(-690, -360);
            }
        }
    }

    /// <summary>
    /// Types placed by the non-skill layout rule. D, E, F, G and H are absent, so only those move
    /// up while grading.
    /// </summary>
    private static readonly string[] NoSkillQuestionTypes = {"A", "B", "C", "AB", "DC", "GC", "AC", "BC", "EC", "FC"};

    public void SetDNDScreen()
    {
        // Drag-and-drop questions show the drag screen and the shared skill panels; no footer is
        // turned on here.
        this.dragDropScreen.SetActive(true);
        SetSkillCommonPanel(true);
        AudioPanelActiveCheck();
    }

    public void SetDrawSkillQuestionScreen(string qtype)
    {
        // Both drawing types show the pencil footer and skill panels. F adds the single free-line
        // image panel and E the single tap image panel.
        this.pencilFooter.SetActive(true);
        SetSkillCommonPanel(true);
        AudioPanelActiveCheck();
        if (qtype == "F")
        {
            this.singleFreelineImagePanel.SetActive(true);
        }
        else if (qtype == "E")
        {
            this.singleTapImagePanel.SetActive(true);
        }
    }

    public void SetMarkerScreen()
    {
        // Marker questions add the marker screen to the pencil footer and skill panels.
        this.markerScreen.SetActive(true);
        this.pencilFooter.SetActive(true);
        SetSkillCommonPanel(true);
        AudioPanelActiveCheck();
    }

    public void SetCombiLineScreen()
    {
        // Line-connecting questions show the connect-line screen with the pencil footer and skill
        // panels.
        this.connectLineScreen.SetActive(true);
        this.pencilFooter.SetActive(true);
        SetSkillCommonPanel(true);
        AudioPanelActiveCheck();
    }

    private void GetTestImageInfo()
    {
        // Same lookup and storage as GetImageInfo: direct path, no subfolder search, file name
        // stored as the URL value.
        for (int pIdx = 0; pIdx < this.paramImageIds.Count; pIdx++)
        {
            // 端末上に保存したファイル名と指定したファイル名が一致したファイルが存在するか
            string imageInfoDataPath = Jaltalia.JaltaliaPath.ImageInfoPath() + this.paramImageIds[pIdx] + ".json";
            if (File.Exists(imageInfoDataPath))
            {
                // Jsonファイルの読み込み
                string jsonImageInfo = File.ReadAllText(imageInfoDataPath);
                
                Jaltalia.Media getImageData = JsonUtility.FromJson<Jaltalia.Media>(jsonImageInfo);
                string getId = getImageData.id;
                string getName = getImageData.name;
                float getHeight = getImageData.meta.height;
                float getWidth = getImageData.meta.width;
                
                SetAllImageInfoValue(getId, getName, getHeight, getWidth);
            }
        }
    }
    private void OnTestServerMediaSuccess(JsonNode node)
    {
        // Sorts each returned item by its name's extension. ".wav" and ".mp3" go to the audio URLs
        // and anything else is stored as an image with its size. The comparison is case-sensitive,
        // so ".MP3" takes the image branch. Returned ids are removed from paramImageIds, and then
        // loading finishes.
        JsonNode media = node["media"];
        foreach (JsonNode param in media)
        {
            string getId = param["id"].GetString();
            string getUrl = param["url"].GetString();
            string getName = Path.GetExtension(param["name"].GetString() );

            // 音声ファイルに関する内容
            if (getName == ".wav" || getName == ".mp3" )
            {
                SetAllAudioInfoValue(getId, getUrl);
            }
            else 
            {
                float getHeight = param["meta"]["height"].GetInt();
                float getWidth = param["meta"]["width"].GetInt();
                SetAllImageInfoValue(getId, getUrl, getHeight, getWidth);
            }
            
            // ここで削除
            if (this.paramImageIds.Contains(getId))
            {
                this.paramImageIds.Remove(getId);
            }
        }
        FinishLoadingMedia();
    }

    /// <summary>
    /// Unity calls this when the component is destroyed. It only drops references and destroys no
    /// objects.
    /// </summary>
    public void OnDestroy()
    {
        this.manager = null;
        this.wb = null;
        this.ss = null;
        this.ws = null;
        this.es = null;
        this.ms = null;
        this.ts = null;
        this.fs = null;
        this.ds = null;
        this.cs = null;
        this.c = null;
        
        this.canvasDict = null;
        this.sceneUsedPrefabNames = null;
        this.notSetPrefabNames = null;
        this.drawPrefabNames = null;

        this.colorCodeConverter = null;
        this.stringConverter = null;

        this.osbg_header = null;
        this.osbg_main1 = null;
        this.osbg_main2 = null;
        this.osbg_main3 = null;
        this.osbg_main4 = null;
        this.osbg_footer = null;
        this.bg_header = null;
        this.bg_main = null;
        this.bg_footer = null;

        this.msbg_header = null;
        this.msbg_main1 = null;
        this.msbg_main2 = null;
        this.msbg_main3 = null;
        this.msbg_main4 = null;
        this.msbg_footer = null;
    }
    
    /// <summary>
    /// Destroys the cached study panels and nulls their fields. After this, CloseDisplay and the
    /// screen setters would dereference null, so nothing may build a screen again without
    /// QuestionInit running first.
    /// </summary>
    public void DestroyStudySceneObjects()
    {
        Destroy(this.commonContent);
        this.commonContent = null;
        Destroy(this.skillContent);
        this.skillContent = null;
        Destroy(this.gradeButton);
        this.gradeButton = null;
        Destroy(this.commonAnswersPanel);
        this.commonAnswersPanel = null;
        Destroy(this.noSkillQuestionBg);
        this.noSkillQuestionBg = null;
        Destroy(this.noSkillQuestionAnswerMenuPanel);
        this.noSkillQuestionAnswerMenuPanel = null;
        Destroy(this.footer);
        this.footer = null;
        Destroy(this.pencilFooter);
        this.pencilFooter = null;
        Destroy(this.dragDropScreen);
        this.dragDropScreen = null;
        Destroy(this.questionTitlePanel);
        this.questionTitlePanel = null;
        Destroy(this.questionPanel);
        this.questionPanel = null;
        Destroy(this.skillQuestionTitlePanel);
        this.skillQuestionTitlePanel = null;
        Destroy(this.skillQuestionPanel);
        this.skillQuestionPanel = null;
        Destroy(this.connectLineScreen);
        this.connectLineScreen = null;
        Destroy(this.multiDragDropFooter);
        this.multiDragDropFooter = null;
        Destroy(this.audioContainer);
        this.audioContainer = null;
        Destroy(this.memoDisplayButton);
        this.memoDisplayButton = null;
    }
}
