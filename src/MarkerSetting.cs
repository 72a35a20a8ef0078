/*
 * Builds the marking data for a type "D" question and stores it on the Manager found in Awake.
 * Both public methods act only when the index is 0 and the type is "D". InitMarkerValue resets the
 * Manager's marker text, range lists, pen colors and tag count. SetMarkerData must run after it:
 * it fills those lists, normalizes the text's line breaks and records where each line starts.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

public class MarkerSetting : MonoBehaviour
{
    private Manager manager;
    private Controller c;

    private void Awake()
    {
        // Each lookup takes the first matching object in the scene, and the methods below use
        // these fields without null checks.
        manager = FindObjectOfType<Manager>();
        c = FindObjectOfType<Controller>();
    }
    
    /// <summary>
    /// Answers配列から取得したOB/Dのマーキング機能に必要な情報を初期化する
    /// </summary>
    /// <param name="a">OB/Dのデータ</param>
    /// <param name="aIdx">OB/D配列の現在のインデックス</param>
    public void InitMarkerValue(AnswerFields a, int aIdx)
    {
        string answerType = a.type;

        // Dの場合は１つ目のタグを表示時にのみ初期化を行う
        if (aIdx == 0 && answerType == "D")
        {
            manager.MarkerText = "";
            manager.MarkerModelAnswerTexts = new System.Collections.Generic.List<QuestionMarkerModelAnswerText>();
            manager.MarkerOtherAnswerTexts = new System.Collections.Generic.List<QuestionMarkerOtherAnswerText>();
            manager.PenColor = new System.Collections.Generic.List<string>();
            // The pen color list starts with a single entry, the code Controller returns for "1".
            manager.PenColor.Add(c.GetPenColorCode("1"));
            manager.MarkerModelTagCount = 0;
        }
    }

    /// <summary>
    /// Answers配列から取得したOB/Dにマーキング機能に必要な情報を設定する
    /// </summary>
    /// <param name="a">OB/Dのデータ</param>
    /// <param name="aIdx">OB/D配列の現在のインデックス</param>
    public void SetMarkerData(AnswerFields a, int aIdx)
    {
        string answerType = a.type;

        // Dの場合は１つ目のタグを表示時にのみ設定を行う
        if (aIdx == 0 && answerType == "D")
        {
            manager.MarkerText = ReplaceChangeLine(a.text);

            int modelCount = 0; // モデル解答用のカウント
            int otherCount = 0; // その他の解答用のカウント
            // Answers of type "require" become model ranges, "any" become other ranges, and all
            // other types are skipped.
            foreach(Answers aList in a.answers)
            {
                // typeがrequireならマーク有、anyならマークあり、それ以外はマークなし
                if (aList.type == "require")
                {
                    manager.MarkerModelAnswerTexts.Add(new QuestionMarkerModelAnswerText());
                    // Indexing by modelCount hits the element just added only if the list was
                    // empty on entry, which InitMarkerValue ensures.
                    manager.MarkerModelAnswerTexts[modelCount].model_answer_start_position = aList.startIndex;
                    // Adding one makes the end exclusive: startIndex 3 and endIndex 5 give the
                    // range 3 to 6, covering characters 3, 4 and 5.
                    manager.MarkerModelAnswerTexts[modelCount].model_answer_end_position = aList.endIndex + 1;
                    manager.MarkerModelAnswerTexts[modelCount].model_answer_text_color = "#2878DC";
                    modelCount++;
                } else if (aList.type == "any")
                {
                    manager.MarkerOtherAnswerTexts.Add(new QuestionMarkerOtherAnswerText());
                    manager.MarkerOtherAnswerTexts[otherCount].other_answer_start_position = aList.startIndex;
                    manager.MarkerOtherAnswerTexts[otherCount].other_answer_end_position = aList.endIndex + 1;
                    manager.MarkerOtherAnswerTexts[otherCount].other_answer_text_color = "#2878DC";
                    otherCount++;
                }
            }
            // タグ数を設定
            manager.MarkerModelTagCount = modelCount;
            // 改行タグ位置を取得
            SaveNewLineTagPos(manager.MarkerText);
        }
    }

    /// <summary>
    /// 改行タグ位置を取得し保存する
    /// </summary>
    private void SaveNewLineTagPos(string text)
    {
        // Windows標準の改行コードを、一般的な改行コードに変換
        var buf = text.Replace("\r\n", "\n");
        // Mac OS 9 以前の改行コードを、一般的な改行コードに変換
        buf = buf.Replace("\r", "\n");
        
        manager.NewLineTagPos = new System.Collections.Generic.List<int>();
        int idx = 0;
        while (buf.IndexOf("\n", idx) >= 0) 
        {
            // Stores the position just after each newline, so "ab\ncd\n" yields [3, 6].
            idx = buf.IndexOf("\n", idx) + 1;
            manager.NewLineTagPos.Add(idx);
        }
    }

    /// <summary>
    /// 改行もテキスト文字数に含まれるため、「\r」「\r\n」を 「\n」に変換し、連続した改行を２つにまとめる
    /// </summary>
    public string ReplaceChangeLine(string text)
    {
        // Windows標準の改行コードを、一般的な改行コードに変換
        var buf = text.Replace("\r\n", "\n");

        // Mac OS 9 以前の改行コードを、一般的な改行コードに変換
        buf = buf.Replace("\r", "\n");
        
        // 連続した改行コードを、２つ分の改行コードに変換
        buf = new Regex("\n\n+").Replace(buf, "\n\n");

        return buf;
    }

    private void OnDestroy()
    {
        // Drops the scene references when this component is destroyed.
        manager = null;
        c = null;
    }

}
