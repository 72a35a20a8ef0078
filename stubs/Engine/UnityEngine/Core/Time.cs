// Stands in for Unity's engine core: Time (the stand-in's clock, advanced by EngineRuntime.Step).

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }
}
