/*
 * Reset button for a line-connecting question. A click while the question is not yet judged erases
 * the drawn user lines and clears the selection and both answer lists. It then stores the emptied
 * lists as this question's answers, sets every result slot in the first group to false, and saves.
 * Once JudgeStatus is set, the button hides itself whenever it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConnectLineDefaultButton : MonoBehaviour
{
    private Manager manager;
    private SaveSetting saveSetting;
    private ConnectLineScreen cls;
    private Jaltalia.ColorCodeConverter colorCodeConverter;

    private void Awake()
    {
        manager = FindObjectOfType<Manager>();
        cls = FindObjectOfType<ConnectLineScreen>();
        saveSetting = FindObjectOfType<SaveSetting>();
        colorCodeConverter = new Jaltalia.ColorCodeConverter();
    }

    private void OnEnable()
    {
        #region ರ_ರ
        // This runs on each enable, so after judgement the button is hidden again whenever its
        // panel is reopened.
        if (manager.JudgeStatus)
        {
            this.gameObject.SetActive(false);
        }
        #endregion
    }

    private void OnDestroy()
    {
        manager = null;
        saveSetting = null;
        cls = null;
        colorCodeConverter = null;
    }

    public void OnClick()
    {
        if (!manager.JudgeStatus)
        {
            // TopRowButtons is read from index 1, so position i uses element i+1. Each button's
            // user line is erased by setting its point count to zero.
            for (int i = 0; i < manager.ConnectLineCombinationNum; i++)
            {
                var userAnswerLine = manager.TopRowButtons[i + 1].transform.Find("UserAnswerBottomObject").gameObject.GetComponent<LineRenderer>();

                userAnswerLine.positionCount = 0;
            }
            cls.ChangeAllEndpoints(false);


            manager.SelectedTopRowValue = 0;
            manager.SelectedBottomRowValue = 0;

            // New lists are assigned instead of emptying the old ones. The earlier lists stored in
            // the per-question dictionaries would therefore keep their old values unless they are
            // replaced just below.
            manager.ConnectLineUserAnswersTopRow = new System.Collections.Generic.List<int>();
            manager.ConnectLineUserAnswersBottomRow = new System.Collections.Generic.List<int>();
            cls.InitConnectLineTopBottomRow();

            // UserAnswerEachQuestion
            if (!manager.ConnectLineUserAnswerTopEachQuestion.ContainsKey(manager.CurrentQuestionIndex - 1))
            {
                manager.ConnectLineUserAnswerTopEachQuestion.Add(manager.CurrentQuestionIndex - 1, manager.ConnectLineUserAnswersTopRow);
            }
            else
            {
                manager.ConnectLineUserAnswerTopEachQuestion[manager.CurrentQuestionIndex - 1] = manager.ConnectLineUserAnswersTopRow;
            }
            if (!manager.ConnectLineUserAnswerBottomEachQuestion.ContainsKey(manager.CurrentQuestionIndex - 1))
            {
                manager.ConnectLineUserAnswerBottomEachQuestion.Add(manager.CurrentQuestionIndex - 1, manager.ConnectLineUserAnswersBottomRow);
            }
            else
            {
                manager.ConnectLineUserAnswerBottomEachQuestion[manager.CurrentQuestionIndex - 1] = manager.ConnectLineUserAnswersBottomRow;
            }
            
            // Every slot in the first group of this question's results is cleared, not only the
            // [0][0] slot that the judge writes.
            for (int i = 0; i < manager.JudgementResultList[manager.CurrentQuestionIndex - 1][0].Count; i++)
            {
                manager.JudgementResultList[manager.CurrentQuestionIndex - 1][0][i] = false;
            }

            // The reset state goes through the auto-save, and the user answer history is saved as
            // a separate step.
            saveSetting.AutoSave();
            saveSetting.UserAnswerHistorySave();
        }
    }
}
