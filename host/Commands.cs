// The host's input: one command a line (as a user's taps and keys), and `show`, which prints the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Each input line is a command; every command ends by letting the frames run, so the next line
    /// sees the app after the replies.
    /// </summary>
    public static class Commands
    {
        public static void Run(TextReader input, TextWriter output)
        {
            // Reads to end of input. A failing line writes its error or logs it, and the lines
            // after it still run.
            for (string line; (line = input.ReadLine()) != null;) Run(line, output);
        }

        // Runs one command, then lets the frames run until the replies have arrived.
        public static void Run(string line, TextWriter output)
        {
            string rest = line.Trim();
            // Blank lines and "#" comments return here, before Settle, so they cost no frames.
            if (rest == "" || rest.StartsWith("#")) return;
            string cmd = Next(ref rest);
            try
            {
                switch (cmd)
                {
                    case "click": Click(Find(rest)); break;
                    // Everything after the path is the text as typed, spaces included, so a path
                    // with spaces has to be quoted.
                    case "type": Type(Find(Next(ref rest)), rest); break;
                    case "drag": Drag(Find(Next(ref rest)), rest); break;
                    // C# evaluates arguments left to right, so the words are taken in the order
                    // path, down|up, point.
                    case "pointer": Pointer(Find(Next(ref rest)), Next(ref rest), Point(rest)); break;
                    case "key": Input.PressKey(Enum.TryParse(rest, true, out KeyCode k) ? k : throw new CommandError("no key " + rest)); break;
                    case "call": Call(Find(Next(ref rest)), Next(ref rest), rest); break;
                    // Invariant culture, so "0.5" parses the same whatever the machine's locale.
                    case "wait": EngineRuntime.RunFor(float.Parse(rest, CultureInfo.InvariantCulture)); break;
                    case "scene": SceneManager.LoadScene(rest); break;
                    case "show": Show(rest, output); break;
                    default: throw new CommandError("unknown command " + cmd);
                }
            }
            catch (Exception e) when (e is CommandError || e is FormatException || e is OverflowException)
            {
                // Only mistakes in the script's line are written to the output: unknown names,
                // unparsable or out-of-range numbers. Exceptions from the app's own code go to the
                // log instead.
                output.WriteLine("error: " + e.Message);
            }
            catch (Exception e) { Debug.LogException(e); }   // the app's own, logged as Unity's event system does
            // Runs after an error too, so frames a half-done command started still run before the
            // next line.
            EngineRuntime.Settle();
        }

        sealed class CommandError : Exception { public CommandError(string message) : base(message) { } }

        // The first word of rest, or a "quoted path" with spaces; rest keeps what follows.
        static string Next(ref string rest)
        {
            string word;
            if (rest.StartsWith("\""))
            {
                int end = rest.IndexOf('"', 1);
                // An unclosed quote takes the rest of the line as the word. For example, "A B/C"
                // 1,2 gives A B/C and leaves 1,2.
                if (end < 0) end = rest.Length;
                word = rest.Substring(1, end - 1);
                rest = end < rest.Length ? rest.Substring(end + 1).TrimStart() : "";
            }
            else
            {
                int sp = rest.IndexOf(' ');
                word = sp < 0 ? rest : rest.Substring(0, sp);
                // TrimStart drops runs of spaces between words.
                rest = sp < 0 ? "" : rest.Substring(sp + 1).TrimStart();
            }
            return word;
        }

        // PATH as GameObject.Find; a step "Name#N" is the N-th active object of that name there (the rows that the app
        // copies from one prefab share a name).
        static GameObject Find(string path)
        {
            // click and drag --to hand over their paths without Next, so the quotes are still on
            // them here.
            path = path.Trim('"');
            // Without '#' this is plain GameObject.Find. With one, for example Content/Row#2/Name,
            // every step is matched by hand from the roots.
            var hit = path.Contains('#') ? Walk(null, path.Split('/'), 0) : GameObject.Find(path);
            return hit ?? throw new CommandError("no active object " + path);
        }

        static GameObject Walk(GameObject at, string[] steps, int i)
        {
            if (i == steps.Length) return at;
            // LastIndexOf, so only the last '#' in a step counts. Text after it that is not a
            // number throws FormatException, which is reported as an error.
            int hash = steps[i].LastIndexOf('#');
            string name = hash < 0 ? steps[i] : steps[i].Substring(0, hash);
            // Only active children count, so N counts active objects of that name. At the top, the
            // active scene's roots come before those kept across loads.
            var same = (at == null ? Roots() : at.transform.Cast<Transform>().Select(t => t.gameObject))
                .Where(go => go != null && go.activeInHierarchy && go.name == name).ToList();
            // N counts from 1. An N beyond the count leaves no candidate, and the step matches
            // nothing.
            if (hash >= 0) same = same.Skip(int.Parse(steps[i].Substring(hash + 1)) - 1).Take(1).ToList();
            // A step without '#' can match several objects. The first one whose remaining steps
            // resolve wins.
            return same.Select(go => Walk(go, steps, i + 1)).FirstOrDefault(go => go != null);
        }

        static IEnumerable<GameObject> Roots()
        {
            return SceneManager.GetActiveScene().GetRootGameObjects().Concat(SceneManager.GetSceneByName("DontDestroyOnLoad").GetRootGameObjects());
        }

        static Vector2 Point(string xy)
        {
            var p = xy.Split(',');
            if (p.Length != 2) throw new CommandError("a point is X,Y: " + xy);
            // X,Y with no space, for example 120,40.5.
            return new Vector2(float.Parse(p[0], CultureInfo.InvariantCulture), float.Parse(p[1], CultureInfo.InvariantCulture));
        }

        static PointerEventData Event(Vector2 position, GameObject drag = null)
        {
            // A new event each time; pointerDrag tells drop and end-drag handlers which object is
            // dragged.
            return new PointerEventData(EventSystem.current) { position = position, pointerDrag = drag };
        }

        // The object's handlers of T (active and enabled, as Unity's event system picks them); none is an error when required.
        static void Send<T>(GameObject go, PointerEventData e, Action<T, PointerEventData> f, bool required = true) where T : IEventSystemHandler
        {
            // With required false, an object lacking that handler is skipped silently. Drag uses
            // this for begin, drag and end.
            if (!ExecuteEvents.Execute<T>(go, e, (h, d) => f(h, (PointerEventData)d)) && required)
                throw new CommandError(go.name + " has no " + typeof(T).Name);
        }

        // A tap: the button is down for one frame (code that polls Input sees it), then the click handlers run.
        static void Click(GameObject go)
        {
            Vector2 p = go.transform.position;
            Input.SetMouse(p, true);
            EngineRuntime.Step();
            Input.SetMouse(p, false);
            // Only the click handler is sent, with no pointer down or up events. An object without
            // a click handler is an error.
            Send<IPointerClickHandler>(go, Event(p), (h, e) => h.OnPointerClick(e));
        }

        static void Type(GameObject go, string text)
        {
            var field = go.GetComponents<InputField>().FirstOrDefault();
            var tmp = go.GetComponents<TMP_InputField>().FirstOrDefault();
            // Setting text does not end the edit, so onEndEdit is invoked as a user finishing the
            // field would. An InputField wins over a TMP one on the same object.
            if (field != null) { field.text = text; field.onEndEdit.Invoke(field.text); }
            else if (tmp != null) { tmp.text = text; tmp.onEndEdit.Invoke(tmp.text); }
            else throw new CommandError(go.name + " has no input field");
        }

        // drag PATH X,Y X,Y ... [--to PATH]: one frame a point; the drop goes to the --to object.
        static void Drag(GameObject go, string rest)
        {
            GameObject to = null;
            int at = rest.IndexOf("--to ", StringComparison.Ordinal);
            // Everything after "--to " is the target path, so --to must come last, after the
            // points.
            if (at >= 0) { to = Find(rest.Substring(at + 5)); rest = rest.Substring(0, at); }
            var points = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Point).ToArray();
            if (points.Length == 0) throw new CommandError("drag needs points");
            for (int i = 0; i < points.Length; i++)
            {
                Input.SetMouse(points[i], true);
                var e = Event(points[i], go);
                // The delta is the step from the previous point: (0,0) then (10,5) gives (10,5).
                // The first point has zero delta.
                e.delta = i == 0 ? Vector2.zero : points[i] - points[i - 1];
                if (i == 0) Send<IBeginDragHandler>(go, e, (h, d) => h.OnBeginDrag(d), false);
                Send<IDragHandler>(go, e, (h, d) => h.OnDrag(d), false);
                EngineRuntime.Step();
            }
            var last = points[points.Length - 1];
            // The button is released before drop and end drag, so code polling Input sees it up
            // when those handlers run.
            Input.SetMouse(last, false);
            // The drop target must handle the drop. Drop comes before end drag.
            if (to != null) Send<IDropHandler>(to, Event(last, go), (h, d) => h.OnDrop(d));
            Send<IEndDragHandler>(go, Event(last, go), (h, d) => h.OnEndDrag(d), false);
        }

        static void Pointer(GameObject go, string upDown, Vector2 p)
        {
            if (upDown != "down" && upDown != "up") throw new CommandError("pointer PATH down|up X,Y");
            // No frame runs between setting Input and the handler.
            Input.SetMouse(p, upDown == "down");
            if (upDown == "down") Send<IPointerDownHandler>(go, Event(p), (h, e) => h.OnPointerDown(e));
            else Send<IPointerUpHandler>(go, Event(p), (h, e) => h.OnPointerUp(e));
        }

        // call PATH Component.Method [ARG]: a handler that the Inspector wires to an event.
        static void Call(GameObject go, string target, string arg)
        {
            // LastIndexOf, so a namespaced type works: Jaltalia.Tab.PressList gives type
            // Jaltalia.Tab and method PressList.
            int dot = target.LastIndexOf('.');
            if (dot < 0) throw new CommandError("call PATH Component.Method [ARG]");
            string type = target.Substring(0, dot), name = target.Substring(dot + 1);
            var comp = go.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == type || c.GetType().FullName == type)
                ?? throw new CommandError(go.name + " has no " + type);
            // Matched by name and parameter count only; among overloads with the same count, the
            // first one reflection returns is called.
            var method = comp.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == (arg == "" ? 0 : 1))
                ?? throw new CommandError(type + " has no " + name + (arg == "" ? "()" : "(arg)"));
            // The argument is converted with invariant culture. Text that does not parse is a
            // FormatException, reported as an error.
            var args = arg == "" ? null : new[] { Convert.ChangeType(arg, method.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) };
            // Exceptions thrown inside the method are unwrapped and logged like the app's own.
            // Settle still runs.
            try { method.Invoke(comp, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        // The screen: active objects (on a canvas that is switched on) that show something (texts, inputs, toggles, sprites,
        // buttons) or hold such.
        static void Show(string path, TextWriter output)
        {
            var roots = path != "" ? new[] { Find(path) } : Roots();
            output.WriteLine("[" + SceneManager.GetActiveScene().name + "]");
            var sb = new StringBuilder();
            // Buffered because Print takes back the lines of subtrees that show nothing.
            foreach (var go in roots) Print(go, 0, sb);
            output.Write(sb.ToString());
        }

        static bool Print(GameObject go, int depth, StringBuilder sb)
        {
            if (!go.activeInHierarchy) return false;
            // A screen the app has put away by switching its canvas off.
            foreach (var canvas in go.GetComponents<Canvas>())
                if (!canvas.enabled) return false;
            var what = new List<string>();
            foreach (var c in go.GetComponents<Component>())
            {
                // A disabled Text, Image, Button or other Behaviour shows nothing.
                if (c is Behaviour b && !b.enabled) continue;
                switch (c)
                {
                    case Text t when t.text != "": what.Add(Quote(t.text)); break;
                    case TMP_Text t when t.text != "": what.Add(Quote(t.text)); break;
                    case TEXDraw t when t.text != "": what.Add(Quote(t.text)); break;
                    // Input fields are listed even when empty; texts are listed only when they are
                    // not.
                    case InputField f: what.Add("input " + Quote(f.text)); break;
                    case TMP_InputField f: what.Add("input " + Quote(f.text)); break;
                    case Toggle t: what.Add(t.isOn ? "[x]" : "[ ]"); break;
                    case Image i when i.sprite != null: what.Add("image " + i.sprite.name); break;
                    case Button btn: what.Add(btn.interactable ? "button" : "button (off)"); break;
                }
            }
            int mark = sb.Length;
            sb.Append(' ', depth * 2).Append(go.name);
            if (what.Count > 0) sb.Append(": ").Append(string.Join(", ", what));
            sb.AppendLine();
            bool any = what.Count > 0;
            foreach (Transform child in go.transform) any |= Print(child.gameObject, depth + 1, sb);
            // The object's own line is removed when neither it nor any descendant showed
            // something, so empty containers vanish from the listing.
            if (!any) sb.Length = mark;
            return any;
        }

        /// <summary>
        /// Newlines are escaped to keep one object per line.
        /// </summary>
        static string Quote(string s) { return "\"" + s.Replace("\n", "\\n") + "\""; }
    }
}
