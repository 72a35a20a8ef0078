// Stands in for Unity's Canvas, CanvasGroup, CanvasRenderer and RenderMode (UnityEngine, UI module): state only, no rendering.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        private int m_SortingOrder;
        private Camera m_WorldCamera;
        private bool m_OverrideSorting;
        private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public Camera worldCamera { get { return m_WorldCamera; } set { m_WorldCamera = value; } }
        public bool overrideSorting { get { return m_OverrideSorting; } set { m_OverrideSorting = value; } }
        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
    }

    /// <summary>
    /// Unity's CanvasGroup also has alpha, interactable and ignoreParentGroups, but only
    /// blocksRaycasts is kept here.
    /// </summary>
    public class CanvasGroup : Behaviour
    {
        private bool m_BlocksRaycasts = true;
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
    }

    public class CanvasRenderer : Component { }
}
