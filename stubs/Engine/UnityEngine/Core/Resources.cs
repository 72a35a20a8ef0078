// Stands in for Unity's engine core: Resources (files under Resources.Root, prefabs from a plain listing).
//
// Prefab listing: <Root>/prefabs*.json (one per part of the app), each one JSON object (no file = no listed prefabs;
// a prefab listed in several files gets the children and components of all):
//   { "<prefab path>": { "<child path, \"\" = the root>": { "components": ["TypeName", ...], "tag": "Tag", "inactive": true } } }
// e.g. { "Prefabs/List/Result": { "": { "components": ["ResultButton"] }, "Panel/Retry": { "components": ["RetryButton"], "inactive": true } } }
// Type names are a Component type's full name or simple name (project types first). Child paths are made in file order;
// missing steps are blank; a child path given null is one the prefab doesn't hold (Find gives null, not a blank).
// "tag", "inactive" and "size" ([width, height]: the RectTransform's sizeDelta) are optional. An Inspector call on an
// event of the node's component is "<Type>.<event>": "Component.Method" (a component on the node), or { "call":
// "Component.Method", "arg": "fixed argument", "target": "<path of the component's object, \"\" = the root>" }, or a
// list of these; with no "arg", a method that takes one gets the event's argument.
// e.g. "Next": { "Button.onClick": { "call": "Pager.Move", "arg": "1", "target": "" } }
// An unlisted path gives a blank template named after its last part; both are inactive templates (never awakened)
// that get the blank rule, as do their Instantiate copies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static string root = Path.Combine(AppContext.BaseDirectory, "Resources");
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static List<JsonElement> listing;

        public static string Root { get { return root; } set { root = value; ClearCache(); } }

        internal static void ClearCache() { cache.Clear(); listing = null; }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type type)
        {
            if (type == typeof(TextAsset)) return Text(path);
            if (typeof(GameObject) == type || typeof(Component).IsAssignableFrom(type))
            {
                var go = Prefab(path);
                return type == typeof(GameObject) ? go : (Object)go.GetComponent(type);
            }
            if (type == typeof(Object)) return Listed(path).Count > 0 ? Prefab(path) : (Object)Text(path) ?? Prefab(path);
            string key = type.FullName + ":" + path;
            if (!cache.TryGetValue(key, out var o))
            {
                var name = Path.GetFileName(path);
                if (typeof(ScriptableObject).IsAssignableFrom(type))
                {
                    o = ScriptableObject.CreateInstance(type);
                    var file = Path.Combine(root, path + ".json");
                    if (File.Exists(file)) JsonUtility.FromJsonOverwrite(File.ReadAllText(file), o);
                    o.name = name;
                }
                else if (type == typeof(Sprite) || typeof(Texture).IsAssignableFrom(type))
                {
                    var file = new[] { ".png", ".jpg", ".jpeg" }.Select(e => Path.Combine(root, path + e)).FirstOrDefault(File.Exists);
                    Texture2D tex = null;
                    if (file != null) { tex = new Texture2D(2, 2) { name = name }; tex.LoadImage(File.ReadAllBytes(file)); }
                    o = type == typeof(Sprite)
                        ? (tex != null ? Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : BlankAsset(type, name))
                        : tex ?? BlankAsset(type, name);
                }
                else o = BlankAsset(type, name);
                cache[key] = o;
            }
            return o;
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { done = true }; }

        // A placeholder of an asset type (Sprite, Texture2D, Material, AudioClip...), never null.
        internal static Object BlankAsset(Type type, string name)
        {
            Object o;
            if (type == typeof(Sprite)) o = Sprite.Blank(name);
            else if (typeof(Texture).IsAssignableFrom(type) && type.IsAssignableFrom(typeof(Texture2D))) o = Texture2D.Blank(name);
            else if (type == typeof(Material)) o = Material.Blank(name);
            else if (type == typeof(AudioClip)) o = AudioClip.Blank(name);
            else o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }

        static TextAsset Text(string path)
        {
            foreach (var ext in new[] { ".json", ".txt", ".bytes" })
            {
                var file = Path.Combine(root, path + ext);
                if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            }
            return null;
        }

        // Every listing's entry for a prefab path: several files may each add children and components to one prefab.
        static List<JsonElement> Listed(string path)
        {
            if (listing == null)
                listing = (Directory.Exists(root) ? Directory.GetFiles(root, "prefabs*.json") : new string[0]).OrderBy(f => f)
                    .Select(f => JsonDocument.Parse(File.ReadAllText(f), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }).RootElement)
                    .ToList();
            return listing.Where(l => l.TryGetProperty(path, out _)).Select(l => l.GetProperty(path)).ToList();
        }

        static GameObject Prefab(string path)
        {
            string key = "prefab:" + path;
            if (cache.TryGetValue(key, out var cached)) return (GameObject)cached;
            var go = new GameObject(Path.GetFileName(path), true, true);
            GameObject At(string p) { return p == "" ? go : go.transform.Find(p).gameObject; }
            foreach (var spec in Listed(path))
                foreach (var child in spec.EnumerateObject())
                {
                    if (child.Value.ValueKind == JsonValueKind.Null)
                    {
                        int slash = child.Name.LastIndexOf('/');
                        var parent = At(slash < 0 ? "" : child.Name.Substring(0, slash));
                        (parent.absent ??= new HashSet<string>()).Add(child.Name.Substring(slash + 1));
                        continue;
                    }
                    var node = At(child.Name);
                    if (child.Value.TryGetProperty("components", out var comps))
                        foreach (var c in comps.EnumerateArray())
                        {
                            var t = FindType(c.GetString());
                            if (t != null) node.AddComponent(t);
                            else Console.Error.WriteLine("prefabs.json: no component type " + c.GetString() + " (" + path + ")");
                        }
                    if (child.Value.TryGetProperty("tag", out var tag)) node.tag = tag.GetString();
                    if (child.Value.TryGetProperty("size", out var size)) ((RectTransform)node.transform).sizeDelta = new Vector2(size[0].GetSingle(), size[1].GetSingle());
                    if (child.Value.TryGetProperty("inactive", out var off) && off.GetBoolean()) node.SetActive(false);
                }
            // The Inspector calls, once every listed component is there.
            foreach (var spec in Listed(path))
                foreach (var child in spec.EnumerateObject().Where(c => c.Value.ValueKind == JsonValueKind.Object))
                    foreach (var ev in child.Value.EnumerateObject().Where(p => p.Name.Contains('.')))
                        foreach (var call in ev.Value.ValueKind == JsonValueKind.Array ? ev.Value.EnumerateArray().ToArray() : new[] { ev.Value })
                        {
                            int dot = ev.Name.LastIndexOf('.');
                            var owner = At(child.Name).GetComponent(FindType(ev.Name.Substring(0, dot)));
                            var unityEvent = (Events.UnityEventBase)owner.GetType().GetProperty(ev.Name.Substring(dot + 1)).GetValue(owner);
                            bool full = call.ValueKind == JsonValueKind.Object;
                            string target = full ? call.GetProperty("call").GetString() : call.GetString();
                            var on = At(full && call.TryGetProperty("target", out var t) ? t.GetString() : child.Name);
                            int at = target.LastIndexOf('.');
                            var comp = on.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == target.Substring(0, at) || c.GetType().FullName == target.Substring(0, at));
                            if (comp == null) { Console.Error.WriteLine("prefabs.json: no " + target + " on " + on.name + " (" + path + ")"); continue; }
                            string name = target.Substring(at + 1);
                            object arg = null;
                            if (full && call.TryGetProperty("arg", out var a))
                            {
                                var method = comp.GetType().GetMethods().First(m => m.Name == name && m.GetParameters().Length == 1);
                                arg = Convert.ChangeType(a.ToString(), method.GetParameters()[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            bool dynamic = arg == null && !comp.GetType().GetMethods().Any(m => m.Name == name && m.GetParameters().Length == 0);
                            unityEvent.AddPersistentCall(comp, name, arg, dynamic);
                        }
            cache[key] = go;
            return go;
        }

        static Type FindType(string name)
        {
            var asms = AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a == typeof(Object).Assembly).ToArray();
            foreach (var a in asms) { var t = a.GetType(name); if (t != null) return t; }
            foreach (var a in asms)
            {
                Type[] types;
                try { types = a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                var t = types.FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
                if (t != null) return t;
            }
            return null;
        }
    }
}
