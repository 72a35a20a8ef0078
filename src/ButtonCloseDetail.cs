/*
 * Closes the detail canvas and returns to the view recorded in the PREV_LIST_DISPLAY preference,
 * which defaults to "list" when unset. OnClick relies on the WorkbooksManager and BlocksList that
 * Start looks up, so calling it before Start fails with null references.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ButtonCloseDetail : MonoBehaviour
{
    WorkbooksManager manager;
    BlocksList blist;
    GameObject canvasWaitObj;
    Canvas canvasWait;

    // Start is called before the first frame update
    void Start()
    {
        manager = FindObjectOfType<WorkbooksManager>();
        blist = FindObjectOfType<BlocksList>();

        canvasWaitObj = GameObject.Find("Canvas_Wait");
        if (canvasWaitObj != null)
        {
            canvasWait = canvasWaitObj.GetComponent<Canvas>();
        }
    }

    public void OnClick() {
        GameObject.Find("DetailCanvas").GetComponent<Canvas>().enabled = false;

        // For "map-master" the map view is rebuilt; for any other value the current workbook's
        // panel is shown without its dialog, and "dashboard" also calls
        // ActiveBackBookShelf(false).
        if (PlayerPrefs.GetString("PREV_LIST_DISPLAY", "list") == "map-master")
        {
            this.manager.InitializeAndDisplayMapMaster();
        }
        else
        {
            this.blist.DialogDisplayActive(this.manager.CurrentWorkBookId, false);
        }

        if (PlayerPrefs.GetString("PREV_LIST_DISPLAY", "list") == "dashboard")
        {
            manager.ActiveBackBookShelf(false);
        }
    }


    /// <summary>
    /// Picks the label from the same preference: the dashboard text, a fixed label for one
    /// hard-coded workbook id, or the default close text, and writes it to the child named Text
    /// (TMP).
    /// </summary>
    public void changeButtonCloseText()
    {
        var buttonText = "";
        if (PlayerPrefs.GetString("PREV_LIST_DISPLAY", "list") == "dashboard")
        {
            buttonText = Jaltalia.SentenceController.sentence.DashboadButtonCloseText;
        }
        else
        {
            if (manager != null && manager.CurrentWorkBookId == "f4d7bd3c-6826-4872-8393-8fc41b85f855")
            {
                buttonText = "いちらんへ";
            }
            else
            {
                buttonText = Jaltalia.SentenceController.sentence.QuestionButtonCloseText;
            }
        }
        gameObject.transform.Find("Text (TMP)").GetComponent<TextMeshProUGUI>().text = buttonText;
    }

    void OnDestroy()
    {
        manager = null;
        blist = null;
        canvasWaitObj = null;
        canvasWait = null;
    }
}
