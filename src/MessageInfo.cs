/*
 * Shows the current question's heading, title and body in four child objects, and redraws them
 * whenever the Manager's CurrentQuestionIndex changes. Start caches the Manager, a StringConverter
 * and the children, then draws once. Update compares holdQuestionIndex with the Manager each frame
 * and redraws only when the two differ.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageInfo : MonoBehaviour {

    private Manager manager;
    private Jaltalia.StringConverter stringConverter;
    private GameObject questionTermTitle;
    private GameObject questionTitleObj;
    private GameObject questionTextObj;
    private GameObject questionLaTexObj;

    private int holdQuestionIndex;

    void Start()
    {
        manager = FindObjectOfType<Manager>();
        stringConverter = new Jaltalia.StringConverter();
        questionTermTitle = transform.Find("QuestionTermTitle").gameObject;
        questionTitleObj = transform.Find("QuestionTitle").gameObject;
        questionTextObj = transform.Find("QuestionText").gameObject;
        questionLaTexObj = transform.Find("QuestionLaTex").gameObject;
        holdQuestionIndex = manager.CurrentQuestionIndex;
        SetQuestionDisplay();
    }
   
    /// <summary>
    /// Polls every frame. The held index is updated after the redraw, so each change is drawn
    /// exactly once.
    /// </summary>
    void Update               (){
        if (holdQuestionIndex != manager.CurrentQuestionIndex)
        {
            SetQuestionDisplay();
            holdQuestionIndex = manager.CurrentQuestionIndex;
        }
    }
    
    private void SetQuestionDisplay()
    {
        // All three objects are reactivated first because the previous question may have hidden
        // some of them.
        questionTitleObj.SetActive(true);
        questionTextObj.SetActive(true);
        questionLaTexObj.SetActive(true);

        // The block, chapter, section and term titles are joined with three spaces between each.
        questionTermTitle.GetComponent<TMPro.TMP_Text>().text =manager.BlockTitle + "   " + manager.ChapterTitle + "   " + manager.SectionTitle + "   " + manager.TermTitle;

        var questionTitleText = questionTitleObj.GetComponent<TMPro.TMP_Text>();
        // Ruby tags are stripped before display. An empty result hides the title object.
        questionTitleText.text = stringConverter.RemoveRubyTag(manager.QuestionTitle);
        if (questionTitleText.text == "")
        {
            questionTitleObj.SetActive(false);
        }
        // A LaTeX body goes to TEXDraw unchanged and the plain text object is hidden. Any other
        // body has its ruby tags removed and the LaTeX object is hidden. Either object is also
        // hidden when its text ends up empty.
        if (manager.QuestionText.is_latex == true)
        {
            var QuestionLatexText = questionLaTexObj.GetComponent<TEXDraw>();
            QuestionLatexText.text = manager.QuestionText.text;
            if (QuestionLatexText.text == "")
            {
                questionLaTexObj.SetActive(false);
            }
            questionTextObj.SetActive(false);
        }
        else
        {
            var questionText = questionTextObj.GetComponent<TMPro.TMP_Text>();
            questionText.text = stringConverter.RemoveRubyTag(manager.QuestionText.text);
            if (questionText.text == "")
            {
                questionTextObj.SetActive(false);
            }
            questionLaTexObj.SetActive(false);
        }
    }
    private void OnDestroy()
    {
        manager = null;
        stringConverter = null;
        questionTermTitle = null;
        questionTitleObj = null;
        questionTextObj = null;
        questionLaTexObj = null;
    }
}
