/*
 * Saves, restores and keeps a step history for free-drawn lines, one point list per answer field.
 * In the saved record each field is a Lines object with a type and Points. In Manager it is a
 * Vector2 list in FreelineUserAnswerPoints keyed by field index, plus a per-field type in
 * LineType. FreelineUserAnswerSave copies Manager's points into Lines, and LoadFreelineUserAnswer
 * with LoadLineAnswer goes the other way. The history methods store copied snapshots per question,
 * trimmed after CurrentHistoryIndex and capped at historyLimit, and read one back into a new point
 * map.
 */
using System.Collections.Generic;
using UnityEngine;

public class FreelineSaveSetting : MonoBehaviour
{
    private Manager manager;
    private Controller c;

    private void Awake()
    {
        manager = FindObjectOfType<Manager>();
        c = FindObjectOfType<Controller>();
    }

    /// <summary>
    /// フリー線引き問題のユーザー回答データの初期化
    /// </summary>
    /// <param name="l">線の回答データ</param>
    public void FreelineSaveDataInithialize(Lines l)
    {
        LinesDataInithialize(l);
    }
    public void LinesDataInithialize(Lines l)
    {
        // New lines are local. LoadLineAnswer maps a null, empty or world type to world.
        l.type = "local";
        l.points = new List<Points>();
    }

