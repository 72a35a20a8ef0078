/*
 * Saves, restores and steps through the history of a line-connection answer, held as two integer
 * rows, top and bottom, in the scene's Manager. ConnectLineSaveDataInithialize and
 * ConnectLineUserAnswerSave fill a UserAnswers record, and LoadConnectLineUserAnswer moves the
 * saved rows back into Manager and its per-question maps. CombiHistoryInithialize seeds a
 * question's top and bottom histories with the saved rows. UserConnectAnswerHistorySave then drops
 * the steps after CurrentHistoryIndex, caps the length and appends a copy of the current rows, and
 * UserConnectLineHistoryLoad rebuilds the rows from the step at that index. Awake must run first,
 * and a question's history must be seeded before it is saved to or loaded from.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CombiSaveSetting : MonoBehaviour
{
    /// <summary>
    /// The scene Manager, found in Awake. Every method below reads or writes its answer rows,
    /// per-question maps, histories and CurrentHistoryIndex, so a call made before Awake hits a
    /// null reference.
    /// </summary>
    private Manager manager;
    private Controller c;

    private void Awake()
    {
        // FindObjectOfType returns the first active loaded object of the type, or null when the
        // scene has none.
        manager = FindObjectOfType<Manager>();
        c = FindObjectOfType<Controller>();
    }

    /// <summary>
    /// 結線問題のユーザー回答データの初期化
    /// </summary>
    /// <param name="u">ユーザー回答</param>
    public void ConnectLineSaveDataInithialize(UserAnswers u)
    {
        // Fresh empty rows mark the answer as blank. ConnectAnswerStatusCount counts an empty row
        // as unanswered, because All over no elements is true.
        u.connect_line_user_answer_top = new List<int>();
        u.connect_line_user_answer_bottom = new List<int>();
        u.self_grade_status = true;
    }

    /// <summary>
    /// ユーザー回答の一つ一つが未回答であるかを判定
    /// </summary>
    /// <param name="u">ユーザー回答</param>
    /// <returns></returns>
    public int ConnectAnswerStatusCount(UserAnswers u)
    {
        int count = 0;
        // Returns 1 when either row is empty or all zeros, otherwise 0. For example, top [0,0]
        // with bottom [2,1] gives 1, while top [1,0] with bottom [2,1] gives 0.
        if(u.connect_line_user_answer_top.All(value => value == 0)
            || u.connect_line_user_answer_bottom.All(value => value == 0))
        {
            count++;
        }

        return count;
    }

    /// <summary>
    /// 結線問題のユーザー回答を更新する
    /// </summary>
    /// <param name="u"></param>
    /// <param name="aIdx"></param>
    /// <param name="i"></param>
    public void ConnectLineUserAnswerSave(UserAnswers u, int aIdx,int i)
    {
        // Only i equal to 0 stores anything; any other i leaves u untouched. The stored rows are
        // whatever Manager's row properties return at the moment of the call.
        if (i == 0)
        {
            u.connect_line_user_answer_top = new List<int>();
            u.connect_line_user_answer_bottom = new List<int>();
            u.connect_line_user_answer_top = manager.ConnectLineUserAnswersTopRow;
            u.connect_line_user_answer_bottom = manager.ConnectLineUserAnswersBottomRow;
        }
    }

    /// <summary>
    /// sqに保存していた結線問題ユーザー回答をManagerに保存しなおす
    /// </summary>
    /// <param name="sq"></param>
    /// <param name="smallQIdx"></param>
    /// <param name="eachTypeAnswersCount"></param>
    /// <param name="uIdx"></param>
    public void LoadConnectLineUserAnswer(SaveQuestions sq, int smallQIdx, int eachTypeAnswersCount, int uIdx)
    {
        // Only user_answers[0] is read, whatever uIdx is.
        UserAnswers userData = sq.user_answers[0];
        // Per-question map keys are one less than CurrentQuestionIndex; for example,
        // CurrentQuestionIndex 3 stores under key 2.
        int questionIndex = manager.CurrentQuestionIndex - 1;
        int topRowCounts = userData.connect_line_user_answer_top.Count;
        int bottomRowCounts = userData.connect_line_user_answer_bottom.Count;
        // Saved rows replace Manager's rows only when both are non-empty. If either is empty,
        // Manager keeps its current rows, and those are what the maps below receive.
        if (topRowCounts != 0 && bottomRowCounts != 0)
        {
            manager.ConnectLineUserAnswersTopRow = userData.connect_line_user_answer_top;
            manager.ConnectLineUserAnswersBottomRow = userData.connect_line_user_answer_bottom;
        }
        // Add-or-replace, so reloading the same question overwrites the entry instead of adding it
        // a second time.
        if (!manager.ConnectLineUserAnswerTopEachQuestion.ContainsKey(questionIndex))
        {
            manager.ConnectLineUserAnswerTopEachQuestion.Add(questionIndex, manager.ConnectLineUserAnswersTopRow);
        }
        else
        {
            manager.ConnectLineUserAnswerTopEachQuestion[questionIndex] = manager.ConnectLineUserAnswersTopRow;
        }
        if(!manager.ConnectLineUserAnswerBottomEachQuestion.ContainsKey(questionIndex))
        {
            manager.ConnectLineUserAnswerBottomEachQuestion.Add(questionIndex, manager.ConnectLineUserAnswersBottomRow);
        }
        else
        {
            manager.ConnectLineUserAnswerBottomEachQuestion[questionIndex] = manager.ConnectLineUserAnswersBottomRow;
        }
        uIdx++;
    }

    /// <summary>
    /// 履修のインデックスから履修履歴を初期化する
    /// </summary>
    /// <param name="q"></param>
    /// <param name="sq"></param>
    /// <param name="qIdx"></param>
    /// <param name="answerLength"></param>
    public void CombiHistoryInithialize(Questions q, SaveQuestions sq, int qIdx, int answerLength)
    {
        List<int> topRows = new List<int>();
        List<int> bottomRows = new List<int>();
        // Step 0 of the history is the saved rows as loaded, so a history load at index 0 restores
        // the saved state.
        UserAnswers user_data = sq.user_answers[0];
        topRows = user_data.connect_line_user_answer_top;
        bottomRows = user_data.connect_line_user_answer_bottom;

        List<List<int>> rowARow = new List<List<int>>();
        List<List<int>> rowBRow = new List<List<int>>();

        rowARow.Add(topRows);
        rowBRow.Add(bottomRows);

        // These histories are Dictionaries, since they are passed as one to
        // ConnectLineSaveHistoryBackupList. Add therefore throws if qIdx already has a history, so
        // this must run exactly once per question, before any history save or load.
        manager.EachConnectTopUserAnswerHistories.Add(qIdx, rowARow);
        manager.EachConnectBottomUserAnswerHistories.Add(qIdx, rowBRow);
    }

    /// <summary>
    /// ユーザーの履修を参照して各関数で必要な数のリスト配列を新規作成して履歴を保存する
    /// </summary>
    /// <param name="questionIndex"></param>
    /// <param name="answerLength"></param>
    /// <param name="historyLimit"></param>
    public void UserConnectAnswerHistorySave(int questionIndex, int answerLength, int historyLimit)
    {
        //結線のみ一つの結線箇所に対して回答が２つあるため、回答の数は１つとする
        answerLength = 1;

        // Top and bottom histories are trimmed and capped separately, but CurrentHistoryIndex is
        // one shared value per question and is finally set from the top history's length. Example:
        // 5 steps with current index 2 keep steps 0 to 2, which is 3 steps. With a limit of 3 the
        // oldest is then removed, the new step is appended, and the index becomes 2.
        List<List<int>> topHistoryBackup = new List<List<int>>();
        List<List<int>> bottomHistoryBackup = new List<List<int>>();
        //現在の履歴の層より上に紐づく履歴の数が0を超えたら
        if (manager.EachConnectTopUserAnswerHistories[questionIndex].Count - 1 > manager.CurrentHistoryIndex[questionIndex])
        {
            //現在の履歴インデックスの層より上に紐づく履歴を退避させる
            topHistoryBackup = ConnectLineSaveHistoryBackupList(questionIndex, manager.EachConnectTopUserAnswerHistories);

            //履歴の新規作成
            manager.EachConnectTopUserAnswerHistories[questionIndex] = new List<List<int>>();

            //一番外側の要素数分繰り返し
            for (int i = 0; i < topHistoryBackup.Count; i++)
            {
                //回答履歴と回答の配列を作成・追加
                manager.EachConnectTopUserAnswerHistories[questionIndex].Add(new List<int>());

                for (int k = 0; k < topHistoryBackup[i].Count; k++)
                {
                    int topValue = topHistoryBackup[i][k];

                    manager.EachConnectTopUserAnswerHistories[questionIndex][i].Add(topValue);
                }
            }
        }
        // The bottom row is trimmed against the same shared index, so both histories are cut at
        // the same step.
        if (manager.EachConnectBottomUserAnswerHistories[questionIndex].Count - 1 > manager.CurrentHistoryIndex[questionIndex])
        {
            //現在の履歴インデックスの層より上に紐づく履歴を退避させる
            bottomHistoryBackup = ConnectLineSaveHistoryBackupList(questionIndex, manager.EachConnectBottomUserAnswerHistories);

            //履歴の新規作成
            manager.EachConnectBottomUserAnswerHistories[questionIndex] = new List<List<int>>();

            //一番外側の要素数分繰り返し
            for (int i = 0; i < bottomHistoryBackup.Count; i++)
            {
                //回答履歴と回答の配列を作成・追加
                manager.EachConnectBottomUserAnswerHistories[questionIndex].Add(new List<int>());

                for (int k = 0; k < bottomHistoryBackup[i].Count; k++)
                {
                    int bottomValue = bottomHistoryBackup[i][k];

                    manager.EachConnectBottomUserAnswerHistories[questionIndex][i].Add(bottomValue);
                }
            }

        }

        //ユーザーの履修履歴の上限に達した場合
        if (manager.EachConnectTopUserAnswerHistories[questionIndex].Count >= historyLimit)
        {
            //一番古い履歴を消去
            manager.EachConnectTopUserAnswerHistories[questionIndex].RemoveAt(0);

        }
        // The bottom row is capped on its own. When both histories have equal length they lose
        // their oldest step together, which keeps top and bottom steps aligned by position.
        if (manager.EachConnectBottomUserAnswerHistories[questionIndex].Count >= historyLimit)
        {
            manager.EachConnectBottomUserAnswerHistories[questionIndex].RemoveAt(0);
        }

        // Values are copied into new lists, so later edits to Manager's rows do not alter the
        // stored step.
        List<int> currentTopAnswers = new List<int>();
        List<int> currentBottomAnswers = new List<int>();

        for (int i = 0; i < manager.ConnectLineUserAnswersTopRow.Count; i++)
        {
            int topAnswerIdx = manager.ConnectLineUserAnswersTopRow[i];
            currentTopAnswers.Add(topAnswerIdx);
        }
        for (int i = 0; i < manager.ConnectLineUserAnswersBottomRow.Count; i++)
        {
            int bottomAnswerIdx = manager.ConnectLineUserAnswersBottomRow[i];
            currentBottomAnswers.Add(bottomAnswerIdx);
        }

        //履修履歴にユーザーの回答を追加
        manager.EachConnectTopUserAnswerHistories[questionIndex].Add(currentTopAnswers);
        manager.EachConnectBottomUserAnswerHistories[questionIndex].Add(currentBottomAnswers);
        // Taken from the top history only. After trimming to 3 steps, capping to 2 and appending,
        // it is 2.
        int lastIdx = manager.EachConnectTopUserAnswerHistories[questionIndex].Count - 1;

        //現在の履修履歴が新たに保存した末尾の履修履歴をさすようにインデックスを変更
        manager.CurrentHistoryIndex[questionIndex] = lastIdx;
    }

    /// <summary>
    /// 指定の層より上の履歴を退避させるためのリストを作成（結線問題）
    /// </summary>
    /// <param name="questionIndex"></param>
    /// <param name="eachConnectHistories">上or下</param>
    /// <returns></returns>
    public List<List<int>> ConnectLineSaveHistoryBackupList(int questionIndex, Dictionary<int, List<List<int>>> eachConnectHistories)
    {
        // Copies steps 0 through CurrentHistoryIndex into new lists and drops the later ones. An
        // index at or past the step count would throw, which is why the caller first checks that
        // more steps exist. A negative index yields an empty list.
        List<List<int>> backupHistories = new List<List<int>>();
        //現在の履修インデックスの列を基準に繰り返し
        for (int i = 0, iMax = manager.CurrentHistoryIndex[questionIndex] + 1; i < iMax; i++)
        {
            //履歴バックアップのリストを取得
            backupHistories.Add(new List<int>());

            //履歴数繰り返し取得
            for (int j = 0, jMax = eachConnectHistories[questionIndex][i].Count;j < jMax; j++)
            {
                int value = eachConnectHistories[questionIndex][i][j];
                //回答バックアップの配列に履歴を追加
                backupHistories[i].Add(value);
            }
        }
        return backupHistories;
    }

    /// <summary>
    /// 現在の履歴インデックスを参考にユーザーの履修状態を更新する（結線問題）
    /// </summary>
    public void UserConnectLineHistoryLoad(int currentQuestionIndex)
    {
        // The working rows and the per-question entries are cleared first. A negative index, or
        // one past the last step, therefore leaves them empty rather than holding the previous
        // values.
        int historyIndex = manager.CurrentHistoryIndex[currentQuestionIndex];
        manager.ConnectLineUserAnswersTopRow = new List<int>();
        manager.ConnectLineUserAnswerTopEachQuestion[currentQuestionIndex] = new List<int>();
        //履修履歴の回答数が現在の履歴インデックスより大きい場合
        if (manager.EachConnectTopUserAnswerHistories[currentQuestionIndex].Count > historyIndex && historyIndex >= 0)
        {
            //履歴の数だけ繰り返し
            for (int j = 0, jMax = manager.EachConnectTopUserAnswerHistories[currentQuestionIndex][historyIndex].Count; j < jMax; j++)
            {
                //現在の履修状態に現在の履修インデックスの履歴の値を上から順にすべて追加
                int value = manager.EachConnectTopUserAnswerHistories[currentQuestionIndex][historyIndex][j];
                // The same values go into both Manager's working row and the question's entry,
                // which stay separate lists with equal contents.
                manager.ConnectLineUserAnswersTopRow.Add(value);
                manager.ConnectLineUserAnswerTopEachQuestion[currentQuestionIndex].Add(value);
            }
        }

        // The bottom row is restored from the same historyIndex, checked against the bottom
        // history's own length.
        manager.ConnectLineUserAnswersBottomRow = new List<int>();
        manager.ConnectLineUserAnswerBottomEachQuestion[currentQuestionIndex] = new List<int>();
        if (manager.EachConnectBottomUserAnswerHistories[currentQuestionIndex].Count > historyIndex && historyIndex >= 0)
        {
            for (int j = 0, jMax = manager.EachConnectBottomUserAnswerHistories[currentQuestionIndex][historyIndex].Count; j < jMax; j++)
            {
                int value = manager.EachConnectBottomUserAnswerHistories[currentQuestionIndex][historyIndex][j];
                manager.ConnectLineUserAnswersBottomRow.Add(value);
                manager.ConnectLineUserAnswerBottomEachQuestion[currentQuestionIndex].Add(value);
            }
        }
    }
    void OnDestroy()
    {
        // Releases the references when the component is destroyed.
        manager = null;
        c = null;
    }
}
