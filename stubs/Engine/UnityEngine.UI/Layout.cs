// Stands in for Unity UI's layout components, RectOffset, LayoutRebuilder and LayoutUtility: settings kept, no layout is run
// but a ContentSizeFitter's fit of a horizontal strip.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;   // fields so a copy of the owner copies them (Unity serialises RectOffset by value)
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }
}

namespace UnityEngine.UI
{
    public class LayoutGroup : UIBehaviour
    {
        private RectOffset m_Padding = new RectOffset();
        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
    }

    public class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        private float m_Spacing;
        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        private Vector2 m_CellSize = new Vector2(100, 100);
        private int m_ConstraintCount = 2;
        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
        public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = value; } }
    }

    // Fits its rect's width to its HorizontalLayoutGroup's active children (padding, their widths, spacing) after each
    // frame's updates, as Unity's layout pass does before drawing (a horizontal fit to the preferred size).
    public class ContentSizeFitter : UIBehaviour
    {
        void LateUpdate()
        {
            var group = GetComponent<HorizontalLayoutGroup>();
            float width = group.padding.left + group.padding.right;
            int n = 0;
            foreach (Transform child in transform)
                if (child.gameObject.activeSelf) { width += ((RectTransform)child).sizeDelta.x; n++; }
            var rect = (RectTransform)transform;
            rect.sizeDelta = new Vector2(width + group.spacing * Math.Max(0, n - 1), rect.sizeDelta.y);
        }
    }

    public class LayoutElement : UIBehaviour
    {
        private float m_MinWidth = -1;
        public float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
    }

    public class AspectRatioFitter : UIBehaviour
    {
        private float m_AspectRatio = 1;
        public float aspectRatio { get { return m_AspectRatio; } set { m_AspectRatio = value; } }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public static class LayoutUtility
    {
        // The largest preferred height of the texts on the object (0 when it holds none).
        public static float GetPreferredHeight(RectTransform rect)
        {
            float h = 0;
            foreach (var t in rect.gameObject.GetComponents<Text>()) h = Math.Max(h, t.preferredHeight);
            foreach (var t in rect.gameObject.GetComponents<TMPro.TMP_Text>()) h = Math.Max(h, t.preferredHeight);
            return h;
        }
    }
}
