/*
 * Captures handwriting over a row of square boxes created as children of this object, keeping each
 * stroke both as a LineRenderer under its box and as a Lines entry in data.strokes. Each box gets
 * EventTrigger entries that route pointer and drag events here: pointer down starts a stroke, drag
 * and pointer up append points, a tap adds a short dot, and in isDestroyLineMode pointer down
 * deletes the stroke under the pointer instead. Stored points have x shifted by box width times
 * (box index + 1) and y made positive; SaveUserLines copies them out per question and SetUserLine
 * redraws them. data must be assigned before the first stroke.
 */
using System;

/* *
 * カスタム手書きスクリプト
**/
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TextDraw : MonoBehaviour
{
    private Manager manager;
    private Controller c;
    /// <summary>
    /// Prefab name passed to Controller.CreateGameObject for each stroke's LineRenderer object.
    /// </summary>
    private string prefabName = "CharacterLineRenderer";
    /// <summary>
    /// Objects carrying this tag draw lines at sorting order 51; all others use 555.
    /// </summary>
    private const string QUESTION_WRITING_TAG = "QuestionWritingPanel";
    private LineRenderer currentLineRenderer;
    private RectTransform rect;
    /// <summary>
    /// Clamp bounds in box-local anchored units, refreshed from the current box at each stroke
    /// start by OptimizeLineDragRange and read by GetDrawPos and AddLineRendererDot.
    /// </summary>
    private Dictionary<string, float> limitPos;
    private const float DEFAULT_LINE_WIDTH = 0.105f;  // デフォルトの太さ

    // 正解判定用のデータ
    public RecognizeData data = null;

    //一筆処理用
    bool isFirstTouch = false;

    /// <summary>
    /// Set when a drag begins and cleared at pointer up; decides whether the release appends a
    /// final point or a dot.
    /// </summary>
    public bool isDrag;

    /// <summary>
    /// When true, pointer down erases the stroke under the pointer and the drag handlers add
    /// nothing.
    /// </summary>
    public bool isDestroyLineMode = false;

    private string squarePrefabName = "square";

    /// <summary>
    /// Only affects boxes created after it is set, so SetSquareNum must run before Start calls
    /// SetSquareObject.
    /// </summary>
    private int squareNum = 4;

    /// <summary>
    /// Box that received the last pointer down; position conversion and new strokes all use it. It
    /// is set automatically only when there is exactly one box.
    /// </summary>
    private SquareInfo currentSquareInfo;

    /// <summary>
    /// SetEvent maps each of these names to an EventTriggerType and handler.
    /// </summary>
    private List<string> addEventNameList = new List<string>() { "pointer_down", "pointer_up", "drag", "begin_drag", "end_drag" };
    
    /* *
     * 開始時の初期化
    **/
    void Start()
    {
        // Controller is used to create boxes and lines and to decide whether input should be
        // skipped.
        manager = FindObjectOfType<Manager>();
        c = FindObjectOfType<Controller>();
        rect = gameObject.GetComponent<RectTransform>();
        // All zero until OptimizeLineDragRange fills them from a box.
        limitPos = new Dictionary<string, float>() { { "MAX_X", 0 }, { "MAX_Y", 0 }, { "MIN_X", 0 }, { "MIN_Y", 0 } };
        // Runs after manager and c are found, since SetSquareObject uses both.
        SetSquareObject();
    }

    public void SetSquareNum(int _squareNum)
    {
        squareNum = _squareNum;
    }

    public void SetSquareObject()
    {
        for(int i = 0; i < squareNum; i++)
        {
            GameObject target = c.CreateGameObject(gameObject.transform, squarePrefabName, false);
            // Boxes are named square0, square1 and so on; RemoveLineRenderer finds a box by child
            // index equal to its idx, so the boxes are expected to be the children in this order.
            target.name = string.Format("square{0}", i);
            // This local shadows the field; the field is only assigned in the single-box case
            // below.
            SquareInfo currentSquareInfo = new SquareInfo();
            currentSquareInfo.obj = target;
            currentSquareInfo.idx = i;
            currentSquareInfo.name = target.name;
            SquareAddListener(currentSquareInfo);
            // With only one box there is nothing to choose, so it becomes the current box
            // immediately and its Outline color is set.
            if (squareNum == 1)
            {
                target.GetComponent<Outline>().effectColor = (Color)new Color32(255, 255, 255, 1);
                SetCurrentSquareInfo(currentSquareInfo);
            }
            // When JudgeStatus is true the box Image is hidden, though its events are still
            // registered.
            if (manager.JudgeStatus)
            {
                target.GetComponent<Image>().enabled = false;
            }
        }
    }

    public void SquareAddListener(SquareInfo currentSquareInfo)
    {
        GameObject target = currentSquareInfo.obj;
        foreach (string eventName in addEventNameList)
        {
            // The square prefab must carry an EventTrigger; one entry is added per event name.
            EventTrigger trigger = target.GetComponent<EventTrigger>();
            EventTrigger.Entry entry = new EventTrigger.Entry();
            SetEvent(currentSquareInfo, eventName, entry);
            trigger.triggers.Add(entry);
        }
    }

    private void SetEvent(SquareInfo currentSquareInfo, string eventName, EventTrigger.Entry entry)
    {
        if (eventName == "pointer_down")
        {
            entry.eventID = EventTriggerType.PointerDown;
            // Only pointer down receives the box, so it is the only event that changes
            // currentSquareInfo; no handler uses the event data.
            entry.callback.AddListener((eventDate) => { OnPointerDownProcess(currentSquareInfo); });
        }else if(eventName == "pointer_up")
        {
            entry.eventID = EventTriggerType.PointerUp;
            entry.callback.AddListener((eventDate) => { OnPointerUpProcess(); });
        }else if(eventName == "begin_drag")
        {
            entry.eventID = EventTriggerType.BeginDrag;
            entry.callback.AddListener((eventDate) => { OnBeginDragProcess(); });
        }else if(eventName == "drag")
        {
            entry.eventID = EventTriggerType.Drag;
            entry.callback.AddListener((eventDate) => { OnDragProcess(); });
        }
        else if(eventName == "end_drag")
        {
            entry.eventID = EventTriggerType.EndDrag;
            entry.callback.AddListener((eventDate) => { OnEndDragProcess(); });
        }
    }

    /// <summary>
    /// True while no press is open; starts true so the first pointer down begins a stroke.
    /// </summary>
    private bool isPointerUp = true;

    private void SetCurrentSquareInfo(SquareInfo _currentSquareInfo)
    {
        currentSquareInfo = _currentSquareInfo;
    }

    public void DestroyHitDataAndObject()
    {
        Vector3 posPoint = GetDrawPos();
        // Converts the pointer into stored stroke space, e.g. box 1 of width 100 with local point
        // (30,-40) gives (30+200, 40) = (230,40).
        Vector2 mousePos = new Vector2(posPoint.x + OffsetPointAsSquare(currentSquareInfo.idx), Mathf.Abs(posPoint.y));
        int objIdx = 0;
        Lines hitLine = new Lines();
        bool judgeHit = false;
        // Only strokes of the current box are searched, and objIdx counts them in the same order,
        // so the nth such stroke is expected to match the nth LineRenderer child of the box.
        IEnumerable<Lines> currentLines = data.strokes.Where(n => n.index == currentSquareInfo.idx);
        foreach(Lines currentLine in currentLines)
        {
            for(int i = 1; i < currentLine.points.Count; i++)
            {
                Vector2 prevPos = new Vector2(currentLine.points[i - 1].x, currentLine.points[i - 1].y);
                Vector2 nextPos = new Vector2(currentLine.points[i].x, currentLine.points[i].y);
                // A segment is hit when the point lies inside its axis-aligned bounding box; for
                // an exactly horizontal or vertical segment one axis must match exactly.
                if (IsMousePosInRange(prevPos, nextPos, mousePos))
                {
                    judgeHit = true;
                }
            }
            // The first stroke of the box with any hit segment is the one removed.
            if (judgeHit)
            {
                hitLine = currentLine;
                break;
            }
            objIdx++;
        }
        if (judgeHit)
        {
            data.strokes.Remove(hitLine);
            // Both the data stroke and the matching LineRenderer child are removed so view and
            // data stay in step.
            Destroy(currentSquareInfo.obj.transform.GetChild(objIdx).gameObject);
        }
    }

    /// <summary>
    /// Endpoints are ordered per axis first, so drawing direction does not matter; bounds are
    /// inclusive. E.g. prev (10,50), next (20,30), mouse (15,40): x 10..20 and y 30..50 both
    /// contain it, so true.
    /// </summary>
    public bool IsMousePosInRange(Vector2 prevPos, Vector2 nextPos, Vector2 mousePos)
    {
        bool judgeX = false;
        bool judgeY = false;
        if(prevPos.x <= nextPos.x)
        {
            judgeX = IsBetWeen(prevPos.x,nextPos.x, mousePos.x);
        }
        else
        {
            judgeX = IsBetWeen(nextPos.x, prevPos.x, mousePos.x);
        }
        if (prevPos.y <= nextPos.y)
        {
            judgeY = IsBetWeen(prevPos.y, nextPos.y, mousePos.y);
        }
        else
        {
            judgeY = IsBetWeen(nextPos.y, prevPos.y, mousePos.y);
        }
        if (judgeX && judgeY)
        {
            return true;
        }
        return false;
    }

    private bool IsBetWeen(float min, float max, float target)
    {
        if (min <= target && target <= max)
        {
            return true;
        }
        return false;
    }

    public void DestroySquareObject()
    {
        // Destroy is deferred to the end of the frame, so childCount and child indices stay stable
        // during this loop; stroke data is left untouched.
        for (int i = 0; i < gameObject.transform.childCount; i++)
        {
            Destroy(gameObject.transform.GetChild(i).gameObject);
        }
        // Reset so the next stroke re-checks that the strokes list exists.
        isFirstTouch = false;
    }

    /// <summary>
    /// Keeps the boxes but removes every line under every box, then clears all stroke data so both
    /// stay matched.
    /// </summary>
    public void DestroyLineRendererObject()
    {
        for (int i = 0; i < gameObject.transform.childCount; i++)
        {
            Transform child = gameObject.transform.GetChild(i);
            for (int j = 0; j < child.childCount; j++)
            {
                Destroy(child.GetChild(j).gameObject);
            }
        }
        isFirstTouch = false;
        RemoveLineData();
    }
    
    /* *
     * ポインターダウン
    **/
    public void OnPointerDownProcess(SquareInfo _currentSquareInfo)
    {
        // While the Controller says to skip events, pointer down is ignored entirely.
        if (c.JudgeSkipEvent())
            return;

        if (isPointerUp)
        {
            isPointerUp = false;
            SetCurrentSquareInfo(_currentSquareInfo);
            if (isDestroyLineMode)
            {
                DestroyHitDataAndObject();
            }
            else
            {
                InitLineRendererPoint();
            }
        }
        else
        {
            // A pointer down arriving while a press is still open acts as that press's release,
            // closing the stroke without starting a new one.
            OnPointerUpProcess();
        }
    }
    
    /* *
     * ドラッグ開始
    **/
    public void OnBeginDragProcess()
    {
        isDrag = true;
        if (!isDestroyLineMode)
        {
            AddLineRendererPoint();
        }
    }
    
    /* *
     * ドラッグ中
    **/
    public void OnDragProcess()
    {
        if (!isDestroyLineMode)
        {
            AddLineRendererPoint();
        }
    }
    
    /* *
     * ドラッグ終了
    **/
    public void OnEndDragProcess()
    {
        if (!isDestroyLineMode)
        {
            AddLineRendererPoint();
        }
    }

    /* *
     * ポインターアップ
     * ポイントのタップ時はこちらが実行される
    **/
    public void OnPointerUpProcess()
    {
        // A release with no open press does nothing, so a duplicate pointer up adds no point.
        if (!isPointerUp)
        {
            isPointerUp = true;
            if (!isDestroyLineMode)
            {
                if (isDrag)
                {
                    AddLineRendererPoint();
                    isDrag = false;
                }
                else
                {
                    // A tap leaves a single-point line; the dot adds a second point so something
                    // is drawn.
                    AddLineRendererDot();
                }
            }
        }
    }
    
    /* *
     * LineRendererの描画
    **/
    public void SetLineRendererPrefab(GameObject square)
    {
        // Each stroke gets its own child object under the box, so child order under a box follows
        // stroke order.
        GameObject lineTarget = c.CreateGameObject(square.transform, prefabName, false);
        currentLineRenderer = lineTarget.GetComponent<LineRenderer>();
        SetLineRendererSortingOrder(currentLineRenderer);
    }

    private void SetLineRendererSortingOrder(LineRenderer lineRenderer)
    {
        if (gameObject.tag == QUESTION_WRITING_TAG)
        {
            lineRenderer.sortingOrder = 51;
        }
        else
        {
            lineRenderer.sortingOrder = 555;
        }

    }

    /// <summary>
    /// The parameter shadows the rect field; the bounds come from the box passed in.
    /// </summary>
    private void OptimizeLineDragRange(RectTransform rect)
    {
        float width = 0f;
        float height = 0f;
        width = rect.sizeDelta.x;
        height = rect.sizeDelta.y;
        limitPos["MIN_X"] = 0;
        // Gives x in 0..width and y in -height..0; e.g. a 100x80 box allows x 0..100 and y -80..0.
        limitPos["MIN_Y"] = -height;
        limitPos["MAX_X"] = width;
        limitPos["MAX_Y"] = 0;
    }
    
    /* *
     * LineRendererの描画開始座標(1つ前のpositions情報引き継ぎ不可であるため、
     * 座標は毎回取得しなければならない)
    **/
    public void InitLineRendererPoint()
    {
        // Ensures the strokes list exists once per drawing session before InitLineData adds to it.
        if (!isFirstTouch)
        {
            if (this.data.strokes == null)
            {
                this.data.strokes = new List<Lines>();
            }
            isFirstTouch = true;
        }
        // The range is set before GetDrawPos because the draw position is clamped against it.
        OptimizeLineDragRange(currentSquareInfo.obj.GetComponent<RectTransform>());
        SetLineRendererPrefab(currentSquareInfo.obj);
        SetLineWidthFromScale(currentLineRenderer);
        // Only the first array element is filled, as the stroke's starting point.
        currentLineRenderer.positionCount = 1;
        Vector3[] positions = new Vector3[2];
        positions[0] = GetDrawPos();
        currentLineRenderer.SetPositions(positions);
        InitLineData();
        // The stored copy gets the box x offset and a positive y, unlike the renderer position.
        AddLinesData(positions[0].x, positions[0].y);
    }
    
    private void InitLineData()
    {
        // A new stroke is tagged with the current box index so per-box lookups can filter on it.
        data.strokes.Add(new Lines());
        int idx = data.strokes.Count - 1;
        this.data.strokes[idx].index = currentSquareInfo.idx;
        this.data.strokes[idx].points = new List<Points>();
    }
    
    private void AddLinesData(float x, float y)
    {
        // Always appends to the last stroke, so InitLineData must have run for the current stroke.
        int idx = this.data.strokes.Count - 1;
        int squareIdx = this.data.strokes[idx].index;
        this.data.strokes[idx].points.Add(new Points());
        int progressIdx = this.data.strokes[idx].points.Count - 1;
        this.data.strokes[idx].points[progressIdx].x = x + OffsetPointAsSquare(squareIdx);
        this.data.strokes[idx].points[progressIdx].y = Mathf.Abs(y);
    }

    /// <summary>
    /// Uses the current box's width for any idx, and box 0 already starts one width in, e.g. width
    /// 100 gives offset 100 for box 0 and 300 for box 2.
    /// </summary>
    private float OffsetPointAsSquare(int idx)
    {
        return currentSquareInfo.obj.GetComponent<RectTransform>().sizeDelta.x * (idx + 1);
    }
    
    /* *
     * 入力データの座標を算出
    **/
    public Vector3 GetDrawPos()
    {
        Vector3 drawPos = new Vector3();
        // Screen pointer to world via the main camera, then to anchored position under the current
        // box, then clamped to limitPos.
        Vector3 terget_pos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0.0f);
        Vector3 ray = Camera.main.ScreenToWorldPoint(terget_pos);
        drawPos = RectTransformCalcStartingFromImage(currentSquareInfo.obj.transform, ray);
        drawPos = new Vector3(Mathf.Clamp(drawPos.x, limitPos["MIN_X"], limitPos["MAX_X"]), Mathf.Clamp(drawPos.y, limitPos["MIN_Y"], limitPos["MAX_Y"]), 0.0f);
        return drawPos;
    }
    
    /* *
     * LineRendererの描画座標の追加(移動分)
    **/
    public void AddLineRendererPoint()
    {
        if (currentLineRenderer == null)
            return;
        SetLineWidthFromScale(currentLineRenderer);
        // After the increment the last index is the new slot; earlier points are read back and
        // written again together with it.
        currentLineRenderer.positionCount += 1;
        Vector3[] positions = new Vector3[currentLineRenderer.positionCount];
        int positionIdx = currentLineRenderer.GetPositions(positions) - 1;
        System.Array.Resize(ref positions, positionIdx + 1);
        positions[positionIdx] = GetDrawPos();
        currentLineRenderer.SetPositions(positions);
        AddLinesData(positions[positionIdx].x, Mathf.Abs(positions[positionIdx].y));
    }
    
    /* *
     * LineRendererの点の追加(点の場合、クリックのみの為、移動やドラッグは無効)
    **/
    public void AddLineRendererDot()
    {
        if (currentLineRenderer == null)
            return;
        SetLineWidthFromScale(currentLineRenderer);
        currentLineRenderer.positionCount += 1;
        Vector3[] positions = new Vector3[currentLineRenderer.positionCount];
        int positionIdx = currentLineRenderer.GetPositions(positions) - 1;
        System.Array.Resize(ref positions, positionIdx + 1);
        // Needs an earlier point, which InitLineRendererPoint provides. The dot is that point
        // shifted by +5 in x and -5 in y, clamped, e.g. (30,-40) becomes (35,-45).
        Vector3 prev_pos = positions[positionIdx - 1];
        positions[positionIdx] = new Vector3(Mathf.Clamp(prev_pos.x + 5, limitPos["MIN_X"], limitPos["MAX_X"]),
                                             Mathf.Clamp(prev_pos.y - 5, limitPos["MIN_Y"], limitPos["MAX_Y"]), 0.0f);
        currentLineRenderer.SetPositions(positions);
        AddLinesData(positions[positionIdx].x, Mathf.Abs(positions[positionIdx].y));
    }
    
    /* *
     * LineRendererを削除
    **/
    public void RemoveLineRenderer()
    {
        if(currentSquareInfo != null)
        {
            int squareIdx = currentSquareInfo.idx;
            // The box is found by child index equal to its idx, and its last child is its newest
            // stroke.
            Transform child = gameObject.transform.GetChild(squareIdx);
            int childIdx = child.childCount - 1;
            if (0 <= childIdx)
            {
                Destroy(child.GetChild(childIdx).gameObject);
                // childIdx is the stroke's position within one box, so it is used as an index
                // into the strokes of that box only.
                Lines boxLine = data.strokes.Where(n => n.index == squareIdx).ElementAtOrDefault(childIdx);
                if(boxLine != null)
                {
                    data.strokes.Remove(boxLine);
                }
            }
        }
    }
    
    /* *
     * スケーリングからLineRendererの太さを調整
    **/
    private void SetLineWidthFromScale(LineRenderer l)
    {
        // The width is fixed at DEFAULT_LINE_WIDTH, whatever the scale.
        l.startWidth = DEFAULT_LINE_WIDTH;
        l.endWidth = DEFAULT_LINE_WIDTH;
    }

    /* *
    * 画像を起点として手書きスペース最大値を算出
    **/
    private Vector2 RectTransformCalcStartingFromImage(Transform parent, Vector3 userDrawPoint_3D)
    {
        // A temporary object is placed at the world point under the box so Unity computes its
        // anchoredPosition, which is read and the object destroyed. This runs for every sampled
        // point and loads the prefab from Resources each time.
        GameObject pointObjPrefab = (GameObject)Resources.Load("Prefabs/Study/PointObjectForFreeline");
        GameObject createdObj = Instantiate(pointObjPrefab, userDrawPoint_3D, pointObjPrefab.transform.rotation, parent);
        float x = createdObj.GetComponent<RectTransform>().anchoredPosition.x;
        float y = createdObj.GetComponent<RectTransform>().anchoredPosition.y;
        Vector2 pos = new Vector2(x, y);
        Destroy(createdObj);
        createdObj = null;
        return pos;
    }

    public void RemoveLineData()
    {
        // Clears strokes of every box, not just the current one.
        data.strokes.Clear();
    }

    public void SetUserLine(Dictionary<int, List<Vector2>> userLine)
    {
        // Each saved stroke is redrawn into the current box and also re-added to data.strokes
        // through InitLineData and AddLinesData; the dictionary keys are not used.
        foreach (KeyValuePair<int, List<Vector2>> currentLine in userLine)
        {
            OptimizeLineDragRange(currentSquareInfo.obj.GetComponent<RectTransform>());
            SetLineRendererPrefab(currentSquareInfo.obj);
            SetLineWidthFromScale(currentLineRenderer);
            Vector3[] positions = new Vector3[currentLine.Value.Count];
            for (int i = 0; i < currentLine.Value.Count; i++)
            {
                Vector2 pose = ReverseLineData(currentLine.Value[i]);
                // The count grows with each point, and all positions are written once after the
                // loop.
                currentLineRenderer.positionCount = i + 1;
                Vector3 posePoint = new Vector3(pose.x, pose.y, 0.0f);
                positions[i] = posePoint;
                if(i == 0)
                {
                    InitLineData();
                    AddLinesData(positions[i].x, positions[i].y);
                }
                else
                {
                    AddLinesData(positions[i].x, positions[i].y);
                }
            }
            currentLineRenderer.SetPositions(positions);
        }
    }

    private Vector2 ReverseLineData(Vector2 linePos)
    {
        float x = linePos.x;
        float y = linePos.y;
        float resetX = 0;
        float resetY = 0;
        // Subtracts one box width and negates y, which inverts AddLinesData exactly for box 0,
        // e.g. width 100 turns stored (130,40) into (30,-40).
        resetX = x - currentSquareInfo.obj.GetComponent<RectTransform>().sizeDelta.x;
        resetY = -(y);
        return new Vector2(resetX, resetY);
    }

    public void SaveUserLines(Dictionary<int, Dictionary<int, List<Vector2>>> userLines)
    {
        int quesIdx = manager.CurrentQuestionIndex - 1;
        if (!userLines.ContainsKey(quesIdx))
        {
            userLines.Add(quesIdx, new Dictionary<int, List<Vector2>>());
        }
        else
        {
            // Saving the same question again replaces its strokes instead of appending.
            userLines[quesIdx].Clear();
        }
        foreach (Lines targetLine in data.strokes)
        {
            List<Vector2> savePoints = new List<Vector2>();
            Dictionary<int, List<Vector2>> temp = userLines[quesIdx];
            // Keys become 0, 1, 2 in stroke order because each key is the count before insertion;
            // the box index is not saved.
            temp.Add(temp.Count, savePoints);
            foreach (Points target in targetLine.points)
            {
                savePoints.Add(new Vector2(target.x, target.y));
            }
            temp[temp.Count - 1] = savePoints;
        }
    }

    private void OnDestroy()
    {
        // References to scene objects, data and the current box are dropped when this component is
        // destroyed.
        manager = null;
        c = null;
        currentLineRenderer = null;
        rect = null;
        limitPos = null;
        data = null;
        currentSquareInfo = null;
        addEventNameList = null;
    }
}
