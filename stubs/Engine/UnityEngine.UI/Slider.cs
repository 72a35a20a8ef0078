// Stands in for Unity UI's Slider and Scrollbar: values clamped to their range, Slider.onValueChanged fired on change.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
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
