using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scrolls the ScrollRect on this object with the mouse wheel. It reads the wheel itself, not
/// through raycasts, so a list behind an open window keeps scrolling unless it is turned off:
/// by enabled (ScrollWheelMonitor, the welcome scene's popups), by active (the contents jump
/// list) or by another wheel's SetModal, which leaves only that wheel scrolling.
/// </summary>
public class ScrollWheel : MonoBehaviour
{
    /// <summary>
    /// Content pixels moved per wheel notch.
    /// </summary>
    private const float SCROLL_SPEED = 60f;

    /// <summary>
    /// The wheel of the open modal window; while set, every other wheel ignores input.
    /// </summary>
    private static ScrollWheel modal;

    public bool active = true;

    private ScrollRect scrollRect;

    void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();
    }

    void Update()
    {
        if (!active || (modal != null && modal != this))
        {
            return;
        }
        float delta = Input.mouseScrollDelta.y;
        // Scrolling is measured against the part of the content that does not fit the view.
        RectTransform view = scrollRect.viewport != null ? scrollRect.viewport : (RectTransform)transform;
        float range = scrollRect.content.rect.height - view.rect.height;
        if (delta == 0f || range <= 0f)
        {
            return;
        }
        // A wheel turned away from the user (positive) moves toward the top, which is 1.
        scrollRect.verticalNormalizedPosition += delta * SCROLL_SPEED / range;
    }

    /// <summary>
    /// Back to the top, for content that was just rebuilt.
    /// </summary>
    public void Reset()
    {
        GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
    }

    public void SetModal()
    {
        modal = this;
    }

    public void UnsetModal()
    {
        if (modal == this)
        {
            modal = null;
        }
    }

    void OnDestroy()
    {
        UnsetModal();
        scrollRect = null;
    }
}
