// Stands in for Unity UI's InputField: text (setter fires onValueChanged), focus (deactivating fires onEndEdit), caret/selection indices.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerDownHandler
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        private string m_Text = "";
        private int m_Anchor, m_Focus;
        [NonSerialized] private bool m_Focused;
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        private SubmitEvent m_OnEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (value == m_Text) return;
                m_Text = value;
                m_Anchor = Math.Min(m_Anchor, value.Length); m_Focus = Math.Min(m_Focus, value.Length);
                m_OnValueChanged.Invoke(value);
            }
        }

        public bool isFocused { get { return m_Focused; } }
        public int caretPosition { get { return m_Focus; } set { m_Anchor = m_Focus = Clamp(value); } }
        public int selectionAnchorPosition { get { return m_Anchor; } set { m_Anchor = Clamp(value); } }
        public int selectionFocusPosition { get { return m_Focus; } set { m_Focus = Clamp(value); } }
        private int Clamp(int i) { return Math.Max(0, Math.Min(i, m_Text.Length)); }

        /// <summary>
        /// The field takes focus at once here, whereas Unity only marks the field and focuses it in
        /// its next LateUpdate, so isFocused turns true a frame later there.
        /// </summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !interactable || m_Focused) return;
            TakeFocus();
            m_Focused = true;
        }

        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            ReleaseFocus();
            m_OnEndEdit.Invoke(m_Text);
        }

        internal override void LoseFocus() { DeactivateInputField(); }

        public void MoveTextEnd(bool shift) { m_Focus = m_Text.Length; if (!shift) m_Anchor = m_Focus; }
        /// <summary>
        /// This does nothing here, whereas Unity's ForceLabelUpdate refreshes the displayed text
        /// immediately.
        /// </summary>
        public void ForceLabelUpdate() { }
        protected virtual void LateUpdate() { }

        // A press on the field focuses it (the host's pointer input).
        public virtual void OnPointerDown(PointerEventData eventData) { ActivateInputField(); }
    }
}
