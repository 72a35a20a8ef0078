// Stands in for TextMesh Pro's TMP_InputField: text (setter applies characterLimit, fires onValueChanged and updates the label),
// focus (activating fires onSelect on the next frame, a pointer press at once; deactivating onEndEdit then onDeselect),
// caret/selection indices set by pointer press/drag (counting visible characters: rich-text tags skipped, as TextMesh Pro's
// default), the text area and caret stretched over the field.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IPointerDownHandler, IDragHandler
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        private string m_Text = "";
        private int m_Anchor, m_Focus, m_CharacterLimit;
        private bool m_ReadOnly, m_CustomCaretColor;
        private Color m_CaretColor = new Color(0.2f, 0.2f, 0.2f, 1f), m_SelectionColor = new Color(0.66f, 0.8f, 1f, 0.75f);
        private TMP_Text m_TextComponent;
        private Graphic m_Placeholder;
        [NonSerialized] private bool m_Focused, m_ShouldActivateNextUpdate;
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        private SubmitEvent m_OnEndEdit = new SubmitEvent();
        private SelectionEvent m_OnSelect = new SelectionEvent(), m_OnDeselect = new SelectionEvent();
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public SelectionEvent onSelect { get { return m_OnSelect; } set { m_OnSelect = value; } }
        public SelectionEvent onDeselect { get { return m_OnDeselect; } set { m_OnDeselect = value; } }

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
                if (value == m_Text) return;
                m_Text = value;
                m_Anchor = Math.Min(m_Anchor, value.Length); m_Focus = Math.Min(m_Focus, value.Length);
                ForceLabelUpdate();
                m_OnValueChanged.Invoke(value);
            }
        }

        public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Math.Max(0, value); } }
        public bool readOnly { get { return m_ReadOnly; } set { m_ReadOnly = value; } }
        public bool customCaretColor { get { return m_CustomCaretColor; } set { m_CustomCaretColor = value; } }
        public Color caretColor { get { return m_CaretColor; } set { m_CaretColor = value; } }
        public Color selectionColor { get { return m_SelectionColor; } set { m_SelectionColor = value; } }
        public bool isFocused { get { return m_Focused; } }
        public int caretPosition { get { return m_Focus; } set { m_Anchor = m_Focus = Clamp(value); } }
        public int selectionAnchorPosition { get { return m_Anchor; } set { m_Anchor = Clamp(value); } }
        public int selectionFocusPosition { get { return m_Focus; } set { m_Focus = Clamp(value); } }
        private int Clamp(int i) { return Math.Max(0, Math.Min(i, m_Text.Length)); }

        // Not wired in code: the usual "Text Area/Text" and "Text Area/Placeholder" children (blank on asset objects).
        public TMP_Text textComponent
        {
            get { if (m_TextComponent == null) m_TextComponent = Child("Text Area/Text"); return m_TextComponent; }
            set { m_TextComponent = value; }
        }
        public Graphic placeholder
        {
            get { if (m_Placeholder == null) m_Placeholder = Child("Text Area/Placeholder"); return m_Placeholder; }
            set { m_Placeholder = value; }
        }
        private TMP_Text Child(string path) { var t = transform.Find(path); return t == null ? null : t.GetComponent<TextMeshProUGUI>(); }

        // As TextMesh Pro makes them: "Text Area" and its "Text" stretch over the field, and the caret it adds beside the text
        // ("<field name> Input Caret") is placed as the text.
        protected virtual void Awake()
        {
            foreach (var path in new[] { "Text Area", "Text Area/Text", "Text Area/" + name + " Input Caret" })
                if (transform.Find(path) is RectTransform rt) { rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.sizeDelta = Vector2.zero; }
        }

        // As TextMesh Pro, the field is selected on the next frame (its LateUpdate); a press selects it at once.
        public void ActivateInputField()
        {
            if (IsActive() && interactable) m_ShouldActivateNextUpdate = true;
        }

        private void SelectNow()
        {
            if (!IsActive() || !interactable || m_Focused) return;
            TakeFocus();
            m_Focused = true;
            m_OnSelect.Invoke(m_Text);
        }

        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            ReleaseFocus();
            m_OnEndEdit.Invoke(m_Text);
            m_OnDeselect.Invoke(m_Text);
        }

        internal override void LoseFocus() { DeactivateInputField(); }

        public void MoveTextEnd(bool shift) { m_Focus = m_Text.Length; if (!shift) m_Anchor = m_Focus; }
        public void ForceLabelUpdate() { var label = textComponent; if (label != null) label.text = m_Text; }
        protected virtual void LateUpdate()
        {
            if (!m_ShouldActivateNextUpdate) return;
            m_ShouldActivateNextUpdate = false;
            SelectNow();
        }

        // The host's pointer input: a press focuses the field and puts the caret under the pointer, a drag extends the selection.
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            SelectNow();
            int i = CaretAt(eventData);
            if (m_Focused && i >= 0) caretPosition = i;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            int i = CaretAt(eventData);
            if (m_Focused && i >= 0) selectionFocusPosition = i;
        }

        private int CaretAt(PointerEventData eventData)
        {
            Component area = textComponent != null ? (Component)textComponent : this;
            var canvas = textComponent != null ? textComponent.canvas : null;
            var cam = canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            return TextLayout.CharIndexAt(area, TextLayout.Visible(m_Text, true), eventData.position, cam, true);
        }
    }
}
