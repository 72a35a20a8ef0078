// Stands in for the Unity editor's UnityEditor.Events.UnityEventTools: how the host, doing the editor's part, saves an
// Inspector call in a scene's object. The call's target is the component the method belongs to.
using UnityEngine.Events;

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
        {
            unityEvent.AddPersistentCall((UnityEngine.Object)call.Target, call.Method.Name, null, false);
        }

        public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call)
        {
            unityEvent.AddPersistentCall((UnityEngine.Object)call.Target, call.Method.Name, null, false);
        }
    }
}
