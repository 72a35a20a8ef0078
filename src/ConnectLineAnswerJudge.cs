/*
 * Grades a line-connecting question by comparing the user's top-row and bottom-row picks with
 * pairs built from the manager's panel data. AnswerJudge first stores the current answer lists for
 * this question, then rebuilds the model table and counts matching pairs. It writes one pass/fail
 * flag into the judgement list and auto-saves. The manager is looked up again on each enable, and
 * the model table is rebuilt on every judgement.
 */
using UnityEngine;

public class ConnectLineAnswerJudge : MonoBehaviour
{
    private Manager manager;
    private int[,] modelAnswers;

    private void OnEnable()
    {
        manager = FindObjectOfType<Manager>();
    }

    private void OnDestroy()
    {
        manager = null;
        modelAnswers = null;
    }

    public void AnswerJudge()
    {
        #region ರ_ರ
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

        GetModelAnswerValue();

        // A pair counts only when both values at position i match. With 3 combinations and model
        // rows (1,2),(2,3),(3,1), the user lists [1,2,3] and [2,3,1] give a count of 3 and pass.
        int userAnswerCount = 0;
        for (int i = 0; i < manager.ConnectLineCombinationNum; i++)
        {
            if (modelAnswers[i, 0] == manager.ConnectLineUserAnswersTopRow[i] && modelAnswers[i, 1] == manager.ConnectLineUserAnswersBottomRow[i])
            {
                userAnswerCount++;
            }
        }

        // Marking is all or nothing: only a full match sets slot [0][0] true, and one wrong pair
        // marks the whole question false.
        if (userAnswerCount == manager.ConnectLineCombinationNum)
        {
            manager.JudgementResultList[manager.CurrentQuestionIndex - 1][0][0] = true;
        }
        else
        {
            manager.JudgementResultList[manager.CurrentQuestionIndex - 1][0][0] = false;
        }

        FindObjectOfType<SaveSetting>().AutoSave();
        #endregion
    }

    // 正解値を取得
    private void GetModelAnswerValue()
    {
        // RelationId values are split into top-row (type 0) and bottom-row (type 1) lists in panel
        // order, and other row types are skipped. Each top entry i is paired with the bottom entry
        // j that has the same id, stored as one-based positions (i+1, j+1). For example, tops
        // ["a","b"] and bottoms ["b","a"] give rows (1,2) and (2,1). Both lists need at least
        // ConnectLineCombinationNum entries, or the indexing throws.
        modelAnswers = new int[manager.ConnectLineCombinationNum, 2];
        System.Collections.Generic.List<string> topAnswerStorage = new System.Collections.Generic.List<string>();
        System.Collections.Generic.List<string> bottomAnswerStorage = new System.Collections.Generic.List<string>();

        for (int i = 0; i < manager.ConnectLinePanelCount; i++)
        {
            if (manager.ConnectLineRowType[i] == 0)
            {
                topAnswerStorage.Add(manager.ConnectLineRelationId[i]);
            }
            if (manager.ConnectLineRowType[i] == 1)
            {
                bottomAnswerStorage.Add(manager.ConnectLineRelationId[i]);
            }
        }
        for (int i = 0; i < manager.ConnectLineCombinationNum; i++)
        {
            for (int j = 0; j < manager.ConnectLineCombinationNum; j++)
            {
                // If several bottom entries share an id, the last matching j wins.
                if (topAnswerStorage[i] == bottomAnswerStorage[j])
                {
                    modelAnswers[i, 0] = i + 1;
                    modelAnswers[i, 1] = j + 1;
                }
            }
        }
    }
}
