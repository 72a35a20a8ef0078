// Stands in for Unity's engine core: Time (the stand-in's clock, advanced by EngineRuntime.Step).
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        internal static Stopwatch real = Stopwatch.StartNew();
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get { return deltaTime; } }
        public static float realtimeSinceStartup { get { return (float)real.Elapsed.TotalSeconds; } }
        public static int frameCount { get; internal set; }
    }
}
