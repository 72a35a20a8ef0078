/*
 * Keeps a marker answer as one rich-text string. It starts as the answer field's text, its status
 * is the number of times a fixed mark tag appears in it, and saving and loading copy the whole
 * string between UserAnswers and Manager. A per-question history of strings follows the same rules
 * as the other answer types: it is seeded with the saved text, trimmed after CurrentHistoryIndex
 * on save, capped at historyLimit by dropping the oldest step, and read back by index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MarkerSaveSetting : MonoBehaviour
{
    private Manager manager;
    private Controller c;

    private void Awake()
    {
        manager = FindObjectOfType<Manager>();
        c = FindObjectOfType<Controller>();
    }

    /// <summary>
    /// マーカー問題のユーザー回答データの初期化
    /// </summary>
    /// <param name="a">問題データ</param>
    /// <param name="u">ユーザー回答</param>
    public void MarkerSaveDataInithialize(AnswerFields a, UserAnswers u)
    {
        // The answer starts as the field's own text, so any mark tags already in that text are
        // counted from the start.
        u.user_marker_text = a.text;
    }

    /// <summary>
    /// ユーザー回答の未回答数を判定
    /// </summary>
    /// <param name="u">ユーザー回答</param>
    /// <returns></returns>
    public int MarkerAnswerStatusCount(UserAnswers u)
    {
        // Returns a count of tags, not just 0 or 1; a text containing the tag twice gives 2.
        return CountOf(u.user_marker_text, "<mark=#FF1DCEaa>");
    }

    /// <summary>
    /// 対象の文字列から特定の文字を含むかを判定し、含む場合はその数
    /// </summary>
    /// <param name="target"></param>
    /// <param name="strArray"></param>
    /// <returns></returns>
    private int CountOf(string target, params string[] strArray)
    {
        int count = 0;

        foreach (var strValue in strArray)
        {
            // Each search resumes just past the previous match, so occurrences are counted without
            // overlap. In "<m>a<m>" the tag "<m>" is found at 0 and 4, giving 2.
            int index = target.IndexOf(strValue, 0);
            while (index != -1)
            {
                ++count;
                index = target.IndexOf(strValue, index + strValue.Length);
            }
        }
        return count;
    }

    /// <summary>
    /// マーカー問題のユーザー回答を更新する
    /// </summary>
    /// <param name="u"></param>
    /// <param name="aIdx"></param>
    /// <param name="i"></param>
    public void MarkerUserAnswerSave(UserAnswers u, int aIdx, int i)
    {
        u.user_marker_text = manager.UserMarkerText;
    }

    /// <summary>
    /// sqに保存していたマーカーユーザー回答をManagerに保存しなおす
    /// </summary>
    /// <param name="sq"></param>
    /// <param name="smallQIdx"></param>
    /// <param name="eachTypeAnswersCount"></param>
    /// <param name="uIdx"></param>
    public void LoadMarkerUserAnswer(SaveQuestions sq, int smallQIdx, int eachTypeAnswersCount, int uIdx)
    {
        // Only user_answers[0] is read, whatever uIdx is.
        UserAnswers userData = sq.user_answers[0];
        manager.UserMarkerText = userData.user_marker_text;
        uIdx++;
    }

    /// <summary>
    /// マーカー問題の履修の初期化
    /// </summary>
    /// <param name="q"></param>
    /// <param name="sq"></param>
    /// <param name="qIdx"></param>
    /// <param name="answerLength"></param>
    public void MarkerHistoryInithialize(Questions q, SaveQuestions sq, int qIdx, int answerLength)
    {
        // Creates the question's history with the saved text as step 0. This must run before any
        // history save or load for qIdx.
        manager.EachMarkerUserAnswerHistories.Add(qIdx, new List<string>());
        string user_data = sq.user_answers[0].user_marker_text;

        manager.EachMarkerUserAnswerHistories[qIdx].Add(user_data);
    }

    /// <summary>
    /// ユーザーの履修を参照して各関数で必要な数のリスト配列を新規作成して履歴を保存する（マーカー問題）
    /// </summary>
    /// <param name="questionIndex"></param>
    /// <param name="answerLength"></param>
    /// <param name="historyLimit"></param>
    public void UserMarkerAnswerHistorySave(int questionIndex, int answerLength, int historyLimit)
    {
        //現在の履歴の層より上に紐づく履歴の数が0を超えたら
        if (manager.EachMarkerUserAnswerHistories[questionIndex].Count - 1 > manager.CurrentHistoryIndex[questionIndex])
        {
            //現在の履歴インデックスの層より上に紐づく履歴を退避させる
            List<string> backUpList = new List<string>();

            // Steps 0 through CurrentHistoryIndex are kept and later steps are dropped. For
            // example, 5 steps with index 1 keep 2 before the limit check.
            for (int i = 0, iMax = manager.CurrentHistoryIndex[questionIndex] + 1; i < iMax; i++)
            {
                string backUpString = manager.EachMarkerUserAnswerHistories[questionIndex][i];
                backUpList.Add(backUpString);
            }

            //履歴の新規作成
            manager.EachMarkerUserAnswerHistories[questionIndex] = new List<string>();
            for (int i = 0; i < backUpList.Count; i++)
            {
                //回答の配列に回答を追加
                manager.EachMarkerUserAnswerHistories[questionIndex].Add( backUpList[i]);
            }
        }
        //ユーザーの履修履歴の上限に達した場合
        if (manager.EachMarkerUserAnswerHistories[questionIndex].Count >= historyLimit)
        {
            //一番古い履歴を消去
            manager.EachMarkerUserAnswerHistories[questionIndex].RemoveAt(0);
        }

        //履修履歴にユーザーの回答を追加
        manager.EachMarkerUserAnswerHistories[questionIndex].Add( manager.UserMarkerText);
        // The new text becomes the current step.
        int lastIdx = manager.EachMarkerUserAnswerHistories[questionIndex].Count - 1;

        //現在の履修履歴が新たに保存した末尾の履修履歴をさすようにインデックスを変更
        manager.CurrentHistoryIndex[questionIndex] = lastIdx;
    }


    /// <summary>
    /// 現在の履歴インデックスを参考にユーザーの履修状態を更新する（マーカー問題）
    /// </summary>
    public void UserMarkerHistoryLoad(int currentQuestionIndex)
    {
        // An out-of-range index leaves UserMarkerText unchanged.
        int historyIndex = manager.CurrentHistoryIndex[currentQuestionIndex];

        //履修履歴の回答数が現在の履歴インデックスより大きい場合
        if (manager.EachMarkerUserAnswerHistories[currentQuestionIndex].Count > historyIndex && historyIndex >= 0)
        {
            //現在の履修インデックスの履歴の値を代入
            manager.UserMarkerText = manager.EachMarkerUserAnswerHistories[currentQuestionIndex][historyIndex];
        }
    }

    public void PreviewLoadMarkerAnswer(int smallIdx)
    {
        // Whatever UserMarkerText held is replaced by MarkerText.
        manager.UserMarkerText = manager.MarkerText;
    }
    void OnDestroy()
    {
        // Releases the references when the component is destroyed.
        manager = null;
        c = null;
    }
}
