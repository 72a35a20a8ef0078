/*
 * Opens the sheet form for the id assigned to this button by passing it to the scene's
 * SheetInitializer while the wait canvas is shown.
 */
using UnityEngine;


public class SheetButton : MonoBehaviour
{
    private string sheetId;

    private SheetInitializer initializer;

    void Start()
    {
        initializer = FindObjectOfType<SheetInitializer>();
    }

    public string SheetId{
        get{ return sheetId; } 
        set{ sheetId = value; }
    }

    public void OpenSheetModal()
    {
        BlocksList.Instance.SetCurrentWorkbookScrollActive(false);

        GameObject.Find("Canvas_Wait").GetComponent<Canvas>().enabled = true;
        var sheetCanvas = GameObject.Find("SheetCanvas");
        // Runs on this button; FormInitialize yields first, so building starts next frame.
        StartCoroutine(initializer.FormInitialize(SheetId));

        Resources.UnloadUnusedAssets();
    }
    void OnDestroy()
	{
        sheetId = null;
        initializer = null;
	}
}
