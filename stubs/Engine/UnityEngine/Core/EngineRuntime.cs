// Stands in for Unity's engine core: the player loop (lifecycle messages, coroutines, Invoke, destroys, scene loads) for the host and tests.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineRuntime
    {
        // Set by the host: builds the roots of the named scene (with new GameObject / AddComponent / Instantiate).
        public static Action<string> SceneBuilder;

        internal static bool building;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Tuple<MonoBehaviour, string, float>> invokes = new List<Tuple<MonoBehaviour, string, float>>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly List<Tuple<string, AsyncOperation>> sceneRequests = new List<Tuple<string, AsyncOperation>>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static readonly List<Task> tracked = new List<Task>();
        static readonly Dictionary<Tuple<Type, string>, MethodInfo> methods = new Dictionary<Tuple<Type, string>, MethodInfo>();
        static int generation, asyncVoids;
        static FrameContext context = new FrameContext(0);
        internal static Thread mainThread;
        static float fixedTime;
        const float FixedStep = 0.02f;

        // ---------------------------------------------------------------- host API
        // The app quits (OnDisable/OnDestroy for everything, requests in flight let finish, their callbacks dropped) and
        // the next run starts from nothing.
        public static void Reset()
        {
            foreach (var go in objects.ToArray()) if (!go.destroyed && go.transform.parentT == null) DestroyNow(go);
            Task[] running;
            lock (tracked) running = tracked.ToArray();
            try { Task.WaitAll(running, 10000); } catch (AggregateException) { }
            Thread.Sleep(20);
            context = new FrameContext(++generation);
            asyncVoids = 0;
            foreach (var go in objects) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); toDestroy.Clear(); sceneRequests.Clear();
            while (posted.TryDequeue(out _)) { }
            lock (tracked) tracked.Clear();
            Time.time = 0; Time.deltaTime = 0; Time.frameCount = 0; fixedTime = 0;
            SceneManager.active = "";
            building = false;
            Resources.ClearCache();
            Install();
        }

        public static void Post(Action a) { posted.Enqueue(a); }

        public static void Track(Task t) { lock (tracked) tracked.Add(t); }

        // One frame: posted actions, Start, FixedUpdate (0.02 s steps) and 2D physics, Update, coroutines, Invoke timers,
        // LateUpdate, WaitForEndOfFrame coroutines, destroys, OnGUI (Unity: after the destroys and rendering), scene loads,
        // Input.EndFrame.
        public static void Step(float dt = 1f / 30f)
        {
            Install();
            // Time advances by the dt passed in, not by measured real time as Unity's
            // Time.deltaTime does. With the default 1/30 s, Time.time reaches about 1 after 30
            // calls, whatever the wall clock says.
            Time.frameCount++; Time.deltaTime = dt; Time.time += dt;
            for (int n = posted.Count; n > 0 && posted.TryDequeue(out var a); n--) Guard(a);
            for (int pass = 0; pass < 10 && RunStarts(); pass++) { }
            // Every whole 0.02 s step owed runs FixedUpdate with no upper bound, whereas Unity
            // caps the catch-up in one frame by Time.maximumDeltaTime. A Step(1f) here gives about
            // 50 FixedUpdate calls in one frame, and what is left under 0.02 s carries over in
            // fixedTime to the next frame.
            for (fixedTime += dt; fixedTime >= FixedStep; fixedTime -= FixedStep) Message("FixedUpdate");
            // 2D physics is stepped once per frame, after however many FixedUpdate calls ran,
            // including none. Unity's default simulation runs once after each fixed step instead.
            Physics2D.Step();
            Message("Update");
            RunCoroutines();
            RunInvokes();
            Message("LateUpdate");
            // These end-of-frame coroutines resume before the destroys and before OnGUI, while
            // Unity resumes WaitForEndOfFrame after OnGUI and rendering. Each one resumes only
            // here, because Ready never counts a WaitForEndOfFrame as ready in RunCoroutines.
            foreach (var c in coroutines.ToArray())
                if (c.wait is WaitForEndOfFrame && Alive(c)) Advance(c);
            RunDestroys();
            Message("OnGUI");
            RunSceneLoads();
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
            Input.EndFrame();
        }

        public static void RunFor(float seconds)
        {
            float end = Time.time + seconds - 1e-4f;
            while (Time.time < end) { WaitTracked(1f / 30f); Step(); }
        }

        // Steps frames until nothing tracked, posted, requested or running as an async void method of the app is pending
        // (then 10 quiet frames and 20 ms more, so that
        // the continuations of a task that just finished get posted and run).
        public static void Settle(float maxRealSeconds = 30)
        {
            var sw = Stopwatch.StartNew();
            double busy = 0;
            for (int quiet = 0; (quiet < 10 || sw.Elapsed.TotalSeconds - busy < 0.02) && sw.Elapsed.TotalSeconds < maxRealSeconds;)
            {
                WaitTracked(1f / 30f);
                Step();
                if (Pending()) { quiet = 0; busy = sw.Elapsed.TotalSeconds; }
                else { quiet++; Thread.Sleep(1); }
            }
        }

        static bool Pending()
        {
            lock (tracked) if (tracked.RemoveAll(t => t.IsCompleted) > 0 || tracked.Count > 0) return true;
            return !posted.IsEmpty || sceneRequests.Count > 0 || toDestroy.Count > 0 || asyncVoids > 0;
        }

        // While something asynchronous runs, frames keep to real time (a frame waits at most dt for it).
        static void WaitTracked(float dt)
        {
            Task[] open;
            lock (tracked) open = tracked.Where(t => !t.IsCompleted).ToArray();
            if (open.Length > 0) Task.WaitAny(open, (int)(dt * 1000));
            else if (asyncVoids > 0) Thread.Sleep((int)(dt * 1000)); // an async void method's own work runs in real time
        }

        static void Install()
        {
            mainThread = Thread.CurrentThread;
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
        }

        sealed class FrameContext : SynchronizationContext
        {
            readonly int gen; // continuations of a run before the last Reset are dropped
            public FrameContext(int gen) { this.gen = gen; }
            // An async void method started on the frame loop counts as pending work until it returns.
            public override void OperationStarted() { if (gen == generation) Interlocked.Increment(ref asyncVoids); }
            public override void OperationCompleted() { if (gen == generation) Interlocked.Decrement(ref asyncVoids); }
            public override void Post(SendOrPostCallback d, object state) { if (gen == generation) EngineRuntime.Post(() => d(state)); }
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == mainThread) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    EngineRuntime.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }
            public override SynchronizationContext CreateCopy() { return this; }
        }

        // ---------------------------------------------------------------- registry
        internal static void Register(GameObject go)
        {
            objects.Add(go);
            go.sceneName = SceneManager.active;
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            for (int i = 0; i < objects.Count; i++)
                if (!objects[i].destroyed && !objects[i].template) yield return objects[i];
        }

        internal static IEnumerable<Object> LiveObjectsOf(Type type)
        {
            foreach (var go in LiveGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                for (int i = 0; i < go.components.Count; i++)
                    if (!go.components[i].destroyed && type.IsInstanceOfType(go.components[i])) yield return go.components[i];
            }
        }

        // A component added to a live object: registered, and woken unless a scene is being built.
        internal static void Added(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null) return;
            behaviours.Add(mb);
            Wake(new List<MonoBehaviour> { mb });
        }

        // Makes a copied (template) hierarchy live and wakes it.
        internal static void GoLive(GameObject root)
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in Subtree(root))
            {
                go.template = false;
                objects.Add(go);
                foreach (var c in go.components) if (c is MonoBehaviour mb) { behaviours.Add(mb); list.Add(mb); }
            }
            if (root.transform.parent == null) root.sceneName = SceneManager.active;
            Wake(list);
        }

        internal static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (var t in go.transform.children.ToArray())
                foreach (var g in Subtree(t.go)) yield return g;
        }

        static List<MonoBehaviour> SubtreeBehaviours(GameObject go)
        {
            var list = new List<MonoBehaviour>();
            foreach (var g in Subtree(go)) foreach (var c in g.components) if (c is MonoBehaviour mb && !mb.destroyed) list.Add(mb);
            return list;
        }

        // ---------------------------------------------------------------- lifecycle
        // Blanks first (objects from assets), then Awake for all, then OnEnable for all, in order.
        static void Wake(List<MonoBehaviour> list)
        {
            if (building) return;
            var waking = list.Where(mb => !mb.awoken && !mb.destroyed && mb.go.activeInHierarchy).ToList();
            foreach (var mb in waking) if (mb.go.fromAsset) FillBlanks(mb);
            foreach (var mb in waking)
                if (!mb.awoken && !mb.destroyed && mb.go.activeInHierarchy) { mb.awoken = true; Call(mb, "Awake"); }
            foreach (var mb in list) Refresh(mb);
        }

        // Brings OnEnable/OnDisable in line with enabled && activeInHierarchy.
        internal static void Refresh(MonoBehaviour mb)
        {
            if (mb == null || mb.go == null || building || mb.go.template) return;
            bool active = !mb.destroyed && mb.go.activeInHierarchy;
            if (active && !mb.awoken) { Wake(new List<MonoBehaviour> { mb }); return; }
            bool want = active && mb.enabled;
            if (want && !mb.onEnabled) { mb.onEnabled = true; Call(mb, "OnEnable"); }
            else if (!want && mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            if (building || go.template || was == go.activeInHierarchy) return;
            var list = SubtreeBehaviours(go);
            if (!was) { Wake(list); return; }
            foreach (var mb in list) { Refresh(mb); if (!mb.go.activeInHierarchy) StopCoroutines(mb); }
        }

        static bool RunStarts()
        {
            bool any = false;
            foreach (var mb in behaviours.ToArray())
                if (!mb.started && mb.onEnabled && !mb.destroyed) { mb.started = true; any = true; Call(mb, "Start"); }
            return any;
        }

        static void Message(string name)
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.started && mb.onEnabled && !mb.destroyed) Call(mb, name);
        }

        static void Call(MonoBehaviour mb, string name)
        {
            var m = FindMethod(mb.GetType(), name);
            if (m != null) Guard(() => m.Invoke(mb, null));
        }

        static void Guard(Action a)
        {
            try { a(); }
            catch (TargetInvocationException e) { LogException(e.InnerException); }
            catch (Exception e) { LogException(e); }
        }

        // An exception out of a message, a posted action or a coroutine is logged as Unity does (the app's logger hears it).
        static void LogException(Exception e)
        {
            Console.Error.WriteLine(e);
            Application.RaiseLog(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception);
        }

        // A parameterless instance method by name, public or not, declared on the type or a base.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            var key = Tuple.Create(type, name);
            if (methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[key] = m;
        }

        // Serialized fields of engine types still null on a project component of an object from an asset get blanks
        // named after the field (components on a new from-asset root of the current scene); null strings, lists, arrays
        // and [Serializable] classes get empty ones.
        // A component added to an object from an asset (a prefab template too) gets its data at once, as Unity's
        // serializer gives it on load; blank objects come when it wakes.
        internal static void FillData(MonoBehaviour mb) { FillBlanks(mb, false); }

        static void FillBlanks(MonoBehaviour mb, bool objects = true)
        {
            var engine = typeof(Object).Assembly;
            for (var t = mb.GetType(); t != null && t.Assembly != engine; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var ft = f.FieldType;
                    if (f.IsNotSerialized || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    if (ft == typeof(string) && f.GetValue(mb) == null) { f.SetValue(mb, ""); continue; } // nor null strings
                    if (f.GetValue(mb) == null && !typeof(Object).IsAssignableFrom(ft) && ft != typeof(string) && (ft.IsArray || !ft.IsAbstract
                        && (typeof(System.Collections.IList).IsAssignableFrom(ft) || ft.IsClass && ft.IsSerializable && ft.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(ft))))
                    {   // Unity's serializer has no null lists, arrays or [Serializable] class fields on a loaded object
                        f.SetValue(mb, NewData(ft, 0));
                        continue;
                    }
                    // A still-null reference to a concrete engine type, other than the base types
                    // skipped below, gets a blank object named after the field, whereas Unity
                    // leaves an unassigned serialized reference null. FillData passes objects as
                    // false, so on that path only the empty strings, lists, arrays and classes
                    // above are given.
                    if (!objects || !typeof(Object).IsAssignableFrom(ft) || ft.Assembly != engine || ft.IsAbstract || f.GetValue(mb) != null) continue;
                    if (ft == typeof(Object) || ft == typeof(Component) || ft == typeof(Behaviour) || ft == typeof(MonoBehaviour)) continue;
                    try { f.SetValue(mb, Blank(ft, f.Name)); }
                    catch (Exception e) { Console.Error.WriteLine("No blank " + ft.Name + " for " + t.Name + "." + f.Name + ": " + e.Message); }
                }
        }

        // An empty list, array or [Serializable] class instance whose own null lists and [Serializable] fields are empty
        // ones too (Unity's serializer nests to depth 10).
        static object NewData(Type ft, int depth)
        {
            if (ft.IsArray) return Array.CreateInstance(ft.GetElementType(), 0);
            var o = Activator.CreateInstance(ft, true);
            if (depth < 10 && !typeof(System.Collections.IList).IsAssignableFrom(ft))
                foreach (var f in ft.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var t = f.FieldType;
                    if (f.IsNotSerialized || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.GetValue(o) != null) continue;
                    if (t.IsArray || !t.IsAbstract && (typeof(System.Collections.IList).IsAssignableFrom(t)
                        || t.IsClass && t.IsSerializable && t != typeof(string) && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t)))
                        f.SetValue(o, NewData(t, depth + 1));
                }
            return o;
        }

        static Object Blank(Type type, string name)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = new GameObject(name, false, true);
                if (type == typeof(GameObject)) return go;
                return typeof(Transform).IsAssignableFrom(type) ? go.transform : go.AddComponent(type);
            }
            return Resources.BlankAsset(type, name);
        }

        // ---------------------------------------------------------------- destroy
        internal static void Destroy(Object obj)
        {
            if ((object)obj == null || obj.destroyed) return;
            if (obj is Transform) { Console.Error.WriteLine("Destroying the transform component is not permitted."); return; }
            toDestroy.Add(obj);
        }

        static void RunDestroys()
        {
            while (toDestroy.Count > 0)
            {
                var list = toDestroy.ToArray();
                toDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            var go = obj as GameObject;
            var comp = obj as Component;
            var list = go != null ? SubtreeBehaviours(go) : new List<MonoBehaviour>();
            if (comp is MonoBehaviour one) list.Add(one);
            foreach (var mb in list) if (mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
            foreach (var mb in list) if (mb.awoken) Call(mb, "OnDestroy");
            foreach (var mb in list) StopCoroutines(mb);
            if (go != null)
            {
                foreach (var g in Subtree(go)) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
                var t = go.transform;
                if (t.parentT != null) t.parentT.children.Remove(t);
            }
            else if (comp != null) comp.go.components.Remove(comp);
            obj.destroyed = true;
        }

        // ---------------------------------------------------------------- scenes
        internal static void RequestScene(string name, AsyncOperation op) { sceneRequests.Add(Tuple.Create(name, op)); }

        static void RunSceneLoads()
        {
            while (sceneRequests.Count > 0)
            {
                var r = sceneRequests[0];
                sceneRequests.RemoveAt(0);
                foreach (var go in LiveGameObjects().ToArray())
                    if (go.transform.parent == null && go.sceneName != SceneManager.DontDestroyOnLoadScene) DestroyNow(go);
                RunDestroys();
                SceneManager.active = r.Item1;
                int mark = behaviours.Count;
                building = true;
                try { SceneBuilder?.Invoke(r.Item1); }
                catch (Exception e) { Console.Error.WriteLine("Scene " + r.Item1 + ": " + e); }
                finally { building = false; }
                Wake(behaviours.Skip(mark).ToList());
                r.Item2.done = true;
            }
        }

        // ---------------------------------------------------------------- coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (owner.destroyed || !owner.go.activeInHierarchy)
            {
                Console.Error.WriteLine("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines) if (c.owner == owner) c.Stop();
        }

        static bool Alive(Coroutine c)
        {
            if (!c.done && (c.owner.destroyed || !c.owner.go.activeInHierarchy)) c.Stop();
            return !c.done;
        }

        static void Advance(Coroutine c)
        {
            c.frame = Time.frameCount;
            c.child = null;
            try
            {
                if (!c.routine.MoveNext()) { c.done = true; return; }
            }
            catch (Exception e) { LogException(e); c.done = true; return; }
            var y = c.routine.Current;
            c.wait = y;
            if (y is WaitForSeconds w) c.until = Time.time + w.seconds;
            else if (y is IEnumerator e && !(y is CustomYieldInstruction)) c.wait = c.child = StartCoroutine(c.owner, e);
        }

        static bool Ready(Coroutine c)
        {
            try
            {
                switch (c.wait)
                {
                    case null: return true;
                    case WaitForSeconds _: return Time.time >= c.until - 1e-5f;
                    case WaitForEndOfFrame _: return false;
                    case Coroutine co: return co.done;
                    case AsyncOperation op: return op.isDone;
                    case CustomYieldInstruction cy: return !cy.keepWaiting;
                    default: return true;
                }
            }
            catch (Exception e) { LogException(e); c.done = true; return false; }
        }

        // Each coroutine steps at most once a frame; one that waited on a coroutine finished this frame resumes this frame.
        static void RunCoroutines()
        {
            for (bool any = true; any;)
            {
                any = false;
                foreach (var c in coroutines.ToArray())
                    if (Alive(c) && c.frame != Time.frameCount && Ready(c)) { Advance(c); any = true; }
            }
        }

        // ---------------------------------------------------------------- Invoke
        internal static void AddInvoke(MonoBehaviour mb, string name, float delay) { invokes.Add(Tuple.Create(mb, name, Time.time + delay)); }

        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (i.Item3 > Time.time + 1e-5f) continue;
                invokes.Remove(i);
                if (!i.Item1.destroyed) Call(i.Item1, i.Item2);
            }
        }
    }
}
