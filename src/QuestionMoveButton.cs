/*
 * Drives the previous and next buttons that move one question back or forward. Update disables and
 * fades the next button on the last question on every frame. OnClick checks the direction against
 * the first and last question and saves the current answers if they are not yet judged. It then
 * runs an over-limit check, either directly or after a screenshot coroutine. That check leads,
 * possibly through a dialog's OK, to MoveAnotherQuestion, which shifts the index by one, saves,
 * reloads the question and starts the loading animation.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Jaltalia;

//前の問題へ行くボタンと次の問題へ進むボタンを管理するスクリプト
public class QuestionMoveButton : MonoBehaviour
{
  //色を変えるコード
  Jaltalia.ColorCodeConverter colorCodeConverter;
  /// <summary>
  /// Colour codes passed to ColorCodeConverter.GetColor; the outline code is also used as the text
  /// colour.
  /// </summary>
  private string activeFillColor = "#FFFFFF";
  private string noActiveFillColor = "#DDE4EC";
  private string activeOutlineColor = "#4F8B54";
  private string noActiveOutlineColor = "#8D9299";

  CommonDialog ca;

  [SerializeField] GameObject leftButton;
  [SerializeField] GameObject rightButton;
  private GameObject questionNumberPanel;
  /// <summary>
  /// Copied once in Start from Manager.QuestionCount; JudgeMovable uses this copy for the
  /// last-question check.
  /// </summary>
  private int totalQuestionNum;
  Manager manager;
  Controller c;
  QuizSetting quizSetting;
	SaveSetting saveSetting;

  private Text prevText;
  private Text nextText;
  private Shapes2D.Shape prevShape;
  private Shapes2D.Shape nextShape;

  /// <summary>
  /// Direction string of the last accepted click, kept for MoveAnotherQuestion, which runs later as
  /// a callback.
  /// </summary>
  public string pushButton;
    private Button nextButton;

  void Awake()
  {
    //色を変えるコードのコンストラクタ作成
    colorCodeConverter = new ColorCodeConverter();

    //managerのパブリック変数とメソッド呼び出し
    manager = FindObjectOfType<Manager>();
    c = FindObjectOfType<Controller>();
    quizSetting = FindObjectOfType<QuizSetting>();
    saveSetting = FindObjectOfType<SaveSetting>();
  }

  void Start()
  {
    GameObject cmd = GameObject.Find("Canvas_CommonDialog");
    ca = cmd.GetComponent<CommonDialog>();

    prevText = leftButton.transform.Find("PrevQuestionText").gameObject.GetComponent<Text>();
    nextText = rightButton.transform.Find("NextQuestionText").gameObject.GetComponent<Text>();

    nextText.text = Jaltalia.SentenceController.sentence.NextButtonText;

    prevShape = leftButton.GetComponent<Shapes2D.Shape>();
    nextShape = rightButton.GetComponent<Shapes2D.Shape>();
    nextButton = rightButton.GetComponent<Button>();

    GameObject headerCanvas = GameObject.Find("HeaderCanvas");
    // GameObject.Find returns only active objects, so HeaderCanvas must be active when Start runs.
    questionNumberPanel = headerCanvas.transform.Find("Header/QuestionSelectMenu/QuestionNumberPanel").gameObject;
    totalQuestionNum = manager.QuestionCount;
    int questionIndex = manager.CurrentQuestionIndex;
  }

    private void Update()
    {
        // Equivalent to CurrentQuestionIndex == QuestionCount. Example: with 5 questions, index 5
        // disables next. Only the next button is restyled here.
        if(manager.CurrentQuestionIndex-1 == manager.QuestionCount-1)
        {
            nextButton.interactable = false;
            ChangeButtonColor(nextText, nextShape, noActiveFillColor, noActiveOutlineColor);
        }
        else
        {
            nextButton.interactable = true;
            ChangeButtonColor(nextText, nextShape, activeFillColor, activeOutlineColor);
        }
    }
  
  //設問していない場合は色が濃く、設問している場合と最後の設問の場合は色が薄くなる。
  private void ChangeButtonColor(Text text, Shapes2D.Shape shape, string fillColor, string outlineColor)
  {
    // The text takes the outline colour, so the label matches the border.
    text.color = colorCodeConverter.GetColor(outlineColor);
    shape.settings.fillColor = colorCodeConverter.GetColor(fillColor);
    shape.settings.outlineColor = colorCodeConverter.GetColor(outlineColor);
  }

    //押したボタンの表す問題を格納して、MoveToNextQuestionを呼ぶ
  public void OnClick(string pushButtonStr)
  {
    //設問
    int currentQ_idx = manager.CurrentQuestionIndex - 1;

    //未チェック状態か
    bool isNoJudge = manager.NoJudgeFlag;

    //設問の種類
    string qType = manager.QuestionType;

    pushButton = pushButtonStr;

    //移動の判定
    if(!JudgeMovable(currentQ_idx, totalQuestionNum, pushButton)) return;

    //総合評価が開いていなければボタンを押したものを出力
    if(!manager.DisplayGradeResultScreenFlg && !manager.DragPanelFlag)
    {
      //判定前なら、正誤保存をする
      if(!manager.JudgeStatus)
      {
        // This is the same pre-judgement save as QuestionMenuButton.PushMenuPanel, but here it
        // runs only when neither the grade result screen nor the drag panel is open.
        TapController tapC = FindObjectOfType<TapController>();

        if (qType == "E" || qType == "EC")
        {
          for (int i = 0; i < manager.TapAnswerFieldCount; i++)
          {
            tapC.TapCorrectJudge(currentQ_idx + 1, i);
            tapC.TapIncorrectJudge(currentQ_idx + 1, i);
          }

          saveSetting.EvalueationAxesPointsCalc();
          saveSetting.SetUserAnswerResult();
        }
      }

      //記述式問題の回答を保存するコード
      if(manager.HasQuestionWritingField && !manager.JudgeStatus)
      {
        QuestionContents qc = FindObjectOfType<QuestionContents>();
        qc.SaveQuestionWritingUserLines();
        qc.StartCoroutine(qc.ScreenShot(currentQ_idx, EssayCharacterOverCheckProcess));
      }
      else
      {
        EssayCharacterOverCheckProcess();
      }
    }
  }

  private bool JudgeMovable(int cIdx, int tNum, string pushButtonStr)
  {
      bool isMovable = false;

      // Only the two exact strings can pass. "左" is refused on the first question (cIdx 0) and "右"
      // on the last (cIdx tNum-1); any other string is refused.
      if(cIdx != 0 && ( pushButtonStr == "左"))
      {
        isMovable = true;
      }
      else if(cIdx != tNum-1 && ( pushButtonStr == "右"))
      {
        isMovable = true;
      }

      return isMovable;
  }

  //次の設問に移る前に、記述式で文字数制限を超えているかどうかのチェックをする
  private void EssayCharacterOverCheckProcess()
  {
      int currentQ_idx = manager.CurrentQuestionIndex - 1;
      string questionType = manager.QuestionType;

      //記述式で文字数オーバーしてるかどうかのダイアログ表示
      if(c.JudgeEssayCharacterLimitOver(currentQ_idx, questionType, true))
      {
        ca.initialize(Jaltalia.SentenceController.sentence.OverWarningText, "OK",
          MoveAnotherQuestion, null,
          null, true, TextAnchor.MiddleCenter);
      }
      else
      {
        MoveAnotherQuestion();
      }
  }

  private void MoveAnotherQuestion()
  {
      //設問を開く
      if(pushButton == "左")
      {
        // Any value other than "左" steps forward. JudgeMovable has already refused any step that
        // would leave the range 1..QuestionCount.
        manager.CurrentQuestionIndex--;
        manager.QuestionMenuScrollBtnCount--;
      }
      else
      {
        manager.CurrentQuestionIndex++;
        manager.QuestionMenuScrollBtnCount++;
      }

      //設問に移る前に、ユーザーが選択したもしくは入力した回答の値をセットする
      saveSetting.SetCurrentQuestionSaveData();

      //設問に移る時間と、ログインからの時間の差をセットする
      saveSetting.SetCreatedAtSaveData();

      // Saving happens after the index change. Then the display is reset, stored data is reloaded
      // and the new question is opened, in that order.
      saveSetting.JsonSave();

      //開く前に表示情報を消して、いったんリセット
      quizSetting.CloseDisplay();

      //設問を開く前の初期化ルーチン
      quizSetting.QuestionPanelInitialize();

      //ローカルから回答履歴データを設問ごとに開く
      saveSetting.AutoLoad();

      //登録会員ならば
      if(!manager.PreviewAnswerDisplayFlag)
      {
        saveSetting.UserAnswerHistoryLoad();
      }

      //設問を開く
      quizSetting.InitializeDisplay();
      
      // Here the loading animation starts after the new question is opened, whereas
      // QuestionMenuButton starts it before saving.
      c.StartLoadAnimation(true);
      c.StartCoroutine( "WaitCircle" );
  }


  //メモリ解放のメソッド
  private void OnDestroy()
  {
    colorCodeConverter = null;
    ca = null;

    questionNumberPanel = null;
    manager = null;
    c = null;
    quizSetting = null;
    saveSetting = null;

    activeFillColor = null;
    noActiveFillColor = null;
    activeOutlineColor = null;
    noActiveOutlineColor = null;

    prevText = null;
    nextText = null;
    prevShape = null;
    nextShape = null;

    pushButton = null;
    nextButton = null;
  }
}
