/*
 * Opens the message panel on click when an access token exists. Otherwise it shows an explanatory
 * common dialog and returns before manager.ModalWindowFlag is set.
 */
using UnityEngine;

public class MessageButton : MonoBehaviour
{
  private GameObject messagePanel;
  private Manager manager;
  void Awake(){
    manager = FindObjectOfType<Manager>();
  }

  void Start(){
    // Looked up in Start so the panel starts hidden; GameObject.Find only finds MessageCanvas
    // while it is active.
    GameObject messageCanvasObject = GameObject.Find("MessageCanvas");
    messagePanel = messageCanvasObject.transform.Find("MessagePanel").gameObject;
    messagePanel.SetActive(false);
  }
  public void OnClick(){ 
    var token = new Jaltalia.AccessToken();
    if(token.exists()){
      messagePanel.SetActive(true);
    }else{
      GameObject.Find("Canvas_CommonDialog").GetComponent<Jaltalia.CommonDialog>().initialize(
        "メッセージ機能では、この問題についての質問を先生に送ることができます。\r\nこの機能は、名前とグループIDを登録することで利用することができます。",
        "OK"
      );
      return;
    }
    manager.ModalWindowFlag = true;
  }
    void OnDestroy(){
      manager = null;
      messagePanel = null;
    }
}
