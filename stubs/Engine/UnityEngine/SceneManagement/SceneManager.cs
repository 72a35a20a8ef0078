// Stands in for Unity's engine core: SceneManager / Scene (scenes are built by EngineRuntime.SceneBuilder).
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly string sceneName;
        internal Scene(string name) { sceneName = name; }
        public string name { get { return sceneName; } }
        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            foreach (var go in EngineRuntime.LiveGameObjects())
                if (go.transform.parent == null && go.sceneName == sceneName) list.Add(go);
            return list.ToArray();
        }
    }

    public static class SceneManager
    {
        internal const string DontDestroyOnLoadScene = "DontDestroyOnLoad";
        internal static string active = "";

        public static Scene GetActiveScene() { return new Scene(active); }
        /// <summary>
        /// Any name gives a Scene with that name, even one never loaded, where Unity returns an
        /// invalid Scene.
        /// </summary>
        public static Scene GetSceneByName(string name) { return new Scene(name); }

        // Loads run at the end of the frame (EngineRuntime.Step).
        public static void LoadScene(string sceneName) { EngineRuntime.RequestScene(sceneName, new AsyncOperation()); }
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            EngineRuntime.RequestScene(sceneName, op);
            return op;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go != null && go.transform.parent == null) go.sceneName = scene.name;
        }
        internal static void KeepOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null && go.transform.parent == null) go.sceneName = DontDestroyOnLoadScene;
        }
    }
}
