/*
 * Records tap-answer results when judge colliders touch, but only while manager.JudgeStatus is
 * false and only against objects that are not themselves judge objects. A model object that
 * touches the student's object with the same group digit adds true to that answer slot. An
 * incorrect object adds false to every slot in its group.
 */
using System.Text.RegularExpressions;
using Jaltalia;
using UnityEngine;

// タップ問題タイプの答えの判定用クラス
public class TapAnswerJudge : MonoBehaviour
{


    Manager manager;

    // セーブ設定用スクリプトの取得
    private SaveSetting saveSetting;

    void Awake()
    {
        manager = FindObjectOfType<Manager>();
        saveSetting = FindObjectOfType<SaveSetting>();
    }
    /// <summary>
    /// Unity calls this when this object's 2D collider starts touching another one.
    /// </summary>
    void OnCollisionEnter2D(Collision2D collision)
    {

        // 判定中でなければ
        if (!manager.JudgeStatus)
        {
            if (!collision.gameObject.name.Contains("ModelJudgeObject") && !collision.gameObject.name.Contains("IncorrectJudgeObject"))
            {
                // 判定用オブジェクト名を取得し、タップ回答の配列の数を取得する
                string userTapJudgeObjectName = this.gameObject.name;

                // 回答か問題の判定
                if (userTapJudgeObjectName.Contains("Model"))
                {
                    // 問題の場合の処理
                    int j = int.Parse(Regex.Match(userTapJudgeObjectName, @"(?<=ModelJudgeObject)[0-9]").Value);

                    int k = int.Parse(Regex.Match(userTapJudgeObjectName, @"(?<=ModelJudgeObject[0-9])[0-9]+$").Value);

                    // 生徒の回答のタップ数の判定オブジェクトも同じなら
                    int sj = int.Parse(Regex.Match(collision.gameObject.name, @"[0-9]+$").Value);

                    if (sj == j)
                    {
                        manager.TapAnswerResult[j][k - 1].Add(true);
                    }

                }
                else
                {
                    // 回答の場合の処理
                    int j = int.Parse(Regex.Match(userTapJudgeObjectName, @"(?<=IncorrectJudgeObject)[0-9]").Value);

                    // 生徒の回答のタップ数の判定オブジェクトも同じなら
                    int sj = int.Parse(Regex.Match(collision.gameObject.name, @"[0-9]+$").Value);

                    if (sj == j)
                    {
                        // すべての正解箇所の結果にfalseを追加する
                        for (int i = 0; i < manager.TapAnswerResult[j].Count; i++)
                        {
                            manager.TapAnswerResult[j][i].Add(false);
                        }
                    }
                }
            }
        }
    }

    private void OnDestroy()
    {
        manager = null;
        saveSetting = null;
    }
}
