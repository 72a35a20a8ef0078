/*
 * Stores and restores written answers. A blank answer is an empty string, saving copies one
 * Manager string with underline tags removed, and loading groups consecutive saved answers into an
 * array under a sub-question index.
 */
using System.Linq;
using UnityEngine;

public class EssaySaveSetting : MonoBehaviour
{
    private Manager manager;
    private Controller c;

    private void Awake()
    {
        manager = FindObjectOfType<Manager>();
        c = FindObjectOfType<Controller>();
    }

    /// <summary>
    /// 記述問題のユーザー回答データの初期化
    /// </summary>
    /// <param name="u">ユーザー回答</param>
    public void EssaySaveDataInithialize(UserAnswers u)
    {
        u.essay_user_answer = "";
    }

    /// <summary>
    /// ユーザー回答の一つ一つが未回答であるかを判定
    /// </summary>
    /// <param name="u">ユーザー回答</param>
    /// <returns></returns>
    public int EssayAnswerStatusCount(UserAnswers u)
    {
        int count = 0;
        // Only the empty string counts as unanswered; a null answer counts as answered.
        if(u.essay_user_answer == "")
        {
            count++;
        }

        return count;
    }

    /// <summary>
    /// 記述問題のユーザー回答を更新する
    /// </summary>
    /// <param name="u"></param>
    /// <param name="aIdx"></param>
    /// <param name="i"></param>
    public void EssayUserAnswerSave(UserAnswers u, int aIdx, int i)
    {
        // If Manager's array for aIdx has any element, element i is taken, so i must be in range.
        // An empty array stores an empty answer.
        if (manager.EssayUserAnswers[aIdx].Any())
        {
            u.essay_user_answer = manager.EssayUserAnswers[aIdx][i].Replace("<u>", "").Replace("</u>", "");
        }
        else
        {
            u.essay_user_answer = "";
        }
    }

    /// <summary>
    /// sqに保存していた記述ユーザー回答をManagerに保存しなおす
    /// </summary>
    /// <param name="sq"></param>
    /// <param name="smallQIdx"></param>
    /// <param name="eachTypeAnswersCount"></param>
    /// <param name="uIdx"></param>
    public void LoadEssayUserAnswer(SaveQuestions sq, int smallQIdx, int eachTypeAnswersCount,int uIdx)
    {
        string[] userDataList = new string[eachTypeAnswersCount];
        // Reads eachTypeAnswersCount records starting at uIdx; for example, uIdx 3 and a count of
        // 2 read user_answers 3 and 4.
        for (int i = 0; i < eachTypeAnswersCount; i++)
        {
            UserAnswers userData = sq.user_answers[uIdx];
            userDataList[i] = userData.essay_user_answer;
            uIdx++;
        }
        // Nothing is registered for a count of zero.
        if (eachTypeAnswersCount > 0)
        {
            manager.EssayUserAnswers.Add(smallQIdx, userDataList);
        }
    }

    void OnDestroy()
    {
        manager = null;
        c = null;
    }
}
