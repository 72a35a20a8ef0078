using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
// Engine stand-in core: lifecycle order, coroutine waits, await on the frame loop, Instantiate, Destroy, the blank rule.
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Jaltalia.Tests
{
    // Records its messages into a shared log.
    public class EngLogger : MonoBehaviour
    {
        public static List<string> Log = new List<string>();
        void Awake() { Log.Add(name + ".Awake"); }
        void OnEnable() { Log.Add(name + ".OnEnable"); }
        void Start() { Log.Add(name + ".Start"); }
        void Update() { Log.Add(name + ".Update"); }
        void OnDisable() { Log.Add(name + ".OnDisable"); }
        void OnDestroy() { Log.Add(name + ".OnDestroy"); }
    }

    public class EngHolder : MonoBehaviour
    {
        public GameObject inner;
        public List<Transform> items = new List<Transform>();
        public EngLogger outside;
        [SerializeField] int count;
        public Text label;          // engine type: blank-filled on objects from assets
        int hidden;
        public void Set(int c, int h) { count = c; hidden = h; }
        public int Count { get { return count; } }
        public int Hidden { get { return hidden; } }
    }

    public class EngWaiter : MonoBehaviour
    {
        public List<string> Steps = new List<string>();
        public IEnumerator Run()
        {
            Steps.Add("begin " + Time.frameCount);
            yield return null;
            Steps.Add("null " + Time.frameCount);
            yield return new WaitForSeconds(0.5f);
            Steps.Add("seconds " + Math.Round(Time.time, 2));
            yield return Inner();
            Steps.Add("after inner " + Time.frameCount);
            yield return StartCoroutine("Named");
            Steps.Add("after named " + Time.frameCount);
            var op = SceneManager.LoadSceneAsync("Next");
            yield return op;
            Steps.Add("loaded " + op.isDone);
        }
        IEnumerator Inner() { Steps.Add("inner " + Time.frameCount); yield return null; Steps.Add("inner end " + Time.frameCount); }
        IEnumerator Named() { yield return new WaitForEndOfFrame(); Steps.Add("named " + Time.frameCount); }
        public IEnumerator Forever() { while (true) { Steps.Add("tick"); yield return null; } }
    }

    public class EngineTests : IDisposable
    {
        // Tests set the scene builder and the Resources root: both are put back after each test.
        readonly Action<string> builder = EngineRuntime.SceneBuilder;
        readonly string root = Resources.Root;
        public void Dispose() { EngineRuntime.SceneBuilder = builder; Resources.Root = root; }
        [Fact]
        public void SceneBuildDefersAwakeThenStartRunsBeforeUpdate()
        {
            EngineRuntime.Reset();
            EngLogger.Log.Clear();
            EngineRuntime.SceneBuilder = name =>
            {
                new GameObject("A").AddComponent<EngLogger>();
                var b = new GameObject("B");
                b.AddComponent<EngLogger>();
                EngLogger.Log.Add("built");
                new GameObject("C").AddComponent<EngLogger>().gameObject.SetActive(false);
            };
            SceneManager.LoadScene("S");
            Assert.Empty(EngLogger.Log);              // a load runs at the end of the frame
            EngineRuntime.Step();
            Assert.Equal(new[] { "built", "A.Awake", "B.Awake", "A.OnEnable", "B.OnEnable" }, EngLogger.Log);
            Assert.Equal("S", SceneManager.GetActiveScene().name);
            EngLogger.Log.Clear();
            EngineRuntime.Step();
            Assert.Equal(new[] { "A.Start", "B.Start", "A.Update", "B.Update" }, EngLogger.Log);

            // At run time AddComponent wakes at once; Start waits for the next frame.
            EngLogger.Log.Clear();
            new GameObject("D").AddComponent<EngLogger>();
            Assert.Equal(new[] { "D.Awake", "D.OnEnable" }, EngLogger.Log);
            EngLogger.Log.Clear();
            GameObject.Find("A").SetActive(false);
            EngineRuntime.Step();
            Assert.Equal(new[] { "A.OnDisable", "D.Start", "B.Update", "D.Update" }, EngLogger.Log);

            // Loading the next scene destroys this one's objects (not DontDestroyOnLoad ones).
            Object.DontDestroyOnLoad(GameObject.Find("B"));
            EngLogger.Log.Clear();
            SceneManager.LoadScene("T");
            EngineRuntime.Step();
            Assert.Contains("D.OnDestroy", EngLogger.Log);
            Assert.DoesNotContain("B.OnDestroy", EngLogger.Log);
            Assert.NotNull(GameObject.Find("B"));
            Assert.Null(GameObject.Find("D"));
        }

        [Fact]
        public void CoroutinesWaitForTimeNestingAndAsyncOperations()
        {
            EngineRuntime.Reset();
            bool built = false;
            EngineRuntime.SceneBuilder = name => built = name == "Next";
            var go = new GameObject("W");
            Object.DontDestroyOnLoad(go);
            var w = go.AddComponent<EngWaiter>();
            w.StartCoroutine(w.Run());
            Assert.Equal(new[] { "begin 0" }, w.Steps);
            EngineRuntime.Step();
            Assert.Equal("null 1", w.Steps[1]);
            EngineRuntime.RunFor(0.4f);
            Assert.Equal(2, w.Steps.Count);           // 0.5 s have not passed yet
            EngineRuntime.RunFor(0.2f);
            Assert.Equal("seconds 0.53", w.Steps[2]);
            Assert.StartsWith("inner ", w.Steps[3]);
            EngineRuntime.RunFor(1);
            int f = Time.frameCount;
            Assert.Equal(new[] { "begin 0", "null 1", "seconds 0.53", "inner 16", "inner end 17", "after inner 17",
                "named 17", "after named 18", "loaded True" }, w.Steps);
            Assert.True(built);

            // Deactivating the object stops its coroutines; disabling the component does not.
            w.Steps.Clear();
            w.StartCoroutine(w.Forever());
            w.enabled = false;
            EngineRuntime.Step();
            go.SetActive(false);
            EngineRuntime.Step();
            go.SetActive(true);
            EngineRuntime.Step();
            Assert.Equal(new[] { "tick", "tick" }, w.Steps);
        }

        [Fact]
        public async Task AwaitContinuationsComeBackToTheFrameLoop()
        {
            EngineRuntime.Reset();
            int frameThread = Thread.CurrentThread.ManagedThreadId, seen = -1;
            var tcs = new TaskCompletionSource<bool>();
            EngineRuntime.Post(async () =>
            {
                var work = Task.Run(() => Thread.Sleep(200));
                EngineRuntime.Track(work);
                await work;
                seen = Thread.CurrentThread.ManagedThreadId;
            });
            EngineRuntime.Settle(5);
            Assert.Equal(frameThread, seen);
            Assert.True(Time.realtimeSinceStartup > 0.2f);
            await Task.CompletedTask;
        }

        [Fact]
        public void InstantiateCopiesTheHierarchyAndRepointsInnerReferences()
        {
            EngineRuntime.Reset();
            var dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "prefabs.json"),
                "{ \"P/Row\": { \"\": { \"components\": [\"EngHolder\"], \"tag\": \"Row\" }, \"Body/Icon\": { \"components\": [\"Jaltalia.Tests.EngLogger\"], \"inactive\": true } } }");
            Resources.Root = dir;
            var prefab = Resources.Load<GameObject>("P/Row");
            Assert.Same(prefab, Resources.Load("P/Row"));
            Assert.False(prefab.activeInHierarchy);
            var holder = prefab.GetComponent<EngHolder>();
            var icon = prefab.transform.Find("Body/Icon");
            var outside = new GameObject("Outside").AddComponent<EngLogger>();
            holder.inner = icon.gameObject;
            holder.items.Add(icon);
            holder.items.Add(outside.transform);
            holder.outside = outside;
            holder.Set(7, 9);

            var parent = new GameObject("Parent").transform;
            var copy = Object.Instantiate(holder, parent);
            Assert.NotSame(holder, copy);
            Assert.Equal("Row(Clone)", copy.name);
            Assert.Same(parent, copy.transform.parent);
            Assert.Equal("Row", copy.tag);
            var copyIcon = copy.transform.Find("Body/Icon");
            Assert.NotSame(icon, copyIcon);
            Assert.False(copyIcon.gameObject.activeSelf);
            Assert.NotNull(copyIcon.GetComponent<EngLogger>());
            Assert.Same(copyIcon.gameObject, copy.inner);
            Assert.NotSame(holder.items, copy.items);
            Assert.Same(copyIcon, copy.items[0]);
            Assert.Same(outside.transform, copy.items[1]);
            Assert.Same(outside, copy.outside);
            Assert.Equal(7, copy.Count);
            Assert.Equal(0, copy.Hidden);                 // not serialized: not copied
            Assert.NotNull(copy.label);                   // blank-filled when the copy woke
            Assert.Null(holder.label);                    // the template never wakes
            Assert.Same(copy, Object.FindObjectOfType<EngHolder>());
            Assert.Same(copy.gameObject, GameObject.FindGameObjectWithTag("Row"));
        }

        [Fact]
        public void DestroyHappensAtTheEndOfTheFrame()
        {
            EngineRuntime.Reset();
            EngLogger.Log.Clear();
            var parent = new GameObject("P");
            var child = new GameObject("K");
            child.transform.SetParent(parent.transform, false);
            var log = child.AddComponent<EngLogger>();
            Object.Destroy(parent);
            Assert.True(parent != null);
            Assert.Equal(1, parent.transform.childCount);
            EngineRuntime.Step();
            Assert.True(parent == null);
            Assert.True(child == null);
            Assert.False(log);
            Assert.Equal(new[] { "K.Awake", "K.OnEnable", "K.Start", "K.Update", "K.OnDisable", "K.OnDestroy" }, EngLogger.Log);
            Assert.Null(GameObject.Find("K"));
            Assert.Null(Object.FindObjectOfType<EngLogger>());
        }

        [Fact]
        public void BlankRuleAppliesOnlyToObjectsFromAssets()
        {
            EngineRuntime.Reset();
            Resources.Root = Directory.CreateTempSubdirectory().FullName;
            var made = new GameObject("Made");
            Assert.Null(made.transform.Find("a/b"));
            Assert.Null(made.GetComponent<Text>());
            Assert.Null(made.GetComponent<EngLogger>());

            var fromAsset = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Panel"));
            var b = fromAsset.transform.Find("a/b");
            Assert.NotNull(b);
            Assert.Same(b, fromAsset.transform.Find("a").Find("b"));
            Assert.NotNull(b.GetComponent<Text>());
            Assert.Same(b.GetComponent<Text>(), b.GetComponent(typeof(Text)));
            Assert.Null(b.GetComponent<EngLogger>());     // project types: a real lookup
            Assert.Null(GameObject.Find("Nowhere"));      // GameObject.Find stays a real lookup
            Assert.Same(b.gameObject, GameObject.Find("Panel(Clone)/a/b"));
            foreach (RectTransform c in fromAsset.transform) Assert.Equal("a", c.name);
        }
    }
}
