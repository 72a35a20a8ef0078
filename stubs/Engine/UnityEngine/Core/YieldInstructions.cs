// Stands in for Unity's engine core: the values a coroutine yields (EngineRuntime interprets them).
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    // Waits until isDone (scene loads, web requests).
    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        public virtual bool isDone { get { return done; } }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;          // what the last yield returned
        internal float until;          // for WaitForSeconds
        internal int frame;            // frame of the last step
        internal Coroutine child;      // a nested IEnumerator run as its own coroutine
        internal bool done;
        internal void Stop() { done = true; if (child != null) child.Stop(); }
    }
}
