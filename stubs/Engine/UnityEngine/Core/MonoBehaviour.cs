// Stands in for Unity's engine core: MonoBehaviour (coroutines, Invoke; messages are called by EngineRuntime).
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started, onEnabled;

        public Coroutine StartCoroutine(IEnumerator routine) { return EngineRuntime.StartCoroutine(this, routine); }
        public Coroutine StartCoroutine(string methodName)
        {
            var m = EngineRuntime.FindMethod(GetType(), methodName);
            // Written to Console.Error. Unity reports this through Debug.LogError.
            if (m == null) { Console.Error.WriteLine("Coroutine '" + methodName + "' couldn't be started: no such method on " + GetType().Name); return null; }
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.Stop(); }
        public void Invoke(string methodName, float time) { EngineRuntime.AddInvoke(this, methodName, time); }
    }
}
