/*
 * Paints the bottom bar of ten numbered question buttons so each slot shows whether its question
 * is current, answered, unanswered, absent, or self-graded correct or incorrect. Start looks up
 * the ten child buttons by name, disables and blanks the slots past Manager.QuestionCount, and
 * does a first paint. Update then polls flags on the shared Manager. After a normal load it
 * repaints with the panel in its answer-phase look. Once JudgeStatus is true it repaints, works
 * out a correct or incorrect mark for each question, and writes review flags back into Manager and
 * through calls on the Controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

//下部にある設問の解答状況表を管理するスクリプト。
public class QuestionMenuBar : MonoBehaviour
{
  Controller c;
  Manager manager;
  /// <summary>
  /// Resources.Load paths, relative to a Resources folder and without a file extension; Start loads
  /// them once into maruIcon and batuIcon.
  /// </summary>
  private string maruIconPath = "Images/Study/icon_maru";
  private string batuIconPath = "Images/Study/icon_batu";

    //色を変えるコード
    Jaltalia.ColorCodeConverter colorCodeConverter;
    
    //色の宣言
    private Color defaultColor;
    private Color activeColor;
    
    //表示を制御するゲームオブジェクト
    private GameObject questionNumberPanel;
    /// <summary>
    /// Background shape of the whole number panel; ChangeQuestionMenuBar changes only its fill
    /// alpha to tell the answer phase from the check phase.
    /// </summary>
    private Shapes2D.Shape questionNumberPanelShape;
    private TMP_Text selectText;
    /// <summary>
    /// Parallel arrays of fixed length 10: index i holds the parts of the child named
    /// QuestionNumber{i+1}, so slot 0 shows question 1. Loops bounded by Manager.QuestionCount
    /// index these arrays, so QuestionCount above 10 would go out of range.
    /// </summary>
    private GameObject[] questionButtons;
    private Text[] questionButtonTexts;
    private Shapes2D.Shape[] questionButtonShapes;
    private GameObject[] questionUnAnswerImages;
    private Image[] questionJudgeIcons;
    /// <summary>
    /// Sprites put on a slot's JudgeIcon after self-grading: maruIcon when every small question
    /// counts as correct, batuIcon otherwise.
    /// </summary>
    private Sprite maruIcon;
    private Sprite batuIcon;

    private Color answerNoFinishColor; //回答未完了
    private Color answerFinishColor;   //回答完了
    private Color answerFinishBorderColor; //回答の枠線（回答済or未回答）
    private Color currentSetumonColor; //現在の設問
    private Color currentSetumonBorderColor; //現在の設問の枠線
    private Color noAnswerFinishColor; //設問はあるが回答がない　未回答
    private Color noAnswerFinishBorderColor; //設問はあるが回答がない未回答の枠線
    private Color noQuestionColor; //設問がない
    private Color noQuestionBorderColor; //設問がない　枠線
    private Color activeSelectTextColor; //選択していない文字色（灰色）
    private Color noActiveSelectTextColor; //選択していない文字色（白色）

    //JSONファイルから取ったデータを入れる変数
    private QuestionBundleData json;

    //文字サイズの動的設定変数
    [SerializeField] private int fontSize = 28;
    void Start()
    {
      //managerのパブリック変数とメソッド呼び出し
      manager = FindObjectOfType<Manager>();
      c = FindObjectOfType<Controller>();
      string str = manager.QuestionJsonStr;
      json = JsonUtility.FromJson<QuestionBundleData>(str);

      //色を変えるコードのコンストラクタ
      colorCodeConverter
        = new Jaltalia.ColorCodeConverter();

      //色の宣言
      InitAnswerQuestionMenuColor();

      // Transform.Find returns null for a wrong path, and the .gameObject or GetComponent call
      // after it would then throw, so these child names must match the hierarchy exactly.
      questionNumberPanel = transform.gameObject.transform.Find("QuestionNumberPanel").gameObject;
      questionNumberPanelShape = questionNumberPanel.GetComponent<Shapes2D.Shape>();

      selectText = transform.gameObject.transform.Find("SelectPanel/SelectText").GetComponent<TMP_Text>();
      // The select panel starts with the "answer" text, which is the same text
      // ChangeQuestionMenuBar(true) sets.
      selectText.text = Jaltalia.SentenceController.sentence.SelectExplanationText("answer");

      questionButtons = new GameObject[10];
      questionButtonTexts = new Text[10];
      questionButtonShapes = new Shapes2D.Shape[10];
      questionUnAnswerImages = new GameObject[10];
      questionJudgeIcons = new Image[10];
      maruIcon = Resources.Load<Sprite>(maruIconPath);
      batuIcon = Resources.Load<Sprite>(batuIconPath);

      for (int i = 0; i < 10; i++)
      {
        // Buttons are looked up as QuestionNumber1..QuestionNumber10, and each must have the
        // children UnAnswerImage{n} and JudgeIcon{n} with the same 1-based n.
        questionButtons[i] = questionNumberPanel.transform.Find($"QuestionNumber{i+1}").gameObject;
        questionButtonTexts[i] = questionButtons[i].GetComponentInChildren<Text>();
        questionButtonShapes[i] = questionButtons[i].GetComponentInChildren<Shapes2D.Shape>();
        // The serialized fontSize (28 unless changed in the Inspector) is applied to the number
        // text of every slot, used or not.
        questionButtonTexts[i].fontSize = fontSize;
        questionUnAnswerImages[i] = questionButtons[i].transform.Find($"UnAnswerImage{i+1}").gameObject;
        questionJudgeIcons[i] = questionButtons[i].transform.Find($"JudgeIcon{i+1}").GetComponent<Image>();
      }


      //設問がない場所の表示を変える
      //最初に10枚準備してあるが、設問の数が10以下だと、
      //10枚のうち設問の数以上は余っているので、未回答にはしないように消していく処理を行う
      if(manager.QuestionCount < 10)
      {
        // Example: with QuestionCount 7, slots 7, 8 and 9 (buttons 8 to 10) are disabled and
        // blanked. This runs only in Start, so a later change to QuestionCount does not restyle
        // the slots.
        for(int i = manager.QuestionCount; i < 10; i++)
        {
          ChangeNoQuestionColor(i);
        }
      }

      //最初のメニューバーを表示する
      manager.LoadAnimationFinishFlag = false;
      // The load flag is cleared before the first paint, so Update does not repaint again right
      // away because of a flag that was already set.
      SetAnswerQuestionMenuBar();
    }

    //色の宣言を行うメソッド
    private void InitAnswerQuestionMenuColor()
    {
      // All painting methods read these fields, so this must run before the first
      // SetAnswerQuestionMenuBar; Start calls it first.
      defaultColor = colorCodeConverter
        .GetColor("#8E949B");
      activeColor = colorCodeConverter
        .GetColor("#FFFFFF");

      answerNoFinishColor = colorCodeConverter.GetColor("#FFFFFF");
      answerFinishColor = colorCodeConverter.GetColor("#DDE4EC");
      answerFinishBorderColor = colorCodeConverter.GetColor("#3D8C54");
      currentSetumonColor = colorCodeConverter.GetColor("#3D8C54");
      currentSetumonBorderColor = colorCodeConverter.GetColor("#3D8C54");
      noAnswerFinishColor = colorCodeConverter.GetColor("#FFFFFF");
      noAnswerFinishBorderColor = colorCodeConverter.GetColor("#DCE4EC");
      noQuestionColor = colorCodeConverter.GetColor("#E8EAEB");
      noQuestionBorderColor = colorCodeConverter.GetColor("#B3B8BC");

      // ChangeQuestionMenuBar uses activeSelectTextColor in the answer phase and
      // noActiveSelectTextColor in the check phase.
      activeSelectTextColor = colorCodeConverter.GetColor("#959A9C");
      noActiveSelectTextColor = colorCodeConverter.GetColor("#FFFFFF");
    }

    /// <summary>
    /// The two blocks exclude each other through JudgeStatus. A finished load repaints in the
    /// answer look before judging and in the check look after it.
    /// </summary>
    private void Update()
    {
      //ロード完了ならば（通常ロード時）、メニューバーを表示
      if(manager.LoadAnimationFinishFlag && !manager.JudgeStatus)
      {
        // The flag reset after the repaint stops this block from running again on the next frame.
        SetAnswerQuestionMenuBar();
        manager.LoadAnimationFinishFlag = false;
        ChangeQuestionMenuBar(true);
      }

      //性分で採点ボタンを押した時か、総合評価画面を開いた時
      if(manager.LoadAnimationFinishFlag || manager.PushSelfGradeButtonFlag || manager.DisplayGradeResultScreenFlg)
      {
        // DisplayGradeResultScreenFlg is not reset below, so while it and JudgeStatus both stay
        // true, this block repaints and rejudges on every frame, including the review saves in
        // UpdateReviewButton.
        if(manager.JudgeStatus)
        {
          SetAnswerQuestionMenuBar();
          // Judging runs after the base repaint because it hides unanswered markers and sets judge
          // icons on top of that paint.
          ModelAnswerDispQuestionMenu();

          manager.LoadAnimationFinishFlag = false;
          manager.PushSelfGradeButtonFlag = false;
          ChangeQuestionMenuBar(false);
        }
      }
    }

    //下部メニューの表示を変更する
    private void ChangeQuestionMenuBar(bool isActive)
    {
      //設問と回答画面
      if(isActive)
      {
        // Both branches use the same RGB. Only the alpha differs: 1.0 here and 64/255 (about 0.25)
        // in the check phase.
        questionNumberPanelShape.settings.fillColor = new Color(221.0f/255.0f, 228.0f/255.0f, 236.0f/255.0f, 1.0f);
        selectText.color = activeSelectTextColor;
        selectText.text = Jaltalia.SentenceController.sentence.SelectExplanationText("answer");
      }
      //解説と採点画面
      else
      {
        questionNumberPanelShape.settings.fillColor = new Color(221.0f/255.0f, 228.0f/255.0f, 236.0f/255.0f, 64.0f/255.0f);
        selectText.color = noActiveSelectTextColor;
        selectText.text = Jaltalia.SentenceController.sentence.SelectExplanationText("check");
      }
    }

    //回答の現在位置のメニューバーの色を変える
    private void SetAnswerQuestionMenuBar()
    {
      //回答済みの設問を10問まで、緑色に塗る（現在設問も含む）
      for(int i = 0; i < manager.QuestionCount; i++)
      {
        //ボタンの色を設定
        Selectable bt = questionButtons[i].GetComponent<Button>();
        // ColorBlock is a struct, so the edited copy has to be assigned back to bt.colors to take
        // effect.
        ColorBlock cb = bt.colors;
        cb.normalColor = new Color32(255, 255, 255, 255);
        cb.highlightedColor = new Color32(245, 245, 245, 255);
        cb.selectedColor = new Color32(255, 255, 255, 255);
        cb.pressedColor = new Color32(245, 245, 245, 255);
        cb.disabledColor = new Color32(200, 200, 200, 255);
        bt.colors = cb;

        //i番目が現在の設問
        if (i == manager.CurrentQuestionIndex - 1)
        {
          // CurrentQuestionIndex is 1-based, hence the -1 above. On the grade result screen the
          // current slot is painted like any answered slot instead of in the current-question
          // colours.
          if(manager.DisplayGradeResultScreenFlg)
          {
            ChangeUserAnswerFinishColor(i);
          }
          else
          {
            CurrentAnswerSelectQuestionColor(i);
          }
          // The current slot's unanswered marker is always hidden, whatever its answer state.
          questionUnAnswerImages[i].SetActive(false);
        }
        else
        {
          questionButtonTexts[i].color = defaultColor;
          ChangeUserAnswerFinishColor(i);
          // UpdateUnAnswerImage can only show the marker, never hide it, so a shown marker stays
          // until the slot becomes current or is judged.
          UpdateUnAnswerImage(i);
        }
      }
    }

    private void CurrentAnswerSelectQuestionColor(int i)
    {
      // Paints slot i as the current question, using the currentSetumon colours for both fill and
      // outline.
      questionButtonTexts[i].color = activeColor;
      Shapes2D.Shape smartEffect = questionButtonShapes[i];
      smartEffect.settings.outlineColor = currentSetumonBorderColor;
      smartEffect.settings.fillColor = currentSetumonColor;
      questionButtonTexts[i].color = colorCodeConverter.GetColor("#FFFFFF");
    }

    //回答済みの色に変える
    private void ChangeUserAnswerFinishColor(int i)
    {
      // The fill is answerFinishColor only when UserDisplayQuestion[i] is true and JudgeStatus is
      // false. In every other case it is answerNoFinishColor. The outline and text colours are the
      // same in all cases.
      Shapes2D.Shape smartEffect = questionButtonShapes[i];
      
      if (manager.UserDisplayQuestion[i])
      {
        if(manager.JudgeStatus)
        {
          smartEffect.settings.fillColor = answerNoFinishColor;
        }
        else
        {
          smartEffect.settings.fillColor = answerFinishColor;
        }
      }
      else
      {
        smartEffect.settings.fillColor = answerNoFinishColor;
      }
      smartEffect.settings.outlineColor = answerFinishBorderColor;
      questionButtonTexts[i].color = colorCodeConverter.GetColor("#3D8C54");
    }

    //設問がない、未回答、文字色も灰色にして押せないようにする
    private void ChangeNoQuestionColor(int i)
    {
      // Turns slot i into a blank placeholder. With interactable false the block's disabledColor
      // applies; then the shape is recoloured and FlagImage{i+1} and the number text are hidden.
      Selectable bt = questionButtons[i].GetComponent<Button>();
        ColorBlock cb = bt.colors;
        cb.normalColor = new Color32(255, 255, 255, 255);
        cb.highlightedColor = new Color32(245, 245, 245, 255);
        cb.selectedColor = new Color32(200, 200, 200, 255);
        cb.pressedColor = new Color32(245, 245, 245, 255);
        cb.disabledColor = new Color32(200, 200, 200, 255);
        bt.colors = cb;
        bt.interactable = false;

        //色を変更する
        Shapes2D.Shape smartEffect = questionButtonShapes[i];
        smartEffect.settings.outlineColor = noQuestionBorderColor;
        smartEffect.settings.fillColor = noQuestionColor;

        //旗図表示を消す
        questionButtons[i].transform.Find($"FlagImage{i+1}").gameObject.SetActive(false);

        //中の数字を消す
        questionButtonTexts[i].enabled = false;
    }

    void UpdateUnAnswerImage(int i)
    {
      // Shows the marker only when UserDisplayQuestion[i] is true and IsAllSmallQuestionAnswer[i]
      // is false; otherwise the marker is left as it is.
      if(manager.UserDisplayQuestion[i] && !manager.IsAllSmallQuestionAnswer[i])
      {
        questionUnAnswerImages[i].SetActive(true);
      }
    }

    //正誤 判定作成
    void ModelAnswerDispQuestionMenu()
    {
      //問題数分ループ
      foreach(KeyValuePair<int, Dictionary<int, string>> answerTypeListDict in manager.AnswerTypeList)
      {
        // AnswerTypeList maps a question key to its small questions (small-question index to
        // answer-type code). The same key i indexes the button arrays and UnChangedreviewFlags,
        // while SelfGradeStatusEachQuestion is read at i+1.
        int i = answerTypeListDict.Key;
        int correctCount = 0;
        int allSmallQuestionCount = 0;
        // Holds one entry per small question, true when every self-grade status for that small
        // question is set.
        List<bool> statusList = new List<bool>();

        //すべての小問（添字0番目）の解答が自己採点済みかどうかを1問ごと表した配列。１問目から順に格納
        foreach(KeyValuePair<int, string> smallQuestionDict in answerTypeListDict.Value)
        {
          int j = smallQuestionDict.Key;
          string questionAnswerType = smallQuestionDict.Value;

          // For type D at small question 0 the marker answer panel is also shown, and the answer
          // is still scored in the else branch below. GameObject.Find only finds active objects,
          // so MarkerCanvas must be active here.
          if(questionAnswerType == "D" && j == 0) //図示問題
          {
            GameObject marker = GameObject.Find("MarkerCanvas").transform.Find("MarkerScreen").gameObject;
            marker.transform.Find("MarkerAnswerPanel").gameObject.SetActive(true);
          }
          if(questionAnswerType == "G" && j == 0) //並び替え
          {
            // For type G, if a dummy-drop result exists for this question and small question, both
            // it and the judgement list must be all true. Otherwise the judgement list alone
            // decides.
            if(manager.DummyDropAnswerResultList.ContainsKey(i) && manager.DummyDropAnswerResultList[i].ContainsKey(j))
            {
              if(manager.JudgementResultList[i][j].All(value => value) && manager.DummyDropAnswerResultList[i][j].All(value => value))
              {
                correctCount++;
              }
            }
            else if(manager.JudgementResultList[i][j].All(value => value))
            {
              correctCount++;
            }
          }
          else
          {
            //txt, dropdown, essay,ファイルアップロード
            if((questionAnswerType == "D" || questionAnswerType == "E" || questionAnswerType == "F"|| questionAnswerType == "H") && j == 0)
            {
              // Types D, E, F and H are scored only at small question 0, while A, B and C below
              // are scored at every index. Any other type or index leaves correctCount unchanged
              // but still adds to allSmallQuestionCount.
              if(manager.JudgementResultList[i][j].All(value => value))
              {
                correctCount++;
              }
            }
            //tap, 作図
            if(questionAnswerType == "A" || questionAnswerType == "B" || questionAnswerType == "C")
            {
              if(manager.JudgementResultList[i][j].All(value => value))
              {
                correctCount++;
              }
            }
          }

          // All() on an empty list returns true, so a small question with no status entries counts
          // as graded.
          if(manager.SelfGradeStatusEachQuestion[i+1][j].All(value => value))
          {
            statusList.Add(true);
          }
          else
          {
            statusList.Add(false);
          }
          allSmallQuestionCount++;
        }

        // A judged slot never shows the unanswered marker.
        questionUnAnswerImages[i].SetActive(false);
        if(statusList.All(value => value)) //すべて正誤表を漬けた
        {
          questionJudgeIcons[i].gameObject.SetActive(true);

          // Example: three small questions, all graded. With 3 correct the slot gets maru; with 2
          // correct it gets batu and its review flag is set.
          if(correctCount == allSmallQuestionCount)
          {
            CorrectActiveJudge(i);
          }
          else
          {
            InorrectActiveJudge(i);
            UpdateReviewButton(i);
          }
        }
        else //正誤表を付けてない小問がある
        {
          questionJudgeIcons[i].gameObject.SetActive(false);

          // When some small questions are ungraded, review is flagged if correct plus ungraded
          // does not equal the total. Example: 4 small questions, 1 ungraded, 2 correct gives 2 +
          // 1 = 3, not 4, so review is flagged; with 3 correct the sum is 4 and
          // UnChangedreviewFlags[i] becomes false.
          int noStatus = statusList.Count(value => !value);

          if(correctCount + noStatus != allSmallQuestionCount)
          {
            UpdateReviewButton(i);
            manager.UnChangedreviewFlags[i] = true;
          }
          else
          {
            manager.UnChangedreviewFlags[i] = false;
          }
        }
      }
      // This second pass runs after every question's flags are final and calls
      // UpdateUnChangedreviewFlags once for each key.
      foreach(KeyValuePair<int, Dictionary<int, string>> answerTypeListDict in manager.AnswerTypeList)
      {
        int i = answerTypeListDict.Key;
        c.UpdateUnChangedreviewFlags(i);
      }
    }

    private void CorrectActiveJudge(int questionIndex)
    {
        // Clearing UnChangedreviewFlags lets ReviewFlagButton.OnClick toggle this question's flag.
        // InorrectActiveJudge sets it instead, which blocks that toggle.
        questionJudgeIcons[questionIndex].sprite = maruIcon;
        manager.UnChangedreviewFlags[questionIndex] = false;
    }

    private void InorrectActiveJudge(int questionIndex)
    {
        questionJudgeIcons[questionIndex].sprite = batuIcon;
        manager.UnChangedreviewFlags[questionIndex] = true;
    }

    private void UpdateReviewButton(int qIdx)
    {
    
      // The index is checked against ReviewFlagValues before use. Setting the Manager flag and
      // then calling UpdateReviewStatus and ReviewSaveProcess follows the same order
      // ReviewFlagButton.OnClick uses to turn a flag on.
      if (qIdx < manager.ReviewFlagValues.Length)
      {
        manager.ReviewFlagValues[qIdx] = true;
        c.UpdateReviewStatus(true, qIdx);
        c.ReviewSaveProcess(qIdx);
      }
    }

    //総合評価画面が開いたら、下部メニューの表示を少し調整する
    public void LayOutForGradeResult()
    {
      //選択してか採点したかの文章は消す
      selectText.transform.parent.gameObject.SetActive(false);

      //メニューバー全体を下に移動させる
      RectTransform rt = GetComponent<RectTransform>();
      // Each call moves the bar another 10 units down, so repeated calls add up.
      rt.anchoredPosition += new Vector2(0, -10); 
    }

    //メモリ解放のメソッド
    private void OnDestroy()
    {
      // Drops every held reference, including the icon paths, when the component is destroyed.
      c = null;
      manager = null;

      colorCodeConverter = null;
      questionNumberPanel = null;
      questionNumberPanelShape = null;
      selectText = null;
      questionButtons = null;
      questionButtonTexts = null;
      questionButtonShapes = null;
      questionUnAnswerImages = null;
      questionJudgeIcons = null;
      maruIcon = null;
      batuIcon = null;
      maruIconPath = null;
      batuIconPath = null;

      json = null;
    }
}
