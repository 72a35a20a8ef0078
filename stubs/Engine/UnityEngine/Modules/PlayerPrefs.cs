// Stands in for UnityEngine.PlayerPrefs: kept in <Application.persistentDataPath>/PlayerPrefs.json, written on each change.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly object gate = new object();
        static Dictionary<string, object> prefs; // int or string values
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        // The app (re)starts on its data folder: the next read loads the file again.
        internal static void Reload() { lock (gate) prefs = null; }

        static Dictionary<string, object> Prefs()
        {
            string path = FilePath;
            if (prefs != null && loadedFrom == path) return prefs;
            prefs = new Dictionary<string, object>();
            loadedFrom = path;
            if (File.Exists(path))
                using (var doc = JsonDocument.Parse(File.ReadAllText(path)))
                    foreach (var p in doc.RootElement.EnumerateObject())
                        prefs[p.Name] = p.Value.ValueKind == JsonValueKind.Number ? (object)p.Value.GetInt32() : p.Value.GetString();
            return prefs;
        }

        static void Write()
        {
            var json = JsonSerializer.Serialize(Prefs(), new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
            File.WriteAllText(FilePath, json);
        }

        static void Set(string key, object value) { lock (gate) { Prefs()[key] = value; Write(); } }
        static object Get(string key) { lock (gate) return Prefs().TryGetValue(key, out var v) ? v : null; }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key) is int i ? i : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Get(key) is string s ? s : defaultValue;
        public static bool HasKey(string key) { lock (gate) return Prefs().ContainsKey(key); }
        public static void DeleteKey(string key) { lock (gate) { if (Prefs().Remove(key)) Write(); } }
        /// <summary>
        /// Every Set and DeleteKey already writes the file, so Save only writes the same contents
        /// again. In Unity, changes reach disk on Save or when the app quits.
        /// </summary>
        public static void Save() { lock (gate) Write(); }
    }
}
