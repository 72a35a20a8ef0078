/*
 * Keeps review marks linked across grouped questions on the grade result screen. When one panel's
 * toggle changes, every question in its Manager.QuestionGroup entry is given the same state. Each
 * change is saved, then the save data is stamped and written.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class ReviewCheckbox : MonoBehaviour
{
    //復習アイコンがオンの時の設定を記載していくメソッド
    //以下のメソッドはCheckboxにアタッチし、Toggleのスクリプトのonvaluechangedに渡していく
    //Toggleのスクリプトのonvaluechangedを解説するとcheckboxで手が入ると引数無しのメソッドにboolean値が渡る値を返してくれる機能。
    public void Checked()
    {
        Manager manager = FindObjectOfType<Manager>();
        SaveSetting saveSetting = FindObjectOfType<SaveSetting>();
        //Assets/workspace/Scripts/QuizPage/GradeResultScreen.csに記載しているtoggleと連動させる
        Toggle toggle = gameObject.GetComponent<Toggle>();
        //オブジェクト（設問パネル GradeResultPanel{n}）の名前から末尾の数字だけを文字列として抜き出す
        int n = int.Parse(Regex.Match(gameObject.transform.parent.name, "[0-9]+$").Value) - 1;
        //連動関係にあるToggleをオンオフを分けて記述する
        bool isOn = toggle.isOn;
        // The grandparent holds all the GradeResultPanel siblings, where the linked toggles are
        // looked up.
        GameObject root = gameObject.transform.parent.transform.parent.gameObject;
        List<int> Reviewset = manager.QuestionGroup[n];
        if (isOn && Reviewset.Count != 0)
        {
            foreach (int i in Reviewset)
            {
                //本命の解決法
                Toggle checkbox = root.transform.Find(string.Format("{0}{1}", "GradeResultPanel", i + 1)).gameObject.GetComponentInChildren<Toggle>();
                // Setting isOn raises that toggle's onValueChanged, so only toggles not yet in the
                // new state are set and saved.
                if (!checkbox.isOn)
                {
                    checkbox.isOn = true;
                    saveSetting.ReviewQuestionSave(i, true);
                }
            }
        }

        if (!isOn && Reviewset.Count != 0)
        {
            foreach (int i in Reviewset)
            {
                //本命の解決法
                Toggle checkbox = root.transform.Find(string.Format("{0}{1}", "GradeResultPanel", i + 1)).gameObject.GetComponentInChildren<Toggle>();
                if (checkbox.isOn)
                {
                    checkbox.isOn = false;
                    saveSetting.ReviewQuestionSave(i, false);
                }
            }
        }

        // This question's own state is saved last, and the timestamp is set before JsonSave writes
        // everything.
        saveSetting.ReviewQuestionSave(n, isOn);
        saveSetting.SetCreatedAtSaveData();
        saveSetting.JsonSave();
    }
}
