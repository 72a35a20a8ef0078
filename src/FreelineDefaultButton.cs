/*
 * Button that clears the user's freehand drawing through DrawingLine.FreelineDataReset, and hides
 * itself once judging is active for F or FC questions.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

//デフォルトに割り当て
public class FreelineDefaultButton : MonoBehaviour
{
    private void Awake()
    {
        manager = GameObject.FindObjectOfType<Manager>();
        skillImageCanvas = GameObject.Find("SkillImageCanvas");
        if(skillImageCanvas!=null)
        {
            // Only an active DrawingLine is found here; drawingLine stays null if the canvas is
            // absent.
            drawingLine = skillImageCanvas.GetComponentInChildren<DrawingLine>(false);
        }
    }

    private void Update()
    {
        // Checked every frame, so the button disappears as soon as JudgeStatus turns true.
        if(manager.JudgeStatus)
        {
            if(manager.QuestionType == "F"||manager.QuestionType == "FC")
            {
                this.gameObject.GetComponent<Button>().interactable = false;
                this.gameObject.SetActive(false);
            }
        }
    }
    //以下デフォルトの表示

    /* 押下判定メソッド */
    public void OnClick()
    {
        // If the cached DrawingLine has become inactive, an active one is looked up again before
        // the reset.
        if(!drawingLine.gameObject.activeSelf)
        {
            drawingLine = skillImageCanvas.GetComponentInChildren<DrawingLine>(false);
        }
        drawingLine.FreelineDataReset();
    }

    private void OnDestroy()
    {
        manager = null;
        drawingLine = null;
        skillImageCanvas = null;
    }
    private Manager manager;
    private DrawingLine drawingLine;
    GameObject skillImageCanvas;
}
