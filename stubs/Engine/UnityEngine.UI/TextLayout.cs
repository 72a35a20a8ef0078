// Stand-in helper (no Unity counterpart): rough text measuring for Text/TMP_Text/HyphenationJpn and pointer->character hits.
using System.Text.RegularExpressions;

namespace UnityEngine.UI
{
    internal static class TextLayout
    {
        // Rich-text tags (<b>, <color=...>, <size=..>, <link=..>, ...) take no room.
        private static readonly Regex Tag = new Regex("</?[A-Za-z][^<>]*>|<#[0-9A-Fa-f]+>");
        internal static string Visible(string s, bool rich) { return s == null ? "" : rich ? Tag.Replace(s, "") : s; }

        // Half-width characters take about half the font size, the others (kana, kanji, full-width) all of it.
        internal static float CharWidth(char c, float size) { return (c < 0x2000 || (c >= 0xFF61 && c <= 0xFF9F) ? 0.55f : 1f) * size; }
        internal static float LineWidth(string line, float size) { float w = 0; foreach (char c in line) w += CharWidth(c, size); return w; }
        internal static float LineHeight(float size) { return size * 1.2f; }

        internal static float PreferredWidth(string visible, float size)
        {
            float w = 0;
            foreach (var line in visible.Split('\n')) w = System.Math.Max(w, LineWidth(line, size));
            return w;
        }

        // Lines wrap at the box width (when it has one).
        internal static float PreferredHeight(string visible, float size, float boxWidth)
        {
            if (visible.Length == 0) return 0;
            int rows = 0;
            foreach (var line in visible.Split('\n'))
                rows += boxWidth > 0 ? System.Math.Max(1, (int)System.Math.Ceiling(LineWidth(line, size) / boxWidth)) : 1;
            return rows * LineHeight(size);
        }

        internal static float BoxWidth(Component c) { var rt = c.transform as RectTransform; return rt == null ? 0 : rt.rect.width; }

        // Index of the character under a screen point inside the component's rect (caret: the nearest gap, 0..length):
        // the rect is split into one row per text line and each row evenly among its characters. -1 when outside.
        internal static int CharIndexAt(Component c, string visible, Vector2 screen, Camera cam, bool caret)
        {
            var rt = c.transform as RectTransform;
            if (rt == null) return -1;
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            Vector2 bl = RectTransformUtility.WorldToScreenPoint(cam, corners[0]), tr = RectTransformUtility.WorldToScreenPoint(cam, corners[2]);
            if (screen.x < bl.x || screen.x > tr.x || screen.y < bl.y || screen.y > tr.y) return -1;
            var lines = visible.Split('\n');
            int row = tr.y > bl.y ? (int)((tr.y - screen.y) / (tr.y - bl.y) * lines.Length) : 0;
            row = System.Math.Min(System.Math.Max(row, 0), lines.Length - 1);
            int start = 0;
            for (int i = 0; i < row; i++) start += lines[i].Length + 1;
            double x = tr.x > bl.x ? (screen.x - bl.x) / (tr.x - bl.x) * lines[row].Length : 0;
            int col = (int)(caret ? System.Math.Round(x) : System.Math.Floor(x));
            return start + System.Math.Max(0, System.Math.Min(col, lines[row].Length - (caret ? 0 : 1)));
        }
    }
}
