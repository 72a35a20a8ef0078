// Stands in for Unity UI's ScrollRect: normalized positions clamped to 0..1 (onValueChanged on change), content/viewport children.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        private RectTransform m_Content, m_Viewport;
        private float m_H, m_V = 1f;   // starts at the top-left
        private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        // Not wired in code: the usual "Viewport/Content" children (on asset objects the blank rule makes them).
        public RectTransform viewport
        {
            get { if (m_Viewport == null) m_Viewport = transform.Find("Viewport") as RectTransform; return m_Viewport; }
            set { m_Viewport = value; }
        }
        public RectTransform content
        {
            get { if (m_Content == null) m_Content = transform.Find("Viewport/Content") as RectTransform; return m_Content; }
            set { m_Content = value; }
        }

        public float horizontalNormalizedPosition { get { return m_H; } set { Set(value, m_V); } }
        public float verticalNormalizedPosition { get { return m_V; } set { Set(m_H, value); } }

        private void Set(float h, float v)
        {
            h = Math.Max(0f, Math.Min(h, 1f)); v = Math.Max(0f, Math.Min(v, 1f));
            if (h == m_H && v == m_V) return;
            m_H = h; m_V = v;
            m_OnValueChanged.Invoke(new Vector2(h, v));
        }
    }
}
