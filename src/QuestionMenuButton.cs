/*
 * Handles a click on a numbered button in the bottom question menu by saving the current
 * question's state and then opening the pushed question. Control goes from PushMenuPanel either
 * through a screenshot coroutine or directly into CheckMoveToNextQuestion. From there it goes to
 * MoveToNextQuestion, possibly only after the OK of an over-limit dialog. The target number is
 * kept in pushButton because those callbacks take no arguments.
 */
using Jaltalia;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

//下部メニューの設問を選択するボタンにアタッチするスクリプト
public class QuestionMenuButton : MonoBehaviour
{
  CommonDialog ca;
  Manager manager;
  QuizSetting quizSetting;
  SaveSetting saveSetting;
  Controller c;
  /// <summary>
  /// 1-based question number, on the same scale as Manager.CurrentQuestionIndex.
  /// </summary>
  public int pushButton;

  void Awake()
  {
    //manager,c
    manager = FindObjectOfType<Manager>();
    quizSetting = FindObjectOfType<QuizSetting>();
    saveSetting = FindObjectOfType<SaveSetting>();
    c = FindObjectOfType<Controller>();
    ca = GameObject.Find("Canvas_CommonDialog").GetComponent<CommonDialog>();
  }

  //押したボタンの表す問題を格納して、MoveToNextQuestionを呼ぶ
  public void PushMenuPanel(int pushQuestionButtonNum)
  {
    //現在の設問
    int currentQ_idx = manager.CurrentQuestionIndex - 1;

    //設問の種類
    string qType = manager.QuestionType;

    //未チェック状態か
    bool isNoJudge = manager.NoJudgeFlag;

    pushButton = pushQuestionButtonNum;

    //移動の判定
    if(!JudgeMovable(currentQ_idx, pushButton)) return;

    //判定前なら、正誤保存をする
    if(!manager.JudgeStatus)
    {
      TapController tapC = FindObjectOfType<TapController>();

      // Only for types E and EC, and only before judging, each tap field is judged for correct and
      // incorrect answers before the evaluation points and result are saved.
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
      // CheckMoveToNextQuestion is handed to the ScreenShot coroutine instead of being called
      // here.
      qc.StartCoroutine(qc.ScreenShot(currentQ_idx, CheckMoveToNextQuestion));
    }
    else
    {
      CheckMoveToNextQuestion();
    }
  }

  //移動してもよい場合、画像を解放し、移動前準備を行う
  public void MoveToNextQuestion()
  {
    // The grade result screen and the drag panel block the move only at this point, after
    // PushMenuPanel has already run its saves.
    if(!manager.DisplayGradeResultScreenFlg
        && !manager.DragPanelFlag)
    {
      Resources.UnloadUnusedAssets();

      // The index changes before the save calls below, so those calls run with the new index
      // already set.
      manager.CurrentQuestionIndex = pushButton;
      manager.QuestionMenuScrollBtnCount = pushButton;
      c.StartLoadAnimation(true);
      c.StartCoroutine( "WaitCircle" );

      //設問を移る前に、ユーザーが選択したもしくは入力した回答の値をセットする
      saveSetting.SetCurrentQuestionSaveData();

      //設問に移る時間と、ログインからの時間の差をセットする
      saveSetting.SetCreatedAtSaveData();

      saveSetting.JsonSave();

      quizSetting.CloseDisplay();
      quizSetting.QuestionPanelInitialize();
      saveSetting.AutoLoad();
      if(!manager.PreviewAnswerDisplayFlag)
      {
        saveSetting.UserAnswerHistoryLoad();
      }
      quizSetting.InitializeDisplay();
    }
  }

  private void CheckMoveToNextQuestion()
  {
    int currentQ_idx = manager.CurrentQuestionIndex - 1;
    string questionType = manager.QuestionType;

    //記述式で文字数オーバーしてるかどうかのダイアログ表示
    if(c.JudgeEssayCharacterLimitOver(currentQ_idx, questionType, true))
    {
      ca.initialize(Jaltalia.SentenceController.sentence.OverWarningText, "OK",
        MoveToNextQuestion, null,
        null, true, TextAnchor.MiddleCenter);
    }
    else
    {
      MoveToNextQuestion();
    }
  }

  private bool JudgeMovable(int cIdx, int pushButtonNum)
  {
    bool isMovable = false;

    // Returns false only when the pushed number is the current question. Example: current index 2
    // (question 3) with button 3 gives false.
    if(pushButtonNum == cIdx + 1){return isMovable;}
    else{isMovable = true;}

    return isMovable;
  }

  //メモリ解放のメソッド
  private void OnDestroy()
  {
      ca = null;
      manager = null;
      quizSetting = null;
      saveSetting = null;
      c = null;
  }
}
