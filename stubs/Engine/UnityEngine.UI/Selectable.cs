// Stands in for Unity UI's Selectable and ColorBlock; also keeps which input field has the keyboard focus.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        private bool m_Interactable = true;
        private ColorBlock m_Colors;
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }

        internal bool IsActive() { return this != null && enabled && gameObject.activeInHierarchy; }

        // One input field has the focus at a time: focusing one makes the previous one lose it.
        private static Selectable s_Focused;
        internal void TakeFocus()
        {
            var prev = s_Focused;
            s_Focused = this;
            if (prev != null && !ReferenceEquals(prev, this)) prev.LoseFocus();
        }
        internal void ReleaseFocus() { if (ReferenceEquals(s_Focused, this)) s_Focused = null; }
        internal virtual void LoseFocus() { }
    }
}
