// Stands in for Unity's UIBehaviour and EventSystem (only as the type the event data is built with; the host drives input).
namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
    }
}
