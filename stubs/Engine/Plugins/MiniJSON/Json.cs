// Stands in for the MiniJSON plug-in: JSON text <-> Dictionary<string,object> / List<object> / string / long / double / bool / null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MiniJSON
{
    public static class Json
    {
        // Returns null for null or malformed input.
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try { int i = 0; return Value(json, ref i); }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException || e is ArgumentException) { return null; }
        }

        static void Ws(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

        static object Value(string s, ref int i)
        {
            Ws(s, ref i);
            char c = s[i];
            if (c == '{')
            {
                var d = new Dictionary<string, object>();
                i++; Ws(s, ref i);
                if (s[i] == '}') { i++; return d; }
                while (true)
                {
                    Ws(s, ref i);
                    if (s[i] != '"') throw new FormatException();
                    string k = Str(s, ref i);
                    Ws(s, ref i);
                    if (s[i++] != ':') throw new FormatException();
                    d[k] = Value(s, ref i);
                    Ws(s, ref i);
                    if (s[i] == ',') { i++; continue; }
                    if (s[i++] == '}') return d;
                    throw new FormatException();
                }
            }
            if (c == '[')
            {
                var l = new List<object>();
                i++; Ws(s, ref i);
                if (s[i] == ']') { i++; return l; }
                while (true)
                {
                    l.Add(Value(s, ref i));
                    Ws(s, ref i);
                    if (s[i] == ',') { i++; continue; }
                    if (s[i++] == ']') return l;
                    throw new FormatException();
                }
            }
            if (c == '"') return Str(s, ref i);
            if (Word(s, ref i, "true")) return true;
            if (Word(s, ref i, "false")) return false;
            if (Word(s, ref i, "null")) return null;
            int st = i;
            while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
            string n = s.Substring(st, i - st);
            if (n.Length == 0) throw new FormatException();
            // Only a number with no '.', 'e' or 'E' that fits a long becomes a long here. "1e3"
            // gives the double 1000 and an integer too large for long gives a double. MiniJSON
            // checks only for '.', so there both come back as a long, with 0 when parsing fails.
            if (n.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(n, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long v)) return v;
            return double.Parse(n, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        static bool Word(string s, ref int i, string w)
        {
            if (string.CompareOrdinal(s, i, w, 0, w.Length) != 0) return false;
            i += w.Length;
            return true;
        }

        static string Str(string s, ref int i)
        {
            var b = new StringBuilder();
            i++;
            while (true)
            {
                char c = s[i++];
                if (c == '"') return b.ToString();
                if (c != '\\') { b.Append(c); continue; }
                c = s[i++];
                switch (c)
                {
                    case 'b': b.Append('\b'); break;
                    case 'f': b.Append('\f'); break;
                    case 'n': b.Append('\n'); break;
                    case 'r': b.Append('\r'); break;
                    case 't': b.Append('\t'); break;
                    case 'u': b.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture)); i += 4; break;
                    default: b.Append(c); break;
                }
            }
        }

        public static string Serialize(object obj)
        {
            var b = new StringBuilder();
            Write(b, obj);
            return b.ToString();
        }

        static void Write(StringBuilder b, object o)
        {
            switch (o)
            {
                case null: b.Append("null"); break;
                case string s: Quote(b, s); break;
                case bool v: b.Append(v ? "true" : "false"); break;
                case IDictionary d:
                    b.Append('{');
                    bool first = true;
                    foreach (DictionaryEntry e in d)
                    {
                        if (!first) b.Append(',');
                        first = false;
                        Quote(b, e.Key.ToString());
                        b.Append(':');
                        Write(b, e.Value);
                    }
                    b.Append('}');
                    break;
                case IList l:
                    b.Append('[');
                    for (int k = 0; k < l.Count; k++) { if (k > 0) b.Append(','); Write(b, l[k]); }
                    b.Append(']');
                    break;
                case char c: Quote(b, c.ToString()); break;
                case float f: b.Append(f.ToString("R", CultureInfo.InvariantCulture)); break;
                case double f: b.Append(f.ToString("R", CultureInfo.InvariantCulture)); break;
                case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _: case long _: case ulong _: case decimal _:
                    b.Append(((IFormattable)o).ToString(null, CultureInfo.InvariantCulture)); break;
                default: Quote(b, o.ToString()); break;
            }
        }

        static void Quote(StringBuilder b, string s)
        {
            b.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': b.Append("\\\""); break;
                    case '\\': b.Append("\\\\"); break;
                    case '\b': b.Append("\\b"); break;
                    case '\f': b.Append("\\f"); break;
                    case '\n': b.Append("\\n"); break;
                    case '\r': b.Append("\\r"); break;
                    case '\t': b.Append("\\t"); break;
                    default:
                        if (c < ' ') b.Append("\\u").Append(((int)c).ToString("x4"));
                        else b.Append(c);
                        break;
                }
            }
            b.Append('"');
        }
    }
}
