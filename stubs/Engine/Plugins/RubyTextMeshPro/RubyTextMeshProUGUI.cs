// Stands in for the RubyTextMeshPro plug-in: UnditedText takes text with <ruby=reading>base</ruby> tags; the shown text puts each reading after its base in parentheses.
using System.Text.RegularExpressions;

namespace TMPro
{
    public class RubyTextMeshProUGUI : TextMeshProUGUI
    {
        private static readonly Regex Ruby = new Regex("<ruby=[\"']?([^\"'>]*)[\"']?>(.*?)</ruby>", RegexOptions.Singleline);
        private string m_UneditedText = "";
        public string UnditedText
        {
            get { return m_UneditedText; }
            set { m_UneditedText = value ?? ""; text = Ruby.Replace(m_UneditedText, "$2($1)"); }
        }
    }
}
