/*
 * Lets the user zoom and pan the question image area this component sits on, or, when the draw
 * toggle is on, passes pointer events to the line-drawing or tap components chosen by the question
 * type. Awake caches scene components and per-type default positions and sizes. OnEnable reads the
 * question type, builds the header controls once, loads and fits the image, then resets scale and
 * position. While the scale toggle is on, Update turns slider changes into localScale (slider
 * value times MAX_SCALE) and keeps tagged line widths in step. A pointer-down moves the pivot
 * under the click, so later drags carry that spot with the pointer.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using Jaltalia;

/*
 * このクラスは、スキル問題の拡大縮小系ボタンを制御するクラスです。
 * スキル問題の1枚目の問題画像のサイズを変更できるボタンを画像の上に重ねて配置します。
 * 画像を拡大縮小させるときはクリックした位置を中心に拡大縮小させます。
 * 画像を移動させるときはマウスドラッグの位置に移動させます。
 */
public class SkillImageScaleHandler : MonoBehaviour, UnityEngine.EventSystems.IPointerDownHandler, UnityEngine.EventSystems.IPointerUpHandler, UnityEngine.EventSystems.IBeginDragHandler, UnityEngine.EventSystems.IDragHandler, UnityEngine.EventSystems.IEndDragHandler
{

    // Manager
    Manager manager;

    // スキル問題の作図の制御用Controllerクラスのスクリプト
    Controller c;

    // 最新のローカルスケール
    public Vector3 currentLocalScale;

    // 画像拡大縮小表示ポップアップ開く、閉じるボタン
    public Button openScaleImagePopupButton;
    public Button closePopupButton;
    public Button scaleResetButton;
    public TMPro.TMP_Text scaleResetText;

    // デフォルトの位置（スケール変更でRectTransformのPivotを変更した際に元に戻すために利用）
    public Dictionary<string, Vector3> defaultParentPosition;

    // デフォルトのサイズ (問題別で変更する)
    public Dictionary<string, Vector2> defaultParentSize;
    /// <summary>
    /// Centre pivot restored by ReturnDefault; ClosePopup instead moves the pivot to the top-left
    /// (0, 1).
    /// </summary>
    public Vector2 defaultParentPivot;

    // デフォルトのスケール
    public Vector3 defaultParentScale;

    // 移動と拡大縮小を切り替えるトグル
    public Toggle scaleToggle;
    public Text scaleText;
    public Toggle drawToggle;
    public Text drawText;

    // RectTransform のScaleScrollbar
    public Slider slider;

    // 最大の拡大値
    public const float MAX_SCALE = 5.0f;

    // 以前のスライダのvalue保持用
    public float prevSliderValue;
    /// <summary>
    /// Set to 0.2 in InitValueOnSkillImageScaleHeader, which gives 0.2 × MAX_SCALE 5 = scale 1.
    /// prevSliderValue holds the last value ScaleCalc applied, and ScaleCalc writes localScale only
    /// when the slider differs from it.
    /// </summary>
    public float defaultSliderValue;

    // ドロップスライダの左側枠外領域のヘッダーバー用クラス
    public GameObject headerBg;
    public RectTransform headerBgRect;

    // positive、negativeボタン
    public Button positive;
    public Button negative;

    // ドロップスライダ横にあるスケール表示テキスト
    public Text scaleRateText;

    // 画像拡大縮小ヘッダー用キャンバス
    public Canvas skillImageScaleHeaderCanvas;

    /// <summary>
    /// Makes CustomStart run on the first OnEnable only, so the header lookups and the AddListener
    /// calls on the close and reset buttons are not repeated when the object is re-enabled.
    /// </summary>
    private bool isOverStart = false;

    // 自身（作図用紙全体）のTransform
    private Transform parent;
    // 問題画像のTransform
    private Transform imageTransform;

    // RectTransform取得用
    private RectTransform parentRect;

    // DrawingLineクラスのスクリプト取得用
    private DrawingLine drl;

    // TapController取得用
    private TapController tc;

    // 描いた線の太さを規定するデフォルトの値 (変更しないように)
    const float DEFAULT_LINE_WIDTH = 0.12f;

