/*
 * Forwards pointer events on the marker input field to the scene's MarkerController: pointer down
 * calls InitMarker unless Controller.JudgeSkipEvent returns true, drag begin calls BeginMarker,
 * and pointer up calls EndMarker.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MarkerInputField : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler
{
    /// <summary>
    /// シーン内のControllerスクリプト
    /// </summary>
    private Controller c;

    private void Awake()
    {
        c = FindObjectOfType<Controller>();

    }
 
    public void OnPointerDown(PointerEventData eventData)
    {

        if(c.JudgeSkipEvent()) {
            return;
        }

      
        FindObjectOfType<MarkerController>().InitMarker();
    }

    public void OnBeginDrag(PointerEventData data)
    {
        FindObjectOfType<MarkerController>().BeginMarker();
    }
    
    /// <summary>
    /// Runs on each pointer up, dragged or not; EndMarker itself checks whether a drag began.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        // ドラッグした時のみ処理する．
        FindObjectOfType<MarkerController>().EndMarker();

    }

    private void OnDestroy()
    {
        this.c = null;
    }
}
