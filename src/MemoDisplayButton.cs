/*
 * Opens the memo. Awake builds the MemoCanvas prefab through c.CreateGameObject, hides its
 * MemoPanel child and makes each click activate that panel again. Update hides this button once
 * manager.PreviewAnswerDisplayFlag is set. In judge status, Update recolors the button once and
 * positions it by question type.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Cysharp.Threading.Tasks;

public class MemoDisplayButton : MonoBehaviour
{
  private Controller c;
  private Manager manager;

  private Jaltalia.ColorCodeConverter colorCodeConverter;
  string memoPrefabName = "MemoCanvas";

  private Button memoDisplayButton;
  private Image memoDisplayButtonImage;
  private RectTransform memoDisplayButtonRect;

  private Image memoNoActiveImage;
  private Image memoActiveImage;
  private Color noActiveColor;
  private Color activeColor;
  private Color judgeStatusColor;

  private Canvas memoCanvas;
  private GameObject memoPanel;

  /// <summary>
  /// One flag serves both one-time steps in Update: once either step sets it, neither runs again.
  /// </summary>
  private bool isCalledOnce = false;

  void Awake()
  {
    manager = FindObjectOfType<Manager>();
    c = FindObjectOfType<Controller>();
    colorCodeConverter = new Jaltalia.ColorCodeConverter();

    memoDisplayButton = gameObject.GetComponent<Button>();
    memoDisplayButtonImage = memoDisplayButton.GetComponent<Image>();
    memoDisplayButtonRect = memoDisplayButton.GetComponent<RectTransform>();

    memoNoActiveImage = memoDisplayButton.transform.Find("NoActiveImage").GetComponent<Image>();
    memoActiveImage = memoDisplayButton.transform.Find("ActiveImage").GetComponent<Image>();
    noActiveColor = colorCodeConverter.GetColor("#F5F6FA");
    activeColor = colorCodeConverter.GetColor("#565F6F");
    judgeStatusColor = colorCodeConverter.GetColor("#49996C");
    

    memoCanvas = c.CreateGameObject(null, memoPrefabName, true).GetComponent<Canvas>();
    memoCanvas.name = memoPrefabName;
    memoPanel = memoCanvas.transform.Find("MemoPanel").gameObject;
    // Hidden right after creation so the memo appears only through DisplayMemo.
    memoPanel.SetActive(false);

    memoDisplayButton.onClick.AddListener(() => {
      DisplayMemo();
    });
  }

  public void ActiveMemoDisplayButton(bool isActive){
    gameObject.SetActive(isActive);
  }

  private void DisplayMemo(){
    memoPanel.SetActive(true);
  }

  private void ChangeActiveButtonColor(){
    memoNoActiveImage.gameObject.SetActive(false);
    memoActiveImage.gameObject.SetActive(true);
    if(manager.JudgeStatus){
      // Color is a struct, so this writes the alpha into the field itself, and later uses of
      // judgeStatusColor carry 0.8 as well.
      judgeStatusColor.a = 0.8f;
      memoDisplayButtonImage.color = judgeStatusColor;
    }else{
      activeColor.a = 0.8f;
      memoDisplayButtonImage.color = activeColor;      
    }
  }

  private void ChangeNoActiveButtonColor(){
    memoNoActiveImage.gameObject.SetActive(true);
    memoActiveImage.gameObject.SetActive(false);
    noActiveColor.a = 0.8f;
    memoDisplayButtonImage.color = noActiveColor;
    // The no-active icon is tinted with the judge color in judge status and with activeColor
    // otherwise.
    if(manager.JudgeStatus){
      memoNoActiveImage.color = judgeStatusColor;
    }else{
      memoNoActiveImage.color = activeColor;
    }
  }

  private void ChangeMemoDisplayButtonRect(string qType){
    // DC and GC types place the button 27 units higher, at y -810 instead of -837.
    if(qType == "DC" || qType == "GC"){
      memoDisplayButtonRect.anchoredPosition = new Vector2(14.0f, -810.0f);
    }else{
      memoDisplayButtonRect.anchoredPosition = new Vector2(14.0f, -837.0f);
    }
  }

  // Update is called once per frame
  void Update()
  {
    // Checked before judge status, so when both hold in the same frame the button is hidden and
    // the judge recolor is skipped.
    if(manager.PreviewAnswerDisplayFlag && !isCalledOnce){
      gameObject.SetActive(false);
      isCalledOnce = true;
    }

    // The position is reapplied on every frame while judging, so a change of QuestionType moves
    // the button.
    if(manager.JudgeStatus){
      if(!isCalledOnce){
        ChangeNoActiveButtonColor();
        isCalledOnce = true;
      }
      string qType = manager.QuestionType;
      ChangeMemoDisplayButtonRect(qType);
    }
  }
  void OnDestroy(){
    manager = null;
    c = null;

    colorCodeConverter = null;

    memoDisplayButton = null;
    memoDisplayButtonImage = null;
    memoDisplayButtonRect = null;
    
    memoNoActiveImage = null;
    memoActiveImage = null;

    memoCanvas = null;
    memoPanel = null;
  }
}
