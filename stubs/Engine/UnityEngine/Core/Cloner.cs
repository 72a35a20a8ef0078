// Stands in for Unity's engine core: Instantiate's deep copy of a hierarchy (fields copied, inner references re-pointed).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class Cloner
    {
        static readonly Assembly engine = typeof(Object).Assembly;
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Tuple<Vector3, Quaternion> at)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) { var o = original.CloneShallow(); o.name = original.name + "(Clone)"; return o; }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            var root = CopyTree(src, map, pairs);
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
            root.name = src.name + "(Clone)";

            var t = root.transform;
            var world = src.transform.position;
            if (parent != null) { t.parentT = parent; parent.children.Add(t); }
            if (at != null) { t.position = at.Item1; t.rotation = at.Item2; }
            else if (parent == null || worldPositionStays) t.position = world;
            if (parent == null || !parent.go.template) EngineRuntime.GoLive(root);
            return (Object)map[original];
        }

        // The copy is built as a template (not registered, not awakened) until GoLive.
        static GameObject CopyTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var dst = new GameObject(src.name, true, src.fromAsset) { tag = src.tag };
            dst.activeSelfFlag = src.activeSelfFlag;
            dst.absent = src.absent;
            map[src] = dst;
            foreach (var c in src.components)
            {
                if (c.destroyed) continue;
                var d = c is Transform ? dst.transform : (Component)Activator.CreateInstance(c.GetType(), true);
                if (!(c is Transform)) { d.go = dst; dst.components.Add(d); }
                map[c] = d;
                pairs.Add(new KeyValuePair<Component, Component>(c, d));
            }
            foreach (var child in src.transform.children)
            {
                if (child.go.destroyed) continue;
                var ct = CopyTree(child.go, map, pairs).transform;
                ct.parentT = dst.transform;
                dst.transform.children.Add(ct);
            }
            return dst;
        }

        // Engine types: every field not [NonSerialized]. Project types: Unity's serialized fields only.
        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsNotSerialized) continue;
                    if (t.Assembly != engine && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !Serializable(f.FieldType))) continue;
                    f.SetValue(dst, Copy(f.GetValue(src), map));
                }
        }

        static bool Serializable(Type t)
        {
            // Nested containers such as List<List<int>> or int[][] pass this check and get copied,
            // whereas Unity's serializer skips jagged arrays and nested lists.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType && t.Assembly == engine) || (t.Assembly != typeof(object).Assembly && t.IsDefined(typeof(SerializableAttribute), false));
        }

        // Objects inside the copied hierarchy map to their copies; lists, arrays and [Serializable] classes are copied by value.
        static object Copy(object v, Dictionary<object, object> map)
        {
            if (v == null || v is Object && !map.ContainsKey(v)) return v;
            if (map.TryGetValue(v, out var m)) return m;
            var t = v.GetType();
            if (t.IsValueType || v is string || v is Delegate) return v;
            if (v is Array a)
            {
                var c = (Array)a.Clone();
                map[v] = c;
                for (int i = 0; i < a.Length; i++) c.SetValue(Copy(a.GetValue(i), map), i);
                return c;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                map[v] = l;
                foreach (var e in (IList)v) l.Add(Copy(e, map));
                return l;
            }
            // A [Serializable] class is copied field by field, including private fields without
            // [SerializeField], and an instance referenced twice maps to one shared copy. A null
            // field stays null. Unity copies only the serialized fields, gives each reference its
            // own copy, and fills a null field with a new instance.
            if (t.Assembly != typeof(object).Assembly && t.IsDefined(typeof(SerializableAttribute), false))
            {
                var c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                map[v] = c;
                for (var b = t; b != null && b != typeof(object); b = b.BaseType)
                    foreach (var f in b.GetFields(Fields)) if (!f.IsNotSerialized) f.SetValue(c, Copy(f.GetValue(v), map));
                return c;
            }
            return v;
        }
    }
}
