// Stands in for Unity's engine core: GameObject (components, active state, tags, the blank rule, Find).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeSelfFlag = true;
        [NonSerialized] internal bool fromAsset;   // made by a scene builder / prefab / Resources.Load: the blank rule applies
        [NonSerialized] internal bool template;    // an asset: not in a scene, never awakened
        [NonSerialized] internal HashSet<string> absent; // children a prefab doesn't hold: no blank for them
        [NonSerialized] internal string sceneName; // meaningful on roots
        [NonSerialized] string tagValue = "Untagged";
        [NonSerialized] readonly RectTransform rectTransform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false, EngineRuntime.building) { }
        internal GameObject(string name, bool template, bool fromAsset)
        {
            this.name = name;
            this.template = template;
            this.fromAsset = fromAsset;
            rectTransform = new RectTransform();
            rectTransform.go = this;
            components.Add(rectTransform);
            if (!template) EngineRuntime.Register(this);
        }

        /// <summary>
        /// Every object carries a RectTransform here, not only UI ones, so
        /// GetComponent&lt;RectTransform&gt;() on a plain object finds one where Unity gives null.
        /// </summary>
        public Transform transform { get { return rectTransform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted as a tag, whereas Unity throws when the tag is not defined in the
        /// project.
        /// </summary>
        public string tag { get { return tagValue; } set { tagValue = value; } }
        public bool CompareTag(string t) { return tagValue == t; }
        public bool activeSelf { get { return activeSelfFlag; } }
        public bool activeInHierarchy
        {
            get
            {
                if (template || destroyed) return false;
                for (var t = rectTransform; t != null; t = (RectTransform)t.parentT)
                    if (!t.go.activeSelfFlag) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            EngineRuntime.ActiveChanged(this, was);
        }

        // ---- components
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (fromAsset && c is MonoBehaviour mb && mb.GetType().Assembly != typeof(Object).Assembly) EngineRuntime.FillData(mb);
            if (!template) EngineRuntime.Added(c);
            return c;
        }

        Component Lookup(Type type)
        {
            foreach (var c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        // Blank rule: an engine component missing on an object from an asset is added blank.
        internal Component LookupOrBlank(Type type)
        {
            var c = Lookup(type);
            if (c == null && fromAsset && !destroyed && !type.IsAbstract && type.IsSubclassOf(typeof(Component))
                && type.Assembly == typeof(GameObject).Assembly)
                c = AddComponent(type);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)LookupOrBlank(typeof(T)); }
        public Component GetComponent(Type type) { return LookupOrBlank(type); }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components) if (c is T t && !c.destroyed) list.Add(t);
            return list.ToArray();
        }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var c in Collect(typeof(T), includeInactive)) return (T)(object)c;
            // When the search finds nothing, an object from an asset falls back to a blank
            // component on itself, even when it is inactive, where Unity returns null.
            return (T)(object)(fromAsset ? LookupOrBlank(typeof(T)) : null);
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            foreach (var c in Collect(typeof(T), includeInactive)) list.Add((T)(object)c);
            return list.ToArray();
        }
        IEnumerable<Component> Collect(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy && !template) yield break;
            foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
            foreach (var child in transform.children.ToArray())
                if (includeInactive || child.go.activeSelfFlag)
                    foreach (var c in child.go.Collect(type, includeInactive)) yield return c;
        }

        // ---- global lookups (active objects only, real lookups)
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            var parts = name.Trim('/').Split('/');
            foreach (var go in EngineRuntime.LiveGameObjects())
            {
                if (name.StartsWith("/") && go.transform.parent != null) continue;
                if (go.name != parts[0]) continue;
                var hit = Descend(go, parts, 1);
                if (hit != null) return hit;
            }
            return null;
        }
        static GameObject Descend(GameObject go, string[] parts, int i)
        {
            if (!go.activeInHierarchy) return null;
            if (i == parts.Length) return go;
            foreach (var c in go.transform.children)
                if (c.go.name == parts[i] && !c.go.destroyed)
                {
                    var hit = Descend(c.go, parts, i + 1);
                    if (hit != null) return hit;
                }
            return null;
        }
        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that no active object carries gives null here, whereas Unity throws for a tag
            // not defined in the project.
            foreach (var go in EngineRuntime.LiveGameObjects()) if (go.tagValue == tag && go.activeInHierarchy) return go;
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (var go in EngineRuntime.LiveGameObjects()) if (go.tagValue == tag && go.activeInHierarchy) list.Add(go);
            return list.ToArray();
        }
    }
}
