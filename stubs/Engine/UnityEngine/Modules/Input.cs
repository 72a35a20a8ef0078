// Stands in for UnityEngine.Input, KeyCode and Touch; the host feeds it through SetMouse/PressKey.
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>
    /// Input fed by the host: a pressed key is down and held for one frame and up the next; only
    /// mouse button 0 exists, and touchCount is always 0.
    /// </summary>
    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, RightShift = 303, LeftShift = 304 }

    public struct Touch
    {
        public Vector2 position { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), held = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static bool mouseHeld, mouseDown, mouseUp;
        static readonly Dictionary<string, KeyCode> names = new Dictionary<string, KeyCode>
        {
            ["left shift"] = KeyCode.LeftShift, ["right shift"] = KeyCode.RightShift, ["tab"] = KeyCode.Tab,
            ["return"] = KeyCode.Return, ["enter"] = KeyCode.Return, ["escape"] = KeyCode.Escape,
            ["space"] = KeyCode.Space, ["backspace"] = KeyCode.Backspace,
        };

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static string compositionString { get; set; } = "";
        public static bool multiTouchEnabled { get; set; } = true;
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => new Touch { position = mousePosition };

        // Host: move the pointer and press/release button 0 (edges last until the end of the frame).
        public static void SetMouse(Vector3 position, bool down)
        {
            mousePosition = position;
            if (down && !mouseHeld) mouseDown = true;
            if (!down && mouseHeld) mouseUp = true;
            mouseHeld = down;
        }
        // Host: the key goes down this frame and up at the next.
        public static void PressKey(KeyCode k) { down.Add(k); held.Add(k); }

        internal static void EndFrame()
        {
            up.Clear();
            foreach (var k in down) up.Add(k);
            down.Clear(); held.Clear();
            mouseDown = mouseUp = false;
            mouseScrollDelta = Vector2.zero;
        }

        public static bool GetKeyDown(KeyCode k) => down.Contains(k);
        public static bool GetKeyUp(KeyCode k) => up.Contains(k);
        public static bool GetKey(KeyCode k) => held.Contains(k);
        /// <summary>
        /// An unknown name gives false here; Unity throws ArgumentException for an unknown key
        /// name.
        /// </summary>
        public static bool GetKey(string name) => names.TryGetValue(name.ToLowerInvariant(), out var k) && GetKey(k);
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;
        public static bool GetMouseButton(int button) => button == 0 && (mouseHeld || mouseDown);
    }
}
