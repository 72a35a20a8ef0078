/*
 * Records a self-grade mark for one answer field of the current question when its button is
 * pressed, then refreshes that button's image and autosaves.
 */
using System.Text.RegularExpressions;
using UnityEngine;

public class SkillSelfGradeButton : MonoBehaviour
{
    private Manager manager;
    private SaveSetting saveSetting;
    private PencilFooter pencilFooter;

    void OnEnable()
    {
        manager = FindObjectOfType<Manager>();
        saveSetting = FindObjectOfType<SaveSetting>();
        pencilFooter = FindObjectOfType<PencilFooter>();
    }

    public void SelfGrading(int num)
    {
        int currentQuestionIndex = manager.CurrentQuestionIndex;

        // The field number comes from the trailing digits of the parent's name; "Button3" gives
        // field 3 and list index 2, and int.Parse throws if the name has none.
        GameObject pencilFooterButton = this.gameObject.transform.parent.gameObject;

        //クリックボタンがは〇ボタンか×ボタンなのかで処理を分ける
        int correctOrWrongIndex = int.Parse(Regex.Match(pencilFooterButton.name, "[0-9]+$").Value);

        // Only 0 and 1 change the stored result; any other value leaves it unchanged while the
        // remaining steps still run.
        if (num == 0)  //クリック箇所が解答枠の中
        {
            manager.JudgementResultList[currentQuestionIndex - 1][0][correctOrWrongIndex - 1] = true;
        }

        if (num == 1)  //クリック箇所が解答枠の外
        {
            manager.JudgementResultList[currentQuestionIndex - 1][0][correctOrWrongIndex - 1] = false;
        }

        // The field is marked as self-graded only when the question already has an entry.
        if (manager.SelfGradeStatusEachQuestion.ContainsKey(currentQuestionIndex))
        {
            manager.SelfGradeStatusEachQuestion[currentQuestionIndex][0][correctOrWrongIndex - 1] = true;
        }

        pencilFooter.RefreshSelfGradeButtonImage(pencilFooterButton, correctOrWrongIndex - 1);

        // The save runs after both the result and the button image are updated.
        saveSetting.AutoSave();

        manager.PushSelfGradeButtonFlag = true;

    }

    private void OnDestroy()
    {
        manager = null;
        saveSetting = null;
        pencilFooter = null;
    }

}
