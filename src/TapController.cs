/*
 * Records tap marks on a question image, redraws them and judges them against model-answer result
 * lists. In AfterTapProcess, when answers are still open and the current color is under its limit,
 * a tap creates a circle object from one of four prefabs. The circle is placed at the touch point,
 * and its anchored position is stored in the Manager's per-question answers before saving. On
 * enable, SetUserAnswer rebuilds the circles from those stored positions. TapCorrectJudge and
 * TapIncorrectJudge read the Manager's boolean result lists for one color and write a pass or fail
 * into JudgementResultList. CreateTapLineObject leaves its object in the instance fields and
 * DrawCircle finishes that object, so the two always run as a pair.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// マルつけ対応
public class TapController : MonoBehaviour
{
  private Manager manager;
  private Controller controller;
  private TapAnswerJudge tapAnswerJudge;
  private SaveSetting saveSetting;
  private GameObject commonDialog;
  private GameObject tapAnswerImage;
  private float compImageHeight;
  private float compPercentage;
  private Jaltalia.ColorCodeConverter colorCodeConverter;
  private Vector3 leftTopPoint;
  private Vector3 rightBottomPoint;
  private GameObject instance;
  private RectTransform instanceRectTransform;
  private LineRenderer instanceLineRenderer;
  private PolygonCollider2D instancePolygonCollider;
  private Rigidbody2D instanceRigidbody;
  private float displayAreaWidth;
  private float displayAreaHeight;
  private bool isFixedWidth;
  private Vector2 skillImageGameObjectDelta;

  /// <summary>
  /// Half-extents of the drawing area for type "E". 665 is half of the 1330-wide display area, and
  /// 330 is half of 661 rounded down. DrawCircle uses the width for its scale ratio, and
  /// OptimizeLineDragRange uses both.
  /// </summary>
  private const float TapEditCanvasWidth = 665f;
  private const float TapEditCanvasHeight = 330f;
  private Color32 white_color = new Color32(255, 255, 255, 255);
  /// <summary>
  /// Points per circle, one per degree. CreateTapLineObject also uses it as the LineRenderer
  /// position count.
  /// </summary>
  private int segments = 360;
  private SkillImageScaleHandler s;
  private string lineObject1 = "Prefabs/Study/LineObject1";
  private string lineObject2 = "Prefabs/Study/LineObject2";
  private string lineObject3 = "Prefabs/Study/LineObject3";
  private string lineObject4 = "Prefabs/Study/LineObject4";
  private string[] destroyPrefabTagNames = {};

  void Awake()
  {
    manager = FindObjectOfType<Manager>();
    controller = FindObjectOfType<Controller>();
    colorCodeConverter = new Jaltalia.ColorCodeConverter();
    tapAnswerJudge = FindObjectOfType<TapAnswerJudge>();
    saveSetting = FindObjectOfType<SaveSetting>();
    commonDialog = GameObject.Find("Canvas_CommonDialog");
    s = FindObjectOfType<SkillImageScaleHandler>();

    // Every circle is parented under this object, and stored positions are relative to it.
    tapAnswerImage = this.gameObject;
  }

  /// <summary>
  /// 更に次の設問の際は
  /// 操作対象画像切り替後に OnEnableが走る
  /// 更に回答を送信した状態で次の設問に移動すると、
  /// 再度次の設問に戻った際には、
  /// 以前に作成されたマーク（白抜き丸）を出す必要がある。
  /// </summary>
  void OnEnable()
  {
    DefaultImageScaleRateCalc();
    controller.DestroyObjectsRelatedTags(tapAnswerImage.transform, destroyPrefabTagNames);
    SetUserAnswer(true);
  }

  /// <summary>
  /// Sets the display area for the question type, then uses Controller's aspect-fit helpers to get
  /// the displayed image size and compPercentage. Question types other than "EC" and "E" leave all
  /// of these fields as they were.
  /// </summary>
  void DefaultImageScaleRateCalc()
  {
    // 作図問題の場合 問題ごとにデフォルト画像が異なる。
    int questionIndex = (manager.CurrentQuestionIndex - 1);
    string defaultImageId = manager.DefaultImageIds[questionIndex];

    // ImageHightAndWidth returns the height first, then the width.
    float[] imageSize = controller.ImageHightAndWidth(defaultImageId);
    float imageHeight = imageSize[0];
    float imageWidth = imageSize[1];

    if (manager.QuestionType == "EC") {
      // 大問１まで
      displayAreaWidth = 1140;
      displayAreaHeight = 546;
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

      // compPercentage is displayed size over original size along the fitted axis. For example, a
      // displayed width of 1330 for an image 2000 wide gives 0.665.
      if (isFixedWidth) {
        compPercentage = skillImageGameObjectDelta.y / imageHeight;
      } else {
        compPercentage = skillImageGameObjectDelta.x / imageWidth;
      }

    } else if (manager.QuestionType == "E") {
      // 新規キャンバスは1330 x 661
      displayAreaWidth = 1330;
      displayAreaHeight = 661;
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

      if (isFixedWidth) {
        compPercentage = skillImageGameObjectDelta.y / imageHeight;
      } else {
        compPercentage = skillImageGameObjectDelta.x / imageWidth;
      }
    }
  }

  public void AfterTapProcess()
  {
    // 作図問題の場合 問題ごとにデフォルト画像が異なる。
    DefaultImageScaleRateCalc();

    // Taps are ignored once answers have been judged, and also when the current color already
    // holds TapMaxLimit marks for this question.
    if (!manager.JudgeStatus ) {
      int currentQuestionIndex = manager.CurrentQuestionIndex;
      if (
        manager.TapUserAnswerEachQuestion[currentQuestionIndex][manager.CurrentLineColor].Count <
         manager.TapMaxLimit[manager.CurrentLineColor]
      ) {
        // No circle is added while the common dialog panel is showing, but the save calls below
        // still run.
        if (!commonDialog.transform.Find("Panel_Common").gameObject.activeSelf) {
          // Only x and y of the converted point are used later; the returned z plays no part.
          var worldCoordTouchPosition = Camera.main.ScreenToWorldPoint(GetTouchPosition());

          CreateTapLineObject(manager.CurrentLineColor);

          // DrawCircle parents the new circle to this object, so the world position set next turns
          // into a position relative to this image.
          DrawCircle(worldCoordTouchPosition.x, worldCoordTouchPosition.y, manager.CurrentLineColor);

          instance.transform.position = new Vector2(
            worldCoordTouchPosition.x,
            worldCoordTouchPosition.y
          );

          // Read after parenting and positioning, anchoredPosition is the circle's place within
          // this image. SetUserAnswer later restores this same value.
          Vector2 anchoredPosition = new Vector2(
            instanceRectTransform.anchoredPosition.x,
            instanceRectTransform.anchoredPosition.y
          );

          manager.TapUserAnswers[manager.CurrentLineColor].Add(anchoredPosition);

          // The per-question entry refers to the same TapUserAnswers list object, so later taps on
          // this question update both.
          if (!manager.TapUserAnswerEachQuestion.ContainsKey(currentQuestionIndex)) {
            manager.TapUserAnswerEachQuestion.Add(currentQuestionIndex, manager.TapUserAnswers);
          } else {
            manager.TapUserAnswerEachQuestion[currentQuestionIndex] = manager.TapUserAnswers;
          }
        }

        saveSetting.UserAnswerHistorySave();
        saveSetting.EachQuestionTypeUserAnswerDataSave();
        saveSetting.UserAnswerStatusJudge();
        saveSetting.SetEssayCharacterLimitOverNumberList();
        saveSetting.SetCreatedAtSaveData();
        saveSetting.JsonSave();
      }
    }
  }

  /// <summary>
  /// Judges one color (answerIndex), but only when both the allowed taps and the taps made exceed
  /// TapCorrectCount. Each list in TapAnswerResult[answerIndex] belongs to one model answer.
  /// rightCount sums every true across them, and correctCount counts lists with at least one true
  /// and no false. The result is true only if rightCount equals the number of taps and correctCount
  /// reaches the required count. Outside the size condition, the stored result is left unchanged.
  /// </summary>
  public void TapIncorrectJudge(int currentQuestionIndex, int answerIndex)
  {
    int populationWithoutTestAnswerCount = manager.TapUserAnswerEachQuestion[currentQuestionIndex][answerIndex].Count;

    int rightCount = 0;
    int correctCount = 0;

    if (
      manager.TapMaxLimit[answerIndex] > manager.TapCorrectCount[answerIndex] && populationWithoutTestAnswerCount > manager.TapCorrectCount[answerIndex]
    ) {
      foreach (List<bool> BinaryClassificationList in manager.TapAnswerResult[answerIndex])
      {
        int countTrue = BinaryClassificationList.Count(value => value);
        rightCount += countTrue;

        if (!BinaryClassificationList.Contains(false)) {
          if (BinaryClassificationList.Count(value => value) > 0) {
            correctCount++;
          }
        }
      }

      // Example with 2 required and 3 taps: lists [true], [true], [false, true] give rightCount 3
      // and correctCount 2, so the result is true. Lists [true], [false], [true] give rightCount
      // 2, so the result is false.
      if (rightCount == populationWithoutTestAnswerCount && correctCount >= manager.TapCorrectCount[answerIndex]) {
        manager.JudgementResultList[currentQuestionIndex - 1][0][answerIndex] = true;
      } else {
        manager.JudgementResultList[currentQuestionIndex - 1][0][answerIndex] = false;
      }
    }
  }

  /// <summary>
  /// Counts the first TapModelAnswerCount[answerIndex] model answers whose list has at least one
  /// true and no false. The color passes when that count reaches TapCorrectCount. Unlike
  /// TapIncorrectJudge, this writes a result on every call. JudgementResultList is indexed with the
  /// 1-based question index minus one.
  /// </summary>
  public void TapCorrectJudge(int currentQuestionIndex, int answerIndex)
  {
    int correct = 0;
    for (int i = 0; i < manager.TapModelAnswerCount[answerIndex]; i++)
    {
      int countTrue = manager.TapAnswerResult[answerIndex][i].Count(value => value);
      if (!manager.TapAnswerResult[answerIndex][i].Contains(false) && countTrue > 0) {
        correct++;
      }
    }

    // 正解数をクリア
    if (manager.TapCorrectCount[answerIndex] <= correct) {
      manager.JudgementResultList[currentQuestionIndex - 1][0][answerIndex] = true;
    } else {
      manager.JudgementResultList[currentQuestionIndex - 1][0][answerIndex] = false;
    }
  }

  /// <summary>
  /// Uses the first touch when any touch exists, otherwise the mouse position, so both touch and
  /// mouse input place marks.
  /// </summary>
  private Vector3 GetTouchPosition()
  {
    return 0 < Input.touchCount ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;
  }

  // TouchpadMaskRectが親で、自身が子、
  private void OptimizeLineDragRange()
  {
    Vector2 newPivot = new Vector2(0.5f, 0.5f);
    gameObject.GetComponent<RectTransform>().SetPivotWithKeepingPosition(newPivot);

    float editCanvasWidth = 0;
    float editCanvasHeight = 0;

    if (manager.QuestionType == "E") {
      editCanvasWidth = TapEditCanvasWidth;
      editCanvasHeight = TapEditCanvasHeight;
    } else if (manager.QuestionType == "EC") {
      editCanvasWidth = 570;
      editCanvasHeight = 273;
    }

    leftTopPoint = gameObject.transform.TransformPoint(
      new Vector3(-editCanvasWidth, editCanvasHeight, 0.0f)
    );

    rightBottomPoint = gameObject.transform.TransformPoint(
      new Vector3(editCanvasWidth, -editCanvasHeight, 0.0f)
    );
  }

  /// <summary>
  /// Destroys each child tagged LineObject1 to LineObject4; the tags come from the prefabs, and the
  /// names set in CreateTapLineObject are not checked. Destroy takes effect at the end of the
  /// frame, so childCount and the indices stay stable during the loop.
  /// </summary>
  public void DestroyTapObject()
  {
    GameObject parentGameObject = gameObject;
    for(int i=0; i<parentGameObject.transform.childCount; i++)
    {
      Transform childTransform = parentGameObject.transform.GetChild(i);
      if (
        childTransform.gameObject.tag == "LineObject1" ||
        childTransform.gameObject.tag == "LineObject2" ||
        childTransform.gameObject.tag == "LineObject3" ||
        childTransform.gameObject.tag == "LineObject4"
      ){
        Destroy(childTransform.gameObject);
        childTransform = null;
      }
    }
  }

  /// <summary>
  /// Redraws every stored circle of the current question for each of the TapAnswerFieldCount
  /// colors, using the positions AfterTapProcess recorded. It then reruns scoring and saving; when
  /// the question has no entry, nothing is drawn but the saves still run. isFirst is passed through
  /// to LineSetting.
  /// </summary>
  public void SetUserAnswer(bool isFirst=false) {
    // ここまで到達すると選択したタブの色情報がManagerに格納されているはず

    int currentQuestionIndex = manager.CurrentQuestionIndex;
    if (manager.TapUserAnswerEachQuestion.ContainsKey(currentQuestionIndex)) {
      for(int i = 0; i < manager.TapAnswerFieldCount; i++) {
        int cnt = manager.TapUserAnswerEachQuestion[currentQuestionIndex][i].Count;
        for(int j = 0; j < cnt; j++) {
          float editCanvasPositionX = manager.TapUserAnswerEachQuestion[currentQuestionIndex][i][j].x;
          float editCanvasPositionY = manager.TapUserAnswerEachQuestion[currentQuestionIndex][i][j].y;

          CreateTapLineObject(i, isFirst);

          DrawCircle(editCanvasPositionX, editCanvasPositionY, i);

          // Setting anchoredPosition after DrawCircle has parented the circle puts it back where
          // it was recorded, relative to this image.
          instanceRectTransform.anchoredPosition = new Vector2(
            editCanvasPositionX,
            editCanvasPositionY
          );
        }
      }
    }

    saveSetting.EvalueationAxesPointsCalc();
    saveSetting.SetUserAnswerResult();
    saveSetting.EachQuestionTypeUserAnswerDataSave();
    saveSetting.UserAnswerStatusJudge();
    saveSetting.UserSelfGradeStatusUpdate();
    saveSetting.SetCreatedAtSaveData();
    saveSetting.SetEssayCharacterLimitOverNumberList();
    saveSetting.JsonSave();
  }

  /// <summary>
  /// colorNumber selects one of four prefabs and must be 0 to 3. The object and its components stay
  /// in the instance fields for the DrawCircle call that follows. The name is "LineObject" plus the
  /// 0-based number, so color 0 gives "LineObject0".
  /// </summary>
  private void CreateTapLineObject(int colorNumber, bool isFirst=false)
  {
    instance = null;
    string tagName = string.Format("LineObject{0}", colorNumber);
    switch (colorNumber) {
      case 0:
        instance = Instantiate((GameObject)Resources.Load(lineObject1));
        instance.transform.name = tagName;
        break;
      case 1:
        instance = Instantiate((GameObject)Resources.Load(lineObject2));
        instance.transform.name = tagName;
        break;
      case 2:
        instance = Instantiate((GameObject)Resources.Load(lineObject3));
        instance.transform.name = tagName;
        break;
      case 3:
        instance = Instantiate((GameObject)Resources.Load(lineObject4));
        instance.transform.name = tagName;
        break;
    }

    instancePolygonCollider = instance.GetComponent<PolygonCollider2D>();
    instanceRigidbody = instance.GetComponent<Rigidbody2D>();
    instanceRectTransform = instance.GetComponent<RectTransform>();
    instanceLineRenderer = instance.GetComponent<LineRenderer>();

    // 初回はずらしを実行しないようにチェックを追加
    s.LineSetting(instanceLineRenderer, isFirst);

    // Draw LineRenderer
    instanceLineRenderer.positionCount = segments;
    // The line closes back to its first point and is drawn in local space, so the circle moves and
    // scales with its parent.
    instanceLineRenderer.loop = true;
    instanceLineRenderer.useWorldSpace = false;
    // Each circle gets its own material, so the color set below affects only this circle.
    instanceLineRenderer.material = new Material(Shader.Find("Sprites/Default"));

    // A color index with no PenColor entry keeps the material's default color.
    if (colorNumber < manager.PenColor.Count) {
      instanceLineRenderer.material.color = colorCodeConverter.GetUserDrawLineColor(
        manager.PenColor[colorNumber],
        false
      );
    }
  }

  /// <summary>
  /// Fills the last created LineRenderer with a circle of TapUserAnswerRadius for the color. The
  /// radius is scaled by wRatio, which Controller derives from displayAreaWidth and
  /// TapEditCanvasWidth, and the collider gets a unit circle. The method then parents the object to
  /// this image keeping its world position, freezes its Rigidbody2D and resets its scale to 1.
  /// </summary>
  public void DrawCircle(float x, float y, int lineColorIndex)
  {
    float wRatio = controller.WidthRatioAppCanvasToEditCanvas(
      displayAreaWidth,
      TapEditCanvasWidth
    );
    Vector3[] vecs = new Vector3[segments];
    Vector2[] pointVecs = new Vector2[instanceLineRenderer.positionCount];
    for (int i = 0; i < segments; i++) {
      // Point i lies at i degrees, clockwise from the top, with sine giving x and cosine giving y.
      // For example, i = 0 gives (0, r) and i = 90 gives (r, 0); every point has z = -10.
      float rads = Mathf.Deg2Rad * ((float)i * 360 / segments);
      float _x = Mathf.Sin(rads) * manager.TapUserAnswerRadius[lineColorIndex];
      float _y = Mathf.Cos(rads) * manager.TapUserAnswerRadius[lineColorIndex];
      vecs[i] = new Vector3(_x * wRatio, _y * wRatio, -10);

      // コライダー用データ作成
      float _rads = Mathf.Sin(rads) * 1;
      float pointsY = Mathf.Cos(rads) * 1;
      pointVecs[i] = new Vector2(_rads, pointsY);
    }

    instanceLineRenderer.SetPositions(vecs);
    instance.transform.SetParent(gameObject.transform, true);
    instancePolygonCollider.points = pointVecs;
    instanceRigidbody.constraints = RigidbodyConstraints2D.FreezeAll;
    // The scale is reset after parenting because keeping the world position can change localScale.
    instance.transform.localScale = new Vector3(1, 1, 1);
  }

  void OnDestroy()
  {
    manager = null;
    controller = null;
    tapAnswerJudge = null;
    saveSetting = null;
    commonDialog = null;
    tapAnswerImage = null;
    colorCodeConverter = null;
    instance = null;
    instanceRectTransform = null;
    instanceLineRenderer = null;
    instancePolygonCollider = null;
    instanceRigidbody = null;
    s = null;
    destroyPrefabTagNames = null;
  }
}
