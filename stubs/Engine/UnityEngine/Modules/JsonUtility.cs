// Stands in for UnityEngine.JsonUtility: Unity's serializer rules, parsed with System.Text.Json's JsonDocument.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;
namespace UnityEngine
{
    /// <summary>
    /// Writes public and SerializeField fields to JSON text and reads them back. Both directions
    /// share one cached field list per type, built from the base class down and stopping at engine
    /// base classes. Reading parses with JsonDocument, allowing comments and trailing commas, then
    /// fills fields recursively. Nested classes and lists missing from the JSON get empty instances
    /// instead of null, and nesting stops at depth 10. UnityEngine.Object references are written as
    /// an instanceID.
    /// </summary>
    public static class JsonUtility
    {
        const int MaxDepth = 10; // Unity stops nesting serializable classes at depth 10 (guards cycles)
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var t = obj.GetType();
            if (IsLeaf(t) || ListElement(t) != null) return "{}";
            var sb = new StringBuilder();
            WriteObject(sb, obj, t, prettyPrint, 0, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object obj = New(type);
            Overwrite(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            Overwrite(json, objectToOverwrite);
        }

        static void Overwrite(string json, object obj)
        {
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                ReadInto(doc.RootElement, obj, 0);
            }
        }

        // ---- which fields and types Unity serializes ----
        static FieldInfo[] Fields(Type t)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(t, out var f)) return f;
                var chain = new List<Type>();
                for (var b = t; b != null && b != typeof(object) && b != typeof(ValueType); b = b.BaseType)
                {
                    if (typeof(Object).IsAssignableFrom(b) && b.Assembly == typeof(JsonUtility).Assembly) break; // engine base classes
                    chain.Insert(0, b);
                }
                var list = new List<FieldInfo>();
                foreach (var b in chain)
                    foreach (var fi in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if ((fi.IsPublic || fi.IsDefined(typeof(SerializeField), false)) && !fi.IsInitOnly && !fi.IsNotSerialized
                            && Supported(fi.FieldType)) list.Add(fi);
                return fieldCache[t] = list.ToArray();
            }
        }

        // Like Unity, a type without a parameterless constructor is made without running one.
        static object New(Type t) => t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
        static bool IsLeaf(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string);
        static bool IsObjRef(Type t) => typeof(Object).IsAssignableFrom(t);
        static bool IsNested(Type t) => !IsLeaf(t) && !IsObjRef(t) && !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters
            && (t.Attributes & TypeAttributes.Serializable) != 0 && !typeof(IEnumerable).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
            && t.Assembly != typeof(object).Assembly; // decimal, DateTime, Nullable<>... are not Unity-serializable
        static Type ListElement(Type t) =>
            t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType()
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        static bool SupportedElement(Type t) => IsLeaf(t) || IsObjRef(t) || IsNested(t);
        static bool Supported(Type t)
        {
            var e = ListElement(t);
            return e != null ? SupportedElement(e) : SupportedElement(t);
        }

        // ---- writing ----
        static void Indent(StringBuilder sb, bool pretty, int level) { if (pretty) sb.Append('\n').Append(' ', level * 4); }

        // depth counts nested classes as reading does (a list's items are at the list field's depth); level is the indent.
        static void WriteObject(StringBuilder sb, object obj, Type t, bool pretty, int depth, int level)
        {
            if (obj == null) obj = depth < MaxDepth ? New(t) : null;
            sb.Append('{');
            bool first = true;
            if (obj != null)
                foreach (var f in Fields(t))
                {
                    if (IsNested(f.FieldType) && depth + 1 >= MaxDepth) continue;
                    if (!first) sb.Append(',');
                    first = false;
                    Indent(sb, pretty, level + 1);
                    WriteString(sb, f.Name);
                    sb.Append(pretty ? ": " : ":");
                    WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, depth + 1, level + 1);
                }
            if (!first) Indent(sb, pretty, level);
            sb.Append('}');
        }

        static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int depth, int level)
        {
            var e = ListElement(t);
            if (e != null)
            {
                sb.Append('[');
                int n = 0;
                if (v != null)
                    foreach (var item in (IEnumerable)v)
                    {
                        if (n++ > 0) sb.Append(',');
                        Indent(sb, pretty, level + 1);
                        WriteValue(sb, item, e, pretty, depth, level + 1);
                    }
                if (n > 0) Indent(sb, pretty, level);
                sb.Append(']');
            }
            else if (t == typeof(string)) WriteString(sb, (string)v ?? "");
            else if (t == typeof(bool)) sb.Append((bool)v ? "true" : "false");
            else if (t == typeof(float) || t == typeof(double))
            {
                double d = t == typeof(float) ? (float)v : (double)v;
                string s = t == typeof(float) ? ((float)v).ToString("R", CultureInfo.InvariantCulture) : d.ToString("R", CultureInfo.InvariantCulture);
                if (double.IsNaN(d) || double.IsInfinity(d)) s = "0";
                sb.Append(s.IndexOfAny(new[] { '.', 'E', 'e' }) < 0 ? s + ".0" : s);
            }
            else if (t == typeof(char)) sb.Append(((int)(char)v).ToString(CultureInfo.InvariantCulture));
            else if (t.IsEnum) sb.Append(Convert.ToInt64(v, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            else if (t.IsPrimitive) sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture));
            else if (IsObjRef(t)) sb.Append("{\"instanceID\":").Append(v is Object o && o ? o.GetInstanceID() : 0).Append('}');
            else WriteObject(sb, v, t, pretty, depth, level);
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("X4"));
                        else sb.Append(c);
                        break;
                }
            sb.Append('"');
        }

        // ---- reading ----
        static void ReadInto(JsonElement el, object obj, int depth)
        {
            var fields = Fields(obj.GetType());
            foreach (var f in fields)
            {
                bool nested = IsNested(f.FieldType);
                if (nested && depth + 1 >= MaxDepth) continue;
                if (el.ValueKind == JsonValueKind.Object && el.TryGetProperty(f.Name, out var v)
                    && TryRead(v, f.FieldType, f.GetValue(obj), depth + 1, out var r)) f.SetValue(obj, r);
                else if (nested && !f.FieldType.IsValueType && f.GetValue(obj) == null)
                    f.SetValue(obj, Empty(f.FieldType, depth + 1)); // Unity's serializer has no null for nested classes
                else if (ListElement(f.FieldType) != null && f.GetValue(obj) == null)
                    f.SetValue(obj, f.FieldType.IsArray ? Array.CreateInstance(ListElement(f.FieldType), 0) : Activator.CreateInstance(f.FieldType)); // nor for lists
            }
        }

        static object Empty(Type t, int depth)
        {
            var o = New(t);
            ReadInto(default, o, depth);
            return o;
        }

        static bool TryRead(JsonElement v, Type t, object existing, int depth, out object result)
        {
            result = null;
            var e = ListElement(t);
            if (e != null)
            {
                if (v.ValueKind != JsonValueKind.Array) { if (v.ValueKind != JsonValueKind.Null) return false; v = default; }
                var items = new List<object>();
                if (v.ValueKind == JsonValueKind.Array)
                    foreach (var item in v.EnumerateArray())
                        items.Add(TryRead(item, e, null, depth, out var r) ? r : Default(e, depth));
                if (t.IsArray)
                {
                    var arr = Array.CreateInstance(e, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    result = arr;
                }
                else
                {
                    var list = (IList)Activator.CreateInstance(t);
                    foreach (var i in items) list.Add(i);
                    result = list;
                }
                return true;
            }
            if (IsObjRef(t)) return false; // Object references are not restored from JSON
            if (IsNested(t))
            {
                if (v.ValueKind != JsonValueKind.Object) return false;
                var o = existing ?? New(t);
                ReadInto(v, o, depth);
                result = o;
                return true;
            }
            if (t == typeof(string))
            {
                switch (v.ValueKind)
                {
                    case JsonValueKind.String: result = v.GetString(); return true;
                    case JsonValueKind.Number: case JsonValueKind.True: case JsonValueKind.False: result = v.GetRawText(); return true;
                    case JsonValueKind.Null: result = null; return true;
                    default: return false;
                }
            }
            if (t == typeof(bool))
            {
                if (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False) { result = v.GetBoolean(); return true; }
                if (v.ValueKind == JsonValueKind.Number) { result = v.GetDouble() != 0; return true; }
                return false;
            }
            double d;
            if (v.ValueKind == JsonValueKind.Number) d = v.GetDouble();
            else if (v.ValueKind != JsonValueKind.String || !double.TryParse(v.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return false;
            var nt = t.IsEnum ? Enum.GetUnderlyingType(t) : t;
            try
            {
                if (nt == typeof(float)) result = (float)d;
                else if (nt == typeof(double)) result = d;
                else if (nt == typeof(long) && v.ValueKind == JsonValueKind.Number && v.TryGetInt64(out long l)) result = l;
                else if (nt == typeof(ulong) && v.ValueKind == JsonValueKind.Number && v.TryGetUInt64(out ulong ul)) result = ul;
                else result = Convert.ChangeType(Math.Truncate(d), nt == typeof(char) ? typeof(ushort) : nt, CultureInfo.InvariantCulture);
            }
            catch (OverflowException) { return false; }
            if (nt == typeof(char)) result = (char)(ushort)result;
            if (t.IsEnum) result = Enum.ToObject(t, result);
            return true;
        }

        static object Default(Type t, int depth) =>
            IsNested(t) && !t.IsValueType ? Empty(t, depth) : t.IsValueType ? Activator.CreateInstance(t) : t == typeof(string) ? "" : null;
    }
}
