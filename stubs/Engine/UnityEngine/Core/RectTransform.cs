// Stands in for Unity's engine core: RectTransform (anchors, size and rect as plain values; every GameObject has one).
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        Vector2 size = new Vector2(100, 100);
        Vector2 aMin = new Vector2(0.5f, 0.5f), aMax = new Vector2(0.5f, 0.5f), piv = new Vector2(0.5f, 0.5f);

        internal RectTransform() { }

        // anchoredPosition is localPosition's x/y (anchors taken as at the parent's pivot).
        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
        public Vector2 sizeDelta { get { return size; } set { size = value; } }
        public Vector2 anchorMin { get { return aMin; } set { aMin = value; } }
        public Vector2 anchorMax { get { return aMax; } set { aMax = value; } }
        public Vector2 pivot { get { return piv; } set { piv = value; } }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Mul(size, piv); }
            set { var d = value - offsetMin; size -= d; anchoredPosition += Mul(d, Vector2.one - piv); }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Mul(size, Vector2.one - piv); }
            set { var d = value - offsetMax; size += d; anchoredPosition += Mul(d, piv); }
        }

        Vector2 ParentSize()
        {
            var p = parentT as RectTransform;
            return p != null ? p.rect.size : new Vector2(Screen.width, Screen.height);
        }
        public Rect rect
        {
            get
            {
                var s = size + Mul(ParentSize(), aMax - aMin);
                return new Rect(-piv.x * s.x, -piv.y * s.y, s.x, s.y);
            }
        }
        // Bottom-left, top-left, top-right, bottom-right, in world space.
        public void GetWorldCorners(Vector3[] corners)
        {
            // Corners are offsets added to the world position, so rotation and scale, own or
            // inherited, are ignored. Unity maps the rect's corners through the full
            // local-to-world transform.
            var r = rect; var p = position;
            corners[0] = p + new Vector3(r.xMin, r.yMin, 0);
            corners[1] = p + new Vector3(r.xMin, r.yMax, 0);
            corners[2] = p + new Vector3(r.xMax, r.yMax, 0);
            corners[3] = p + new Vector3(r.xMax, r.yMin, 0);
        }

        static Vector2 Mul(Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }
    }
}
