/*
 * Sets up Manager's line-connecting state for a question whose first answer field (aIdx 0) has
 * type "H", with an upper row and a lower row of panels. InitCombiValue has to run first. It sizes
 * the row-type and relation-id arrays to upper plus lower count, and it creates new text
 * dictionaries and a new pen-colour list. SetCombiData then fills them: upper panels go at indexes
 * 0 to upper-1 and lower panels follow. Any other field index or type leaves Manager untouched in
 * both methods.
 */
using System.Collections.Generic;
using UnityEngine;

public class CombiSetting : MonoBehaviour
{
    // manager
    Manager manager;
    Controller c;

    void Awake()
    {
        // Both lookups happen once, so a Manager must already be in the scene when this component
        // wakes.
        manager = FindObjectOfType<Manager>();
        c = FindObjectOfType<Controller>();
    }

    /// <summary>
    /// 組み合わせ合わせの初期化
    /// </summary>
    public void InitCombiValue(AnswerFields a, int aIdx)
    {
        string qtype = a.type;
      
        // 全回答タイプの情報を参照して、組み合わせ合わせ（上下ペア）での回答が作られるのは問題内の最初のモデル回答タイプのみと設定
        // aIdx == 0 (modelAnswerDataListにおいて)
        if (aIdx == 0 && qtype == "H")
        {
            // These counts size every panel array. For example, 3 upper and 4 lower items give 7
            // panels and, by integer division, 3 combinations.
            int topRowItemCount = a.upper.Count;
            int bottomRowItemCount = a.lower.Count;

            // 描画パネル数
            manager.ConnectLinePanelCount = topRowItemCount + bottomRowItemCount;

            // 線を引く前の確認用のパネル組み合わせの数（パネルひとつをタップしたら、同じ配列パターンのパネル位置がもうひとつタップされる形をとる）
            manager.ConnectLineCombinationNum = manager.ConnectLinePanelCount / 2;
            // 上、下どっちのパネルか
            manager.ConnectLineRowType = new int[manager.ConnectLinePanelCount];
            // つながっているパネルのID
            manager.ConnectLineRelationId = new string[manager.ConnectLinePanelCount];
            // ユーザー回答
            manager.ConnectLineUserAnswersTopRow = new List<int>();
            // Each qualifying call starts both user-answer lists empty, discarding any earlier
            // answers.
            manager.ConnectLineUserAnswersBottomRow = new List<int>();

            // ラインパネルの上要素の文字 @version 4.8.0
            manager.ConnectLineUpperTexts = new Dictionary<int, string>();
            // ラインパネルの下要素の文字 @version 4.8.0
            manager.ConnectLineLowerTexts = new Dictionary<int, string>();

            // ペン（インク）の色
            manager.PenColor = new List<string>();

        }
    }

    /// <summary>
    /// モデル解答データを格納するModelAnwerクラスに設定をまとめて行う場所（簡略化）
    /// </summary>
    public void SetCombiData(AnswerFields a, int aIdx)
    {
        string qtype = a.type;

        // InitCombiValue must have run for the same field first, because this method writes into
        // the arrays and dictionaries created there.
        if (aIdx == 0 && qtype == "H")
        {
            var top_img_count = 0;
            var bottom_img_count = 0;

            var topRowItemCount = a.upper.Count;
            var bottomRowItemCount = a.lower.Count;

            // Each call appends one colour, so repeated calls add further entries to PenColor.
            manager.PenColor.Add("#007FFF"); // クイズ編集者で色指定ができない実装の場合はここで、水色の設定をします

            for (int j = 0; j < topRowItemCount; j++)
            {
                // 上段
                var u = a.upper[j];
                manager.ConnectLineRowType[j] = 0; // TopRow=0
                // Upper slots take the panel's own id, while lower slots take target_id, in the
                // same shared array.
                manager.ConnectLineRelationId[j] = u.id; // panelのIdを代入

                if (u.type == "text")
                {
                    // ラインパネルの上要素の文字
                    if (!manager.ConnectLineUpperTexts.ContainsKey(j))
                    {
                        // Keys are the row-local index j, not the combined panel index, so lower
                        // texts also start at key 0 in their own dictionary. If a key already
                        // exists, the first text stored under it is kept.
                        manager.ConnectLineUpperTexts.Add(j, u.data);
                    }
                } else if (u.type == "image")
                {
                    // Image items count toward the manager-wide image total instead of storing
                    // text. Items of any other type only get a row type and an id.
                    manager.SumQuestionImageCount++;
                    top_img_count++;
                }
            }

            for (int j = 0; j < bottomRowItemCount; j++)
            {
                // 下段
                var u = a.lower[j];
                // Lower panels are offset by the upper count. With 3 upper items, lower item 0
                // lands at index 3.
                manager.ConnectLineRowType[topRowItemCount + j] = 1; // BottomRow=1
                manager.ConnectLineRelationId[topRowItemCount + j] = u.target_id; // panelのIdを代入

                if (u.type == "text")
                {
                    // ラインパネルの下要素の文字
                    if (!manager.ConnectLineLowerTexts.ContainsKey(j))
                    {
                        manager.ConnectLineLowerTexts.Add(j, u.data);
                    }
                }
                else if (u.type == "image")
                {
                    manager.SumQuestionImageCount++;
                    bottom_img_count++;
                }
            }
        }
    }

    void OnDestroy()
    {
        manager = null;
        c = null;
    }
}
