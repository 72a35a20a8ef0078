/*
 * Keeps the current question's flag in step across this button's Check mark and the flag images on
 * the question-number menu. Start finds one menu flag per question and sets it from
 * Manager.FlagValues. Update mirrors the current question's value each frame, and OnClick flips
 * that value, which Update then shows. Once judging is done, Update hides every menu flag and
 * deactivates this button.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlagButton : MonoBehaviour
{
    private Manager manager;
    private GameObject flagButton;
    private GameObject menuBar;
    private GameObject questionNumberPanel;
    private GameObject[] questionNumberButtons;
    private GameObject[] menuBarFlags;
    private GameObject check;

    // Start is called before the first frame update
    private void Start()
    {
        manager = FindObjectOfType<Manager>();
        flagButton = gameObject;
        check = flagButton.transform.Find("Check").gameObject;

        // 色がない時はフラグボタンを白くしておく
        flagButton.GetComponentInChildren<Image>().color = Color.white;

        menuBar = GameObject.Find("QuestionSelectMenu");

        // 問題番号ボタン一覧の中にあるフラグボタン(解答結果一覧画面の左側)
        questionNumberPanel = menuBar.transform.Find("QuestionNumberPanel").gameObject;
        // Both arrays are sized by QuestionCount, and child names are 1-based, so index 0 looks up
        // QuestionNumber1 and FlagImage1. A missing child makes Find return null and .gameObject
        // throw.
        questionNumberButtons = new GameObject[manager.QuestionCount];
        menuBarFlags = new GameObject[manager.QuestionCount];

        for (int i = 0; i < manager.QuestionCount; i++)
        {
            questionNumberButtons[i] = questionNumberPanel.transform
                .Find($"QuestionNumber{i + 1}")
                .gameObject;
            menuBarFlags[i] = questionNumberButtons[i].transform
                .Find($"FlagImage{i + 1}")
                .gameObject;

            if (manager.FlagValues[i])
            {
                menuBarFlags[i].SetActive(true);
                check.SetActive(true);
            }
            else
            {
                menuBarFlags[i].SetActive(false);
                check.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Update
    /// </summary>
    private void Update()
    {
        // CurrentQuestionIndex is 1-based, so question 3 reads FlagValues[2].
        var i = manager.CurrentQuestionIndex - 1;
        if (manager.JudgeStatus)
        {
            for (var j = 0; j < manager.QuestionCount; j++)
            {
                menuBarFlags[j].SetActive(false);
            }
            // With the GameObject inactive, Update no longer runs, so this hiding happens once.
            flagButton.SetActive(false);
        }
        else
        {
            if (manager.FlagValues[i])
            {
                menuBarFlags[i].SetActive(true);
                check.SetActive(true);
            }
            else
            {
                menuBarFlags[i].SetActive(false);
                check.SetActive(false);
            }
        }
    }

    public void OnClick()
    {
        var currentQuestionIndex = manager.CurrentQuestionIndex - 1;

        // In preview-answer mode a click leaves FlagValues and the Check mark unchanged.
        if (!manager.PreviewAnswerDisplayFlag)
        {
            if (manager.FlagValues[currentQuestionIndex])
            {
                manager.FlagValues[currentQuestionIndex] = false;
                check.SetActive(false);
            }
            else
            {
                manager.FlagValues[currentQuestionIndex] = true;
                check.SetActive(true);
            }
        }
    }

    /// <summary>
    /// OnDestroy
    /// </summary>
    private void OnDestroy()
    {
        manager = null;
        flagButton = null;
        menuBar = null;
        questionNumberPanel = null;
        questionNumberButtons = null;
        menuBarFlags = null;
        check = null;
    }
}
