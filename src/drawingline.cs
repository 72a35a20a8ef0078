/*
 * Lets the user draw freehand answer lines over a question image, with one LineRenderer per answer
 * field (pen colour), and keeps the drawn points in the manager's per-colour point lists. A few
 * frames after the component is enabled, Update calls Inithialize. That fits the image to the
 * display area, rebuilds the passing-point markers, redraws the stored answer lines and sets the
 * clamp rectangle for new points. Pointer down starts or extends the current colour's line, and
 * each drag event appends a point. Pointer up or drag end copies the line back to the manager,
 * runs answer judging and saves through SaveSetting. The qtype, compPercentage,
 * skillImageGameObjectDelta and limitPos fields are set during initialization and read by every
 * later drawing call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DrawingLine : MonoBehaviour
{
    private readonly Color32 white_color = new Color32(255, 255, 255, 255);
    /// <summary>
    /// Upper bound on positionCount for each line; once a colour's line reaches it, DrawLimitCheck
    /// blocks further drawing in that colour.
    /// </summary>
    private const int DRAW_LIMIT = 2500;
    Jaltalia.CommonDialog ca; // ダイアログ
    Manager manager;
    Controller controller;
    Jaltalia.ColorCodeConverter colorCodeConverter;
    /// <summary>
    /// Indexed by answer-field (colour) index and filled in order by CreateLineInstance, so element
    /// i draws the points stored under key i of FreelineUserAnswerPoints.
    /// </summary>
    List<LineRenderer> drawingLines;
    int holdPencilColor;
    int holdQuestionNumber;
    List<List<GameObject>> passingPointsObject;
    string passingJudgeObjectPrefabPath = "Prefabs/Study/PassingJudgeObject";
    string[] freeLinesPrefabName = { "FreeLineObject1", "FreeLineObject2", "FreeLineObject3", "FreeLineObject4" };
    /// <summary>
    /// True while a drag is in progress; OnDragProcess sets it and EndDragProcess clears it. While
    /// set, PointerUpProcess does nothing and AddLineRendererPoint adds one point instead of
    /// interpolating.
    /// </summary>
    bool isDragBigin;
    /// <summary>
    /// Clamp rectangle in the image's local space, set by OptimizeLineDragRange: x runs from 0 to
    /// the scaled width and y from minus the scaled height to 0, so points below the top-left
    /// origin have negative y.
    /// </summary>
    private Dictionary<string, float> limitPos = new Dictionary<string, float>()
    {
        {"MAX_X", 0},
        {"MAX_Y", 0},
        {"MIN_X", 0},
        {"MIN_Y", 0},
    };
    List<List<LineRenderer>> passingPointLineRenderer;
    List<List<RectTransform>> passingPointRectTransform;
    List<List<Image>> passingPointImage;
    float displayAreaWidth;
    float displayAreaHeight;
    private bool isFixedWidth;
    /// <summary>
    /// Scaled image size (x = width, y = height) from SetSkillImageObjectDelta; used for both
    /// compPercentage and the clamp rectangle.
    /// </summary>
    Vector2 skillImageGameObjectDelta;
    GameObject bg;
    string qtype;
    /// <summary>
    /// Ratio of displayed image size to original image size, used to scale passing-point
    /// coordinates that are stored in original-image pixels.
    /// </summary>
    float compPercentage;
    GameObject freelineAnswerImage;
    bool isOverStart;
    SkillImageScaleHandler s;
    Transform parent;
    string[] destroyPrefabTagNames = { };
    /// <summary>
    /// Counted in Update calls, not seconds: timeCount rises by one per frame, and 0, 1 and 2 do
    /// not exceed it, so initialization runs on the fourth Update after OnEnable.
    /// </summary>
    private const float WAIT_FRAME = 2;
    float timeCount;
    bool isOnceCalled;
    /// <summary>
    /// Added to the last point's x and subtracted from its y when AddLineRendererDot places the
    /// second point of a tap.
    /// </summary>
    private readonly Dictionary<string, float> DOT_POINT_OFFSET = new Dictionary<string, float>()
     {
         {"X", 0.0f},
         {"Y", 0.0f},
     };
    /// <summary>
    /// Set when InitLineRendererPoint starts a stroke and cleared by a drag, so only a tap without
    /// movement gets a dot added on pointer up.
    /// </summary>
    bool isFirstTouch = false;
    /// <summary>
    /// Distance in image-local units at which a non-drag segment gets the full 100 interpolated
    /// points.
    /// </summary>
    private const int MAX_DISTANCE = 500;
    /// <summary>
    /// Looks up the Manager, Controller and SkillImageScaleHandler scene objects and the child
    /// named "Image", which becomes the parent of every line and marker. All later methods depend
    /// on these references.
    /// </summary>
    private void Awake()
    {
        manager = FindObjectOfType<Manager>();
        controller = FindObjectOfType<Controller>();
        colorCodeConverter = new Jaltalia.ColorCodeConverter();
        ca = GameObject.Find("Canvas_CommonDialog").GetComponent<Jaltalia.CommonDialog>();
        parent = gameObject.transform;
        s = FindObjectOfType<SkillImageScaleHandler>();
        freelineAnswerImage = parent.Find("Image").gameObject;
    }
    void OnDisable()
    {
        // Removes objects under the answer image through the controller, so the next enable
        // rebuilds them in Inithialize.
        DestoryFreelineObjects();
    }
    public void DestoryFreelineObjects()
    {
        // オブジェクトと関連するPrefabを削除
        controller.DestroyObjectsRelatedTags(freelineAnswerImage.transform, destroyPrefabTagNames);
    }
    private void OnEnable()
    {
        // Resetting both makes Update run Inithialize again after every enable, not just the
        // first.
        isOnceCalled = false;
        timeCount = 0;
    }
    void Update()
    {
        if (!isOnceCalled)
        {
            if (timeCount > WAIT_FRAME)
            {
                Inithialize();
                isOnceCalled = true;
            }
            timeCount++;
        }
    }
    /// <summary>
    /// Order matters here. FreelineImageScaleRateCalc also sets skillImageGameObjectDelta and
    /// isFixedWidth. The passing points need compPercentage, and OptimizeLineDragRange needs the
    /// scaled size, so both must run after it.
    /// </summary>
    public void Inithialize()
    {
        // 現在指定している色を保持しておく
        holdPencilColor = manager.CurrentLineColor;
        qtype = manager.QuestionType;
        // Each question type has its own display area; for any other type the previous width and
        // height are kept.
        if (qtype == "F")
        {
            displayAreaWidth = 1330f;
            displayAreaHeight = 661f;
        }
        else if (qtype == "FC")
        {
            displayAreaWidth = 1100f;
            displayAreaHeight = 546f;
        }
        compPercentage = FreelineImageScaleRateCalc();
        // Old markers are removed first, so each enable does not stack another set on the image.
        DestroyPassingPoints();
        SetFreelinePassingPoints();
        // 描画
        SetFreelineUserAnswerLine(true);
        OptimizeLineDragRange();
    }
    private void OptimizeLineDragRange()
    {
        float WIDTH = 0.0f;
        float HEIGHT = 0.0f;
        if (qtype == "F")
        {
            WIDTH = skillImageGameObjectDelta.x;
            HEIGHT = skillImageGameObjectDelta.y;
        }
        if (qtype == "FC")
        {
            WIDTH = skillImageGameObjectDelta.x;
            HEIGHT = skillImageGameObjectDelta.y;
        }

        // Example: a scaled image of 800 by 400 limits points to x in [0, 800] and y in [-400, 0].
        limitPos["MIN_X"] = 0.0f;
        limitPos["MIN_Y"] = -HEIGHT;
        limitPos["MAX_X"] = WIDTH;
        limitPos["MAX_Y"] = 0.0f;
    }
    /// <summary>
    /// Recreates one LineRenderer per answer field and loads that field's saved points into it.
    /// Points of type "world" go through the scale handler into the image's local space, and
    /// "local" points are used as stored. A point whose field has no LineType entry, or any other
    /// type value, stays at the zero vector.
    /// </summary>
    public void SetFreelineUserAnswerLine(bool isFirst = false)
    {
        if (qtype == "F" || qtype == "FC")
        {
            // A new list is made each time; CreateLineInstance appends the new renderers in index
            // order.
            drawingLines = new List<LineRenderer>();

            for (int lineColorIndex = 0; lineColorIndex < manager.FreelineAnswerFieldCount; lineColorIndex++)
            {
                CreateLineInstance(lineColorIndex);

                if (manager.FreelineUserAnswerPoints.ContainsKey(lineColorIndex))
                {
                    Vector3[] positions = new Vector3[manager.FreelineUserAnswerPoints[lineColorIndex].Count];
                    for (int i = 0; i < manager.FreelineUserAnswerPoints[lineColorIndex].Count; i++)
                    {
                        Vector3 vector = new Vector3(
                            manager.FreelineUserAnswerPoints[lineColorIndex][i].x,
                            manager.FreelineUserAnswerPoints[lineColorIndex][i].y,
                            0.0f);
                        if (manager.LineType.ContainsKey(lineColorIndex))
                        {
                            if (manager.LineType[lineColorIndex] == "world")
                            {
                                positions[i] = s.RectTransformCalcStartingFromImage(freelineAnswerImage.transform, vector);
                            }
                            else if (manager.LineType[lineColorIndex] == "local")
                            {
                                positions[i] = new Vector3(vector.x, vector.y, 0);
                            }
                        }
                    }
                    // positionCount is set to the saved count before SetPositions, so the renderer
                    // holds exactly the stored points.
                    drawingLines[lineColorIndex].positionCount = manager.FreelineUserAnswerPoints[lineColorIndex].Count;
                    drawingLines[lineColorIndex].SetPositions(positions);
                    s.LineSetting(drawingLines[lineColorIndex], isFirst);
                }
            }
        }
    }
    // ユーザーが描画したマウスの座標をマスターに設定する
    public void SetUserDrawMousePoint(Vector3 mousePoint)
    {
        if (!manager.FreelineUserAnswerPoints.ContainsKey(manager.CurrentLineColor))
        {
            manager.FreelineUserAnswerPoints
                .Add(manager.CurrentLineColor, new List<Vector2>());
        }
        manager.FreelineUserAnswerPoints[manager.CurrentLineColor]
            .Add(new Vector2(mousePoint.x, mousePoint.y));
    }
    // ユーザーが描画した座標をマスターに設定する
    public void SetUserDrawPointOnImage(Vector3 point)
    {
        if (!manager.FreelineUserAnswerPoints.ContainsKey(manager.CurrentLineColor))
        {
            manager.FreelineUserAnswerPoints
                .Add(manager.CurrentLineColor, new List<Vector2>());
        }
        manager.FreelineUserAnswerPoints[manager.CurrentLineColor]
            .Add(new Vector2(point.x, point.y));
    }
    //描画数が限界値に達したかを判定
    public bool DrawLimitCheck(int currentLineColor)
    {
        bool isLimit = false;
        if (drawingLines[currentLineColor].positionCount >= DRAW_LIMIT)
        {
            isLimit = true;
        }
        return isLimit;
    }
    /// <summary>
    /// Does nothing while manager.JudgeStatus is true. A line with 0 or 1 positions is restarted at
    /// the pointer. A longer line gets a segment from its last point, so a new press continues the
    /// same stroke.
    /// </summary>
    public void PointerDownProcess()
    {
        if (!manager.JudgeStatus)
        {
            if (qtype == "F" || qtype == "FC")
            {
                if (DrawLimitCheck(manager.CurrentLineColor))
                {
                    ca.initialize("現在指定している色では、これ以上描画できません", "OK");
                    return;
                }
                // Reapplies the current index's pen colour to the line material before any point
                // is added.
                SetCurrentPenColor(drawingLines[manager.CurrentLineColor]);
            }

            // FreelineDataReset leaves each line with one position, so a count of 1 is treated as
            // empty and restarted.
            if (drawingLines[manager.CurrentLineColor].positionCount == 0 || drawingLines[manager.CurrentLineColor].positionCount == 1)
            {
                InitLineRendererPoint();
            }
            else
            {
                AddLineRendererPoint();
            }
        }
    }

    public void PointerUpProcess()
    {
        // After a drag, EndDragProcess has already stored, judged and saved the line, so this path
        // only handles taps.
        if (!manager.JudgeStatus && !isDragBigin)
        {
            if (isFirstTouch)
            {
                // A tap leaves a single position, and a LineRenderer needs two to draw, so a dot
                // point is added.
                AddLineRendererDot();
                isFirstTouch = false;
            }

            SetUserDrawPoints();
            FreelineJudgeProcess();
            FreelineSaveProcess();
        }
    }

    /// <summary>
    /// Judges only the current colour's field, and only when self-grading is off. For "FC" it also
    /// requires NoJudgeFlag to be false; other question types are not judged.
    /// </summary>
    public void FreelineJudgeProcess()
    {
        FreelineAnswerJudge freelineAnswerJudge = FindObjectOfType<FreelineAnswerJudge>();
        if (!manager.FreelineSelfGradeFlag && manager.QuestionType == "F")
        {
            // フリーライン解答の正誤判定を実施
            freelineAnswerJudge.AnswerJudge(manager.CurrentLineColor);
        }
        if (!manager.FreelineSelfGradeFlag && manager.QuestionType == "FC" && !manager.NoJudgeFlag)
        {
            // フリーライン解答の正誤判定を実施
            freelineAnswerJudge.AnswerJudge(manager.CurrentLineColor);
        }
        freelineAnswerJudge = null;
    }
    /// <summary>
    /// Runs the SaveSetting steps in sequence; JsonSave is last, after history, status, axis points
    /// and results have been updated.
    /// </summary>
    public void FreelineSaveProcess()
    {
        // フリーライン解答をセーブする
        SaveSetting saveSetting = FindObjectOfType<SaveSetting>();
        saveSetting.UserAnswerHistorySave();
        saveSetting.EachQuestionTypeUserAnswerDataSave();// 解答の種類毎に保存
        saveSetting.UserAnswerStatusJudge();// フリーラインの回答状況判定を保存
        saveSetting.EvalueationAxesPointsCalc(); // 評価軸縦横の点を計算
        saveSetting.SetUserAnswerResult();  // 採点結果の保存
        saveSetting.SetEssayCharacterLimitOverNumberList(); // 記述用紙の制限解答文字数オーバーリストの保存
        saveSetting.SetCreatedAtSaveData();
        saveSetting.JsonSave();             // Json保存
    }
    // 画像サイズを設定する
    private void SetSkillImageObjectDelta(float defaultImageWidth, float defaultImageHeight)
    {
        // 画像を表示領域のサイズにあわせて収める。画像サイズの縦横を測り、同じだけ拡大・縮小させる。
        Vector2 value = controller.HoldAspectScaleWidthAndHeight(defaultImageWidth, defaultImageHeight, displayAreaWidth, displayAreaHeight);
        // 画像の幅の拡大率と高さの拡大率のどちらが低いかを判定
        isFixedWidth = controller.IsFixedWidth(value, displayAreaWidth, displayAreaHeight);
        // 画像サイズとしてフォーマットする
        skillImageGameObjectDelta = controller.HoldAspectScaleCompPercentage(value, displayAreaWidth, displayAreaHeight, isFixedWidth);
    }
    /// <summary>
    /// Gets the original height and width from the controller (returned as [height, width]) and
    /// divides the scaled size by the original along one axis. It uses height when isFixedWidth is
    /// true and width otherwise. Example: 2000x1000 shown at 1330x665 gives 0.665. Types other than
    /// "F" and "FC" return 0.
    /// </summary>
    public float FreelineImageScaleRateCalc()
    {
        // 画像の切り取り率の計算
        int questionIndex = manager.CurrentQuestionIndex - 1;  // リストのindex番号はcurrentQuestionindexに対して1つ前なので
        string imageId = manager.DefaultImageIds[questionIndex];
        float[] hw = controller.ImageHightAndWidth(imageId);
        float defaultImageHeight = hw[0];
        float defaultImageWidth = hw[1];
        float compPercentage = 0;

        if (qtype == "FC")
        {
            SetSkillImageObjectDelta(defaultImageWidth, defaultImageHeight);
            if (isFixedWidth)
            {
                compPercentage = skillImageGameObjectDelta.y / defaultImageHeight;
            }
            else
            {
                compPercentage = skillImageGameObjectDelta.x / defaultImageWidth;
            }
        }
        else if (manager.QuestionType == "F")
        {
            SetSkillImageObjectDelta(
                defaultImageWidth: defaultImageWidth,
                defaultImageHeight: defaultImageHeight
            );
            if (isFixedWidth)
            {
                compPercentage = skillImageGameObjectDelta.y / defaultImageHeight;
            }
            else
            {
                compPercentage = skillImageGameObjectDelta.x / defaultImageWidth;
            }
        }

        return compPercentage;
    }
    /// <summary>
    /// Each drag event adds exactly one clamped point because isDragBigin is set first. It also
    /// cancels the pending tap dot.
    /// </summary>
    public void OnDragProcess()
    {
        if (!manager.JudgeStatus)
        {
            if (DrawLimitCheck(manager.CurrentLineColor))
            {
                ca.initialize("現在指定している色では、これ以上描画できません", "OK");
                return;
            }
            isFirstTouch = false;
            // 置く線の情報(配列)を更新
            isDragBigin = true;
            AddLineRendererPoint();
        }
    }
    /// <summary>
    /// The line is copied and judged even without a drag, but it is saved only after one.
    /// isDragBigin is then reset so the next pointer up is handled again.
    /// </summary>
    public void EndDragProcess()
    {
        if (!manager.JudgeStatus)
        {
            // 解答データを検証
            if (qtype == "F" || qtype == "FC")
            {
                SetUserDrawPoints();
                FreelineJudgeProcess();
            }
            // 解答データを保存
            if (isDragBigin)
            {
                FreelineSaveProcess();
                isDragBigin = false;
            }
        }
    }
    /// <summary>
    /// Replaces the manager's list for the current colour with the renderer's positions (x and y
    /// only), so the renderer is the source of the stored answer after each stroke.
    /// </summary>
    public void SetUserDrawPoints()
    {
        int currentLineColor = manager.CurrentLineColor;
        Vector3[] positions = new Vector3[drawingLines[currentLineColor].positionCount];
        drawingLines[currentLineColor].GetPositions(positions);
        if (!manager.FreelineUserAnswerPoints.ContainsKey(currentLineColor))
        {
            manager.FreelineUserAnswerPoints.Add(currentLineColor, new List<Vector2>());
        }
        // The list is always replaced, so stored points that are not in the renderer are dropped.
        manager.FreelineUserAnswerPoints[currentLineColor] = new List<Vector2>();
        for (int i = 0; i < positions.Length; i++)
        {
            if (manager.FreelineUserAnswerPoints.ContainsKey(currentLineColor))
            {
                float x = positions[i].x;
                float y = positions[i].y;
                manager.FreelineUserAnswerPoints[currentLineColor].Add(new Vector2(x, y));
            }
        }
    }
    /// <summary>
    /// Converts the pointer from screen to world space with the main camera, then into the image's
    /// local space. The clamped point becomes the line's only position, discarding any earlier
    /// positions, and the stroke is marked as a possible tap.
    /// </summary>
    public void InitLineRendererPoint()
    {
        isFirstTouch = true;
        s.LineSetting(drawingLines[manager.CurrentLineColor], false);
        drawingLines[manager.CurrentLineColor].positionCount = 1;
        Vector3 mousePosition = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0f);
        Vector3[] positions = new Vector3[drawingLines[manager.CurrentLineColor].positionCount];
        Vector3 worldPos = Camera.main.ScreenToWorldPoint(mousePosition);
        positions[0] = s.RectTransformCalcStartingFromImage(freelineAnswerImage.transform, worldPos);

        positions[0] = new Vector3(Mathf.Clamp(positions[0].x, limitPos["MIN_X"], limitPos["MAX_X"]), Mathf.Clamp(positions[0].y, limitPos["MIN_Y"], limitPos["MAX_Y"]), 0);
        drawingLines[manager.CurrentLineColor].SetPositions(positions);
    }
    /// <summary>
    /// Trace with one position: the count becomes 2, GetPositions returns 2, qpointCount is 1,
    /// positions[0] is the tap point and positions[1] becomes the offset, clamped dot.
    /// </summary>
    public void AddLineRendererDot()
    {
        s.LineSetting(drawingLines[manager.CurrentLineColor], false);
        drawingLines[manager.CurrentLineColor].positionCount += 1;
        Vector3[] positions = new Vector3[drawingLines[manager.CurrentLineColor].positionCount];
        int qpointCount = drawingLines[manager.CurrentLineColor].GetPositions(positions) - 1;
        Array.Resize(ref positions, qpointCount + 1);

        Vector3 qpoint = positions[qpointCount - 1];
        positions[qpointCount] = new Vector3(Mathf.Clamp(qpoint.x + DOT_POINT_OFFSET["X"], limitPos["MIN_X"], limitPos["MAX_X"]), Mathf.Clamp(qpoint.y - DOT_POINT_OFFSET["Y"], limitPos["MIN_Y"], limitPos["MAX_Y"]), 0);
        drawingLines[manager.CurrentLineColor].SetPositions(positions);
    }
    /// <summary>
    /// Converts the pointer into clamped image-local space. During a drag it adds one position.
    /// Otherwise it adds 1 to 100 positions in proportion to the distance from the last point,
    /// filled by linear interpolation, so a far press draws an evenly spaced straight segment.
    /// </summary>
    public void AddLineRendererPoint()
    {
        s.LineSetting(drawingLines[manager.CurrentLineColor], false);
        Vector3 mousePosition = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0f);
        Vector3 worldPos = Camera.main.ScreenToWorldPoint(mousePosition);
        Vector3 currentPos = s.RectTransformCalcStartingFromImage(freelineAnswerImage.transform, worldPos);
        currentPos = new Vector3(Mathf.Clamp(currentPos.x, limitPos["MIN_X"], limitPos["MAX_X"]),
            Mathf.Clamp(currentPos.y, limitPos["MIN_Y"], limitPos["MAX_Y"]), 0);
        Vector3[] positions = new Vector3[drawingLines[manager.CurrentLineColor].positionCount];
        int qpointCount = drawingLines[manager.CurrentLineColor].GetPositions(positions) - 1;
        // The last existing point, from which the new segment starts.
        Vector3 qpoint = positions[qpointCount];
        // An unmoved pointer adds nothing, which avoids zero-length points.
        if (qpoint == currentPos) return;
        float distance = Vector3.Distance(qpoint, currentPos);
        int setpos = 0;
        if (isDragBigin)
        {
            setpos = 1;
        }
        else
        {
            if (distance >= MAX_DISTANCE)
            {
                setpos = 100;
            }
            else
            {
                // Example: a distance of 125 gives ceil(125 / 500 * 100) = 25 new positions; a
                // distance of 600 hits the cap of 100.
                setpos = Mathf.CeilToInt((distance / MAX_DISTANCE) * 100);
            }
        }
        drawingLines[manager.CurrentLineColor].positionCount += setpos;
        positions = new Vector3[drawingLines[manager.CurrentLineColor].positionCount];
        qpointCount = drawingLines[manager.CurrentLineColor].GetPositions(positions) - 1;
        Array.Resize(ref positions, qpointCount + setpos);
        // The pointer position takes the last slot. With an old count n, the loop writes slots n
        // to n + setpos - 2 at fractions i / setpos between the old end and the new point.
        positions[qpointCount] = currentPos;
        if (!isDragBigin)
        {
            for (int i = 1; i < setpos; i++)
            {
                float pos = (float)i / setpos;
                positions[(qpointCount - setpos) + i] = PointsOnLineSegment(qpoint, currentPos, pos);
            }
        }
        drawingLines[manager.CurrentLineColor].SetPositions(positions);
    }
    /// <summary>
    /// Vector3.Lerp clamps pos to 0..1; callers pass i / setpos.
    /// </summary>
    public Vector3 PointsOnLineSegment(Vector3 a, Vector3 b, float pos)
    {
        return Vector3.Lerp(a, b, pos);
    }
    /// <summary>
    /// FreelinePassingPointオブジェクトをすべて破壊
    /// </summary>
    public void DestroyPassingPoints()
    {
        for (int i = 0; i < freelineAnswerImage.transform.childCount; i++)
        {
            Transform obj = freelineAnswerImage.transform.GetChild(i);
            if (obj.tag == "FreelinePassingPoint")
            {
                Destroy(obj.gameObject);   // オブジェクトを破壊
            }
        }
    }
    /// <summary>
    /// Builds four parallel lists indexed [answer field][passing point] (object, Image,
    /// RectTransform, LineRenderer) from manager.EachPassingPoints, instantiating the prefab under
    /// the answer image for each point. Each marker gets its own Canvas with overrideSorting and
    /// order 34 so it sorts by that order. It reads compPercentage, so it must run after
    /// FreelineImageScaleRateCalc.
    /// </summary>
    public void SetFreelinePassingPoints()
    {
        passingPointRectTransform = new List<List<RectTransform>>();
        passingPointsObject = new List<List<GameObject>>();
        passingPointLineRenderer = new List<List<LineRenderer>>();
        passingPointImage = new List<List<Image>>();

        for (int answerFieldIndex = 0; answerFieldIndex < manager.FreelineAnswerFieldCount; answerFieldIndex++)
        {
            passingPointsObject.Add(new List<GameObject>());
            passingPointImage.Add(new List<Image>());
            passingPointRectTransform.Add(new List<RectTransform>());
            passingPointLineRenderer.Add(new List<LineRenderer>());
            for (int passingPointIndex = 0; passingPointIndex < manager.EachPassingPoints[answerFieldIndex].Count; passingPointIndex++)
            {
                GameObject passingPointPrefab = null;
                passingPointPrefab = (GameObject)Resources.Load(passingJudgeObjectPrefabPath);
                // The object is appended and then read back at
                // [answerFieldIndex][passingPointIndex], which keeps all four lists aligned with
                // EachPassingPoints.
                passingPointsObject[answerFieldIndex].Add(Instantiate(passingPointPrefab));

                GameObject instantiatePassingPoint = passingPointsObject[answerFieldIndex][passingPointIndex];
                instantiatePassingPoint.transform.SetParent(freelineAnswerImage.transform, false);
                Canvas canvas = instantiatePassingPoint.AddComponent<Canvas>();
                canvas.overrideSorting = true;
                canvas.sortingOrder = 34;
                // Example: field 1, point 3 is named "PassingJudgeObject13".
                instantiatePassingPoint.transform.name = string.Format("PassingJudgeObject{0}{1}", answerFieldIndex, passingPointIndex);
                instantiatePassingPoint.transform.localScale = new Vector3(1, 1, 1);
                passingPointImage[answerFieldIndex].Add(instantiatePassingPoint.GetComponent<Image>());
                passingPointRectTransform[answerFieldIndex].Add(instantiatePassingPoint.GetComponent<RectTransform>());
                passingPointLineRenderer[answerFieldIndex].Add(instantiatePassingPoint.GetComponent<LineRenderer>());

                SetFreelinePassingPointsCircleRange(answerFieldIndex, passingPointIndex, compPercentage);
            }
        }
    }
    /// <summary>
    /// Shape size codes 1, 2 and 3 give radius 7, 12 and 20; any other value keeps 20. The stored
    /// point is in original-image pixels with y pointing down, so it is scaled by compPercentage
    /// and y is negated; (100, 50) at 0.5 gives (50, -25). The marker's size is twice the radius
    /// and is not scaled.
    /// </summary>
    public void SetFreelinePassingPointsCircleRange(int answerIndex, int passingPointIndex, float compPercentage)
    {
        int pointCount = 360;
        float srx = 20.0f;
        float sry = 20.0f;
        if (manager.PassingPointShapeSizes[answerIndex] == 1)
        {
            srx = 7.0f;
            sry = 7.0f;
        }
        else if (manager.PassingPointShapeSizes[answerIndex] == 2)
        {
            srx = 12.0f;
            sry = 12.0f;
        }
        else if (manager.PassingPointShapeSizes[answerIndex] == 3)
        {
            srx = 20.0f;
            sry = 20.0f;
        }

        float positionX = manager.EachPassingPoints[answerIndex][passingPointIndex].x * compPercentage;
        float positionY = -(manager.EachPassingPoints[answerIndex][passingPointIndex].y * compPercentage);

        passingPointRectTransform[answerIndex][passingPointIndex].anchoredPosition = new Vector2(positionX, positionY);
        passingPointRectTransform[answerIndex][passingPointIndex].sizeDelta = new Vector2(srx * 2, sry * 2);//画像を円のサイズに比例して大きさを合わせる
        passingPointImage[answerIndex][passingPointIndex].color = FreelinePassingPointsColor(answerIndex);

        Vector3[] points = new Vector3[pointCount];
        for (int i = 0; i < pointCount; i++)
        {
            // Integer division: with 360 points, i * 360 / 360 is i, so one point is sampled per
            // degree.
            float rad = Mathf.Deg2Rad * (i * 360 / pointCount);
            float x = Mathf.Sin(rad) * srx;
            float y = Mathf.Cos(rad) * sry;
            points[i] = new Vector3(x * compPercentage, y * compPercentage, 0);
        }
        FreelinePassingPointsColor(answerIndex);
    }
    /// <summary>
    /// Markers are transparent outside judge status; in judge status they take the field's pen
    /// colour from the converter with its second argument set to true.
    /// </summary>
    public Color FreelinePassingPointsColor(int answerIndex)
    {
        if (!manager.JudgeStatus) return Color.clear;
        return colorCodeConverter.GetUserDrawLineColor(manager.PenColor[answerIndex], true);
    }
    /// <summary>
    /// Only indices 0 to 3 get a line, matching the four prefab names. Calls must go in increasing
    /// order from 0, because drawingLines[lineColorIndex] reads the element just added. Each line
    /// gets a fresh Sprites/Default material tinted with the pen colour.
    /// </summary>
    private void CreateLineInstance(int lineColorIndex)
    {
        GameObject freelineObject;
        Transform parentTransform = freelineAnswerImage.transform;
        int MAX_LINE_COLOR = 4;
        if (lineColorIndex < MAX_LINE_COLOR)
        {
            freelineObject = controller.CreateGameObject(
                parentTransform,
                freeLinesPrefabName[lineColorIndex],
                false
            );
            freelineObject.transform.name = string.Format("FreeLineObject{0}", lineColorIndex);
            drawingLines.Add(freelineObject.GetComponent<LineRenderer>());
            LineRenderer line = drawingLines[lineColorIndex];
            s.LineSetting(line, true);
            line.material = new Material(Shader.Find("Sprites/Default"));
            line.material.color = GetPenColor(lineColorIndex);
        }
    }
    /// <summary>
    /// Falls back to white when the manager has no pen colour for the index.
    /// </summary>
    private Color GetPenColor(int lineIndex)
    {
        Color penColor = white_color;
        if (lineIndex < manager.PenColor.Count)
        {
            penColor = colorCodeConverter.GetUserDrawLineColor(manager.PenColor[lineIndex]);
        }
        return penColor;
    }
    private void SetCurrentPenColor(LineRenderer lineObject)
    {
        int penColorIndex = manager.CurrentLineColor;
        lineObject.material.color = GetPenColor(penColorIndex);
    }
    /// <summary>
    /// Gives every answer field an empty point list and leaves each line with one position, which
    /// PointerDownProcess treats as empty. It marks each field's result for the current question as
    /// false, then resaves through SaveSetting.
    /// </summary>
    public void FreelineDataReset()
    {
        // CurrentQuestionIndex is 1-based, as in FreelineImageScaleRateCalc.
        int questionIndex = manager.CurrentQuestionIndex - 1;
        manager.FreelineUserAnswerPoints = new Dictionary<int, List<Vector2>>();
        for (int i = 0; i < manager.FreelineAnswerFieldCount; i++)
        {
            manager.FreelineUserAnswerPoints
                .Add(i, new List<Vector2>());
        }
        for (int i = 0; i < drawingLines.Count; i++)
        {
            drawingLines[i].positionCount = 1;
        }

        for (int i = 0; i < manager.FreelineAnswerFieldCount; i++)
        {
            manager.JudgementResultList[questionIndex][0][i] = false;
        }

        SaveSetting saveSetting = FindObjectOfType<SaveSetting>();
        saveSetting.AnswerDataReset();
        saveSetting.UserAnswerHistorySave();
        saveSetting.UserAnswerStatusJudge();
        saveSetting.UserSelfGradeStatusUpdate();
        saveSetting.EvalueationAxesPointsCalc();
        saveSetting.SetUserAnswerResult();
        saveSetting.JsonSave();
    }
    private void OnDestroy()
    {
        // Releases the scene, list and object references held by this component when it is
        // destroyed.
        ca = null;
        manager = null;
        controller = null;
        colorCodeConverter = null;
        drawingLines = null;
        passingPointsObject = null;
        passingPointLineRenderer = null;
        passingPointRectTransform = null;
        passingPointImage = null;
        bg = null;
        freelineAnswerImage = null;
        s = null;
        parent = null;
        destroyPrefabTagNames = null;
    }
}
