// Stands in for Unity UI's ToggleGroup: the active toggles that name it as their group, at most one of them on (switching
// all off is not allowed, Unity's default).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ToggleGroup : UIBehaviour
    {
        [System.NonSerialized] private List<Toggle> m_Toggles = new List<Toggle>();

        internal void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
        internal void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }

        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (var other in m_Toggles.ToArray()) if (other != toggle) other.isOn = false;
        }

        internal bool AnyTogglesOn() { return m_Toggles.Exists(t => t.isOn); }
    }
}