    // 画像エリアサイズ
    private float imageAreaWidth;
    /// <summary>
    /// Used both to fit the image's aspect and to normalise a click into a pivot in SetPivot.
    /// UpdateImageAreaValue sets them; an unlisted question type leaves the previous values.
    /// </summary>
    private float imageAreaHeight;

    private string qtype;

    private LoadImageHandler skillImage;

    // 画像拡大縮小用のポップアップにある各ボタンの状態コントロール用
    private Jaltalia.ColorCodeConverter color_c;
    private Color enabledBtnColor;
    private Color enabledBtnColor_shadow;
    private Color noEnabledBtnColor;
    private Color noEnabledBtnColor_shadow;
    private Image scaleResetBtnImg;
    private Shadow scaleResetBtnShadow;
    private Image sliderBg;
    private Color defaultSliderBgColor;
    private float enabledSliderAlpha;
    private float noEnabledSliderAlpha;

    private bool isOnceCalled;
    private GameObject noActivePanel;

    /// <summary>
    /// FindObjectOfType returns the first active instance it finds. The two tables are keyed by
    /// question type, and SetSkillImageSizeDelta indexes them directly, so a type outside E, F, FC
    /// and EC throws KeyNotFoundException there.
    /// </summary>
    void Awake()
    {
        manager = FindObjectOfType<Manager>();
        c = FindObjectOfType<Controller>();
        drl = FindObjectOfType<DrawingLine>();
        tc = FindObjectOfType<TapController>();

        // デフォルトのスケール
        defaultParentScale = new Vector3(1.0f, 1.0f, 1.0f);

        // 現在のスケール
        currentLocalScale = new Vector3(1.0f, 1.0f, 1.0f);

        // デフォルトのポジションリストを作成
        defaultParentPosition = new Dictionary<string, Vector3>();
        // anchoredPosition values written by ChangeParentPosition with "Reset".
        defaultParentPosition.Add("F", new Vector3(1241.0f, -639.0f, 0.0f));
        defaultParentPosition.Add("E", new Vector3(1241.0f, -639.0f, 0.0f));
        defaultParentPosition.Add("FC", new Vector3(580.0f, -577.3f, 0.0f));
        defaultParentPosition.Add("EC", new Vector3(583.0f, -632f, 0.0f));

        // デフォルトのサイズリストを作成
        defaultParentSize = new Dictionary<string, Vector2>();
        // These sizes equal the image-area sizes set in UpdateImageAreaValue for the same types.
        defaultParentSize.Add("E", new Vector2(1330, 661));
        defaultParentSize.Add("F", new Vector2(1330, 661));
        defaultParentSize.Add("FC", new Vector2(1100, 546));
        defaultParentSize.Add("EC", new Vector2(1140, 672));

        defaultParentPivot = new Vector2(0.5f, 0.5f);


        color_c = new Jaltalia.ColorCodeConverter();
        noEnabledBtnColor = color_c.GetColor("#B8E4DC");
        noEnabledBtnColor_shadow = color_c.GetColor("#86C8BA");

        enabledBtnColor = color_c.GetColor("#3D8C54");
        enabledBtnColor_shadow = color_c.GetColor("#255226");

        // 画像拡大縮小用のポップアップを開くボタン
        if (GameObject.Find("OpenScaleImagePopupButton") != null)
        {
            // GameObject.Find only sees active objects. The button opens the popup and stays
            // hidden until ClosePopup shows it.
            openScaleImagePopupButton = GameObject.Find("OpenScaleImagePopupButton").gameObject.GetComponent<Button>();
            openScaleImagePopupButton.onClick.AddListener(OpenImagePopup);
            openScaleImagePopupButton.gameObject.SetActive(false);
        }


        parent = this.gameObject.transform;

        // イメージ
        // こう書けば各スキル問題で書き換える必要なし
        imageTransform = parent.Find("Image");

        parentRect = parent.gameObject.GetComponent<RectTransform>();

        // スキル問題の画像コントロール用スクリプトを取得
        skillImage = parent.Find("Image").gameObject.GetComponent<LoadImageHandler>();
    }

    /// <summary>
    /// "draw" or "scale" switches that toggle on; any other string leaves both toggles unchanged.
    /// </summary>
    public void DrawSkillToggleCheck(string e)
    {
        if (e == "draw")
        {
            drawToggle.isOn = true;
        }
        else if (e == "scale")
        {
            scaleToggle.isOn = true;
        }
    }

