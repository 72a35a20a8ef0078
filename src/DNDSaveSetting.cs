/*
 * Saves, restores and keeps a step history for drag-and-drop answers, where each answer field and
 * each dummy panel holds a list of dropped panel indexes. Save methods copy Manager's lists into
 * UserAnswers and DummyDropAnswers records, load methods append saved indexes back into Manager's
 * lists, and the status counts report how many lists are empty. Each history step is one list of
 * lists, with the answer fields first and the dummies after them. DNDHistoryInithialize seeds it
 * from the saved data, UserDragDropAnswerHistorySave trims, caps and extends it, and
 * UserDragDropHistoryLoad splits a step back into Manager's two lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class DNDSaveSetting : MonoBehaviour
{
    private Manager manager;
    /// <summary>
    /// Used only by DNDHistoryInithialize, to count the dummy panels of a question.
    /// </summary>
    private Controller c;

    private void Awake()
    {
        manager = FindObjectOfType<Manager>();
        c = FindObjectOfType<Controller>();
    }

    /// <summary>
    /// ドラッグドロップ問題のユーザー回答データの初期化
    /// </summary>
    /// <param name="u">ユーザー回答</param>
    public void DragDropSaveDataInithialize(UserAnswers u)
    {
        // An empty index list counts as unanswered in DragDropAnswerStatusCount.
        u.answer_drop_indexes = new List<int>();
    }

    /// <summary>
    /// ドラッグドロップのダミー回答データ初期化
    /// </summary>
    /// <param name="sq">保存用問題データ</param>
    /// <param name="dummyCount">ダミー数</param>
    public void DummyDragDropPanelDataInithialize(SaveQuestions sq, int dummyCount)
    {
        // The array is replaced only when dummyCount is positive. For zero or less, the existing
        // sq.dummy_drop_answers is kept and the loop below does nothing.
        if (dummyCount > 0)
        {
            sq.dummy_drop_answers = new DummyDropAnswers[dummyCount];
        }
        for (int i = 0; i < dummyCount; i++)
        {
            sq.dummy_drop_answers[i] = new DummyDropAnswers();
            sq.dummy_drop_answers[i].answer_drop_indexes = new List<int>();
        }
    }

    /// <summary>
    /// ユーザー回答の一つ一つが未回答であるかを判定
    /// </summary>
    /// <param name="u">ユーザー回答</param>
    /// <returns></returns>
    public int DragDropAnswerStatusCount(UserAnswers u)
    {
        int count = 0;
        // Returns 1 for an empty drop list, else 0. A field with any dropped index counts as
        // answered.
        if (u.answer_drop_indexes.Count == 0)
        {
            count++;
        }

        return count;
    }
    /// <summary>
    /// ドラッグドロップのダミーの未回答チェック
    /// </summary>
    /// <param name="dalist">ダミー回答リスト</param>
    /// <returns></returns>
    public int DummyDragDropAnswerStatusCount(DummyDropAnswers[] dalist)
    {
        int count = 0;
        // Counts the dummies with nothing dropped; dummies holding 0, 2 and 0 indexes give 2.
        for (int i = 0; i < dalist.Length; i++)
        {
            if (dalist[i].answer_drop_indexes.Count == 0)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// ユーザー回答の保存
    /// </summary>
    /// <param name="u"></param>
    /// <param name="aIdx"></param>
    /// <param name="i"></param>
    public void DragDropUserAnswerSave(UserAnswers u, int aIdx, int i)
    {
        // Manager's list at position i is assigned to u, so i must be a valid index into
        // AnswerDropPanelIndexList.
        u.answer_drop_indexes = manager.AnswerDropPanelIndexList[i];
    }
    public void DummyDragDropUserAnswerSave(DummyDropAnswers[] dalist)
    {
        // dalist[i] pairs with Manager's dummy list i, so Manager must hold at least dalist.Length
        // dummy lists.
        for (int i = 0; i < dalist.Length; i++)
        {
            dalist[i].answer_drop_indexes = manager.AnswerDummyDropPanelIndexList[i];
        }
    }

    /// <summary>
    /// sqに保存していたドラッグドロップユーザー回答をManagerに保存しなおす
    /// </summary>
    /// <param name="sq"></param>
    /// <param name="smallQIdx"></param>
    /// <param name="eachTypeAnswersCount"></param>
    /// <param name="uIdx"></param>
    public void LoadDragDropUserAnswer(SaveQuestions sq, int smallQIdx, int eachTypeAnswersCount, int uIdx)
    {
        // Saved answers are read consecutively from uIdx, one per answer field. With uIdx 2 and
        // DragDropAnswerCount 3, user_answers 2, 3 and 4 fill fields 0, 1 and 2. Values are
        // appended to Manager's lists, which must already exist for each field; anything they
        // already hold is kept.
        for (int i = 0; i < manager.DragDropAnswerCount; i++)
        {
            UserAnswers userData = sq.user_answers[uIdx];
            for (int j = 0; j < userData.answer_drop_indexes.Count; j++)
            {
                manager.AnswerDropPanelIndexList[i].Add(userData.answer_drop_indexes[j]);
            }
            uIdx++;
        }
    }

    /// <summary>
    /// sqのドラッグドロップのダミーのユーザーデータをManagerに保存
    /// </summary>
    /// <param name="dmlist"></param>
    public void LoadDummyDragDropUserAnswer(DummyDropAnswers[] dmlist)
    {
        // Dummy i is read from dmlist[i], so dmlist needs at least DummyDragDropAnswerCount
        // entries. Values are appended to Manager's existing dummy lists.
        for (int i = 0; i < manager.DummyDragDropAnswerCount; i++)
        {
            DummyDropAnswers dmData = dmlist[i];
            for (int j = 0; j < dmData.answer_drop_indexes.Count; j++)
            {
                manager.AnswerDummyDropPanelIndexList[i].Add(dmData.answer_drop_indexes[j]);
            }
        }
    }

    /// <summary>
    /// 空欄番号から履修履歴を初期化
    /// </summary>
    /// <param name="q"></param>
    /// <param name="sq"></param>
    /// <param name="qIdx"></param>
    public void DNDHistoryInithialize(Questions q, SaveQuestions sq, int qIdx, int answerLength)
    {
        // Builds history step 0 with the answer fields first, from user_answers 0 to
        // answerLength-1, then one list per dummy. UserDragDropHistoryLoad relies on this order to
        // tell fields from dummies.
        List<List<int>> rowARow = new List<List<int>>();
        for (int i = 0; i < answerLength; i++)
        {
            UserAnswers user_data = sq.user_answers[i];
            rowARow.Add(user_data.answer_drop_indexes);
        }
        List<Areas> areas = q.answer_fields[0].areas;
        // The dummy count comes from the first answer field's areas through Controller, so
        // sq.dummy_drop_answers must have at least that many entries.
        int dCount = c.DummyPanelCount(areas);
        for (int i = 0; i < dCount; i++)
        {
            DummyDropAnswers dd_data = sq.dummy_drop_answers[i];
            rowARow.Add(dd_data.answer_drop_indexes);
        }
        List<List<List<int>>> user_answer_histories = new List<List<List<int>>>();
        user_answer_histories.Add(rowARow);

        manager.EachDragDropUserAnswerHistories.Add(qIdx, user_answer_histories);
    }

    /// <summary>
    /// ユーザーの履修を参照して各関数で必要な数のリスト配列を新規作成して履歴を保存する（ドラッグドロップ問題）
    /// </summary>
    /// <param name="questionIndex"></param>
    /// <param name="answerLength"></param>
    /// <param name="historyLimit"></param>
    public void UserDragDropAnswerHistorySave(int questionIndex, int answerLength, int historyLimit)
    {
        // The argument is replaced by Manager's field count, which also fixes where the dummy
        // lists start in the snapshot.
        answerLength = manager.DragDropAnswerCount;

        int dummyCount = manager.DummyDragDropAnswerCount;

        //現在の履歴の層より上に紐づく履歴の数が0を超えたら
        if (manager.EachDragDropUserAnswerHistories[questionIndex].Count - 1 > manager.CurrentHistoryIndex[questionIndex])
        {
            
            //現在の履歴インデックスの層より上に紐づく履歴を退避させる
            List<List<List<int>>> backUpHistories = new List<List<List<int>>>();

            // Keeps steps 0 through CurrentHistoryIndex as deep copies and drops the steps after
            // it. For example, 4 steps with index 1 keep 2. The history is then rebuilt from these
            // copies.
            for (int i = 0, iMax = manager.CurrentHistoryIndex[questionIndex] + 1; i < iMax; i++)
            {
                backUpHistories.Add(new List<List<int>>());
                for (int j = 0, jMax = manager.EachDragDropUserAnswerHistories[questionIndex][i].Count;j < jMax;j++)
                {
                    backUpHistories[i].Add(new List<int>());
                    for(int k = 0, kMax = manager.EachDragDropUserAnswerHistories[questionIndex][i][j].Count;k < kMax;k++)
                    {
                        int value = manager.EachDragDropUserAnswerHistories[questionIndex][i][j][k];
                        backUpHistories[i][j].Add(value);
                    }
                }
            }

            //履歴の新規作成
            manager.EachDragDropUserAnswerHistories[questionIndex] = new List<List<List<int>>>();

            //一番外側の要素数分繰り返し
            for (int i = 0; i < backUpHistories.Count; i++)
            {
                //回答履歴の配列を追加
                manager.EachDragDropUserAnswerHistories[questionIndex].Add(new List<List<int>>());

                for (int j = 0; j < backUpHistories[i].Count; j++)
                {
                    //回答の配列を追加
                    manager.EachDragDropUserAnswerHistories[questionIndex][i].Add(new List<int>());

                    for (int k = 0; k < backUpHistories[i][j].Count; k++)
                    {
                        int answerIdx = backUpHistories[i][j][k];
                        //回答の配列に回答のLIST化時点でのインデックス値を追加
                        manager.EachDragDropUserAnswerHistories[questionIndex][i][j].Add(answerIdx);
                    }
                }
            }
        }
        //ユーザーの履修履歴の上限に達した場合
        if (manager.EachDragDropUserAnswerHistories[questionIndex].Count >= historyLimit)
        {
            //一番古い履歴を消去
            manager.EachDragDropUserAnswerHistories[questionIndex].RemoveAt(0);
        }

        //回答内容の取得
        List<List<int>> current_user_answers_history = new List<List<int>>();
        // The snapshot copies values, with answer fields at positions 0 to answerLength-1 and
        // dummy i at answerLength + i. With 2 fields and 1 dummy the step is [field0, field1,
        // dummy0].
        for (int i = 0; i < answerLength; i++)
        {
            current_user_answers_history.Add(new List<int>());
            for (int j = 0; j < manager.AnswerDropPanelIndexList[i].Count; j++)
            {
                int answerIdx = manager.AnswerDropPanelIndexList[i][j];
                current_user_answers_history[i].Add(answerIdx);
            }
        }
        for (int i = 0; i < dummyCount;i++)
        {
            current_user_answers_history.Add(new List<int>());
            for(int j = 0; j < manager.AnswerDummyDropPanelIndexList[i].Count;j++)
            {
                int answerIdx = manager.AnswerDummyDropPanelIndexList[i][j];
                // Offset by answerLength so that the dummies follow the answer fields.
                current_user_answers_history[answerLength + i].Add(answerIdx);
            }
        }

        //履修履歴にユーザーの回答を追加
        manager.EachDragDropUserAnswerHistories[questionIndex].Add(current_user_answers_history);
        // The new step becomes current, so a following history load restores exactly this
        // snapshot.
        int lastIdx = manager.EachDragDropUserAnswerHistories[questionIndex].Count - 1;

        //現在の履修履歴が新たに保存した末尾の履修履歴をさすようにインデックスを変更
        manager.CurrentHistoryIndex[questionIndex] = lastIdx;

    }

    /// <summary>
    /// 現在の履歴インデックスを参考にユーザーの履修状態を更新する（ドラッグドロップ問題）
    /// </summary>
    public void UserDragDropHistoryLoad(int currentQuestionIndex)
    {
        // Manager's lists are replaced only when historyIndex is valid; otherwise they are left as
        // they were.
        int historyIndex = manager.CurrentHistoryIndex[currentQuestionIndex];
        int answerLength = manager.DragDropAnswerCount;
        int dummyCount = manager.DummyDragDropAnswerCount;

        //履修履歴の回答数が現在の履歴インデックスより大きい場合
        if (manager.EachDragDropUserAnswerHistories[currentQuestionIndex].Count > historyIndex && historyIndex >= 0)
        {
            //現在の履修状態を格納しておく変数
            List<List<int>> currentDropPanelIndexList = new List<List<int>>();
            List<List<int>> currentDummyDropPanelIndexList = new List<List<int>>();

            //履歴の数だけ繰り返し
            for (int i = 0, iMax = manager.EachDragDropUserAnswerHistories[currentQuestionIndex][historyIndex].Count; i < iMax; i++)
            {
                //回答欄かダミーか
                if (i < manager.DragDropAnswerCount)
                {
                    //回答欄の回答数追加
                    currentDropPanelIndexList.Add(new List<int>());

                    //現在の回答欄の回答数繰り返し
                    for (int j = 0, jMax = manager.EachDragDropUserAnswerHistories[currentQuestionIndex][historyIndex][i].Count; j < jMax; j++)
                    {
                        //現在の履修状態に現在の履修インデックスの履歴の値を上から順にすべて追加
                        int value = manager.EachDragDropUserAnswerHistories[currentQuestionIndex][historyIndex][i][j];
                        currentDropPanelIndexList[i].Add(value);
                    }
                }
                else if (i >= answerLength && i < answerLength + dummyCount)
                {
                    // Positions past the answer fields map to dummies; with 2 answer fields,
                    // position 2 is dummy 0. Positions at or past answerLength + dummyCount are
                    // ignored.
                    int dummyCurrentIdx = i - answerLength;
                    currentDummyDropPanelIndexList.Add(new List<int>());
                    for (int j = 0, jMax = manager.EachDragDropUserAnswerHistories[currentQuestionIndex][historyIndex][i].Count;j < jMax;j++)
                    {
                        int value = manager.EachDragDropUserAnswerHistories[currentQuestionIndex][historyIndex][i][j];
                        currentDummyDropPanelIndexList[dummyCurrentIdx].Add(value);
                    }
                }
            }
            // Fresh lists replace Manager's, so the stored history step is not shared with the
            // working state.
            manager.AnswerDropPanelIndexList = currentDropPanelIndexList;
            manager.AnswerDummyDropPanelIndexList = currentDummyDropPanelIndexList;
        }
    }
    void OnDestroy()
    {
        // Releases the references when the component is destroyed.
        manager = null;
        c = null;
    }
}
