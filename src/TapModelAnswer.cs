/*
 * Builds the model-answer areas on the tap image and handles the tap reset button. The first
 * enable wires TapResetButton to the footer's reset button. Each enable recomputes the displayed
 * image size and compPercentage and passes them to CommonSkillDraw. On the next Update, once per
 * enable, every correct and incorrect shape is drawn and given a named judge object whose collider
 * follows the shape scaled by compPercentage. After judging, the pen controls are hidden. The
 * reset clears the current question's taps and result flags, destroys the tap circles but keeps
 * the judge objects, and saves.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

// マルつけ対応
public class TapModelAnswer : MonoBehaviour
{
  private Color32 white_color = new Color32(255, 255, 255, 255);
  private CommonSkillDraw csd;
  private Manager manager;
  private SaveSetting saveSetting;
  private Controller controller;
  private Jaltalia.ColorCodeConverter colorCodeConverter;
  private GameObject pencilPanels;
  private GameObject penIcon;
  private GameObject pencilFooter;
  private GameObject skillFooterImageModal;
  private GameObject tapResetButton;
  private string tapDefaultImagePath;
  private GameObject tapAnswerImage;
  /// <summary>
  /// False after each enable until Update has built the answer areas, which makes them build once
  /// per enable.
  /// </summary>
  private bool isCalled;
  private float originalImageWidth;
  private float originalImageHeight;
  private float compImageWidth;
  private float compImageHeight;
  private float compPercentage;
  private bool isFixedWidth;
  private Vector2 skillImageGameObjectDelta;
  private float displayAreaWidth;
  private float displayAreaHeight;
  private string judgeLineObjectPrefabPath1 = "Prefabs/Study/TapJudgeLineObject1";
  private string judgeLineObjectPrefabPath2 = "Prefabs/Study/TapJudgeLineObject2";
  private string judgeLineObjectPrefabPath3 = "Prefabs/Study/TapJudgeLineObject3";
  private string judgeLineObjectPrefabPath4 = "Prefabs/Study/TapJudgeLineObject4";
  /// <summary>
  /// True until TapStart has run on the first enable.
  /// </summary>
  private bool isStart = true;
  private GameObject dotInstance;
  private GameObject cloneShapeDot;
  private Canvas skillImageCanvas;

  void Awake()
  {
    manager = FindObjectOfType<Manager>();
    csd = FindObjectOfType<CommonSkillDraw>();
    saveSetting = FindObjectOfType<SaveSetting>();
    controller = FindObjectOfType<Controller>();
    colorCodeConverter = new Jaltalia.ColorCodeConverter();
  }

  /// <summary>
  /// Runs once, on the first enable. RemoveAllListeners before AddListener leaves TapResetButton as
  /// the button's only listener.
  /// </summary>
  private void TapStart()
  {

    skillImageCanvas = GameObject.Find("SkillImageCanvas").GetComponent<Canvas>();
    GameObject skillImageCanvasPanel = GameObject.Find("PencilFooterCanvas");
    GameObject footerPopupCanvas = GameObject.Find("FooterPopupCanvas");

    pencilFooter = skillImageCanvasPanel.transform.Find("PencilFooter").gameObject;

    tapResetButton = pencilFooter.transform.Find("TapResetButton").gameObject;
    Button tapResetButtonEvent = tapResetButton.GetComponent<Button>();
    tapResetButtonEvent.onClick.RemoveAllListeners();
    tapResetButtonEvent.onClick.AddListener(()=>this.TapResetButton());

    skillFooterImageModal = footerPopupCanvas.transform.Find("SkillFooterImageModal").gameObject;
    isStart = false;
  }

  void OnEnable()
  {
    if (isStart) {
      TapStart();
    }

    // Resetting isCalled makes the next Update build the areas with the values computed below.
    isCalled = false;
    if (manager.QuestionType == "EC" || manager.QuestionType == "E") {
      // Only "E" and "EC" questions get image parameters. SetColiderPoint depends on the
      // compPercentage set here.
      SetImageAndPenIconArea();
      csd.SetDisplayInfo(
        manager.QuestionType,
        tapAnswerImage,
        displayAreaWidth,
        displayAreaHeight,
        skillImageGameObjectDelta,
        compPercentage,
        isFixedWidth
      );
    }

    if (manager.JudgeStatus) {
      if (manager.QuestionType == "E" || manager.QuestionType == "EC") {
        ShowJudgementResult();
      }
    }
  }

  void SetImageAndPenIconArea()
  {
    tapAnswerImage = this.gameObject;
    pencilPanels = pencilFooter.transform.Find("PencilPanels").gameObject;
    penIcon = pencilFooter.transform.Find("PencilPanels/PenIcon").gameObject;

    GetImageParam();
  }

  void Update()
  {
    if (manager.QuestionType == "E" || manager.QuestionType == "EC") {
      // Runs after OnEnable has set compPercentage, and only once until the next enable.
      if (!isCalled) {
        SetCorrectArea();
        SetIncorrectArea();
        isCalled = true;
      }
    }
  }

  /// <summary>
  /// Hides the pen panels and pen icon once answers are judged. For "E" questions, the footer image
  /// modal is closed as well.
  /// </summary>
  public void ShowJudgementResult()
  {
    pencilPanels.SetActive(false);
    penIcon.SetActive(false);
    if (manager.QuestionType == "E") {
      pencilPanels.SetActive(false);
      skillFooterImageModal.SetActive(false);
    }
  }

  /// <summary>
  /// Uses the same scaling as TapController.DefaultImageScaleRateCalc, except that the "EC" area is
  /// 1140 by 672 rather than 546. Any other type keeps the previous display area, which is 0 on
  /// first use. ImageHightAndWidth returns the height first.
  /// </summary>
  void GetImageParam()
  {
    int questionIndex = (manager.CurrentQuestionIndex - 1);
    string defaultImageId = manager.DefaultImageIds[questionIndex];

    float[] imageSize = controller.ImageHightAndWidth(defaultImageId);
    float imageHeight = imageSize[0];
    float imageWidth = imageSize[1];

    // 作図問題の場合 問題ごとにデフォルト画像が異なる。
    if (manager.QuestionType == "EC") {
      // 大問１まで
      // オートエディットキャンバス
      displayAreaWidth = 1140;
      displayAreaHeight = 672;
    } else if (manager.QuestionType == "E") {
      // 新規キャンバスは1330 x 661
      displayAreaWidth = 1330;
      displayAreaHeight = 661;
    }

    Vector2 skillImageGameObjectParam = controller.HoldAspectScaleWidthAndHeight(
      imageWidth,
      imageHeight,
      displayAreaWidth,
      displayAreaHeight
    );
    isFixedWidth = controller.IsFixedWidth(
      skillImageGameObjectParam,
      displayAreaWidth,
      displayAreaHeight
    );

    skillImageGameObjectDelta = controller.HoldAspectScaleCompPercentage(
      skillImageGameObjectParam,
      displayAreaWidth,
      displayAreaHeight,
      isFixedWidth
    );

    // For example, a displayed width of 570 for an image 1140 wide gives compPercentage 0.5.
    if (isFixedWidth) {
      compPercentage = skillImageGameObjectDelta.y / imageHeight;
    } else {
      compPercentage = skillImageGameObjectDelta.x / imageWidth;
    }
  }


  /// <summary>
  /// Visits every shape in CorrectShapePoints, where the outer index is the color and the inner
  /// index the model answer. Each shape is drawn through CommonSkillDraw and gets a judge collider.
  /// </summary>
  public void SetCorrectArea()
  {
    for (int i = 0; i < manager.CorrectShapePoints.Count; i++)
    {
      for (int j = 0; j < manager.CorrectShapePoints[i].Count; j++) {
        csd.DrawShape(i, j, "correct");
        CreateJudgeObject(i, j, "correct");
      }
    }
  }

  /// <summary>
  /// Works the same way as SetCorrectArea, for IncorrectShapePoints.
  /// </summary>
  public void SetIncorrectArea()
  {
    for (int i = 0; i < manager.IncorrectShapePoints.Count; i++)
    {
      for (int j = 0; j < manager.IncorrectShapePoints[i].Count; j++) {
        csd.DrawShape(i, j, "incorrect");
        CreateJudgeObject(i, j, "incorrect");
      }
    }
  }

  /// <summary>
  /// colorNumber 0 to 3 selects the prefab. The name is the prefix, then the color, then the
  /// 1-based model number, so color 1, model 0 gives "ModelJudgeObject11". TapResetButton relies on
  /// these prefixes to keep the object.
  /// </summary>
  public GameObject CreateJudgeObjectInstance(int colorNumber, int modelNumber, string type)
  {
    GameObject judgeLineObjectInstance = null;
    switch (colorNumber) {
      case 0:
        judgeLineObjectInstance = Instantiate((GameObject)Resources.Load(judgeLineObjectPrefabPath1));
        break;
      case 1:
        judgeLineObjectInstance = Instantiate((GameObject)Resources.Load(judgeLineObjectPrefabPath2));
        break;
      case 2:
        judgeLineObjectInstance = Instantiate((GameObject)Resources.Load(judgeLineObjectPrefabPath3));
        break;
      case 3:
        judgeLineObjectInstance = Instantiate((GameObject)Resources.Load(judgeLineObjectPrefabPath4));
        break;
    }
    if (type == "correct") {
      judgeLineObjectInstance.name = "ModelJudgeObject" + colorNumber + (modelNumber + 1);
    } else if (type == "incorrect") {
      judgeLineObjectInstance.name = "IncorrectJudgeObject" + colorNumber + (modelNumber + 1);
    }
    judgeLineObjectInstance.transform.SetParent(tapAnswerImage.transform, false);

    return judgeLineObjectInstance;
  }

  public void CreateJudgeObject(int colorNumber, int modelNumber, string type)
  {
    GameObject judgeLineObjectInstance = null;
    judgeLineObjectInstance = CreateJudgeObjectInstance(colorNumber, modelNumber, type);
    if (type == "correct") {
      SetColiderPoint(judgeLineObjectInstance, manager.CorrectShapePoints[colorNumber][modelNumber]);
    } else if (type == "incorrect") {
      SetColiderPoint(judgeLineObjectInstance, manager.IncorrectShapePoints[colorNumber][modelNumber]);
    }
  }

  /// <summary>
  /// スクリーン座標系と同じにしておかないとタップがつかめない
  /// </summary>
  public void SetColiderPoint(GameObject instance, List<Vector2> shapePoints)
  {
    Vector2[] vecInstance = new Vector2[shapePoints.Count];

    for (int i = 0; i < vecInstance.Length; i++) {
      Vector2 v2 = shapePoints[i] * compPercentage;
      vecInstance[i] = v2;
    }

    instance.GetComponent<PolygonCollider2D>().points = vecInstance;
  }

  /// <summary>
  /// Does nothing once answers have been judged.
  /// </summary>
  public void TapResetButton()
  {
    // 何れかの回答がクリアになる
    if (!manager.JudgeStatus) {

      int currentQuestionIndex = this.manager.CurrentQuestionIndex;
      // New lists replace the old ones: one empty answer list per color, and per color
      // TapModelAnswerCount[i] empty result lists. Insert at i acts as an append here, since
      // entries are added in order.
      manager.TapUserAnswers = new List<List<Vector2>>();
      manager.TapAnswerResult = new List<List<List<bool>>>();
      for (int i = 0; i < manager.TapAnswerFieldCount; i++) {
        // UserAnswers を空にする
        List<Vector2> tempTapUserAnswers = new List<Vector2>();
        manager.TapUserAnswers.Add(tempTapUserAnswers);

        // 空の場合の再初期化処理
        List<List<bool>> bList = new List<List<bool>>();
        for (int j = 0; j < manager.TapModelAnswerCount[i]; j++) {
          List<bool> binaryClassification = new List<bool>();
          bList.Add(binaryClassification);
        }
        manager.TapAnswerResult.Insert(i, bList);
      }

      // The per-question entry points to the same new TapUserAnswers list, so taps after the reset
      // add to it.
      if (!manager.TapUserAnswerEachQuestion.ContainsKey(currentQuestionIndex)) {
        manager.TapUserAnswerEachQuestion.Add(currentQuestionIndex, manager.TapUserAnswers);
      } else {
        manager.TapUserAnswerEachQuestion[currentQuestionIndex] = manager.TapUserAnswers;
      }

      // フィールドに記成されているオブジェクトをクリアする
      for(int i=0; i<tapAnswerImage.transform.childCount; i++) {
        Transform childTransform = tapAnswerImage.transform.GetChild(i);
        bool isModelJudgeObject = Regex.IsMatch(childTransform.gameObject.name, "(?<=ModelJudgeObject)");
        bool isIncorrectJudgeObject = Regex.IsMatch(childTransform.gameObject.name, "(?<=IncorrectJudgeObject)");
        if (!isModelJudgeObject && !isIncorrectJudgeObject) {
          Destroy(childTransform.gameObject);
          childTransform = null;
        }
      }

      // 正誤判定のマルバツによる図形処理の判定は作図（選択色分）のものを初期化
      for (int i = 0; i < manager.TapAnswerFieldCount; i++) {
        // Clears the pass flag of each color in the current question's first result row.
        manager.JudgementResultList[currentQuestionIndex - 1][0][i] = false;
      }

      saveSetting.AnswerDataReset();
      this.saveSetting.UserAnswerHistorySave();
      this.saveSetting.UserAnswerStatusJudge();
      this.saveSetting.EvalueationAxesPointsCalc();
      this.saveSetting.SetUserAnswerResult();
      this.saveSetting.JsonSave();
    }
  }

  void OnDestroy()
  {
    csd = null;
    manager = null;
    saveSetting = null;
    controller = null;
    colorCodeConverter = null;
    pencilPanels = null;
    penIcon = null;
    pencilFooter = null;
    skillFooterImageModal = null;
    tapResetButton = null;
    tapAnswerImage = null;
    dotInstance = null;
    cloneShapeDot = null;
    skillImageCanvas = null;
  }
}