    void OnEnable()
    {
        // qtype must be read first: CustomStart, the header placement and every size lookup below
        // depend on it.
        qtype = manager.QuestionType;

        // スタート処理
        if (!isOverStart)
        {
            CustomStart();
            isOverStart = true;
        }

        // The header is hidden when the setting check returns true and shown otherwise. The calls
        // below depend on earlier steps: the area size must be set before SetAspectRatioToImage,
        // and ReturnDefault needs the slider built by CustomStart.
        if (headerBg != null)
        {
            // ヘッダーの位置を設定する
            SetScaleHeaderPosition();
            if (Jaltalia.Setting.IsDrametia())
            {
                headerBg.SetActive(false);
            }else{
                headerBg.SetActive(true);
            }
        }

        // ローカル変数に格納
        UpdateImageAreaValue();

        SetImage();

        SetAspectRatioToImage();

        SetSkillImageSizeDelta();

        // デフォルトのスケールと位置に戻す
        ReturnDefault();


        // 判定後の場合
        if (manager.JudgeStatus) {
            DrawSkillToggleCheck("scale");
            scaleToggle.gameObject.SetActive(false);
            drawToggle.gameObject.SetActive(false);
        }else{
            DrawSkillToggleCheck("draw");
        }

    }

    private void SetSkillImageSizeDelta()
    {
        // Throws KeyNotFoundException for a question type missing from defaultParentSize.
        parentRect.sizeDelta = new Vector2(defaultParentSize[qtype].x, defaultParentSize[qtype].y);
    }

    private void UpdateImageAreaValue()
    {
        if (qtype == "E" || qtype == "F")
        {
            imageAreaWidth = 1330;
            imageAreaHeight = 661;
        }
        else if (qtype == "FC")
        {
            imageAreaWidth = 1100;
            imageAreaHeight = 546;
        }
        else if (qtype == "EC")
        {
            imageAreaWidth = 1140;
            imageAreaHeight = 672;
        }
    }



