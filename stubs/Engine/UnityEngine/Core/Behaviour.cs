// Stands in for Unity's engine core: Behaviour (enabled flag; OnEnable/OnDisable on change).
using System;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        bool enabledFlag = true; // copied by Instantiate

        public bool enabled
        {
            get { return enabledFlag; }
            set { if (enabledFlag == value) return; enabledFlag = value; EngineRuntime.Refresh(this as MonoBehaviour); }
        }
        public bool isActiveAndEnabled { get { return enabledFlag && go != null && go.activeInHierarchy; } }
    }
}
