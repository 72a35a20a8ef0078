/*
 * Lets the user drag a UI element by pointer or touch, keeping it inside the root canvas when
 * restricted is set. On pointer down it records the canvas bounds and moves the pivot to the
 * touched point. PosCalc then places the pivot at the pointer's world position on each drag event
 * and undoes any move that would leave the canvas. The pivot and anchored position captured on
 * enable are restored on enable and on disable.
 */
using Jaltalia;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Linq;
public class MouseDragMoveHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    // 画面外に出ないように制御する

    // Canvas上でのオブジェクトの座標イベント
    private Controller c;
    private RectTransform rect;
    private Vector2 defaultPivot;
    private Vector2 defaultPos;
    public bool restricted = true;
    private Bounds canvasBounds;
    public bool isMoving;
    private bool skipDrag;

    private void Awake()
    {
        this.c = FindObjectOfType<Controller>();
    }

    private void OnEnable()
    {
        CustomStart();
        ResetPos();
    }

    private void OnDisable()
    {
        ResetPos();
    }

    private void CustomStart()
    {
        this.rect = this.gameObject.GetComponent<RectTransform>();
        defaultPivot = this.rect.pivot;
        defaultPos = this.rect.anchoredPosition;
    }

    private void ResetPos()
    {
        this.rect.SetPivotWithKeepingPosition(defaultPivot.x, defaultPivot.y);
        this.rect.anchoredPosition = defaultPos;
    }

    public void SetScreenCorners()
    {
        var corners = new Vector3[4];
        // Get parent gameobject
        this.rect.root.GetComponent<RectTransform>().GetWorldCorners(corners);
        canvasBounds = new Bounds(corners);
    }

    public void OnPointerDown(PointerEventData data)
    {
        // The skip decision is made once per press and gates every drag callback until the next
        // press.
        this.skipDrag = this.c != null && c.JudgeSkipEvent();
        if (this.skipDrag)
        {
            return;
        }
        this.isMoving = true;

        SetScreenCorners();
        SetPivot(data);
        // 親の座標系に変換して設定
        PosCalc(data);
    }

    public void OnPointerUp(PointerEventData data)
    {
        this.isMoving = false;
    }

    public void OnBeginDrag(PointerEventData data)
    {
        if (this.skipDrag)
        {
            return;
        }
        this.isMoving = true;
        PosCalc(data);
    }

    public void OnDrag(PointerEventData data)
    {
        if (this.skipDrag)
        {
            return;
        }
        this.isMoving = true;
        PosCalc(data);
    }

    public void OnEndDrag(PointerEventData data)
    {
        if (this.skipDrag)
        {
            return;
        }
        this.isMoving = false;
        PosCalc(data);
    }

    public void PosCalc(PointerEventData data)
    {
        // Shadows the field of the same name and holds the pre-move position used to undo an
        // out-of-bounds move.
        var defaultPos = this.rect.anchoredPosition;
        // Uses Camera.main, so a main camera must exist; z is zeroed in world space and again in
        // local space.
        var anchorPos = Camera.main.ScreenToWorldPoint(new Vector3(data.position.x, data.position.y, 0));
        anchorPos.z = 0;
        this.transform.position = anchorPos;
        Vector3 localpos = this.transform.localPosition;
        this.transform.localPosition = new Vector3(localpos.x, localpos.y, 0);
        var corners = new Vector3[4];

        this.rect.GetWorldCorners(corners);

        if (!restricted)
        {
            return;
        }

        var bounds = new Bounds(corners);

        // 値域に収まらない場合は座標を元に戻す
        if (IsDisplayOver(bounds))
        {
            // The whole move is reverted, so the element stays at its last valid position rather
            // than sliding along the edge.
            this.rect.anchoredPosition = new Vector2(defaultPos.x, defaultPos.y);
        }
    }

    private bool IsDisplayOver(Bounds bounds)
    {
        return bounds.minX < this.canvasBounds.minX ||
               bounds.maxX > this.canvasBounds.maxX ||
               bounds.minY < this.canvasBounds.minY ||
               bounds.maxY > this.canvasBounds.maxY;
    }

    public void SetPivot(PointerEventData data)
    {
        var pointerPos = (Vector3)data.position;
        Vector3 worldPos;
        // マウスのスクリーン座標をワールド座標へ変換
        worldPos = Camera.main.ScreenToWorldPoint(pointerPos);

        Vector2 length = rect.sizeDelta;

        var corners = new Vector3[4];
        this.rect.GetWorldCorners(corners);

        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so a is minus the
        // width, b is the height, h is the distance below the top and w is the pointer's fraction
        // from the left.
        Vector2 upperLeft = (Vector2)corners[0];
        Vector2 upperRight = (Vector2)corners[1];
        Vector2 bottomLeft = (Vector2)corners[2];
        Vector2 bottomRight = (Vector2)corners[3];
        // 辺算出(上底と下底の距離を求める)
        float a = upperRight.x - bottomLeft.x;
        // 辺算出(左側と右側の距離を求める)
        float b = upperRight.y - upperLeft.y;
        // 上辺とマウスタップ位置との距離算出
        float h = upperRight.y - worldPos.y;
        // 左辺とマウスタップ位置との距離算出
        float w = (upperRight.x - worldPos.x) / a;
        // angleは距離の比率
        float angle = Mathf.Abs(h / b);
        // 左上を0にしたいためそれに合わせて数値調整
        angle = 1 - angle;
        // For a rect with left 100, width 200, bottom 0 and height 100, a pointer at (150, 75)
        // gives w = 0.25, h = 25 and angle = 0.75, so the pivot becomes (0.25, 0.75).
        this.rect.SetPivotWithKeepingPosition(w, angle);
    }

    private void OnDestroy()
    {
        c = null;
        rect = null;
        canvasBounds = null;
    }

    /// <summary>
    /// This private type shadows UnityEngine.Bounds inside the class and stores the axis-aligned
    /// extent of four corners.
    /// </summary>
    private class Bounds
    {
        public float minX;
        public float maxX;
        public float minY;
        public float maxY;

        public Bounds(Vector3[] corners)
        {
            minX = corners.Min(c => c.x);
            maxX = corners.Max(c => c.x);
            minY = corners.Min(c => c.y);
            maxY = corners.Max(c => c.y);
        }
    }
}
