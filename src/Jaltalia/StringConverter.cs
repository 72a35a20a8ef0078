using System.Text.RegularExpressions;

namespace Jaltalia
{
    /// <summary>
    /// Text edits between the downloaded question data and the views: LaTeX for TEXDraw, ruby
    /// markup for plain texts, typed answers before judging.
    /// </summary>
    public class StringConverter
    {
        /// <summary>
        /// The math-mode delimiters around formulas: $…$, $$…$$, \(…\) and \[…\]. An escaped \$ and
        /// the line break \\[2pt] are not delimiters.
        /// </summary>
        static readonly Regex MathDelimiter = new Regex(@"(?<!\\)\$|(?<!\\)\\[()\[\]]");
        /// <summary>
        /// \dfrac and \tfrac, the display and text styles of \frac.
        /// </summary>
        static readonly Regex StyledFraction = new Regex(@"\\[dt]frac(?![a-zA-Z])");
        /// <summary>
        /// RubyTextMeshPro markup, &lt;ruby=よみ&gt;読&lt;/ruby&gt; or the short &lt;r=よみ&gt;読&lt;/r&gt;.
        /// </summary>
        static readonly Regex RubyTag = new Regex(@"<r(?:uby)?=[^>]*>|</r(?:uby)?>");
        static readonly Regex SpaceAboutScript = new Regex(@"\s*([\^_])\s*");

        /// <summary>
        /// A LaTeX model answer in the form an answer field holds: the bare formula (TEXDraw has
        /// no math mode) with \frac for its styled forms, as the ten key types it and the
        /// answer patterns expect. "$1\dfrac{1}{2}$" gives "1\frac{1}{2}".
        /// </summary>
        public string EditLaTexText(string text)
        {
            return StyledFraction.Replace(MathDelimiter.Replace(text, ""), @"\frac").Trim();
        }

        /// <summary>
        /// A LaTeX question, explanation or message text for TEXDraw: the formula delimiters
        /// dropped from around the formulas in the prose, line breaks as \n.
        /// </summary>
        public string EditLaTexTextForDisplay(string text)
        {
            return MathDelimiter.Replace(text, "").Replace("\r\n", "\n").Replace("\r", "\n");
        }

        /// <summary>
        /// A typed answer as it is judged and saved: without the underline tags of the IME
        /// composition (WordSaveSetting and EssaySaveSetting strip them too), trimmed.
        /// </summary>
        public string EditText(string text)
        {
            return text.Replace("<u>", "").Replace("</u>", "").Trim();
        }

        /// <summary>
        /// Ruby markup reduced to its base text for a plain Text: "&lt;ruby=かんじ&gt;漢字&lt;/ruby&gt;" gives
        /// "漢字".
        /// </summary>
        public string RemoveRubyTag(string text)
        {
            return RubyTag.Replace(text, "");
        }

        /// <summary>
        /// Joins the recognizer's spaced tokens to ^ and _ so they bind to their neighbours:
        /// "x ^ { 2 }" gives "x^{ 2 }".
        /// </summary>
        public string RemoveSpaceAboutCaretOrUnderbar(string text)
        {
            return SpaceAboutScript.Replace(text, "$1");
        }
    }
}
