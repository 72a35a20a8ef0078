// Stands in for Unity UI's Text and TextAnchor: the string and its settings, with preferred sizes estimated from length x fontSize.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        private string m_Text = "";
        private int m_FontSize = 14;
        private TextAnchor m_Alignment = TextAnchor.UpperLeft;
        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
        // Unwrapped width of the longest line; height with the lines wrapped at the rect's width.
        public float preferredWidth { get { return TextLayout.PreferredWidth(TextLayout.Visible(m_Text, true), m_FontSize); } }
        public float preferredHeight { get { return TextLayout.PreferredHeight(TextLayout.Visible(m_Text, true), m_FontSize, TextLayout.BoxWidth(this)); } }
    }
}
