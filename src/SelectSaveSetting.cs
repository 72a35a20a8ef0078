/*
 * Copies choice answers between Manager.EachUserSelectedAnswers and UserAnswers save records.
 * Saving writes one field's in-memory selection into a record. Loading rebuilds a question's list
 * from consecutive records. The status count gives 1 for a record with no selections and 0
 * otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SelectSaveSetting : MonoBehaviour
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
    /// ユーザー回答のステータスカウント
    /// </summary>
    public int SelectAnswerStatusCount(UserAnswers u)
    {
        var count = 0;

        // ユーザー回答：未回答
        if (u.select_user_answer.Length == 0)
        {
            count += 1;
        }

        return count;
    }

    /// <summary>
    /// UserAnswersクラスのselect_user_answerにユーザー回答を保存する
    /// </summary>
    public void SelectUserAnswerSave(UserAnswers u, int aIdx, int i)
    {
        // The new array has one slot per selected item, so an empty selection saves an empty
        // array, which SelectAnswerStatusCount counts as unanswered.
        var listCount = manager.EachUserSelectedAnswers[aIdx][i].Count;
        u.select_user_answer = new string[listCount];

        for (int j = 0; j < listCount; j++)
        {
            // 二択・三択のスタッフを想定(回答の選択リストを生成)
            if (manager.EachUserSelectedAnswers[aIdx][i].Any())
            {
                u.select_user_answer[j] = manager.EachUserSelectedAnswers[aIdx][i][j];
            }
        }

    }

    /// <summary>
    /// ユーザー回答をEachUserSelectedAnswersにロードする
    /// </summary>
    public void LoadSelectUserAnswer(SaveQuestions sq, int smallQIdx, int eachTypeAnswersCount, int uIdx)
    {
        var answers = new List<List<string>>();

        for (int k = 0; k < eachTypeAnswersCount; k++)
        {
            // Records are read one per field starting at uIdx, so uIdx must point at this
            // question's first record, with at least eachTypeAnswersCount records following.
            var u = sq.user_answers[uIdx];

            // ユーザーの回答がnullの場合はセーブデータにnull文字が入っているためスルー
            if (u.select_user_answer.All(value => value == null))
            {
                var nullList = new List<string>();
                answers.Add(nullList);
            }
            else
            {
                var s = new List<string>(u.select_user_answer);
                answers.Add(s);
            }
            uIdx++;
        }
        // Add throws if smallQIdx is already a key.
        manager.EachUserSelectedAnswers.Add(smallQIdx, answers);
    }

    void OnDestroy()
    {
        manager = null;
        c = null;
    }
}
