/*
 * Builds the grade result view after answers are judged. Start counts the judged items across at
 * most ten questions into problemTotal, and fills the title, the slide label and the drill-planet
 * panel. The first Update then creates one result panel and one border per question, writes a 〇/×
 * mark string and a score for each, and keeps the overall percentage and progress bar current. The
 * running correctAnswerTotal from Update is divided by Start's problemTotal, so Start must have
 * run first, as Unity's call order ensures. Both passes read the same Manager lists, keyed by
 * question index and then entry key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BestHTTP;
using Jaltalia;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GradeResultScreen : MonoBehaviour
{
    /// <summary>
    /// Guards Update so the panels are built on the first frame only.
    /// </summary>
    private bool isCalledOnce;

    private Manager manager;

    private Controller c;
    private QuizSetting quizSetting;
    private SaveSetting saveSetting;
    private WorkbooksManager workbooksManager;

    /// <summary>
    /// Declared as a float so that correctAnswerTotal / problemTotal divides in floating point: 3
    /// correct of 4 gives 0.75 rather than 0.
    /// </summary>
    private float problemTotal;
    /// <summary>
    /// A running count over all panels, added to as each panel is built, so the title percentage
    /// grows panel by panel until the last one.
    /// </summary>
    private int correctAnswerTotal;

    private bool holdJudgeStatus;

    private GameObject titlePanel;
    private Toggle checkbox;
    private string gradeResultPanelPrefabName = "GradeResultPanel";
    private string gradeResultBorderPrefabName = "GradeResultBorder";

    private Transform parent;
    private List<GameObject> gradeResultPanels;

    private GameObject drillPlanetPanel;
    private Button drillPlanetButton;

    // Start is called before the first frame update
    void Start()
    {
        // ゲームオブジェクト取得
        manager = FindObjectOfType<Manager>();
        c = FindObjectOfType<Controller>();
        quizSetting = FindObjectOfType<QuizSetting>();
        saveSetting = FindObjectOfType<SaveSetting>();
        workbooksManager = FindObjectOfType<WorkbooksManager>();

        // 手直し
        // 判定ボタンを表示する前に判定状態を一部変化させてしまうためフラグを保持
        holdJudgeStatus = manager.JudgeStatus;

        // Result panels and borders are created under this Content/Panel transform, a panel then a
        // border for each question.
        parent = gameObject.transform.Find("GradeResultsPanel/ViewPort/Content/Panel");
        gradeResultPanels = new List<GameObject>();

        //同一階層もキャンバスを非アクティブにしないようにする
        var sameLayerCanvases = new List<string>
        {
            "GradeResultCanvas",
            //Header用
            "HeaderCanvas"
        };
        // Both named canvases are passed to SetCanvasSortOrder before CloseDisplay hides the study
        // scene's canvas.
        quizSetting.SetCanvasSortOrder(sameLayerCanvases);

        // studySceneのCanvasを非表示にする
        quizSetting.CloseDisplay();

        // 設問文
        var QuestionText = gameObject.transform.Find(
            "QuestionTextUpperPanel/QuestionTitle_TMP"
        ).gameObject.GetComponent<TMP_Text>();
        if (QuestionText != null)
        {
            QuestionText.text = manager.TermTitle ?? ""; // null参照を防ぐため
            QuestionText.gameObject.SetActive(true);
        }

        // 総問題数を取得
        problemTotal = 0f;
        // Only question indices below 10 are counted, since the loop stops at the first index of
        // 10 or more, as Update does. Answer types not listed below add nothing.
        foreach (var questions in manager.AnswerTypeList)
        {
            var questionIndex = questions.Key;
            if (questionIndex >= 10)
            {
                break;
            }

            foreach (var item in questions.Value)
            {
                var key = item.Key;
                var answerType = item.Value;

                // Only the "H" entry whose key is 0 adds an item, one however many results it
                // has, as Update marks only that entry.
                if (answerType == "H" && key == 0)
                {
                    problemTotal++;
                }
                else if (answerType == "C")
                {
                    // "C" counts every result in the list, with NoJudgeFlags set or not, as Update
                    // does.
                    problemTotal += manager.JudgementResultList[questionIndex][key].Count;
                }
                else if (answerType == "G")
                {
                    // For "G" the count always comes from entry 0, plus the dummy-drop results
                    // when the question has them: 3 judged blanks plus 2 dummy words add 5.
                    if (manager.DummyDropAnswerResultList.ContainsKey(questionIndex)
                        && manager.DummyDropAnswerResultList[questionIndex].ContainsKey(0))
                    {
                        problemTotal +=
                            manager.JudgementResultList[questionIndex][0].Count
                            + manager.DummyDropAnswerResultList[questionIndex][0].Count;
                    }
                    else
                    {
                        problemTotal += manager.JudgementResultList[questionIndex][0].Count;
                    }
                }
                else if (answerType == "A" || answerType == "B")
                {
                    // A and B take the count from the list under the entry's own key.
                    problemTotal += manager.JudgementResultList[questionIndex][key].Count;
                }
                else if (answerType == "D" || answerType == "E" || answerType == "F")
                {
                    // D, E and F take the count from entry 0, whatever the entry key is.
                    problemTotal += manager.JudgementResultList[questionIndex][0].Count;
                }
            }
        }

        // Kept in a field because Update writes the totals and the progress bar into this panel.
        titlePanel = gameObject.transform.Find("TitlePanel").gameObject;
        // 結果の文言を変える
        titlePanel.transform.Find("Title").GetComponent<Text>().text =
            SentenceController.sentence.GradeResultTitleText;

        // Slider横の得点
        var sliderTitle = titlePanel.transform.Find("SlideTitle").gameObject;
        sliderTitle.GetComponent<Text>().text = SentenceController.sentence.GradeResultSlideText;
        // The slide score label is hidden in Drametia mode.
        sliderTitle.SetActive(!Setting.IsDrametia());

        // ドリルプラネットのリンクがセットされているなら
        drillPlanetPanel = transform.parent.transform.Find("DrillPlanetPanel").gameObject;
        drillPlanetButton = drillPlanetPanel
            .transform.Find("DrillPlanetButton")
            .GetComponent<Button>();
        // Only the first DrillPlanetLinks entry is passed, so an empty list throws here.
        workbooksManager.DisplayDrillPlanetButton(
            drillPlanetPanel,
            drillPlanetButton,
            manager.DrillPlanetLinks[0]
        );
    }

    /// <summary>
    /// OnDestroy
    /// </summary>
    private void OnDestroy()
    {
        manager = null;
        c = null;
        quizSetting = null;
        saveSetting = null;
        workbooksManager = null;
        titlePanel = null;
        checkbox = null;
        parent = null;
        gradeResultPanelPrefabName = null;
        gradeResultBorderPrefabName = null;
        gradeResultPanels = null;
        drillPlanetPanel = null;
        drillPlanetButton = null;
    }

    // Update is called once per frame
    void Update()
    {
        // 判定演出
        if (!isCalledOnce) //VerticalLayoutGroupの影響でstartから処理を移動
        {
            isCalledOnce = true;
            DisplayUserAnswerTime();
            foreach (var item in manager.AnswerTypeList)
            {
                var key = item.Key;
                if (key >= 10)
                {
                    // This return leaves Update entirely rather than skipping one question.
                    // Because isCalledOnce is already true, questions from index 10 on are never
                    // drawn.
                    return;
                }

                // 設問の表示
                var gradeResultPanel = c.CreateGameObject(parent, gradeResultPanelPrefabName, false);
                gradeResultPanel.name = gradeResultPanelPrefabName + (key + 1); // ReviewCheckbox finds the panels by these names
                // The list keeps the panels in creation order.
                gradeResultPanels.Add(gradeResultPanel);

                // 境界線の表示
                var lastChild = c.CreateGameObject(parent, gradeResultBorderPrefabName, false);

                // Question index 0 is labelled ①, index 3 is labelled ④.
                gradeResultPanel.transform.Find("ProblemText").GetComponent<Text>().text =
                    SentenceController.sentence.GradeResultQuestionText
                    + ConvertToNumToSurroundNum(key);

                // correct and total are per panel, while correctAnswerTotal keeps the overall sum
                // for the title.
                var stringBuilder = new StringBuilder();
                var correct = 0; // 正解数
                var total = 0; // 問題数

                foreach (var questions in item.Value)
                {
                    var questionsKey = questions.Key;
                    var answerType = questions.Value;

                    // 穴埋め式、テキスト入力式、テキスト記号式、テキスト記号式（文章選択）
                    if (answerType == "H" && questionsKey == 0)
                    {
                        total++;

                        // For H, only the first result of entry 0 decides the single mark.
                        if (manager.JudgementResultList[key][0][0])
                        {
                            stringBuilder.Append("<color=#FB5656>〇\u3000</color>");
                            correct++;
                            correctAnswerTotal++;
                        }
                        else
                        {
                            stringBuilder.Append("<color=#2878DC>×\u3000</color>");
                        }
                    }
                    // 記号選択式
                    else if (answerType == "C")
                    {
                        total += manager.JudgementResultList[key][questionsKey].Count;

                        // One mark per stored result, in list order: [true, false] gives 〇 then ×.
                        for (var i = 0; i < manager.JudgementResultList[key][questionsKey].Count; i++)
                        {
                            if (manager.JudgementResultList[key][questionsKey][i])
                            {
                                stringBuilder.Append("<color=#FB5656>〇\u3000</color>");
                                correct++;
                                correctAnswerTotal++;
                            }
                            else
                            {
                                stringBuilder.Append("<color=#2878DC>×\u3000</color>");
                            }
                        }
                    }
                    // 語群選択式
                    else if (answerType == "G")
                    {
                        // When NoJudgeFlags is set for the question, G, D/E/F and A/B entries add
                        // no marks and nothing to total, so that panel's score can read 0 / 0.
                        if (!manager.NoJudgeFlags[key])
                        {
                            total += manager.JudgementResultList[key][0].Count;
                            for (var i = 0; i < manager.JudgementResultList[key][0].Count; i++)
                            {
                                if (manager.JudgementResultList[key][questionsKey][i])
                                {
                                    stringBuilder.Append("<color=#FB5656>〇\u3000</color>");
                                    correct++;
                                    correctAnswerTotal++;
                                }
                                else
                                {
                                    stringBuilder.Append("<color=#2878DC>×\u3000</color>");
                                }
                            }

                            // 余剰語句も判定
                            if (
                                manager.DummyDropAnswerResultList.ContainsKey(key)
                                && manager.DummyDropAnswerResultList[key].ContainsKey(0)
                            )
                            {
                                // Dummy-drop marks follow the blank marks, so 2 blanks and 1 dummy
                                // word give three marks and a total of 3.
                                total += manager.DummyDropAnswerResultList[key][0].Count;
                                for (
                                    var i = 0;
                                    i < manager.DummyDropAnswerResultList[key][0].Count;
                                    i++
                                )
                                {
                                    if (manager.DummyDropAnswerResultList[key][0][i])
                                    {
                                        stringBuilder.Append(
                                            "<color=#FB5656>〇\u3000</color>"
                                        );
                                        correct++;
                                        correctAnswerTotal++;
                                    }
                                    else
                                    {
                                        stringBuilder.Append(
                                            "<color=#2878DC>×\u3000</color>"
                                        );
                                    }
                                }
                            }
                        }
                    }
                    // 文脈記号選択式
                    else if (answerType == "D" || answerType == "E" || answerType == "F")
                    {
                        if (!manager.NoJudgeFlags[key])
                        {
                            total += manager.JudgementResultList[key][0].Count;
                            for (var i = 0; i < manager.JudgementResultList[key][0].Count; i++)
                            {
                                // D, E and F marks all come from entry 0, matching Start's count.
                                if (manager.JudgementResultList[key][0][i])
                                {
                                    stringBuilder.Append("<color=#FB5656>〇\u3000</color>");
                                    correct++;
                                    correctAnswerTotal++;
                                }
                                else
                                {
                                    stringBuilder.Append("<color=#2878DC>×\u3000</color>");
                                }
                            }
                        }
                    }
                    // テキスト入力式
                    else if (answerType == "A" || answerType == "B")
                    {
                        if (!manager.NoJudgeFlags[key])
                        {
                            // A and B read the entry's own key here as well, matching Start's
                            // count.
                            total += manager.JudgementResultList[key][questionsKey].Count;
                            for (
                                var i = 0;
                                i < manager.JudgementResultList[key][questionsKey].Count;
                                i++
                            )
                            {
                                if (manager.JudgementResultList[key][questionsKey][i])
                                {
                                    stringBuilder.Append("<color=#FB5656>〇\u3000</color>");
                                    correct++;
                                    correctAnswerTotal++;
                                }
                                else
                                {
                                    stringBuilder.Append("<color=#2878DC>×\u3000</color>");
                                }
                            }
                        }
                    }
                }

                gradeResultPanel.transform
                    .Find("AnswerResultText")
                    .GetComponent<Text>()
                    .text = stringBuilder.ToString();
                // The score covers this question only, for example "2 / 3".
                gradeResultPanel.transform.Find("ScoreText").GetComponent<Text>().text =
                    correct + " / " + total;

                // This is computed inside the loop with the running correctAnswerTotal, so the
                // title is overwritten for each panel and the last panel leaves the final value.
                // Example: 6 correct out of a problemTotal of 8 gives 75.
                var summaryCorrect = (correctAnswerTotal / problemTotal) * 100;
                var summaryAnswer = (problemTotal / problemTotal) * 100;
                var titlePanelResultText = titlePanel
                    .transform.Find("JudgementResultTotal")
                    .GetComponent<Text>();
                var titlePanelAnswerText = titlePanel
                    .transform.Find("AnsweredTotal")
                    .GetComponent<Text>();

                // AwayFromZero rounds a half upward: 5 of 8 is 62.5 and shows as 63, where the
                // default banker's rounding would give 62.
                var summaryCollectNum = (float)Math.Round(summaryCorrect, MidpointRounding.AwayFromZero);
                var summaryAnswerNum = (float)Math.Round(summaryAnswer, MidpointRounding.AwayFromZero);

                titlePanelResultText.text = SentenceController.sentence.GradeResultResAndAnsText("result") +
                                            summaryCollectNum + "%";
                titlePanelAnswerText.text = SentenceController.sentence.GradeResultResAndAnsText("answer") +
                                            summaryAnswerNum + "%";

                // Drametia mode uses its own progress bar object, and each mode fills only its own
                // bar.
                var bar = Setting.IsDrametia()
                    ? "DrametiaProgressBarResult"
                    : "OriginalProgressBarResult";
                var barProgress =
                    titlePanel.transform.Find(
                        bar
                    ).GetComponent<BaseProgressBar>();

                barProgress.gameObject.SetActive(true);
                // The bar takes the rounded percentage, the same number shown in the text.
                barProgress.Value = summaryCollectNum;

                gradeResultPanel.SetActive(true);

                // key is always below 10 here because of the earlier return, so every border is
                // first shown.
                if (key < 10)
                {
                    lastChild.SetActive(true);
                }

                // The border after the last question is hidden, with the last question judged by
                // JudgementResultList.Count. With a single question (key 0), its border stays.
                if (
                    key != 0
                    && key == manager.JudgementResultList.Count - 1
                    && key < 10
                )
                {
                    lastChild.SetActive(false);
                }

                checkbox = gradeResultPanel
                    .transform.Find("Toggle")
                    .GetComponent<Toggle>();
                // ReviewFlagValues[key] alone decides whether the review icon under IconPanel is
                // shown.
                if (manager.ReviewFlagValues[key])
                {
                    ReviewIconOn(gradeResultPanel, key);
                }
                else
                {
                    ReviewIconOff(gradeResultPanel, key);
                }
            }
        }
    }

    private void ReviewIconOn(GameObject gradeResultPanel, int questionIndex)
    {
        gradeResultPanel
            .transform.Find("IconPanel/ReviewIcon")
            .gameObject.SetActive(true);
    }

    private void ReviewIconOff(GameObject gradeResultPanel, int questionIndex)
    {
        gradeResultPanel
            .transform.Find("IconPanel/ReviewIcon")
            .gameObject.SetActive(false);
    }

    /// <summary>
    /// Maps 0–9 to ① through ⑩; any other index yields the text "error".
    /// </summary>
    private string ConvertToNumToSurroundNum(int questionIndex)
    {
        return questionIndex switch
        {
            0 => "①",
            1 => "②",
            2 => "③",
            3 => "④",
            4 => "⑤",
            5 => "⑥",
            6 => "⑦",
            7 => "⑧",
            8 => "⑨",
            9 => "⑩",
            _ => "error",
        };
    }

    private void DisplayUserAnswerTime()
    {
        // SendSaveData is parsed as SaveData JSON only to read answer_time. Malformed JSON makes
        // FromJson throw.
        var answer_time = JsonUtility.FromJson<SaveData>(manager.SendSaveData).answer_time;

        var TimeText = gameObject.transform.Find("TimeTrialTime").GetComponent<Text>();
        // A null or empty answer_time leaves the label's existing text unchanged.
        if (!(string.IsNullOrEmpty(answer_time)))
        {
            TimeText.text = SentenceController.sentence.GradeResultTimeText + "  " + answer_time;
        }
    }
}
