/*
 * Opens the URL stored as the link ID of whichever TextMeshPro link the player clicks on this
 * text; a click that misses every link does nothing.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

[RequireComponent(typeof(TextMeshProUGUI))]
public class HyperlinkUI : MonoBehaviour, IPointerClickHandler
{

    public void OnPointerClick(PointerEventData e)
    {
        TextMeshProUGUI textMeshPro = GetComponent<TextMeshProUGUI>();
        Vector3 pointerPosition = Input.mousePosition;
        Canvas canvas = textMeshPro.canvas;

        // Overlay canvases need a null camera for the hit test; other render modes use the canvas
        // camera.
        Camera rectTransformCamera = (canvas.renderMode == RenderMode.ScreenSpaceOverlay) ? null : canvas.worldCamera;

        int linkIndex = TMP_TextUtilities.FindIntersectingLink(textMeshPro, pointerPosition, rectTransformCamera);
        if (linkIndex == -1) return;

        TMP_LinkInfo linkInfo = textMeshPro.textInfo.linkInfo[linkIndex];
        Application.OpenURL(linkInfo.GetLinkID());
    }
}
