// Stands in for Unity's UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T0>): runtime listeners that code adds,
// and persistent calls (the Inspector's, saved in a scene or prefab) that Instantiate copies and RemoveAllListeners keeps.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // One Inspector call: a method of target with its fixed argument, or with the event's own argument (dynamic).
    [Serializable]
    internal class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
        public bool dynamic;

        internal void Invoke(object[] eventArgs)
        {
            if (target == null) return;
            object[] args = dynamic ? eventArgs : argument != null ? new[] { argument } : new object[0];
            var method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .First(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        // Code's listeners: an Instantiate copy starts without them.
        [NonSerialized] internal readonly List<Delegate> calls = new List<Delegate>();
        private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        public void RemoveAllListeners() { calls.Clear(); }

        // Set by the editor's part (UnityEditor.Events.UnityEventTools, the prefab listing).
        internal void AddPersistentCall(Object target, string method, object argument, bool dynamic)
        {
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = method, argument = argument, dynamic = dynamic });
        }

        // The persistent calls first, then the listeners; listeners may add or remove listeners while the event runs.
        internal Delegate[] Prepare(params object[] eventArgs)
        {
            var listeners = calls.ToArray();
            foreach (var p in m_PersistentCalls.ToArray()) p.Invoke(eventArgs);
            return listeners;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void RemoveListener(UnityAction call) { calls.Remove(call); }
        public void Invoke() { foreach (var d in Prepare()) ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { calls.Remove(call); }
        public void Invoke(T0 arg0) { foreach (var d in Prepare(arg0)) ((UnityAction<T0>)d)(arg0); }
    }
}
