/*
 * Shows and toggles the review flag for the current question. Update copies
 * Manager.ReviewFlagValues for the current question into the Check child on every frame, so flags
 * set elsewhere, for example by QuestionMenuBar after self-grading, appear without a click.
 * OnClick flips the flag unless preview mode is on or UnChangedreviewFlags locks that question,
 * then calls UpdateReviewStatus and ReviewSaveProcess.
 */
using UnityEngine;
using UnityEngine.UI;

//旗のボタンの管理をするスクリプト
public class ReviewFlagButton : MonoBehaviour
{
  Manager manager;
  Controller c;
  
  private GameObject reviewFlagButton;
  private GameObject check;

  void Start()
  {
    //managerのパブリック変数とメソッド呼び出し
    manager = FindObjectOfType<Manager>();
    c = FindObjectOfType<Controller>();

    reviewFlagButton = gameObject;
    check = reviewFlagButton.transform.Find("Check").gameObject;

    //最初に旗になる設問を表示を行う
    for (int qNum = 0; qNum < manager.QuestionCount; qNum++)
    {
      // After this loop, Check reflects the last question's flag; Update replaces that with the
      // current question's flag on the next frame.
      if(manager.ReviewFlagValues[qNum])
      {
        check.SetActive(true);
      }
      else
      {
        check.SetActive(false);
      }
    }
  }

  void Update()
  {
    //表示する設問の番号取得
    int currentIdx = manager.CurrentQuestionIndex - 1;

    //旗設定表示
    if(manager.ReviewFlagValues[currentIdx])
    {
      check.SetActive(true);
    }
    else
    {
      check.SetActive(false);
    }
  }

  //旗表示ボタンを押したら旗表示ボタンのオンオフ、JSONへデータを保存
  public void OnClick()
  {
    //今の設問のindex
    int currentIdx = manager.CurrentQuestionIndex - 1;

    // QuestionMenuBar sets UnChangedreviewFlags for questions it judges incorrect, so their flag
    // cannot be toggled here.
    if(!manager.PreviewAnswerDisplayFlag && !manager.UnChangedreviewFlags[currentIdx])
    {
      //旗がある場合
      if(manager.ReviewFlagValues[currentIdx])
      {
        manager.ReviewFlagValues[currentIdx] = false;
        check.SetActive(false);
        c.UpdateReviewStatus(false, currentIdx);
      }
      //ない場合
      else
      {
        manager.ReviewFlagValues[currentIdx] = true;
        check.SetActive(true);
        c.UpdateReviewStatus(true, currentIdx);
      }

      //ReviewFlagValuesをJSONへ保存
      c.ReviewSaveProcess(currentIdx);
    }
  }

  //メモリ解放のメソッド
  private void OnDestroy()
  {
    manager = null;
    c = null;

    reviewFlagButton = null;
    check = null;
  }
}
