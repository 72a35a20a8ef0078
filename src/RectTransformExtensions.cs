/*
 * Extension methods that change a RectTransform's pivot or anchors while adjusting sizeDelta and
 * anchoredPosition to keep the rectangle in place. The float overloads build Vector2 values and
 * forward them, and the single-anchor overloads set min and max to the same point.
 */
using UnityEngine;

public static class RectTransformExtensions
{
    public static void SetPivotWithKeepingPosition(this RectTransform rectTransform, Vector2 targetPivot)
    {
        // Moving the pivot shifts anchoredPosition by sizeDelta times the pivot change. For
        // example, sizeDelta (200,100) with the pivot going from (0.5,0.5) to (0,0) gives a change
        // of (-0.5,-0.5) and a shift of (-100,-50).
        var diffenceOfPivot = targetPivot - rectTransform.pivot;
        rectTransform.pivot = targetPivot;
        var deltaOfPostion = new Vector2(rectTransform.sizeDelta.x * diffenceOfPivot.x, rectTransform.sizeDelta.y * diffenceOfPivot.y);
        rectTransform.anchoredPosition += deltaOfPostion;
    }

    public static void SetPivotWithKeepingPosition(this RectTransform rectTransform, float x, float y)
    {
        rectTransform.SetPivotWithKeepingPosition(new Vector2(x, y));
    }

    public static void SetAnchorWithKeepingPosition(this RectTransform rectTransform, Vector2 targetAnchor)
    {
        rectTransform.SetAnchorWithKeepingPosition(targetAnchor, targetAnchor);
    }

    public static void SetAnchorWithKeepingPosition(this RectTransform rectTransform, float x, float y)
    {
        rectTransform.SetAnchorWithKeepingPosition(new Vector2(x, y));
    }

    public static void SetAnchorWithKeepingPosition(this RectTransform rectTransform,
        Vector2 targetMinAnchor, Vector2 targetMaxAnchor)
    {
        RectTransform parentRectTransform = rectTransform.transform.parent as RectTransform;
        // Parent sizes are needed to convert anchor fractions into pixels, so without a
        // RectTransform parent the method logs an error and leaves everything unchanged.
        if (parentRectTransform == null)
        {
            Debug.LogError("Parent cannot find.");
            return;
        }

        Vector2 diffenceOfMinAnchor = targetMinAnchor - rectTransform.anchorMin;
        Vector2 diffenceOfMaxAnchor = targetMaxAnchor - rectTransform.anchorMax;

        rectTransform.anchorMin = targetMinAnchor;
        rectTransform.anchorMax = targetMaxAnchor;

        var parentWidth = parentRectTransform.rect.width;
        var parentHeight = parentRectTransform.rect.height;

        // Anchor changes are turned into parent pixels. For example, with a parent 400 wide,
        // anchors x moving from 0..1 to 0.25..0.75 give deltas of 100 and -100. sizeDelta.x then
        // grows by 200, and with pivot 0.5 anchoredPosition.x changes by 100*0.5 + (-100)*0.5 = 0.
        var minAnchorDeltaX = parentWidth * diffenceOfMinAnchor.x;
        var maxAnchorDeltaX = parentWidth * diffenceOfMaxAnchor.x;
        var minAnchorDeltaY = parentHeight * diffenceOfMinAnchor.y;
        var maxAnchorDeltaY = parentHeight * diffenceOfMaxAnchor.y;

        rectTransform.sizeDelta += new Vector2(minAnchorDeltaX - maxAnchorDeltaX, minAnchorDeltaY - maxAnchorDeltaY);
        var pivot = rectTransform.pivot;
        rectTransform.anchoredPosition -= new Vector2(
            minAnchorDeltaX * (1f - pivot.x) + maxAnchorDeltaX * pivot.x,
            minAnchorDeltaY * (1f - pivot.y) + maxAnchorDeltaY * pivot.y);
    }

    public static void SetAnchorWithKeepingPosition(this RectTransform rectTransform, float minX, float minY, float maxX, float maxY)
    {
        rectTransform.SetAnchorWithKeepingPosition(new Vector2(minX, minY), new Vector2(maxX, maxY));
    }

}
