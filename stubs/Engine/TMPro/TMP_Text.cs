// Stands in for TextMesh Pro's TMP_Text, TextMeshProUGUI, FontStyles, TMP_TextInfo/TMP_LinkInfo and TMP_TextUtilities.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Only four of TextMesh Pro's style flags are kept; the real FontStyles also has LowerCase,
    /// UpperCase, SmallCaps, Strikethrough and others.
    /// </summary>
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4 }

    public class TMP_Text : MaskableGraphic
    {
        private string m_Text = "";
        private float m_FontSize = 36;
        private FontStyles m_FontStyle;
        private bool m_RichText = true;
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public float fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public FontStyles fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; } }
        public bool richText { get { return m_RichText; } set { m_RichText = value; } }

        internal string visibleText { get { return TextLayout.Visible(m_Text, m_RichText); } }
        public float preferredWidth { get { return TextLayout.PreferredWidth(visibleText, m_FontSize); } }
        public float preferredHeight { get { return TextLayout.PreferredHeight(visibleText, m_FontSize, TextLayout.BoxWidth(this)); } }

        // The links (<link="id">...</link>) of the current text, with their place in the visible text.
        public TMP_TextInfo textInfo
        {
            get
            {
                var links = new List<TMP_LinkInfo>();
                if (m_RichText)
                    foreach (Match m in Regex.Matches(m_Text, "<link=[\"']?([^\"'>]*)[\"']?>(.*?)</link>", RegexOptions.Singleline))
                        links.Add(new TMP_LinkInfo(m.Groups[1].Value, TextLayout.Visible(m.Groups[2].Value, true),
                            TextLayout.Visible(m_Text.Substring(0, m.Index), true).Length));
                // A new TMP_TextInfo is built from the markup on each read, whereas TextMesh Pro
                // returns one textInfo object that it fills when it generates the text mesh.
                return new TMP_TextInfo { linkInfo = links.ToArray() };
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public struct TMP_LinkInfo
    {
        public int linkTextfirstCharacterIndex, linkTextLength;
        private readonly string m_Id;
        internal TMP_LinkInfo(string id, string text, int first) { m_Id = id; linkTextfirstCharacterIndex = first; linkTextLength = text.Length; }
        public string GetLinkID() { return m_Id ?? ""; }
    }

    public static class TMP_TextUtilities
    {
        // The link whose characters lie under the point (rough layout: see TextLayout.CharIndexAt), else -1.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            int i = TextLayout.CharIndexAt(text, text.visibleText, position, camera, false);
            var links = text.textInfo.linkInfo;
            for (int k = 0; k < links.Length; k++)
                if (i >= links[k].linkTextfirstCharacterIndex && i < links[k].linkTextfirstCharacterIndex + links[k].linkTextLength) return k;
            return -1;
        }
    }
}
