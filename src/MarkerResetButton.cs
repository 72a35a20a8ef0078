/*
 * A click here clears every marker by calling Reset on the scene's MarkerController.
 */
using UnityEngine;

public class MarkerResetButton : MonoBehaviour
{
    private Manager manager;

    private void OnEnable()
    {
        this.manager = FindObjectOfType<Manager>();
    }

    public void OnClick()
    {
        FindObjectOfType<MarkerController>().Reset();
    }
    private void OnDestroy()
    {
        this.manager = null;
    }
}
