/*
 * Opens the tutorial list overlay when its button is clicked and sets Manager.ModalWindowFlag to
 * true.
 */
using UnityEngine;
using UnityEngine.UI;
  
//解答・解説画面のチュートリアルを表示するボタンを管理するスクリプト
public class TutorialButton : MonoBehaviour
{
  private GameObject canvasTutorialList; //オーバーレイ表示のゲームオブジェクト
  Manager manager;

  void Start()
  {
    //managerのパブリック変数とメソッド呼び出し
    manager = FindObjectOfType<Manager>();

    //Canvasに設置したチュートリアルを表示するゲームオブジェクトを取得
    GameObject canvasTutorialSettei = GameObject.Find("TutorialCanvas");
    // TutorialCanvas must be active at Start for GameObject.Find to locate it. The panel itself
    // may be inactive, because Transform.Find also searches inactive children.
    canvasTutorialList = canvasTutorialSettei.transform.Find("TutorialListPanel").gameObject;
  }

  //ボタンが押されたらチュートリアルを表示
  public void OnClick()
  {
    canvasTutorialList.SetActive(true);
    manager.ModalWindowFlag = true;
  }

  //メモリ解放のメソッド
  private void OnDestroy()
  {
    manager = null;
    canvasTutorialList = null;
  }
}