    // クリックしたときに呼ばれる（スケール変更と線を引く処理両方）
    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // When the Controller asks to skip events, the pointer-down is ignored; the up and drag
        // handlers do not make this check.
        if (c.JudgeSkipEvent()) return;
        // In scale mode, pointer-down passes isPointerDown true so the pivot is re-anchored at the
        // click before moving. In draw mode, F types start a line, while E types only handle the
        // tap here and have no up or drag handling.
        if (scaleToggle.isOn)
        {
            // 画面上のCanvasのポイントをWorld座標上に変換する
            Vector3 clickPos = Camera.main.ScreenToWorldPoint(eventData.position);

            // 拡縮率変更処理を行う
            ScaleImageMoveProcess(parent, clickPos, true);
        }
        else
        {
            // 描く処理を行う
            if (qtype == "F" || qtype == "FC")
            {
                drl.PointerDownProcess();
            }
            else if (qtype == "E" || qtype == "EC")
            {
                tc.AfterTapProcess();
            }
        }
    }

    // クリックを離したときに呼ばれる
    public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Same world-point conversion as pointer-down, but without re-pivoting, so the area keeps
        // following the pointer.
        if (scaleToggle.isOn)
        {
            // 画面上のCanvasのポイントをWorld座標上に変換する
            Vector3 clickPos = Camera.main.ScreenToWorldPoint(eventData.position);

            // 拡縮率変更処理を行う
            ScaleImageMoveProcess(parent, clickPos);
        }
        else
        {
            if (qtype == "F" || qtype == "FC")
            {
                drl.PointerUpProcess();
            }
        }

    }


    /*
     * unityでドラッグするには IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler を実装する必要がある！
     */
    public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData data)
    {
        // Begin, drag and end all move the area to the pointer in scale mode, or forward to the
        // line drawer for F types.
        if (scaleToggle.isOn)
        {
            // 画面上のCanvasのポイントをWorld座標上に変換する
            var mousePos = Camera.main.ScreenToWorldPoint(data.position);

            // 拡縮率変更処理を行う
            ScaleImageMoveProcess(parent, mousePos);
        }
        else
        {
            if (qtype == "F" || qtype == "FC")
            {
                drl.OnDragProcess();
            }
        }

    }

    // ドラック中に呼ばれる
    public void OnDrag(UnityEngine.EventSystems.PointerEventData data)
    {
        if (scaleToggle.isOn)
        {

            // 画面上のCanvasのポイントをWorld座標上に変換する
            var mousePos = Camera.main.ScreenToWorldPoint(data.position);

            // 拡縮率変更処理を行う
            ScaleImageMoveProcess(parent, mousePos);
        }
        else
        {
            if (qtype == "F" || qtype == "FC")
            {
                drl.OnDragProcess();
            }
        }
    }

    // ドラック終了時に呼ばれる
    public void OnEndDrag(UnityEngine.EventSystems.PointerEventData data)
    {
        if (scaleToggle.isOn)
        {
            // 画面上のCanvasのポイントをWorld座標上に変換する
            var mousePos = Camera.main.ScreenToWorldPoint(data.position);

            // 拡縮率変更処理を行う
            ScaleImageMoveProcess(parent, mousePos);

        }
        else
        {
            if (qtype == "F" || qtype == "FC")
            {
                drl.EndDragProcess();
            }
        }


    }

    // 画像拡大縮小処理
    public void ScaleImageMoveProcess(Transform parent, Vector3 clickPos, bool isPointerDown = false)
    {

        // 押した瞬間だけやればいい
        if (isPointerDown == true)
        {
            // RectTransformのpivotを作成するために必要な処理
            SetPivot(this.parent, clickPos);
        }

        // ポジション計算
        PositionCalc(parent, clickPos);
    }

    private void CustomStart()
    {
        InitValueOnSkillImageScaleHeader();
    }



    // ヘッダー内の初期処理
    private void InitValueOnSkillImageScaleHeader()
    {
        // Only these four types get the header built. For other types the header fields keep
        // whatever the inspector assigned.
        if (qtype == "F" || qtype == "E" || qtype == "EC" || qtype == "FC")
        {

            // 拡大縮小機能の上の部分で拡縮率を選択できるようにする
            skillImageScaleHeaderCanvas = GameObject.Find("SkillImageScaleHeaderCanvas").GetComponent<Canvas>();
            // Order 51 draws the header canvas above canvases with a lower order; ClosePopup sets
            // it back to 0.
            skillImageScaleHeaderCanvas.GetComponent<Canvas>().sortingOrder = 51;

            headerBg = skillImageScaleHeaderCanvas.gameObject.transform.Find("HeaderBg").gameObject;
            headerBgRect = headerBg.GetComponent<RectTransform>();

            // ポップアップを閉じるボタン
            closePopupButton = headerBg.transform.Find("ClosePopupButton").gameObject.GetComponent<Button>();

            // 拡縮縮小のリセットボタン
            scaleResetButton = headerBg.transform.Find("ScaleResetButton").gameObject.GetComponent<Button>();
            scaleResetBtnImg = scaleResetButton.gameObject.GetComponent<Image>();
            scaleResetText = scaleResetButton.transform.Find("Text (TMP)").GetComponent<TMPro.TMP_Text>();
            // The label texts come from the sentence lookup by key.
            scaleResetText.text = Jaltalia.SentenceController.sentence.HandlerText("reset");
            scaleResetBtnShadow = scaleResetButton.gameObject.GetComponent<Shadow>();

            scaleResetButton.gameObject.SetActive(true);

            closePopupButton.gameObject.SetActive(false);

            closePopupButton.onClick.AddListener(ClosePopup);
            // Reset restores the slider, the centre pivot and the default position.
            scaleResetButton.onClick.AddListener(ReturnDefault);


            // 移動・拡縮変更のトグル
            scaleToggle = headerBg.transform.Find("ScaleToggle").gameObject.GetComponent<Toggle>();
            scaleText = scaleToggle.transform.Find("Label").GetComponent<Text>();
            scaleText.text = Jaltalia.SentenceController.sentence.HandlerText("scale");
            drawToggle = headerBg.transform.Find("DrawToggle").gameObject.GetComponent<Toggle>();
            drawText = drawToggle.transform.Find("Label").GetComponent<Text>();
            drawText.text = Jaltalia.SentenceController.sentence.HandlerText("draw");
            scaleToggle.gameObject.SetActive(true);
            drawToggle.gameObject.SetActive(true);

            // ドロップスライダの取得
            slider = headerBg.transform.Find("Slider").gameObject.GetComponent<Slider>();
            slider.gameObject.SetActive(true);
            // 0.2 × MAX_SCALE gives scale 1. prevSliderValue is set equal, so ScaleCalc writes
            // nothing until the slider moves.
            slider.value = 0.2f;
            defaultSliderValue = slider.value;
            prevSliderValue = slider.value;

            sliderBg = slider.transform.Find("Background").gameObject.GetComponent<Image>();
            defaultSliderBgColor = sliderBg.color;
            enabledSliderAlpha = 1.0f; // 255
            noEnabledSliderAlpha = 0.28235295f; // 72

            // 正( +1 ) ボタンへの処理追加
            positive = headerBg.transform.Find("positive").gameObject.GetComponent<Button>();
            // Clearing first keeps exactly one handler per button even if this code runs again.
            positive.onClick.RemoveAllListeners();
            positive.onClick.AddListener(() => { ControlScale("positive"); });

            // 負( -1 ) ボタンへの処理追加
            negative = headerBg.transform.Find("negative").gameObject.GetComponent<Button>();
            negative.onClick.RemoveAllListeners();
            negative.onClick.AddListener(() => { ControlScale("negative"); });

            scaleRateText = slider.transform.Find("ScaleRateText").gameObject.GetComponent<Text>();

            positive.gameObject.SetActive(true);
            negative.gameObject.SetActive(true);
            // The percentage text stays hidden until OpenImagePopup shows it.
            scaleRateText.gameObject.SetActive(false);

            // ObjectsEnabledObserver shows this panel in draw mode and hides it in scale mode.
            noActivePanel = headerBg.transform.Find("NoActivePanel").gameObject;
        }
    }

    //拡大縮小を操作するメソッド
    public void ControlScale(string e)
    {
        // Each step moves the slider by 0.1, i.e. 0.5 in scale: 0.2 becomes 0.3, giving scale 1.5.
        // Unity's Slider clamps the value to its range. ScaleCalc then applies the change at once
        // instead of waiting for Update; any other string just re-applies the current slider.
        if (e == "positive")
        {
            slider.value += 0.1f;
        }
        else if (e == "negative")
        {
            slider.value -= 0.1f;
        }
        ScaleCalc();
    }



    // 更新ごとの処理
    void Update()
    {
        // Every frame in scale mode, the controls are enabled, the slider is applied and line
        // widths follow the scale. In draw mode the slider and reset button are disabled and the
        // panel is shown, so the scale stays where it was.
        if (scaleToggle.isOn)
        {
            ObjectsEnabledObserver(true);

            // 拡大縮小するメソッド群
            ScaleCalc();

            ParentScaleObserver();
        }
        else
        {
            ObjectsEnabledObserver(false);
        }

    }

    // slider、ボタン類のenabledを制御する
    public void ObjectsEnabledObserver(bool isEnabled)
    {
        // Disabling the components leaves them visible but stops them from reacting.
        slider.enabled = isEnabled;
        scaleResetButton.enabled = isEnabled;

        noActivePanel.SetActive(!isEnabled);
    }

    // スキル問題用の画像を設置
    // qStrage上にある画像ファイルを読み込んでスキル画像に設置する
    public void SetImage()
    {
        // CurrentQuestionIndex is 1-based while DefaultImageIds is keyed from 0. The indexer
        // throws if that key is absent.
        int currentIndex = manager.CurrentQuestionIndex - 1;

        // Managerからデフォルトのすべての問題画像IDを取得
        Dictionary<int, string> imageIds = manager.DefaultImageIds;
        string skillImageId = imageIds[currentIndex];
        // The loader is reset before any load. The image is shown only when the ID is non-empty,
        // maps to a non-empty URL, and the file exists; otherwise it is hidden.
        skillImage.Init();

        if(!string.IsNullOrEmpty(skillImageId) && manager.AllImageUrls.ContainsKey(skillImageId) && !string.IsNullOrEmpty(manager.AllImageUrls[skillImageId])){
            string filePath = Jaltalia.JaltaliaPath.ImagePath() + manager.AllImageUrls[skillImageId];

            if (!string.IsNullOrEmpty(skillImageId))
            {
                // 画像が存在するか
                if (ImageReader.Exists(filePath))
                {
                    skillImage.Add(filePath);
                    skillImage.Active(true);
                    skillImage.Loading();
                }else{
                    skillImage.Active(false);
                }
            }
        }else{
            skillImage.Active(false);
        }

    }
    /// <summary>
    /// Needs imageAreaWidth and imageAreaHeight from UpdateImageAreaValue, so OnEnable calls it
    /// after that method.
    /// </summary>
    private void SetAspectRatioToImage(){
        int currentIndex = manager.CurrentQuestionIndex - 1;

        // Managerからデフォルトのすべての問題画像IDを取得
        Dictionary<int, string> imageIds = manager.DefaultImageIds;
        string skillImageId = imageIds[currentIndex];

        // 画像の幅高さから画像コンポーネントのスケールを変更する
        float[] hw = c.ImageHightAndWidth(skillImageId);
        float imgHeight = hw[0];
        float imgWidth = hw[1];

        GameObject skillParentImg = skillImage.gameObject;

        // The Controller gets the image's own size and the area size, so it can scale the image
        // inside the area while keeping its aspect.
        c.HoldAspectGameObjectScaleProcess(skillParentImg, imgWidth, imgHeight, imageAreaWidth, imageAreaHeight);
    }

    // 親（作図用紙全体）のスケールの変更を監視する。
    private void ParentScaleObserver()
    {
        // 線の太さを変更する
        if (currentLocalScale != parentRect.localScale)
        {
            // Widths are rewritten only on frames where the scale changed since the last check,
            // not on every frame.
            if (qtype == "E" || qtype == "EC" || qtype == "F" || qtype == "FC")
            {
                // １枚の場合
                SetAllLineWidthFromScale(parentRect.localScale);
            }
        }

        // 最後にcurrentLocalScaleにparentRect.localScaleを格納する
        // ここで格納をつかないとchildrenの処理が実行できない
        currentLocalScale = parentRect.localScale;
    }

    // 子要素を繰り返す処理
    public void SetAllLineWidthFromScale(UnityEngine.Vector3 scaleRatio)
    {


        // Only direct children of the Image object are visited; a line nested deeper is not
        // resized.
        foreach (Transform childLine in imageTransform)
        {

            // LineObject1（バインドする回答）、LineObject2（捨てる方の回答）、LineObject3（平行に移動する）、LineObject4（バインドする問題）でないものは処理をとばす
            // 必要な要素を抽出する
            if (childLine.tag == "LineObject1" || childLine.tag == "LineObject2" || childLine.tag == "LineObject3" || childLine.tag == "LineObject4")
            {
                LineRenderer line = childLine.gameObject.GetComponent<LineRenderer>();
                SetLineWidthFromScale(line, scaleRatio);
            }
        }
    }

    public void SetLineWidthFromScale(LineRenderer l, UnityEngine.Vector3 scaleRatio)
    {

        // Only the x scale is used for both ends. ScaleCalc always sets x equal to y, so this
        // matches the visible zoom.
        l.startWidth = DEFAULT_LINE_WIDTH * scaleRatio.x;
        l.endWidth = DEFAULT_LINE_WIDTH * scaleRatio.x;
    }

    /// <summary>
    /// A new line made with isFirst gets the scale-1 width (0.12) whatever the current zoom;
    /// otherwise it matches the current scale.
    /// </summary>
    public void LineSetting(LineRenderer line, bool isFirst = false)
    {
        // 初回ならデフォルトのスケールから算出する（拡大縮小率の変更は加味しない）
        if (isFirst)
        {
            // デフォルトスケールから算出する
            SetLineWidthFromScale(line, defaultParentScale);
        }
        else
        {
            // 現在のスケールから算出する
            SetLineWidthFromScale(line, parentRect.localScale);
        }
    }

    // スケール用ポップアップの位置を決める
    public void SetScaleHeaderPosition()
    {
        // Places and sizes the header for each type group; any other type leaves the header where
        // it was.
        if (qtype == "E" || qtype == "F")
        {
            headerBgRect.anchoredPosition = new UnityEngine.Vector2(1240.0f, -350);
            headerBgRect.sizeDelta = new UnityEngine.Vector2(1334, 90);
        }
        else if (qtype == "EC" || qtype == "FC")
        {
            headerBgRect.anchoredPosition = new UnityEngine.Vector2(584.57f, -339.5f);
            headerBgRect.sizeDelta = new UnityEngine.Vector2(1140, 90);
        }
    }

    public void ScaleCalc()
    {
        // スライダの値が前回と違っていたら
        if (prevSliderValue != slider.value)
        {
            float sliderZoomNum = MAX_SCALE * slider.value;

            // pivot位置,anchorpoint位置にある枠を、拡大縮小する。
            parentRect.localScale = new Vector3(sliderZoomNum, sliderZoomNum, 1.0f);

            // 拡縮変更したそれを格納する
            prevSliderValue = slider.value;
        }
    }

    // スライダ横にある拡大縮小率のテキストの変更を行う
    public void SetScalePercentageText(float scaleValue)
    {
        // Example: 1.235 gives 123.5, which rounds away from zero to "124 ％".
        float percent = scaleValue * 100;
        scaleRateText.text = Math.Round(percent, MidpointRounding.AwayFromZero).ToString() + " ％";
    }

    // デフォルトの表示に戻す
    // ポジション移動とスケール変更を元に戻す
    public void ReturnDefault()
    {
        // Slider first, then the pivot back to centre, then the position, then ScaleCalc.
        // anchoredPosition is the pivot's position, so the pivot must be restored before the
        // default position is written. ScaleCalc applies scale 1 only if the slider actually
        // changed.
        slider.value = defaultSliderValue;

        parentRect.SetPivotWithKeepingPosition(defaultParentPivot.x, defaultParentPivot.y);
        ChangeParentPosition(parentRect, "Reset");
        ScaleCalc();

    }

    public void OpenImagePopup()
    {
        // Resets first, so the popup always opens at default scale and position.
        ReturnDefault();
        skillImageScaleHeaderCanvas.GetComponent<Canvas>().sortingOrder = 51;
        positive.gameObject.SetActive(true);
        negative.gameObject.SetActive(true);
        scaleRateText.gameObject.SetActive(true);
        slider.gameObject.SetActive(true);
        headerBg.SetActive(true);
        scaleToggle.gameObject.SetActive(true);
        drawToggle.gameObject.SetActive(true);

        openScaleImagePopupButton.gameObject.SetActive(false);
        scaleResetButton.gameObject.SetActive(true);
    }

    // 親（作図用紙全体）の位置を変更する
    public void ChangeParentPosition(RectTransform rect, string command)
    {
        // "Scale" writes a fixed position. "Reset" uses the per-type table and does nothing for an
        // unlisted type; any other command is ignored. The Vector3's z is dropped when it is
        // assigned to the 2D anchoredPosition.
        if (command == "Scale")
        {
            rect.anchoredPosition = new Vector3(25.0f, -40.0f, 0.0f);
        }
        else if (command == "Reset" && defaultParentPosition.ContainsKey(qtype))
        {
            rect.anchoredPosition = new UnityEngine.Vector2(defaultParentPosition[qtype].x, defaultParentPosition[qtype].y);
        }
    }

    // 拡縮した倍率を出す
    public UnityEngine.Vector3 ScaleRatioCalc(Vector3 prevScale, Vector3 objectScale)
    {
        // デフォルト
        float resultX = 1;
        float resultY = 1;
        float resultZ = 1; // z軸使わない

        // Divides component-wise, e.g. prev (2, 2) and object (3, 3) give (1.5, 1.5, 1). When
        // objectScale.x and prevScale.y are both zero, it returns (1, 1, 1).
        if (objectScale.x != 0 || prevScale.y != 0)
        {
            resultX = (objectScale.x / prevScale.x);
            resultY = (objectScale.y / prevScale.y);
        }

        return new UnityEngine.Vector3(resultX, resultY, resultZ);
    }

    // 拡大縮小ポップアップを非アクティブにするメソッド
    public void ClosePopup()
    {
        // Scale is set directly rather than through the slider, and the pivot moves to the
        // top-left before the default position is applied. The open button is then shown again for
        // reopening.
        parentRect.localScale = new UnityEngine.Vector3(1.0f, 1.0f, 1.0f);
        skillImageScaleHeaderCanvas.GetComponent<Canvas>().sortingOrder = 0;

        headerBg.SetActive(false);
        positive.gameObject.SetActive(false);
        negative.gameObject.SetActive(false);
        scaleRateText.gameObject.SetActive(false);
        slider.gameObject.SetActive(false);

        parentRect.SetPivotWithKeepingPosition(0, 1);
        ChangeParentPosition(parentRect, "Reset");
        scaleToggle.gameObject.SetActive(false);
        drawToggle.gameObject.SetActive(false);

        openScaleImagePopupButton.gameObject.SetActive(true);
        scaleResetButton.gameObject.SetActive(false);
    }

    // 拡大縮小を考慮したRectTransformの値を計算する（一時的なオブジェクトを生成して座標を求める）
    public UnityEngine.Vector2 RectTransformCalcStartingFromImage(Transform parent, UnityEngine.Vector3 userDrawPoint_3D)
    {
        // キャンパスポイントを座標に変換する
        // 参照元
        GameObject pointObj = (GameObject)UnityEngine.Resources.Load("Prefabs/Study/PointObjectForFreeline");
        // 参照したやつを生成する
        GameObject tmpPointObject = Instantiate(pointObj, userDrawPoint_3D, pointObj.transform.rotation, parent);

        // 親から見ての座標を求める
        float lineX = tmpPointObject.GetComponent<RectTransform>().anchoredPosition.x;
        float lineY = tmpPointObject.GetComponent<RectTransform>().anchoredPosition.y;

        UnityEngine.Vector2 newVecter = new UnityEngine.Vector2(lineX, lineY);

        Destroy(tmpPointObject);
        tmpPointObject = null;

        return newVecter;
    }

    // ローカル座標を変換して、RectTransformのPivotの点を求めて、設定する関数
    public void SetPivot(UnityEngine.Transform target, UnityEngine.Vector3 clickPos)
    {
        RectTransform pivot = target.gameObject.GetComponent<RectTransform>(); // pivotをセットしたいオブジェクト

        if (pivot != null)
        {
            // クリック位置
            UnityEngine.Vector2 currentVector = RectTransformCalcStartingFromImage(target, clickPos);

            // 画像エリアのサイズで割って正規化させる
            float setX = currentVector.x / imageAreaWidth;
            float setY = -(currentVector.y / imageAreaHeight);

            // RectTransformの場合はこれでいいok
            setY = 1 - setY;

            pivot.SetPivotWithKeepingPosition(setX, setY);
        }
    }

    // 対象のRectTransformのポジションを変更する
    public void PositionCalc(UnityEngine.Transform target, UnityEngine.Vector3 mouseDragPosition)
    {
        RectTransform pivot = target.gameObject.GetComponent<RectTransform>();

        if (target != null && pivot != null)
        {
            // A RectTransform's position is its pivot, so this puts the pivot under the pointer.
            // Rewriting localPosition with z = 0 also zeroes the local depth that the
            // world-to-local conversion may leave.
            mouseDragPosition.z = 0; // z軸は使わない
            target.position = new UnityEngine.Vector3(mouseDragPosition.x, mouseDragPosition.y, 0);

            UnityEngine.Vector3 setParentPosition = target.localPosition;
            UnityEngine.Vector3 setPosition = new UnityEngine.Vector3(setParentPosition.x, setParentPosition.y, 0);

            target.localPosition = setPosition;

        }
    }

    void OnDestroy()
    {
        // Releases the cached references when the component is destroyed.
        manager = null;
        c = null;
        defaultParentPosition = null;
        defaultParentSize = null;
        scaleToggle = null;
        scaleText = null;
        drawToggle = null;
        drawText = null;
        slider = null;
        headerBg = null;
        headerBgRect = null;
        positive = null;
        negative = null;
        scaleRateText = null;
        skillImageScaleHeaderCanvas = null;
        parent = null;
        imageTransform = null;
        parentRect = null;
        drl = null;
        tc = null;
        qtype = null;
        skillImage = null;
        color_c = null;
        scaleResetBtnImg = null;
        scaleResetBtnShadow = null;
        sliderBg = null;
        noActivePanel = null;
    }


}
