// Stands in for Unity's engine core: Transform (hierarchy, Find with the blank rule, plain stored positions).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps a parent and child hierarchy with plain offset positions: world position is the
    /// parent's world position plus local, and rotation and scale are stored but never applied,
    /// unlike Unity's, where position and TransformPoint account for both. Find, on an object from
    /// an asset, creates a missing step as a new child instead of returning null as Unity does.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentT;
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        Vector3 localPos;
        Vector3 scale = new Vector3(1, 1, 1);
        Quaternion rot = Quaternion.identity;

        internal Transform() { }

        public Transform parent { get { return parentT; } set { SetParent(value, true); } }
        public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return;
            for (var t = p; t != null; t = t.parentT) if (t == this) return;
            var world = position;
            bool was = go.activeInHierarchy;
            string scene = root.go.sceneName;
            if (parentT != null) parentT.children.Remove(this);
            parentT = p;
            if (p != null) { p.children.Add(this); go.template = p.go.template; }
            else go.sceneName = scene;
            if (worldPositionStays) position = world;
            EngineRuntime.ActiveChanged(go, was);
        }
        public void SetSiblingIndex(int index)
        {
            if (parentT == null) return;
            var list = parentT.children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }

        // Path lookup over children (inactive ones too). On an object from an asset a missing step is made blank.
        public Transform Find(string path)
        {
            var t = this;
            if (path == "") return t;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (c.go.name == part) { next = c; break; }
                if (next == null)
                {
                    if (!t.go.fromAsset || t.go.destroyed || t.go.absent != null && t.go.absent.Contains(part)) return null;
                    next = new GameObject(part, t.go.template, true).transform;
                    next.SetParent(t, false);
                }
                t = next;
            }
            return t;
        }

        // Positions: world = parent's world + local (no rotation or scale), as plain stored values.
        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Vector3 position
        {
            get { return parentT == null ? localPos : parentT.position + localPos; }
            set { localPos = parentT == null ? value : value - parentT.position; }
        }
        public Vector3 localScale { get { return scale; } set { scale = value; } }
        public Quaternion rotation { get { return rot; } set { rot = value; } }
        public Vector3 TransformPoint(Vector3 p) { return position + p; }
        public Vector3 InverseTransformPoint(Vector3 p) { return p - position; }
    }
}
