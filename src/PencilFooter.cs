/*
 * Runs the footer under a pen-drawing question: it caches child objects and colours, fills in
 * per-question text and buttons, and shows either model-answer judge images or self-grade panels
 * for each pen. Awake finds the Manager, the Controller and the fixed children, and OnEnable uses
 * them, so Awake must run first; Unity calls Awake before OnEnable on the same component. OnEnable
 * sets up the popup button and the image button before building the judge or self-grade panels,
 * because the panel layout reads whether those two buttons are active. Update then reapplies,
 * every frame, the reset buttons, the line hints and the pencil panel colours from the manager's
 * judge state, question type and current pen. All per-question lookups treat
 * manager.CurrentQuestionIndex as 1-based and subtract one before indexing the manager's lists.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using System.Linq;
using System;
using GFramework;

public class PencilFooter : MonoBehaviour
{
    /// <summary>
    /// Scene Manager found once in Awake; nearly every method reads question state from it, so one
    /// must exist in the scene when this component wakes.
    /// </summary>
    private Manager manager;
    private Jaltalia.ColorCodeConverter colorCodeConverter;
    private Color pinkColor;
    private Color blueColor;
    private Color purpleColor;
    private Color orangeColor;
    /// <summary>
    /// Both drag helper buttons sit under ScrollGradePanel; CreateSelfGradeButton shows them only
    /// when the pen count and the visible footer buttons leave too little room for the panels.
    /// </summary>
    private GameObject prevImageButton; // 左へのドラッグ補助ボタン
    private GameObject nextImageButton; // 右へのドラッグ補助ボタン
    private GameObject scrollbar;
    private GameObject freeLineDefaultBackButton; // 戻すボタン
    private GameObject tapResetButton;
    private GameObject markerResetButton;
    private GameObject skillSelfGradePanels; // スキルの自己記録
    private GameObject scrollGradePanel; // 自己採点パネルすべて
    private GameObject scrollContent; // パネルのコンテンツ 
    private GameObject pencilPanels;
    private GameObject imageButton;
    private GameObject contactColumnPopupButton;	// 問題文補足
    private Controller controller;

    // スキルの模範解答
    private string judgeImagePrefabName = "SkillModelAnswerImage"; // 模範解答判定画像のプレハブ名
    /// <summary>
    /// The model-answer fields are looked up in OnEnable rather than Awake, so they are fetched
    /// again each time the footer is enabled.
    /// </summary>
    private GameObject modelAnswerPanel; // 自己記録パネル
    private GameObject modelAnswerContent;// パネルコンテンツ
    private GameObject skillAnswerJudgePrevButton; // 判定画像更新ボタン
    private GameObject skillAnswerJudgeNextButton; // 判定画像更新ボタン

    // フッダーの折り返しているもの
    private GameObject lineDescription;
    /// <summary>
    /// Update reads lines and requiredPoints, so it depends on OnEnable having assigned them; Unity
    /// calls OnEnable before the first Update of an enabled component.
    /// </summary>
    private GameObject lines;
    private GameObject requiredPoints;


    // 判定画像
    public Sprite skillCorrectMini;
    public Sprite skillIncorrectMini;
    public Sprite skillSelfGradeCorrectMini;
    public Sprite skillSelfGradeIncorrectMini;
    public Sprite skillCorrect;
    public Sprite skillIncorrect;
    public Sprite skillSelfGradeCorrect;
    public Sprite skillSelfGradeIncorrect;

    // テキスト
    private Color activeCorrectTextColor; // アクティブな時の正解テキスト
    private Color activeIncorrectTextColor; // アクティブな時の不正解テキスト
    private Color noActiveCorrectTextColor; // アクティブじゃない時の正解テキスト
    private Color noActiveIncorrectTextColor; // アクティブじゃない時の不正解テキスト

    /// <summary>
    /// Transform.Find returns null for a missing path, and .gameObject then throws, so every child
    /// path named here is a required part of the prefab hierarchy.
    /// </summary>
    void Awake()
    {
        manager = UnityEngine.Object.FindObjectOfType<Manager>();
        // カラーコードを変換する
        colorCodeConverter = new Jaltalia.ColorCodeConverter();

        // 各色を用意しとく
        pinkColor = colorCodeConverter.GetColor("#FF1DCE");
        blueColor = colorCodeConverter.GetColor("#007FFF");
        purpleColor = colorCodeConverter.GetColor("#6C3082");
        orangeColor = colorCodeConverter.GetColor("#FF9D00");

        // テキストの色
        activeCorrectTextColor = colorCodeConverter.GetColor("#FFFFFF");
        activeIncorrectTextColor = colorCodeConverter.GetColor("#FFFFFF");
        noActiveCorrectTextColor = colorCodeConverter.GetColor("#FB5656");
        noActiveIncorrectTextColor = colorCodeConverter.GetColor("#2878DC");
        // All of these paths are relative to this object, so the footer's own children must keep
        // these exact names.
        pencilPanels = this.gameObject.transform.Find("PencilPanels").gameObject;
        skillSelfGradePanels = this.gameObject.transform.Find("SkillSelfGradePanels").gameObject;
        // 採点パネルのコンテンツ
        scrollGradePanel = this.gameObject.transform.Find("ScrollGradePanel").gameObject;
        prevImageButton = scrollGradePanel.transform.Find("PrevDragImageButton").gameObject;
        nextImageButton = scrollGradePanel.transform.Find("NextDragImageButton").gameObject;
        scrollContent = scrollGradePanel.transform.Find("ScrollPanel/Content").gameObject;

        imageButton = this.gameObject.transform.Find("ImageButton").gameObject;
        contactColumnPopupButton = this.gameObject.transform.Find("ContactColumnPopupButton").gameObject;

		controller = UnityEngine.Object.FindObjectOfType<Controller>();
    }

    /// <summary>
    /// Sets each reference-type field to null, including the public sprites and the prefab name;
    /// the Color fields are structs and are left as they are.
    /// </summary>
    void OnDestroy() 
	{
        manager = null;
        colorCodeConverter = null;
        prevImageButton = null; // 左へのドラッグ補助ボタン
        nextImageButton = null; // 右へのドラッグ補助ボタン
        scrollbar = null;
        freeLineDefaultBackButton = null; // 戻すボタン
        tapResetButton = null;
        markerResetButton = null;
        skillSelfGradePanels = null; // スキルの自己記録
        scrollGradePanel = null; // 自己採点パネルすべて
        scrollContent = null; // パネルのコンテンツ 
        pencilPanels = null;
        imageButton = null;
        contactColumnPopupButton = null;	// 問題文補足
        controller = null;
        modelAnswerPanel = null; // 自己記録パネル
        modelAnswerContent = null;// パネルコンテンツ
        skillAnswerJudgePrevButton = null; // 判定画像更新ボタン
        skillAnswerJudgeNextButton = null; // 判定画像更新ボタン
        lineDescription = null;
        lines = null;
        requiredPoints = null;
        skillCorrectMini = null;
        skillIncorrectMini = null;
        skillSelfGradeCorrectMini = null;
        skillSelfGradeIncorrectMini = null;
        skillCorrect = null;
        skillIncorrect = null;
        skillSelfGradeCorrect = null;
        skillSelfGradeIncorrect = null;
        judgeImagePrefabName = null;
    }

    // 必要な情報更新
    void OnEnable()
    {
        lineDescription = this.gameObject.transform.Find("LineDescription").gameObject;
        lines = lineDescription.transform.Find("Lines").gameObject;
        lines.GetComponent<Text>().text = Jaltalia.SentenceController.sentence.AnswerLineText;
        requiredPoints = lineDescription.transform.Find("RequiredPoints").gameObject;
        requiredPoints.GetComponent<Text>().text = Jaltalia.SentenceController.sentence.RequiredPointsText;
        freeLineDefaultBackButton = this.gameObject.transform.Find("FreeLineDefaultBackButton").gameObject;
        tapResetButton = this.gameObject.transform.Find("TapResetButton").gameObject;
        markerResetButton = this.gameObject.transform.Find("MarkerResetButton").gameObject;

        modelAnswerPanel = this.gameObject.transform.Find("ModelAnswerPanels").gameObject;
        modelAnswerContent = this.gameObject.transform.Find("ModelAnswerPanels/ScrollPanel/Content").gameObject;
        skillAnswerJudgePrevButton = modelAnswerPanel.transform.Find("PrevDragImageButton").gameObject;
        skillAnswerJudgeNextButton = modelAnswerPanel.transform.Find("NextDragImageButton").gameObject;

        int questionIndex = manager.CurrentQuestionIndex - 1;
        string contactColumnPopupTitle = manager.ContactColumnPopupTitle[questionIndex];
        string contactColumnPopupContent = manager.ContactColumnPopupMessage[questionIndex].content;

       // For EC and FC with the question-text modal flag set, the button's visibility depends only
       // on whether the popup content is empty. Every other case hands the button, title and
       // content to Controller.PopUpButtonDisplay to decide.
       if (
            (manager.QuestionType == "EC" || manager.QuestionType == "FC") &&   // 問題纏めコンテンツの場合もチェックする
            manager.QuestionTextModalFlag)
        {
            // 上の問題文ポップアップと同じフキダシの場合
            if (!string.IsNullOrEmpty(contactColumnPopupContent))
            {
                contactColumnPopupButton.SetActive(true);
            }
			else
			{
				contactColumnPopupButton.SetActive(false);
			}
		}
        else
		{

            // 問題ごとのポップアップの場合
            controller.PopUpButtonDisplay(
                contactColumnPopupButton,
                contactColumnPopupTitle,
                contactColumnPopupContent);
        }



        // 前回の
        DestroySkillSelfGradePanel();

        // ポップアップのスマホ対応
        ShowImageButton();

        // These two branches exclude each other: once judging is done, the model answer appears
        // when FreelineSelfGradeFlag is false and the self-grade panels when it is true. While
        // JudgeStatus is false, both are hidden.
        if (manager.JudgeStatus &&
            manager.FreelineSelfGradeFlag == false)
        {
            SkillAnswerJudgeDisplay();
        }
        else
        {
            modelAnswerPanel.SetActive(false);
            modelAnswerContent.SetActive(false);
        }

        if (manager.FreelineSelfGradeFlag &&
            manager.JudgeStatus)
        {
            CreateSelfGradeButton();
            return;
        }
        else
        {
            skillSelfGradePanels.SetActive(false);
            scrollGradePanel.SetActive(false);
        }


    }

    // 模範解答
    void SkillAnswerJudgeDisplay()
    {
        modelAnswerPanel.SetActive(true);

        // コンテンツの中身の削除
        for (int childCount = 0; childCount < modelAnswerContent.transform.childCount; ++childCount)
        {
            UnityEngine.Object.Destroy(modelAnswerContent.transform.GetChild(childCount).gameObject);
        }


        for (int penCount = 0; penCount < manager.PenCount; ++penCount)
        {
            // プレハブ生成→SkillSelfGradePanel
            GameObject modelAnswerImage = controller.CreateGameObject(modelAnswerContent.transform, judgeImagePrefabName, false);

            // For D, DC and H the loop stops once penCount reaches 1, so only pen 0 gets a judge
            // result set.
            if ((manager.QuestionType == "D" || manager.QuestionType == "DC" || manager.QuestionType == "H")  && penCount > 0)
            {
                // manager.JudgementResultList内に何も無いため処理中断
                break;
            }
            SetSkillAnswerJudgeImage(penCount, modelAnswerImage);

            // 判定処理が終わってない場合は非アクティブ
            if (manager.NoJudgeFlag == true)
            {
                modelAnswerImage.SetActive(false);
            }
            else
            {
                modelAnswerImage.SetActive(true);
            }
        }
        bool activePopUp = contactColumnPopupButton.activeSelf;
        bool activeFooterImage = imageButton.activeSelf;
        // && binds tighter than ||, so this reads (PenCount >= 4 and at least one button visible)
        // or (PenCount >= 3 and both visible). With PenCount 3 and only the popup button visible
        // it is false and the drag buttons are hidden; with both visible it is true.
        if ((manager.PenCount >= 4) && ((activePopUp || activeFooterImage)) || manager.PenCount >= 3 && (activePopUp && activeFooterImage))
        {
            skillAnswerJudgePrevButton.SetActive(true);
            skillAnswerJudgeNextButton.SetActive(true);
        }
        else
        {
            skillAnswerJudgePrevButton.SetActive(false);
            skillAnswerJudgeNextButton.SetActive(false);
        }
        // Size and position both come from the same three inputs, with two fixed positions passed
        // to the controller; the self-grade panel uses its own pair of positions.
        controller.SkillGradePanelSize(modelAnswerPanel, activeFooterImage, activePopUp, manager.PenCount);
        controller.SkillGradePanelPositionMove(modelAnswerPanel,new Vector2(973, -49), new Vector2(1123, -49),activeFooterImage, activePopUp, manager.PenCount);

        modelAnswerContent.SetActive(true);
    }
    /// <summary>
    /// Public. It fills one judge image for pen answerIndex from
    /// JudgementResultList[questionIndex][0][answerIndex]: true gives the correct sprite and the
    /// sentence's "correct" judge text, false the incorrect ones. The icon's outline and fill both
    /// take PenColor[answerIndex], so PenColor needs an entry for every pen index passed in.
    /// </summary>
    public void SetSkillAnswerJudgeImage(int answerIndex, GameObject modelAnswerImage)
    {
        int questionIndex = manager.CurrentQuestionIndex - 1;
        GameObject modelAnswerIcon = modelAnswerImage.transform.Find("Icon").gameObject;
        Shapes2D.Shape modelAnswerShapes2DIcon = modelAnswerIcon.GetComponent<Shapes2D.Shape>();
        GameObject modelAnswerTextObject = modelAnswerImage.transform.Find("Text").gameObject;
        TMP_Text modelAnswerText = modelAnswerTextObject.GetComponent<TMP_Text>();

        if (manager.JudgementResultList[questionIndex][0][answerIndex])
        {
            // 正解
            modelAnswerImage.GetComponent<Image>().sprite = skillCorrect;
            modelAnswerText.text = Jaltalia.SentenceController.sentence.JudgeText("correct");
        }
        else
        {
            modelAnswerImage.GetComponent<Image>().sprite = skillIncorrect;
            // 不正解 
            modelAnswerText.text = Jaltalia.SentenceController.sentence.JudgeText("incorrect");
        }

        // 色を変える
        modelAnswerShapes2DIcon.settings.outlineColor = colorCodeConverter.GetColor(manager.PenColor[answerIndex]);
        modelAnswerShapes2DIcon.settings.fillColor = colorCodeConverter.GetColor(manager.PenColor[answerIndex]);
    }

    // Update is called once per frame
    void Update()
    {

        // ↓判定処理中
        if (manager.JudgeStatus == false)
        {
            // フットダードのラインに必要な情報を隠す
            lines.SetActive(false);
            requiredPoints.SetActive(false);

            // 採点ボタンの非アクティブ処理
            if (manager.QuestionType == "E" || manager.QuestionType == "EC")
            {
                tapResetButton.SetActive(true);
                freeLineDefaultBackButton.SetActive(false);
                markerResetButton.SetActive(false);
            }
            if (manager.QuestionType == "F" || manager.QuestionType == "FC")
            {
                tapResetButton.SetActive(false);
                markerResetButton.SetActive(false);
                freeLineDefaultBackButton.SetActive(true);
            }
            if (manager.QuestionType == "D" || manager.QuestionType == "DC")
            {
                tapResetButton.SetActive(false);
                freeLineDefaultBackButton.SetActive(false);
                markerResetButton.SetActive(true);
            }
        }
        else
        {
            // 判定処理終了後
            int questionIndex = manager.CurrentQuestionIndex;

            // スキルのフリーライン→モデルで模範解答

            markerResetButton.SetActive(false);
            tapResetButton.SetActive(false);
            freeLineDefaultBackButton.SetActive(false);

            // ページの折り返しに必要な情報を非表示に
            requiredPoints.SetActive(false);
            pencilPanels.SetActive(false);
            lines.SetActive(false);
            requiredPoints.SetActive(false);

            if (manager.FreelineSelfGradeFlag)
            {
                modelAnswerPanel.SetActive(false);
            }
            else
            {
                modelAnswerPanel.SetActive(true);
            }

            // GameObject.Find only finds active objects, so for type D a MarkerScreen with a
            // ResetButton child must be active at this point.
            if (manager.QuestionType == "D")
            {
                GameObject.Find("MarkerScreen").transform.Find("ResetButton").gameObject.SetActive(false);
            }

            if (manager.QuestionType == "E" || manager.QuestionType == "EC")
            {
                lines.SetActive(true);
            }

            if (manager.QuestionType == "F" || manager.QuestionType == "FC")
            {
                lines.SetActive(true);
                // requiredPoints is shown for F/FC only when at least one passing point was judged
                // true; Any on an empty collection returns false, so it stays hidden.
                if (manager.IsPassingPointJudge.Any(value => value))
                {
                    requiredPoints.SetActive(true);
                }
            }
            if (manager.QuestionType == "H")
            {
                lines.SetActive(true);
            }
        }

        // //////////////////////////////////////////////////
        // 採点モードに関する処理
        // //////////////////////////////////////////////////

        // ペンカウントより多い子オブジェクトを非アクティブ
        int childCount = this.gameObject.transform.Find("PencilPanels").transform.childCount;
        for (int childIndex = 0; childIndex < childCount - 1; ++childIndex)
        {
            this.gameObject.transform.Find(string.Format("PencilPanels/PencilPanel" + "{0}", childIndex + 1)).gameObject.SetActive(false);
        }

        // ペンカウント分用意しとく
        for (int i = 0; i < manager.PenCount; ++i)
        {
            this.gameObject.transform.Find(string.Format("PencilPanels/PencilPanel" + "{0}", i + 1)).gameObject.SetActive(true);
        }

        for (int i = 0; i < manager.PenCount; ++i)
        {
            GameObject pencilPanel = pencilPanels.transform.Find(string.Format("PencilPanel" + "{0}", i + 1)).gameObject;
            SimpleRoundedImage colorPanel = pencilPanel.GetComponent<SimpleRoundedImage>();
            GameObject ActiveImage = pencilPanel.transform.Find("ActiveImage").gameObject;
            SimpleRoundedImage activePanel = ActiveImage.transform.Find("Child").GetComponent<SimpleRoundedImage>();

            // The current pen gets its colour and a visible ActiveImage. At index 0 every listed
            // type qualifies, while D and DC are excluded at other indexes. Non-current pens are
            // recoloured with the highlight hidden only for F, E, H, EC and FC, so in D/DC only
            // pen 0 is ever highlighted here.
            if (i == manager.CurrentLineColor)
            {
                if (i == 0)
                {
                    if (manager.QuestionType == "D" || manager.QuestionType == "F" || manager.QuestionType == "E" || manager.QuestionType == "H" || manager.QuestionType == "DC" || manager.QuestionType == "EC" || manager.QuestionType == "FC")
                    {
                        colorPanel.color = colorCodeConverter.GetColor(manager.PenColor[i]);
                        ActiveImage.SetActive(true);
                        activePanel.color = colorCodeConverter.GetColor(manager.PenColor[i]);
                    }

                }
                else if (manager.QuestionType == "F" || manager.QuestionType == "E" || manager.QuestionType == "H" || manager.QuestionType == "EC" || manager.QuestionType == "FC")
                {
                    colorPanel.color = colorCodeConverter.GetColor(manager.PenColor[i]);
                    ActiveImage.SetActive(true);
                    activePanel.color = colorCodeConverter.GetColor(manager.PenColor[i]);
                }
            }
            else
            {
                if (manager.QuestionType == "F" || manager.QuestionType == "E" || manager.QuestionType == "H" || manager.QuestionType == "EC" || manager.QuestionType == "FC")
                {
                    colorPanel.color = colorCodeConverter.GetColor(manager.PenColor[i]);

                    ActiveImage.SetActive(false);
                }
            }
        }
    }

    // コンテンツの中身削除
    private void DestroySkillSelfGradePanel()
    {
        // フットダーの採点パネルに描画されているコンテンツ全部削除
        for (int childCount = 0; childCount < skillSelfGradePanels.transform.childCount; ++childCount)
        {
            UnityEngine.Object.Destroy(skillSelfGradePanels.transform.GetChild(childCount).gameObject);
        }
        // パネルのスクロールコンテンツ
        for (int childCount = 0; childCount < scrollContent.transform.childCount; ++childCount)
        {
            UnityEngine.Object.Destroy(scrollContent.transform.GetChild(childCount).gameObject);
        }
    }

    // 自己記録ボタン
    private void CreateSelfGradeButton()
    {
        for (int penCount = 0; penCount < manager.PenCount; ++penCount)
        {
            // プレハブ生成→SkillSelfGradePanel
            GameObject SkillSelfGradePanel = (GameObject)Instantiate(Resources.Load("Prefabs/Study/SkillSelfGradePanel"));
            SkillSelfGradePanel.name = string.Format("SkillSelfGradePanel" + "{0}", penCount + 1);
            SkillSelfGradePanel.transform.SetParent(scrollContent.transform, false);

            RefreshSelfGradeButtonImage(SkillSelfGradePanel, penCount);
        }

        bool activePopUp = contactColumnPopupButton.activeSelf;
        bool activeFooterImage = imageButton.activeSelf;
        // Reads as (PenCount >= 2 and at least one footer button visible) or PenCount >= 4. With 3
        // pens and neither button visible the drag buttons stay hidden; with 2 pens and the image
        // button visible they are shown.
        if ((manager.PenCount >= 2) && ((activePopUp || activeFooterImage)) || manager.PenCount >= 4)
        {
            prevImageButton.SetActive(true);
            nextImageButton.SetActive(true);
        }
        else
        {
            prevImageButton.SetActive(false);
            nextImageButton.SetActive(false);
        }
        controller.SkillGradePanelSize(scrollGradePanel, activeFooterImage, activePopUp, manager.PenCount);
        controller.SkillGradePanelPositionMove(scrollGradePanel, new Vector2(1013, -49), new Vector2(1163, -49), activeFooterImage, activePopUp, manager.PenCount);


        scrollGradePanel.SetActive(true);
    }

    // 自己採点のボタンを更新する
    public void RefreshSelfGradeButtonImage(GameObject panel, int i)
    {
        int questionIndex = manager.CurrentQuestionIndex - 1;

        // 子オブジェの取得
        GameObject correct = panel.transform.Find("Correct").gameObject;
        GameObject incorrect = panel.transform.Find("Incorrect").gameObject;
        Shapes2D.Shape correctIcon = panel.transform.Find("Correct/Icon").gameObject.GetComponent<Shapes2D.Shape>();
        Shapes2D.Shape incorrectIcon = panel.transform.Find("Incorrect/Icon").gameObject.GetComponent<Shapes2D.Shape>();
        TMP_Text correctText = panel.transform.Find("Correct/Text").gameObject.GetComponent<TMP_Text>();
        TMP_Text incorrectText = panel.transform.Find("Incorrect/Text").gameObject.GetComponent<TMP_Text>();

        // The fixed sizes and font sizes here fit three or more panels side by side, and match the
        // Mini sprites chosen below for the same pen count.
        if (manager.PenCount > 2)
        {
            panel.GetComponent<HorizontalLayoutGroup>().spacing = 10;
            panel.GetComponent<RectTransform>().sizeDelta = new Vector2(375, panel.GetComponent<RectTransform>().sizeDelta.y);
            correct.GetComponent<RectTransform>().sizeDelta = new Vector2(180, 70);
            incorrect.GetComponent<RectTransform>().sizeDelta = new Vector2(180, 70);
            correctText.fontSize = 28;
            incorrectText.fontSize = 28;
            correctText.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(92, 70);
            incorrectText.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(92, 70);
            correctText.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(133, -35);
            incorrectText.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(133, -35);
            correctIcon.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(35, 35);
            incorrectIcon.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(35, 35);
            correctIcon.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(27, -35);
            incorrectIcon.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(27, -35);
        }

        // 色を変える
        correctIcon.settings.outlineColor = colorCodeConverter.GetColor(manager.PenColor[i]);
        correctIcon.settings.fillColor = colorCodeConverter.GetColor(manager.PenColor[i]);
        incorrectIcon.settings.outlineColor = colorCodeConverter.GetColor(manager.PenColor[i]);
        incorrectIcon.settings.fillColor = colorCodeConverter.GetColor(manager.PenColor[i]);

        Sprite correctImage = null;
        Sprite incorrectImage = null;

        // 自己記録をしているか
        bool activeSelfGradeStatus = false;
        // SelfGradeStatusEachQuestion is keyed by the 1-based question number, hence questionIndex
        // + 1, then indexed [0][pen]. A missing key counts as not yet graded.
        if (manager.SelfGradeStatusEachQuestion.ContainsKey(questionIndex + 1))
        {
            activeSelfGradeStatus = manager.SelfGradeStatusEachQuestion[questionIndex + 1][0][i];
        }


        // Graded: the highlighted side follows JudgementResultList. True makes the correct side
        // active with its full sprite; false does the same for the incorrect side. The two ifs are
        // complementary, so exactly one runs.
        if (activeSelfGradeStatus)
        {
            if (manager.PenCount <= 2)
            {
                if (manager.JudgementResultList[questionIndex][0][i])
                {
                    // 正解
                    correctText.color = activeCorrectTextColor;
                    incorrectText.color = noActiveIncorrectTextColor;
                    correctImage = skillCorrect;
                    incorrectImage = skillSelfGradeIncorrect;
                }

                if (!(manager.JudgementResultList[questionIndex][0][i]))
                {
                    // 不正解
                    correctText.color = noActiveCorrectTextColor;
                    incorrectText.color = activeIncorrectTextColor;
                    correctImage = skillSelfGradeCorrect;
                    incorrectImage = skillIncorrect;
                }
            }
            else
            {
                if (manager.JudgementResultList[questionIndex][0][i])
                {
                    // 正解
                    correctText.color = activeCorrectTextColor;
                    incorrectText.color = noActiveIncorrectTextColor;
                    correctImage = skillCorrectMini;
                    incorrectImage = skillSelfGradeIncorrectMini;
                }

                if (!(manager.JudgementResultList[questionIndex][0][i]))
                {
                    // 不正解
                    correctText.color = noActiveCorrectTextColor;
                    incorrectText.color = activeIncorrectTextColor;
                    correctImage = skillSelfGradeCorrectMini;
                    incorrectImage = skillIncorrectMini;
                }
            }

        }
        else // まだ記録されていない
        {
            if (manager.PenCount <= 2)
            {
                if (manager.FreelineUserAnswerPoints[i].Count > 0)
                {
                    // フリーライン入ってる
                    correctText.color = noActiveCorrectTextColor;
                    incorrectText.color = noActiveIncorrectTextColor;
                    correctImage = skillSelfGradeCorrect;
                    incorrectImage = skillSelfGradeIncorrect;
                }
                else
                {
                    // フリーラインなし
                    correctText.color = noActiveCorrectTextColor;
                    incorrectText.color = activeIncorrectTextColor;
                    correctImage = skillSelfGradeCorrect;
                    incorrectImage = skillIncorrect;

                    // 不正解に切り替え
                    if (manager.SelfGradeStatusEachQuestion.ContainsKey(questionIndex + 1))
                    {
                        manager.SelfGradeStatusEachQuestion[questionIndex + 1][0][i] = true;
                    }
                }
            }
            else
            {
                if (manager.FreelineUserAnswerPoints[i].Count > 0)
                {
                    // フリーライン入ってる
                    correctText.color = noActiveCorrectTextColor;
                    incorrectText.color = noActiveIncorrectTextColor;
                    correctImage = skillSelfGradeCorrectMini;
                    incorrectImage = skillSelfGradeIncorrectMini;
                }
                else
                {
                    // フリーラインなし
                    correctText.color = noActiveCorrectTextColor;
                    incorrectText.color = activeIncorrectTextColor;
                    correctImage = skillSelfGradeCorrectMini;
                    incorrectImage = skillIncorrectMini;

                    // 不正解に切り替え
                    if (manager.SelfGradeStatusEachQuestion.ContainsKey(questionIndex + 1))
                    {
                        manager.SelfGradeStatusEachQuestion[questionIndex + 1][0][i] = true;
                    }
                }

            }


        }
        // Every branch above assigns both sprites, so neither is still null here.
        correct.GetComponent<Image>().sprite = correctImage;
        incorrect.GetComponent<Image>().sprite = incorrectImage;

        // 自動セーブ
        FindObjectOfType<SaveSetting>().AutoSave();
        manager.PushSelfGradeButtonFlag = true;
    }

    // 表示／非表示，ポジション調整
    private void ShowImageButton()
    {
        // 問題のindex取得
        int questionIndex = manager.CurrentQuestionIndex - 1;

        // 補足画像がなければポップアップ処理させない
        if (manager.FooterImageCount == 0)
        {
            imageButton.SetActive(false);
            // 位置調整
            controller.FooterImagePositionMove(imageButton, 459, -56.5f, 175.5f, -56.5f);
            return;
        }

        // 1 ～ 3のみ
        if (manager.QuestionType == "D" ||
            manager.QuestionType == "H" ||
            manager.QuestionType == "F" ||
            manager.QuestionType == "E" ||
            manager.QuestionType == "DC" ||
            manager.QuestionType == "EC" ||
            manager.QuestionType == "FC")
        {
            // ここでは画像は1枚
            // 日本語テキストの非表示
            GameObject japaneseCaption = imageButton.transform.Find("FooterCaption1").gameObject;
            GameObject captionText = imageButton.transform.Find("TMP_FooterCaption1").gameObject;
            GameObject image = imageButton.transform.Find("ImagePanel1/Thumbnail1").gameObject;

            // 画像の処理
            LoadImageHandler imageHandler = image.GetComponent<LoadImageHandler>();
            // Init comes before Add, Active and Loading, which all act on the handler afterwards.
            imageHandler.Init();
            AspectRatioFitter aspectRatioFitter = image.GetComponent<AspectRatioFitter>();

            // キャプションのセット
            captionText.GetComponent<TMP_Text>().text = manager.FooterImageCaptions[0];
            japaneseCaption.SetActive(false);

            // 画像IDが入ってて、（存在なしじゃなければ）、imageURLsの中にimageが登録してあって、image_url が空文字じゃなければ
            string imageId = manager.FooterImageIds[questionIndex][0];
            // The thumbnail loads only when the id is non-empty, maps to a non-empty URL in
            // AllImageUrls, and the file exists under the image path. Otherwise the handler is
            // deactivated, but the button itself is still shown below.
            if (!string.IsNullOrEmpty(imageId) && manager.AllImageUrls.ContainsKey(imageId) && !string.IsNullOrEmpty(manager.AllImageUrls[imageId]))
            {
                // 先に処理切る
                string imagePath = Jaltalia.JaltaliaPath.ImagePath() + manager.AllImageUrls[imageId];

                if (Jaltalia.ImageReader.Exists(imagePath))
                {
                    // サムネイルセット
                    imageHandler.Add(imagePath);
                    imageHandler.Active(true);
                    imageHandler.Loading();
                }
                else
                {
                    imageHandler.Active(false);
                }
            }
            else
            {
                // 画像なし
                imageHandler.Active(false);
            }

            // 記載位置調整
            // ドリル
            if (manager.QuestionType == "D" ||
                manager.QuestionType == "H" ||
                manager.QuestionType == "F" ||
                manager.QuestionType == "E")
            {
                imageButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(139, -55);
            }
            // 問題纏め
            if (manager.QuestionType == "DC" ||
                manager.QuestionType == "EC" ||
                manager.QuestionType == "FC")
            {
                // For DC, EC and FC the button moves right (x 433) when this question has popup
                // content, and otherwise sits at the same x 139 as the D, H, F and E types.
                if (string.IsNullOrEmpty(manager.ContactColumnPopupMessage[questionIndex].content))
                {
                    imageButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(139f, -55);
                }
                else
                {
                    imageButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(433, -55);
                }
            }

            // 3パターン一致して画像があるならポップアップボタン表示
            imageButton.SetActive(true);
        }
        else
        {
            imageButton.SetActive(false);
        }

        // 位置調整
        controller.FooterImagePositionMove(imageButton, 459, -56.5f, 175.5f, -56.5f);
    }
}
