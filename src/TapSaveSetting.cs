/*
 * Keeps tap positions in step between UserAnswers records, which hold parallel x and y float
 * lists, and Manager's Vector2 lists, and keeps a per-question undo history. TapUserAnswers holds
 * one point list per answer field, and TapUserAnswerEachQuestion maps a question index to such a
 * list. EachTapUserAnswerHistories maps a question index to a list of snapshots, with
 * CurrentHistoryIndex marking the active one. UserTapAnswerHistorySave appends a copy of
 * TapUserAnswers, dropping snapshots after the current index and the oldest one at the limit.
 * UserTapHistoryLoad copies the current snapshot back and rebuilds the empty TapAnswerResult
 * lists.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TapSaveSetting : MonoBehaviour
{
    // manager
    Manager manager;
    Controller c;
    private void Awake()
    {
        manager = FindObjectOfType<Manager>();
        c = FindObjectOfType<Controller>();
    }

    /// <summary>
    /// ユーザー回答の初期化
    /// </summary>
    public void TapSaveDataInithialize(UserAnswers u)
    {
        u.tap_position_x = new List<float>();
        u.tap_position_y = new List<float>();
        u.self_grade_status = true;
    }

    /// <summary>
    /// ユーザー回答のステータスカウント
    /// </summary>
    public int TapAnswerStatusCount(UserAnswers u)
    {
        var count = 0;

        // ユーザー回答：未回答
        if (u.tap_position_x.All(value => value == 0) && u.tap_position_y.All(value => value == 0))
        {
            count += 1;
        }

        return count;
    }

    /// <summary>
    /// UserAnswersクラスのタップ回答位置を保存
    /// </summary>
    public void TapUserAnswerSave(UserAnswers u, int aIdx, int i)
    {
        // The points come from the current question's entry for field i. Each Vector2 is split
        // into the x and y lists, so both lists end up the same length.
        var Idx = manager.CurrentQuestionIndex;
        var u_a_e_q = manager.TapUserAnswerEachQuestion[Idx][i];

        u.tap_position_x = new List<float>();
        u.tap_position_y = new List<float>();

        foreach (var v in u_a_e_q)  // 正答入力データ
        {
            u.tap_position_x.Add(v.x);
            u.tap_position_y.Add(v.y);
        }
    }

    /// <summary>
    /// ユーザー回答のロード
    /// </summary>
    public void LoadTapUserAnswer(SaveQuestions sq, int smallQIdx, int eachTypeAnswersCount, int uIdx)
    {
        int CurrentIdx = manager.CurrentQuestionIndex;
        // TapUserAnswers gets one empty list per field, with the field count taken from Manager's
        // TapAnswerFieldCount.
        manager.TapUserAnswers = new List<List<Vector2>>();

        for (int j = 0; j < manager.TapAnswerFieldCount; j++)
        {
            var TapUserAnswersItem = new List<Vector2>();
            manager.TapUserAnswers.Add(TapUserAnswersItem);
        }

        // この部分が重要になります。ここで各問題のタップ位置を各回答欄に入れていきます。
        manager.TapUserAnswerEachQuestion = new Dictionary<int, List<List<Vector2>>>();
        // The dictionary was just replaced, dropping other questions' entries. Field k reads
        // record uIdx + k.
        for (int k = 0; k < manager.TapAnswerFieldCount; k++)
        {
            var o = sq.user_answers[uIdx];

            var tap_position_x_count = o.tap_position_x.Count;
            var tap_position_y_count = o.tap_position_y.Count;

            // Points load only when both coordinate lists have equal length; otherwise that field
            // stays empty. For example, x {1,2} with y {3,4} gives (1,3) and (2,4).
            if (tap_position_x_count == tap_position_y_count) // タップの座標ならそういうこと
            {
                for (int j = 0; j < tap_position_x_count; j++)
                {
                    var d = new Vector2(o.tap_position_x[j], o.tap_position_y[j]);
                    manager.TapUserAnswers[k].Add(d);
                }
            }
            uIdx += 1;
        }

        // The entry under CurrentIdx is the same list object as TapUserAnswers, so later edits to
        // either show in both.
        if ((manager.TapUserAnswerEachQuestion.ContainsKey(CurrentIdx)) == false)
        {
            manager.TapUserAnswerEachQuestion.Add(CurrentIdx, manager.TapUserAnswers);
        }
        else
        {
            manager.TapUserAnswerEachQuestion[CurrentIdx] = manager.TapUserAnswers;
        }
    }

    /// <summary>
    /// ユーザー回答のリセット
    /// </summary>
    public void TapUserAnswerReset(UserAnswers u, int i)
    {

        int Idx = manager.CurrentQuestionIndex;
        // The lookup throws if the current question has no entry. The record's lists are rebuilt
        // from that entry's points for field i.
        int u_a_e_q_count = manager.TapUserAnswerEachQuestion[Idx][i].Count;

        u.tap_position_x = new List<float>();
        u.tap_position_y = new List<float>();

        for (int j = 0; j < u_a_e_q_count; j++)
        {
            var x = manager.TapUserAnswerEachQuestion[Idx][i][j].x;
            var y = manager.TapUserAnswerEachQuestion[Idx][i][j].y;

            u.tap_position_x.Add(x);
            u.tap_position_y.Add(y);

        }
    }

    /// <summary>
    /// ユーザー回答の混合版の初期化
    /// </summary>
    public void TapHistoryInithialize(Questions q, SaveQuestions sq, int qIdx, int answerLength)
    {
        // Reads the first answerLength records starting at index 0 of user_answers. It builds one
        // snapshot from them and stores it as the only history entry for qIdx, and Add throws if
        // qIdx already exists.
        var u_a_e_q = new List<List<Vector2>>();

        for (int j = 0; j < answerLength; j++) // j=回答欄の数はタップ位置の数と一致する
        {
            var o = sq.user_answers[j];
            int tap_position_x_count = o.tap_position_x.Count;
            int tap_position_y_count = o.tap_position_y.Count;

            var u_a_e_q_item = new List<Vector2>();

            if (tap_position_x_count == tap_position_y_count)// タップの座標ならそういうこと
            {
                for (int k = 0; k < tap_position_x_count; k++)
                {
                    var x = o.tap_position_x[k];
                    var y = o.tap_position_y[k];

                    var d = new Vector2(x, y);
                    u_a_e_q_item.Add(d);
                }
            }
            u_a_e_q.Add(u_a_e_q_item);
        }

        // The levels of this list are snapshots, then fields, then points.
        var user_tap_answer_history = new List<List<List<Vector2>>>(); //そもそものデータベース(３次元リスト)
        user_tap_answer_history.Add(u_a_e_q);
        manager.EachTapUserAnswerHistories.Add(qIdx, user_tap_answer_history);
    }

    /// <summary>
    /// UserAnswersクラスのタップした位置の記録を保存; ｑIdx:現在の問題番号
    /// </summary>
    public void UserTapAnswerHistorySave(int questionIndex, int answerLength, int historyLimit)
    {
        // The snapshot covers TapAnswerFieldCount fields, whatever answerLength the caller passed.
        answerLength = manager.TapAnswerFieldCount;

        // When the current index is before the last snapshot, snapshots 0 to CurrentHistoryIndex
        // are deep-copied and the history is rebuilt from the copies, dropping the later ones. For
        // example, with 5 snapshots and current index 2, snapshots 0 to 2 remain.
        if (manager.EachTapUserAnswerHistories[questionIndex].Count - 1 > manager.CurrentHistoryIndex[questionIndex])
        {
            //1:histories.Removeにて抜けた後のデータの初期化
            var itemList = new List<List<List<Vector2>>>();

            for (int i = manager.CurrentHistoryIndex[questionIndex] + 1, j = 0; j < i; j++)
            {
                itemList.Add(new List<List<Vector2>>());

                for (int k = manager.EachTapUserAnswerHistories[questionIndex][j].Count, l = 0; l < k; l++)
                {
                    itemList[j].Add(new List<Vector2>());

                    for (int m = manager.EachTapUserAnswerHistories[questionIndex][j][l].Count, n = 0; n < m; n++)
                    {
                        var x = manager.EachTapUserAnswerHistories[questionIndex][j][l][n].x;
                        var y = manager.EachTapUserAnswerHistories[questionIndex][j][l][n].y;
                        itemList[j][l].Add(new Vector2(x, y));
                    }
                }
            }

            manager.EachTapUserAnswerHistories[questionIndex] = new List<List<List<Vector2>>>();

            //2:init:EachTapUserAnswerHistoriesの再代入
            for (int o = 0; o < itemList.Count; o++)
            {
                manager.EachTapUserAnswerHistories[questionIndex].Add(new List<List<Vector2>>());

                for (int p = 0; p < itemList[o].Count; p++) //p=回答欄の数は各ユーザー回答データの数に一致
                {
                    var strokes = new List<Vector2>();
                    manager.EachTapUserAnswerHistories[questionIndex][o].Add(strokes);

                    for (int q = itemList[o][p].Count, r = 0; r < q; r++)
                    {
                        var x = itemList[o][p][r].x;
                        var y = itemList[o][p][r].y;

                        manager.EachTapUserAnswerHistories[questionIndex][o][p].Add(new Vector2(x, y));
                    }
                }
            }
        }

        // At historyLimit or more entries, the oldest is removed before the append. With a limit
        // of 10 and 10 snapshots, the first goes and the new one makes 10 again.
        if (manager.EachTapUserAnswerHistories[questionIndex].Count >= historyLimit)
        {
            manager.EachTapUserAnswerHistories[questionIndex].RemoveAt(0);
        }

        var currenthistory = new List<List<Vector2>>();

        // Each point is copied into new lists, so editing TapUserAnswers later leaves this
        // snapshot unchanged.
        for (int j = 0; j < answerLength; j++) // j=回答欄の数はタップ位置の数と一致する
        {
            var tap_position_x_count = manager.TapUserAnswers[j].Count;

            var u_a_e_q_item = new List<Vector2>();
            currenthistory.Add(u_a_e_q_item);

            for (int k = 0; k < tap_position_x_count; k++)
            {
                var x = manager.TapUserAnswers[j][k].x;
                var y = manager.TapUserAnswers[j][k].y;

                var d = new Vector2(x, y);
                currenthistory[j].Add(d);
            }

        }

        manager.EachTapUserAnswerHistories[questionIndex].Add(currenthistory);

        // The current index moves to the new last entry, so a save made after stepping back
        // discards the forward snapshots above.
        var lastIndex = manager.EachTapUserAnswerHistories[questionIndex].Count - 1;
        manager.CurrentHistoryIndex[questionIndex] = lastIndex;
    }

    /// <summary>
    /// UserAnswersクラスのタップした位置を保存; ｑIdx:現在の問題番号
    /// </summary>
    public void UserTapHistoryLoad(int currentQuestionIndex)
    {
        var currentHistoryIndex = manager.CurrentHistoryIndex[currentQuestionIndex];
        
        // A current index outside 0 to count-1 leaves the answers unchanged, but TapAnswerResult
        // is still reset below.
        if (manager.EachTapUserAnswerHistories[currentQuestionIndex].Count > currentHistoryIndex && currentHistoryIndex >= 0)
        {
            // The snapshot is copied into new lists, so editing the loaded answers does not alter
            // the stored history.
            var library = new List<List<Vector2>>();
            int hcCount = manager.EachTapUserAnswerHistories[currentQuestionIndex][currentHistoryIndex].Count; //Collection = 各問題ごとの、タップした位置を記録したリスト（3次元リスト）

            for (var j = 0; j < hcCount; j++) //j=反映する回答欄の数
            {
                int uaCount = manager.EachTapUserAnswerHistories[currentQuestionIndex][currentHistoryIndex][j].Count;

                var libraryItem = new List<Vector2>();
                library.Add(libraryItem);

                for (var k = 0; k < uaCount; k++) //k=１つの回答欄にあるベクトル２の数
                {
                    var x = manager.EachTapUserAnswerHistories[currentQuestionIndex][currentHistoryIndex][j][k].x;
                    var y = manager.EachTapUserAnswerHistories[currentQuestionIndex][currentHistoryIndex][j][k].y;

                    var vector = new Vector2(x, y);
                    library[j].Add(vector);
                }
            }
            manager.TapUserAnswers = new List<List<Vector2>>();
            // The per-question key here is currentQuestionIndex + 1, so index 0 stores under key
            // 1. TapUserAnswers and that entry end up as the same list object.
            manager.TapUserAnswerEachQuestion[currentQuestionIndex + 1] = new List<List<Vector2>>();

            manager.TapUserAnswers = library;
            manager.TapUserAnswerEachQuestion[currentQuestionIndex + 1] = library;
        }

        //ボタンを押したら、再表示
        manager.TapAnswerResult = new List<List<List<bool>>>();

        // Each field i gets TapModelAnswerCount[i] empty bool lists. For example, counts {2,1}
        // give [[[],[]],[[]]].
        for (int i = 0; i < manager.TapAnswerFieldCount; i++)
        {
            List<List<bool>> TapAnswerResultList = new List<List<bool>>();
            for (int j = 0, x = manager.TapModelAnswerCount[i]; j < x; j++)
            {
                var TapAnswerResultItem = new List<bool>();
                TapAnswerResultList.Add(TapAnswerResultItem);
            }
            manager.TapAnswerResult.Insert(i, TapAnswerResultList);
        }

    }

    void OnDestroy()
    {
        manager = null;
        c = null;
    }
}