    /// <summary>
    /// ユーザー回答の一つ一つが未回答であるかを判定
    /// </summary>
    /// <param name="llist">フリー線引き問題の回答リスト</param>
    /// <returns></returns>
    public int FreelineAnswerStatusCount(Lines[] llist)
    {
        int count = 0;
        for (int i = 0; i < llist.Length; i++)
        {
            // Counts the fields with no points; three lines with 0, 5 and 0 points give 2.
            if (llist[i].points.Count == 0)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// フリー線引き問題のユーザー回答を更新する
    /// </summary>
    /// <param name="llist"></param>
    /// <param name="aIdx"></param>
    public void FreelineUserAnswerSave(Lines[] llist, int aIdx)
    {
        // Each line's points are rebuilt from scratch from Manager's points for field i, copying x
        // and y into new Points, so no earlier saved points remain.
        for (int i = 0; i < llist.Length; i++)
        {
            Lines line = llist[i];
            // Reads the point count for field i, or zero when Manager has no list for it.
            int count = manager.FreelineUserAnswerPoints.ContainsKey(i) ? manager.FreelineUserAnswerPoints[i].Count : 0;

            line.points = new List<Points>();

            for (int j = 0; j < count; j++)
            {
                if (manager.FreelineUserAnswerPoints.ContainsKey(i))
                {
                    // Adding before indexing makes points[j] the element just added.
                    line.points.Add(new Points());
                    line.points[j].x = manager.FreelineUserAnswerPoints[i][j].x;
                    line.points[j].y = manager.FreelineUserAnswerPoints[i][j].y;
                }
            }
        }
    }

    /// <summary>
    /// 保存していたフリー線引き問題ユーザー回答をManagerに保存しなおす
    /// </summary>
    /// <param name="llist"></param>
    /// <param name="aIdx"></param>
    public void LoadFreelineUserAnswer(Lines[] llist, int aIdx)
    {
        // Ensures a point list exists for each field before LoadLineAnswer runs, because that
        // method skips the points of a field without one. llist needs at least
        // FreelineAnswerFieldCount lines.
        for (int i = 0; i < manager.FreelineAnswerFieldCount; i++)
        {
            if (!manager.FreelineUserAnswerPoints.ContainsKey(i))
            {
                manager.FreelineUserAnswerPoints.Add(i, new List<Vector2>());
            }
            Lines l = llist[i];
            LoadLineAnswer(l, i);
        }
    }

    /// <summary>
    /// フリー線引きの管理変数に線情報を反映させる
    /// </summary>
    /// <param name="l">回答の線の情報</param>
    /// <param name="ansIdx">回答欄のインデックス</param>
    public void LoadLineAnswer(Lines l, int ansIdx)
    {
        string localType = "";
        // Null, empty or world become world, and local stays local. Any other value is stored as
        // an empty string.
        if (l.type == null || l.type == "" || l.type == "world")
        {
            localType = "world";
        }
        else if (l.type == "local")
        {
            localType = "local";
        }
        // Add-or-replace, so repeated loads update the field's type.
        if (manager.LineType.ContainsKey(ansIdx))
        {
            manager.LineType[ansIdx] = localType;
        }
        else
        {
            manager.LineType.Add(ansIdx, localType);
        }
        //フリー線引き
        //保存しておいた現在の座標(world線の場合とlocal線は異なる)
        for (int k = 0, kMax = l.points.Count; k < kMax; k++)
        {
            // Points are appended to the existing list rather than replacing it. They are dropped
            // entirely when no list exists for ansIdx.
            if (manager.FreelineUserAnswerPoints.ContainsKey(ansIdx))
            {
                Vector2 position = new Vector2(l.points[k].x, l.points[k].y);
                manager.FreelineUserAnswerPoints[ansIdx].Add(position);
            }
        }
    }

    public Lines[] FreelineAnswerDataReset(int freelineLength)
    {
        // Returns freelineLength fresh local lines with no points; zero gives an empty array.
        Lines[] lines = new Lines[freelineLength];
        for (int i = 0; i < freelineLength; i++)
        {
            lines[i] = new Lines();
            Lines l = lines[i];
            LinesDataInithialize(l);
        }
        return lines;
    }

    /// <summary>
    /// フリー線引きの履修を履歴初期化
    /// </summary>
    /// <param name="q"></param>
    /// <param name="sq"></param>
    /// <param name="qIdx"></param>
    public void FreelineHistoryInithialize(Questions q, SaveQuestions sq, int qIdx, int answerLength)
    {
        List<List<Vector2>> freelineRows = new List<List<Vector2>>();
        for (int i = 0; i < answerLength; i++)
        {
            Lines lines_data = sq.lines[i];
            List<Vector2> freeline_row = new List<Vector2>();
            foreach (Points p in lines_data.points)
            {
                freeline_row.Add(new Vector2(p.x, p.y));
            }
            freelineRows.Add(freeline_row);
        }
        List<List<List<Vector2>>> user_answer_histories = new List<List<List<Vector2>>>();
        user_answer_histories.Add(freelineRows);

        manager.EachFreelineUserAnswerHistories.Add(qIdx, user_answer_histories);
    }

    /// <summary>
    /// ユーザーの履修を参照して各関数で必要な数のリスト配列を新規作成して履歴を保存する（フリー線引き問題）
    /// </summary>
    /// <param name="questionIndex"></param>
    /// <param name="answerLength"></param>
    /// <param name="historyLimit"></param>
    public void UserFreelineAnswerHistorySave(int questionIndex, int answerLength, int historyLimit)
    {
        // The field count comes from Manager, not from the argument.
        answerLength = manager.FreelineAnswerFieldCount;

        //現在の履歴の層より上に紐づく履歴の数が0を超えたら
        if (manager.EachFreelineUserAnswerHistories[questionIndex].Count - 1 > manager.CurrentHistoryIndex[questionIndex])
        {
            //現在の履歴インデックスの層より上に紐づく履歴を退避させる
            List<List<List<Vector2>>> freelineHistoryBackup = new List<List<List<Vector2>>>();

            // Keeps steps 0 through CurrentHistoryIndex as deep copies and drops the later steps.
            // With 6 steps and index 3, 4 remain. If historyLimit is 4, the oldest is then
            // removed, leaving 3, and the appended snapshot becomes index 3.
            for (int i = 0, iMax = manager.CurrentHistoryIndex[questionIndex] + 1; i < iMax; i++)
            {
                freelineHistoryBackup.Add(new List<List<Vector2>>());
                for (int j = 0, jMax = manager.EachFreelineUserAnswerHistories[questionIndex][i].Count; j < jMax; j++)
                {
                    freelineHistoryBackup[i].Add(new List<Vector2>());
                    for (int k = 0, kMax = manager.EachFreelineUserAnswerHistories[questionIndex][i][j].Count; k < kMax; k++)
                    {
                        float x = manager.EachFreelineUserAnswerHistories[questionIndex][i][j][k].x;
                        float y = manager.EachFreelineUserAnswerHistories[questionIndex][i][j][k].y;
                        Vector2 vector = new Vector2(x, y);
                        freelineHistoryBackup[i][j].Add(vector);
                    }
                }
            }

            //履歴の新規作成
            manager.EachFreelineUserAnswerHistories[questionIndex] = new List<List<List<Vector2>>>();

            //一番外側の要素数分繰り返し
            for (int i = 0; i < freelineHistoryBackup.Count; i++)
            {
                //回答履歴の配列を追加
                manager.EachFreelineUserAnswerHistories[questionIndex].Add(new List<List<Vector2>>());

                for (int j = 0; j < freelineHistoryBackup[i].Count; j++)
                {
                    //回答の配列を追加
                    manager.EachFreelineUserAnswerHistories[questionIndex][i].Add(new List<Vector2>());

                    for (int k = 0; k < freelineHistoryBackup[i][j].Count; k++)
                    {
                        float x = freelineHistoryBackup[i][j][k].x;
                        float y = freelineHistoryBackup[i][j][k].y;
                        Vector2 vector = new Vector2(x, y);
                        //回答の配列に座標を追加
                        manager.EachFreelineUserAnswerHistories[questionIndex][i][j].Add(vector);
                    }
                }
            }
        }
        //ユーザーの履修履歴の上限に達した場合
        if (manager.EachFreelineUserAnswerHistories[questionIndex].Count >= historyLimit)
        {
            //一番古い履歴を消去
            manager.EachFreelineUserAnswerHistories[questionIndex].RemoveAt(0);
        }

        List<List<Vector2>> currentFreelineHistory = new List<List<Vector2>>();
        // Snapshot of every field's points (none for a field Manager has no list for), copied so
        // further drawing does not change the stored entry.
        for (int i = 0; i < answerLength; i++)
        {
            currentFreelineHistory.Add(new List<Vector2>());
            int count = manager.FreelineUserAnswerPoints.ContainsKey(i) ? manager.FreelineUserAnswerPoints[i].Count : 0;
            for (int j = 0; j < count; j++)
            {
                float x = manager.FreelineUserAnswerPoints[i][j].x;
                float y = manager.FreelineUserAnswerPoints[i][j].y;
                Vector2 vector = new Vector2(x,y);
                currentFreelineHistory[i].Add(vector);
            }
        }

        //履修履歴にユーザーの回答を追加
        manager.EachFreelineUserAnswerHistories[questionIndex].Add(currentFreelineHistory);
        // The new snapshot becomes the current step.
        int lastIdx = manager.EachFreelineUserAnswerHistories[questionIndex].Count - 1;

        //現在の履修履歴が新たに保存した末尾の履修履歴をさすようにインデックスを変更
        manager.CurrentHistoryIndex[questionIndex] = lastIdx;
    }


    /// <summary>
    /// 現在の履歴インデックスを参考にユーザーの履修状態を更新する（フリー線引き問題）
    /// </summary>
    public void UserFreelineHistoryLoad(int currentQuestionIndex)
    {
        // When historyIndex is negative or past the last step, nothing changes. Otherwise a new
        // dictionary keyed 0 to n-1 replaces Manager's point map, so any field missing from the
        // step loses its points.
        int historyIndex = manager.CurrentHistoryIndex[currentQuestionIndex];

        //履修履歴の回答数が現在の履歴インデックスより大きい場合
        if (manager.EachFreelineUserAnswerHistories[currentQuestionIndex].Count > historyIndex && historyIndex >= 0)
        {
            //現在の履修状態を格納しておく変数
            Dictionary<int, List<Vector2>> currentFreelineUserAnswers = new Dictionary<int, List<Vector2>>();

            //回答欄の数だけ繰り返し
            for (int i = 0, iMax = manager.EachFreelineUserAnswerHistories[currentQuestionIndex][historyIndex].Count; i < iMax; i++)
            {
                // Every field in the step gets a key, even one with no points, so later
                // ContainsKey checks succeed for it.
                currentFreelineUserAnswers.Add(i, new List<Vector2>());
                //現在の回答欄の座標の数だけ繰り返し
                for (int j = 0, jMax = manager.EachFreelineUserAnswerHistories[currentQuestionIndex][historyIndex][i].Count; j < jMax; j++)
                {
                    float x = manager.EachFreelineUserAnswerHistories[currentQuestionIndex][historyIndex][i][j].x;
                    float y = manager.EachFreelineUserAnswerHistories[currentQuestionIndex][historyIndex][i][j].y;
                    Vector2 vector = new Vector2(x, y);
                    currentFreelineUserAnswers[i].Add(vector);
                }
            }

            manager.FreelineUserAnswerPoints = currentFreelineUserAnswers;
        }
    }
    void OnDestroy()
    {
        // Releases the references when the component is destroyed.
        manager = null;
        c = null;
    }
}
