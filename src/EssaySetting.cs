/*
 * Stores essay-style model answers in Manager dictionaries keyed by answer-field index.
 * InitEssayValue replaces the max-length and model-answer dictionaries, and SetEssayData then adds
 * one single-item list to each, plus a recognition language.
 */
using System.Collections.Generic;
using UnityEngine;
using Jaltalia;

public class EssaySetting : MonoBehaviour
{
    // manager
    Manager manager;
    Controller c;

    // 文字列を扱うメソッド群
    StringConverter sc;

    void Awake()
    {
        manager = FindObjectOfType<Manager>();
        c = FindObjectOfType<Controller>();
        // The StringConverter is used in this file only to clean LaTeX answers.
        sc = new StringConverter();
    }

    /// <summary>
    /// 論述の初期化
    /// </summary>
    public void InitEssayValue()
    {
        // 論述（文章を予測して当てるタイプ）
        manager.EachEssayMaxCharacter = new Dictionary<int, List<int>>();
        manager.EssayModelAnswers = new Dictionary<int, List<string>>();

    }

    /// <summary>
    /// モデル解答データを格納するModelAnwerクラスに設定をまとめて行う場所（簡略化）
    /// </summary>
    public void SetEssayData(AnswerFields a, int aIdx)
    {
        var qtype = a.type;
        List<int> maxCharCountItem = new List<int>();
        List<string> answerCountItem = new List<string>();

        // 論述（文章を予測して当てるタイプ）
        maxCharCountItem.Add(a.max_char_count);

        // ダウンロードしただけのLaTex型のテキストのままだと、マネジブルが読み込んだ時にエラーを起こすため、ここで正規化をしておく
        // もしLaTex型だったら、下記の処理に変換する
        if (a.is_latex == true)
        {
            // 初期的に不要な文字を排除する
            answerCountItem.Add(sc.EditLaTexText(a.answer));
        } else
        {
            answerCountItem.Add(a.answer);
        }

        // Dictionary.Add throws on a duplicate key, so each aIdx can be added once after
        // InitEssayValue. CharacterRecognitionType is not cleared there, so it must not already
        // hold aIdx either.
        manager.EachEssayMaxCharacter.Add(aIdx, maxCharCountItem);
        manager.EssayModelAnswers.Add(aIdx, answerCountItem);

        var type = a.character_recognition_type;

        // A null or empty type falls back to "japanese".
        if (string.IsNullOrEmpty(type))
        {
            manager.CharacterRecognitionType.Add(aIdx, "japanese"); // フィールドの初期値の言語
        }
        else
        {
            manager.CharacterRecognitionType.Add(aIdx, type);
        }
    }

    void OnDestroy()
    {
        manager = null;
        c = null;
        sc = null;
    }
}
