// Stands in for the HyphenationJpn plug-in (Japanese line breaking for uGUI Text): GetText breaks the string to the Text's
// width (rough widths, see TextLayout) without starting a line with closing punctuation, and sets it as the text.
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class HyphenationJpn : MonoBehaviour
{
    private const string NoLineStart = "、。，．,.)）」』】〕〉》!！?？ー～ぁぃぅぇぉっゃゅょゎァィゥェォッャュョヮヵヶ・:：;；";

    public void GetText(string str)
    {
        var target = GetComponent<Text>();
        if (target == null) return;
        float box = TextLayout.BoxWidth(target), w = 0;
        var sb = new StringBuilder();
        foreach (char c in str ?? "")
        {
            if (c == '\n') { w = 0; sb.Append(c); continue; }
            float cw = TextLayout.CharWidth(c, target.fontSize);
            if (box > 0 && w > 0 && w + cw > box && NoLineStart.IndexOf(c) < 0) { sb.Append('\n'); w = 0; }
            sb.Append(c);
            w += cw;
        }
        target.text = sb.ToString();
    }
}
