// Stands in for Unity UI's Slider and Scrollbar: values clamped to their range, Slider.onValueChanged fired on change; a
// Slider (left to right) takes its value from where a pointer presses or drags on its rect.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable, IPointerDownHandler, IDragHandler
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        private float m_MinValue, m_MaxValue = 1f, m_Value;
        private SliderEvent m_OnValueChanged = new SliderEvent();
        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; this.value = m_Value; } }
        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Math.Max(m_MinValue, Math.Min(value, m_MaxValue));
                if (v == m_Value) return;
                m_Value = v;
                m_OnValueChanged.Invoke(v);
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData) { UpdateDrag(eventData); }
        public virtual void OnDrag(PointerEventData eventData) { UpdateDrag(eventData); }

        // The pointer's place across the rect (screen = world here) is the value's place across the range.
        private void UpdateDrag(PointerEventData eventData)
        {
            if (!IsActive() || !interactable) return;
            var rect = ((RectTransform)transform).rect;
            if (rect.width <= 0) return;
            float x = eventData.position.x - transform.position.x - rect.xMin;
            value = m_MinValue + Math.Max(0f, Math.Min(x / rect.width, 1f)) * (m_MaxValue - m_MinValue);
        }
    }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        private Direction m_Direction = Direction.LeftToRight;
        private float m_Value;
        public Direction direction { get { return m_Direction; } set { m_Direction = value; } }
        public float value { get { return m_Value; } set { m_Value = Math.Max(0f, Math.Min(value, 1f)); } }
    }
}
