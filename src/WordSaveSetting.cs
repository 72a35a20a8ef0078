/*
 * Moves word answers between UserAnswers.word_user_answer and Manager.WordUserAnswers, which maps
 * a question index to one string per field. An empty string marks an unanswered record, both when
 * initialised and when counted.
 */
using System.Linq;
using UnityEngine;

public class WordSaveSetting : MonoBehaviour
{
    // manager
    Manager manager;
    Controller c;

    void Awake()
    {
        manager = FindObjectOfType<Manager>();
        c = FindObjectOfType<Controller>();
    }

    /// <summary>
    /// 単語の初期化
    /// </summary>
    public void WordSaveDataInithialize(UserAnswers u)
    {
        u.word_user_answer = "";
    }


    /// <summary>
    /// ユーザー回答のステータスカウント
    /// </summary>
    public int WordAnswerStatusCount(UserAnswers u)
    {
        var count = 0;

        // ユーザー回答：未回答
        if (u.word_user_answer == "")
        {
            count += 1;
        }

        return count;
    }

    /// <summary>
    /// UserAnswersクラスのword_user_answerにユーザー回答を保存する
    /// </summary>
    public void WordUserAnswerSave(UserAnswers u, int aIdx, int i)
    {
        if (manager.WordUserAnswers[aIdx].Any())
        {
            // Both <u> and </u> are stripped, so "<u>cat</u>" is saved as "cat". If the entry for
            // aIdx is empty, an empty string is saved, which counts as unanswered.
            u.word_user_answer = manager.WordUserAnswers[aIdx][i].Replace("<u>", "").Replace("</u>", "");
        } else
        {
            u.word_user_answer = "";
        }

    }

    /// <summary>
    /// ユーザー回答をWordUserAnswersにロードする
    /// </summary>
    public void LoadWordUserAnswer(SaveQuestions sq, int smallQIdx, int eachTypeAnswersCount, int uIdx)
    {
        var word_answers = new string[eachTypeAnswersCount];
        for (int k = 0; k < eachTypeAnswersCount; k++)
        {
            // Consecutive records are read starting at uIdx, one per field. The Add below throws
            // if smallQIdx is already a key.
            var o = sq.user_answers[uIdx];
            word_answers[k] = o.word_user_answer;
            uIdx++;
        }
        #region SQ と smallQIdx の扱い
        manager.WordUserAnswers.Add(smallQIdx, word_answers);
        #endregion
    }


    void OnDestroy()
    {
        manager = null;
        c = null;
    }
}
