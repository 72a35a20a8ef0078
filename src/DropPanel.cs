/*
 * Accepts card drops while the answer is unjudged. It makes this panel the card's end-of-drag
 * parent and sets DropFlag, so DragPanel records the placement and saves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DropPanel : MonoBehaviour, IDropHandler
{
    public Transform childObject;
    private Manager manager;

    void OnEnable()
    {
        manager = FindObjectOfType<Manager>();
    }

    public void OnDrop(PointerEventData data)
    {
        if (manager.JudgeStatus == false)
        {
            DragPanel dragPanl = data.pointerDrag.GetComponent<DragPanel>();
            if (dragPanl != null)
            {
                dragPanl.parentTransform = transform;
            }
            // DropFlag is set even when the dropped object has no DragPanel.
            manager.DropFlag = true;
            GetComponent<CanvasGroup>().blocksRaycasts = true;
        }
    }

    private void OnDestroy()
    {
        manager = null;
    }
}
