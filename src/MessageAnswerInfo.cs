/*
 * Shows the model answer and the user's answer for the current question. Both strings are built
 * from controller helpers, one branch at a time, for each entry in manager.AnswerTypeList. TEXDraw
 * rendering is chosen when any branch's recognition type is math_formula, and HyphenationJpn text
 * otherwise. Start builds the display once, and Update rebuilds it in judge status whenever
 * CurrentQuestionIndex has moved since the last build.
 */
using System.Collections.Generic;
using System.Text;

using UnityEngine;

public class MessageAnswerInfo : MonoBehaviour {
  private Manager manager;
  private Controller controller;
  private Jaltalia.StringConverter stringConverter;

  private GameObject modelAnswerText;
  private GameObject userAnswerText;
  private TEXDraw modelAnswerTEXDraw;
  private TEXDraw userAnswerTEXDraw;

  /// <summary>
  /// Question index last displayed; Update compares it with the current one to detect a question
  /// change.
  /// </summary>
  private int holdQuestionIndex;

  void Start(){
    manager = FindObjectOfType<Manager>();
    controller = FindObjectOfType<Controller>();
    stringConverter = new Jaltalia.StringConverter();

    modelAnswerText = transform.Find("ModelAnswerText").gameObject;
    userAnswerText = transform.Find("UserAnswerText").gameObject;
    modelAnswerTEXDraw = transform.Find("ModelAnswerTEXDraw").GetComponent<TEXDraw>();
    userAnswerTEXDraw = transform.Find("UserAnswerTEXDraw").GetComponent<TEXDraw>();

    holdQuestionIndex = manager.CurrentQuestionIndex;
    SetQuestionDisplay();
  }

  void Update(){
    // Changes are noticed only in judge status, so the first judge frame after the index moved
    // rebuilds.
    if(manager.JudgeStatus
        && holdQuestionIndex != manager.CurrentQuestionIndex){
      SetQuestionDisplay();
      holdQuestionIndex = manager.CurrentQuestionIndex;
    }
  }

  private void SetQuestionDisplay(){
    // AnswerTypeList is keyed by the index less one, while the branch keys inside it are passed on
    // unchanged.
    int qIndex = manager.CurrentQuestionIndex - 1;

    StringBuilder modelAnswerSB = new StringBuilder();
    StringBuilder userAnswerSB = new StringBuilder();
    bool isMathFormula = false;

    // Without an entry, both lines end up as the bare labels added below.
    if(manager.AnswerTypeList.ContainsKey(qIndex)){
      foreach(KeyValuePair<int, string> kvp in manager.AnswerTypeList[qIndex]){
        int key = kvp.Key;
        string value = kvp.Value;

        modelAnswerSB.Append(controller.BranchQuestionNameText(key));
        userAnswerSB.Append(controller.BranchQuestionNameText(key));

        // A single math_formula branch switches both lines to TEXDraw, and the flag is never
        // cleared inside the loop.
        if(manager.CharacterRecognitionType.ContainsKey(key) && manager.CharacterRecognitionType[key] == "math_formula"){
          isMathFormula = true;
        }

        // A type other than A, B or C leaves only the branch name in both builders.
        switch(value){
          case "A":
            modelAnswerSB = controller.WordModelAnswerMessageContentSB(key, modelAnswerSB);
            userAnswerSB = controller.WordUserAnswerMessageContentSB(key, userAnswerSB);
            break;
          case "B":
            modelAnswerSB = controller.SelectModelAnswerMessageContentSB(key, modelAnswerSB);
            userAnswerSB = controller.SelectUserAnswerMessageContentSB(key, userAnswerSB);
            break;
          case "C":
            modelAnswerSB = controller.EssayModelAnswerMessageContentSB(key, modelAnswerSB);
            userAnswerSB = controller.EssayUserAnswerMessageContentSB(key, userAnswerSB);
            break;
          default:break;
        }
      }      
    }

    if(isMathFormula){
      modelAnswerText.SetActive(false);
      userAnswerText.SetActive(false);
      modelAnswerTEXDraw.gameObject.SetActive(true);
      userAnswerTEXDraw.gameObject.SetActive(true);
      // The label is added after EditLaTexTextForDisplay, so it is not passed through that method.
      modelAnswerTEXDraw.text = "正解: " + stringConverter.EditLaTexTextForDisplay(modelAnswerSB.ToString());
      userAnswerTEXDraw.text = "解答: " + stringConverter.EditLaTexTextForDisplay(userAnswerSB.ToString());
    }else{
      modelAnswerTEXDraw.gameObject.SetActive(false);
      userAnswerTEXDraw.gameObject.SetActive(false);
      modelAnswerText.SetActive(true);
      userAnswerText.SetActive(true);
      modelAnswerText.GetComponent<HyphenationJpn>().GetText("正解: " + modelAnswerSB.ToString());
      userAnswerText.GetComponent<HyphenationJpn>().GetText("解答: " + userAnswerSB.ToString());
    }
  }
  void OnDestroy(){
    manager = null;
    controller = null;
    stringConverter = null;

    modelAnswerText = null;
    userAnswerText = null;
    modelAnswerTEXDraw = null;
    userAnswerTEXDraw = null;
  }
}
