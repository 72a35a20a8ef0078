/*
 * Drives a memo panel where the user draws lines beside a copy of the current question. Awake
 * wires the close, clear, draw and remove mode, and show or hide question buttons. OnEnable
 * rebuilds the question copy only when the question index differs from the one last built. A
 * rebuild clears the lines, restores any saved ones from manager.MemoUserPoints and hides every
 * content child. It then shows ruby text, LaTeX, marker text, an image, an image with scaled drop
 * panels, or a cloned connect line row, according to manager.QuestionType. Update shrinks the
 * panel once its content can be measured, and closing hands manager.MemoUserPoints to
 * textDraw.SaveUserLines before hiding.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using TMPro;

public class Memo : MonoBehaviour {
  private Controller c;
  private Manager manager;
  private DragDropAnswerPanel dragDropAnswerPanel;


  //メモパネル関連
  private GameObject memoPanel;
  /// <summary>
  /// Drawing surface for the memo; OnEnable treats each of its child transforms as a line object
  /// carrying an Image.
  /// </summary>
  [SerializeField] private TextDraw textDraw;
  [SerializeField] private Button closeButton;
  [SerializeField] private Button destroyButton;
  [SerializeField] private Shapes2D.Shape destroyButtonShape;
  /// <summary>
  /// Only the keys draw and remove exist. Awake fills both values by child path, and its listener
  /// loop dereferences every value, so a key added here needs its own assignment there.
  /// </summary>
  private Dictionary<string, Button> lineModeButtons = new Dictionary<string, Button>{
    {"draw", null},
    {"remove", null}
  };
  private Dictionary<string, Shapes2D.Shape> lineModeButtonShapes = new Dictionary<string, Shapes2D.Shape>{
    {"draw", null},
    {"remove", null}
  };

  //表示ボタン、問題パネル関連
  [SerializeField] private GameObject displayButtonPanel;
  [SerializeField] private TMP_Text displayText;
  [SerializeField] private Button displayButton;
  [SerializeField] private TMP_Text displayButtonText;
  [SerializeField] private RectTransform displayButtonRect;
  [SerializeField] private Shapes2D.Shape displayButtonShape;
  [SerializeField] private GameObject questionPanel;
  [SerializeField] private RectTransform questionPanelRect;
  [SerializeField] private TMPro.RubyTextMeshProUGUI questionTextRuby;
  [SerializeField] private TEXDraw questionTexDraw;
  [SerializeField] private GameObject questionImagePanel;
  [SerializeField] private LoadImageHandler questionImage;
  [SerializeField] private AspectRatioFitter questionImageAspect;
  [SerializeField] private GameObject dropImagePanel;
  [SerializeField] private LoadImageHandler dropImage;
  [SerializeField] private AspectRatioFitter dropImageAspect;
  /// <summary>
  /// Hover swaps these two colors. On enter the shape is filled with displayButtonColor and the
  /// text uses displayButtonTextColor; on exit the roles reverse.
  /// </summary>
  private Color displayButtonColor;
  private Color displayButtonTextColor;

  //単一の入力欄有問題に関係
  private int squareNum = 1;

  //ドロップ&ドラッグ解答問題に関して
  private string dropPanelPrefabName = "DropPanel";
  /// <summary>
  /// One slot per drag and drop answer, reallocated on each G or GC rebuild; the slots stay null
  /// when the question has no usable image.
  /// </summary>
  private GameObject[] dropObjects;
  /// <summary>
  /// Scale from source image units to displayed units. DefaultImageAspectRatioFit sets it and every
  /// drop panel size and position is multiplied by it, so it must be computed before
  /// SetDropPanelObjects runs.
  /// </summary>
  private float compPercentage;
  private float displayAreaWidth;
  private float displayAreaHeight;
  private bool isFixedWidth;
  private Vector2 skillImageGameObjectDelta;
  private Jaltalia.ColorCodeConverter colorCodeConverter = new Jaltalia.ColorCodeConverter();
  private Color dropPanelNoActiveColor;

  //複数選択式解答問題に関して
  private GameObject connectLineRow;

  //有問題一括アップロード
  private int preQuestionIndex = -1;
  private float limitQuestionPanelHight = 730.0f;
  /// <summary>
  /// Cleared by every rebuild so that Update wraps the panel once for the new content, then set
  /// again to stop further wrapping.
  /// </summary>
  private bool isCalledOnce = false;

  void Awake(){
    manager = FindObjectOfType<Manager>();
    c = FindObjectOfType<Controller>();
    dragDropAnswerPanel = FindObjectOfType<DragDropAnswerPanel>();

    // The panel is this component's own GameObject, so closing it disables this component and the
    // next open runs OnEnable again.
    memoPanel = gameObject;
    // Transform.Find returns null for a missing path, so a renamed child makes these lines throw
    // during Awake.
    lineModeButtons["draw"] = memoPanel.transform.Find("TextRecognizePanel/LineModeButtonPanel/DrawLineMode").gameObject.GetComponent<Button>();
    lineModeButtons["remove"] = memoPanel.transform.Find("TextRecognizePanel/LineModeButtonPanel/RemoveLineMode").gameObject.GetComponent<Button>();
    lineModeButtonShapes["draw"] = lineModeButtons["draw"].GetComponent<Shapes2D.Shape>();
    lineModeButtonShapes["remove"] = lineModeButtons["remove"].GetComponent<Shapes2D.Shape>();


    displayButtonColor = colorCodeConverter.GetColor("#4F8B54");
    displayButtonTextColor = colorCodeConverter.GetColor("#FFFFFF");
    dropPanelNoActiveColor = colorCodeConverter.GetColor("#FFF2DD");

    // Resets the label to its hide form because OnEnable always shows the question panel again.
    // The lines are saved before the panel is hidden, while they still belong to the question
    // shown.
    closeButton.onClick.AddListener(() => {
      CustomNoDisplayButtonText();
      c.SetDefaultLineMode(lineModeButtonShapes, textDraw);
      textDraw.SaveUserLines(manager.MemoUserPoints);
      ActiveMemoPanel(false);
      c.ChangeTargetFrameRate(false);
    });

    destroyButton.onClick.AddListener(() => {
      AllDestroyLine();
      c.ResetLineModeButtonColor(lineModeButtonShapes);
    });
    // The key is copied into a local so each listener receives its own button's key.
    foreach(KeyValuePair<string, Button> item in lineModeButtons) {
      string key = item.Key;
      item.Value.onClick.AddListener(() => {
        c.LineModeButtonClick(key, textDraw);
        c.ActiveModeButton(key, lineModeButtonShapes);
      });
    }

    displayButton.onClick.AddListener(() => {
      ChangeActiveQuestionPanel();
    });

    // The button must carry an EventTrigger; both hover entries are appended to its existing list.
    EventTrigger trigger = displayButton.GetComponent<EventTrigger>();

    EventTrigger.Entry entry_PointerEnter = new EventTrigger.Entry();
    entry_PointerEnter.eventID = EventTriggerType.PointerEnter;
    entry_PointerEnter.callback.AddListener((eventDate) => {
      ChangeDisplayButtonColor();
    });
    trigger.triggers.Add(entry_PointerEnter);

    EventTrigger.Entry entry_PointerExit = new EventTrigger.Entry();
    entry_PointerExit.eventID = EventTriggerType.PointerExit;
    entry_PointerExit.callback.AddListener((eventDate) => {
      ChangeNoDisplayButtonColor();
    });
    trigger.triggers.Add(entry_PointerExit);





    textDraw.SetSquareNum(squareNum);

    CustomDisplayText();
    CustomNoDisplayButtonText();
  }

  void OnEnable(){
    // In judge status the clear and mode buttons are hidden and the Image on each child of
    // textDraw is disabled.
    if(manager.JudgeStatus){
      destroyButton.gameObject.SetActive(false);
      lineModeButtons["draw"].gameObject.SetActive(false);
      lineModeButtons["remove"].gameObject.SetActive(false);
      foreach(Transform lineRenderer in textDraw.transform){
        lineRenderer.GetComponent<Image>().enabled = false;
      }
    }

    // CurrentQuestionIndex is offset by one here, so index 1 reads entry 0 of DefaultImageIds and
    // of MemoUserPoints.
    int thisQuestionIndex = manager.CurrentQuestionIndex - 1;
    var qType = manager.QuestionType;

    // Shown on every open, even when the same question is reopened and nothing else is rebuilt.
    ActiveQuestionPanel(true);

    // Reopening the same question skips the rebuild, so the lines already on textDraw stay as they
    // are.
    if(thisQuestionIndex != preQuestionIndex){
      preQuestionIndex = thisQuestionIndex;

      AllDestroyLine();
      if(manager.MemoUserPoints.ContainsKey(thisQuestionIndex)){
        textDraw.SetUserLine(manager.MemoUserPoints[thisQuestionIndex]);
      }

      var defaultImageId = manager.DefaultImageIds[thisQuestionIndex];

      // Undoes any shrink that WrapQuestionPanel applied to the previous question's content.
      questionPanelRect.localScale = new Vector2(1.0f, 1.0f);

      questionTextRuby.UnditedText = "";
      questionTexDraw.text = "";

      // Every content child starts hidden. Each branch below enables only what its type uses, and
      // an unmatched type leaves all of them hidden.
      questionTextRuby.gameObject.SetActive(false);
      questionTexDraw.gameObject.SetActive(false);
      questionImagePanel.SetActive(false);
      dropImagePanel.SetActive(false);

      // Text types choose TEXDraw when is_latex is set and ruby text otherwise; an empty text
      // leaves both hidden.
      if(qType == "A" || qType == "B" || qType == "C" || qType == "AB" || qType == "AC" || qType == "BC"){
        if(manager.QuestionText.is_latex){
          if(manager.QuestionText.text != ""){
            questionTexDraw.gameObject.SetActive(true);
            questionTexDraw.text = manager.QuestionText.text;
          }
        }else{
          if(manager.QuestionText.text != ""){
            questionTextRuby.gameObject.SetActive(true);
            questionTextRuby.UnditedText = manager.QuestionText.text;
          }
        }

        // An image is shown only when the id is non-empty, the id is a key of AllImageUrls and its
        // URL is non-empty. An id mapped to an empty string keeps the panel hidden.
        if(!string.IsNullOrEmpty(defaultImageId) && manager.AllImageUrls.ContainsKey(defaultImageId) && !string.IsNullOrEmpty(manager.AllImageUrls[defaultImageId])){
          questionImagePanel.SetActive(true);
          questionImage.Init();
          questionImage.Add(Jaltalia.JaltaliaPath.ImagePath() + manager.AllImageUrls[defaultImageId]);
          questionImage.Active(true);
          questionImage.Loading();
        }else{
          questionImage.Active(false);
        }
        
      }else if(qType == "E" || qType == "F" || qType == "EC" || qType == "FC"){
        if(!string.IsNullOrEmpty(defaultImageId) && manager.AllImageUrls.ContainsKey(defaultImageId) && !string.IsNullOrEmpty(manager.AllImageUrls[defaultImageId])){
          questionImagePanel.SetActive(true);
          questionImage.Init();
          questionImage.Add(Jaltalia.JaltaliaPath.ImagePath() + manager.AllImageUrls[defaultImageId]);
          questionImage.Active(true);
          questionImage.Loading();
        }
      }else if(qType == "D" || qType == "DC"){
        // Marker text is shown for these types even when it is empty.
        questionTextRuby.gameObject.SetActive(true);
        questionTextRuby.UnditedText = manager.MarkerText;
      }else if(qType == "G" || qType == "GC"){
        //生成されたドロップ欄を削除
        for (int i=0; i<dropImage.transform.childCount; i++){
          Destroy(dropImage.transform.GetChild(i).gameObject);
        }
        dropObjects = new GameObject[manager.DragDropAnswerCount];

        if(!string.IsNullOrEmpty(defaultImageId) && manager.AllImageUrls.ContainsKey(defaultImageId) && !string.IsNullOrEmpty(manager.AllImageUrls[defaultImageId])){
          dropImagePanel.SetActive(true);
          dropImage.Init();
          dropImage.Add(Jaltalia.JaltaliaPath.ImagePath() + manager.AllImageUrls[defaultImageId]);
          dropImage.Active(true);
          dropImage.Loading();
          // Must run before the loop, since SetDropPanelObjects reads the compPercentage it sets.
          DefaultImageAspectRatioFit();
          for (int i=0; i<manager.DragDropAnswerCount; i++){
            GameObject targetDropObject = null;
            targetDropObject = c.CreateGameObject(dropImage.transform, dropPanelPrefabName, false);
            targetDropObject.transform.name = string.Format("DropPanel{0}", i+1);
            targetDropObject.GetComponent<Image>().raycastTarget = false;
            dropObjects[i] = targetDropObject;
            SetDropPanelObjects(i);
          }
        }
      }else if(qType == "H"){
        InitializeQuestionPanelForCombination();
      }
      
      if(qType == "H"){
        // The row exists only after an H question has built it, hence the null-conditional calls.
        connectLineRow?.SetActive(true);
      }else{
        connectLineRow?.SetActive(false);
      }

      isCalledOnce = false;
    }
  }

  void Update(){
    // Waits until the content can be measured. With the image panel active it waits for a loaded
    // sprite; otherwise it wraps as soon as either text is non-empty. With neither, the check
    // repeats every frame.
    if(!isCalledOnce){
      if(questionImagePanel.activeSelf){
        if(questionImage.currentImage.sprite != null){
          WrapQuestionPanel();
          isCalledOnce = true;
        }
      }else if(questionTextRuby.UnditedText != "" || questionTexDraw.text != ""){
        WrapQuestionPanel();
        isCalledOnce = true;
      }
    }

    if(!manager.JudgeStatus){
      c.ChangeRemoveLineButtonStatus(lineModeButtons, lineModeButtonShapes, destroyButton, destroyButtonShape, textDraw);
    }
  }

  /// <summary>
  /// Fits the drop image into a fixed area, 1054 by 522 for GC and 1219 by 458 for G, and derives
  /// compPercentage along the dimension that c reports as fixed. For example, a displayed size of
  /// (916, 458) with isFixedWidth true and an image height of 1000 gives 0.458.
  /// </summary>
  private void DefaultImageAspectRatioFit(){
    var qIndex = manager.CurrentQuestionIndex - 1;
    var defaultImageId = manager.DefaultImageIds[qIndex];
    
    float[] imageSize = c.ImageHightAndWidth(defaultImageId);

    
    // The returned array holds the height at index 0 and the width at index 1.
    float imageHeight = imageSize[0];
    float imageWidth = imageSize[1];

    if(manager.QuestionType == "GC"){
      displayAreaWidth = 1054f;
      displayAreaHeight = 522f;

      Vector2 imageGameObjectScale = c.HoldAspectScaleWidthAndHeight(imageWidth, imageHeight, displayAreaWidth, displayAreaHeight);
      isFixedWidth = c.IsFixedWidth(imageGameObjectScale, displayAreaWidth, displayAreaHeight);
      skillImageGameObjectDelta = c.HoldAspectScaleCompPercentage(imageGameObjectScale, displayAreaWidth, displayAreaHeight, isFixedWidth);

      if(isFixedWidth){
        compPercentage = skillImageGameObjectDelta.y / imageHeight;
      }else{
        compPercentage = skillImageGameObjectDelta.x / imageWidth;
      }
    }else if(manager.QuestionType == "G"){
      displayAreaWidth = 1219f;
      displayAreaHeight = 458f;

      Vector2 imageGameObjectScale = c.HoldAspectScaleWidthAndHeight(imageWidth, imageHeight, displayAreaWidth, displayAreaHeight);
      isFixedWidth = c.IsFixedWidth(imageGameObjectScale, displayAreaWidth, displayAreaHeight);
      skillImageGameObjectDelta = c.HoldAspectScaleCompPercentage(imageGameObjectScale, displayAreaWidth, displayAreaHeight, isFixedWidth);
      
      if(isFixedWidth){
        compPercentage = skillImageGameObjectDelta.y / imageHeight;
      }else{
        compPercentage = skillImageGameObjectDelta.x / imageWidth;
      }
    }

    dropImage.GetComponent<RectTransform>().sizeDelta = skillImageGameObjectDelta;
  }

  /// <summary>
  /// Scales the answer's stored size and position by compPercentage. Y is negated because a
  /// positive anchoredPosition y points up, so a stored y of 200 at 0.5 gives -100, which is 100
  /// units down.
  /// </summary>
  private void SetDropPanelObjects(int answerIndex){
    dropObjects[answerIndex].GetComponent<Image>().color = dropPanelNoActiveColor;
    dropObjects[answerIndex].SetActive(true);

    float width = manager.DropPanelWidth[answerIndex] * compPercentage;
    float height = manager.DropPanelHeight[answerIndex] * compPercentage;
    float posX = manager.DropPanelTransformX[answerIndex] * compPercentage;
    float posY = -(manager.DropPanelTransformY[answerIndex] * compPercentage);

    dropObjects[answerIndex].GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
    dropObjects[answerIndex].GetComponent<RectTransform>().anchoredPosition = new Vector2(posX, posY);
  }

  private void ActiveQuestionPanel(bool isActive){
    questionPanel.SetActive(isActive);
  }

  private void ActiveMemoPanel(bool isActive){
    memoPanel.SetActive(isActive);
  }

  private void AllDestroyLine(){
    textDraw.DestroyLineRendererObject();
  }

  /// <summary>
  /// The label names the action the next click performs: hiding the panel sets the show label, and
  /// showing it sets the hide label.
  /// </summary>
  private void ChangeActiveQuestionPanel(){
    if(questionPanel.activeSelf){
      questionPanel.SetActive(false);
      CustomDisplayButtonText();
    }else{
      questionPanel.SetActive(true);
      CustomNoDisplayButtonText();
    }
  }

  private void ChangeDisplayButtonColor(){
    displayButtonShape.settings.fillColor = displayButtonColor;
    displayButtonText.color = displayButtonTextColor;
  }

  private void ChangeNoDisplayButtonColor(){
    displayButtonShape.settings.fillColor = displayButtonTextColor;
    displayButtonText.color = displayButtonColor;
  }

  private void CustomDisplayText(){
    if(Jaltalia.Setting.IsDrametia()){
      displayText.text = "もんだいを";
      displayText.GetComponent<RectTransform>().anchoredPosition = new Vector2(85.0f, -50.0f);
      displayText.GetComponent<RectTransform>().sizeDelta = new Vector2(170.0f, 60.0f);
    }
  }

  /// <summary>
  /// Each IsDrametia variant sets its own label, position and width so the button fits its text;
  /// the hide forms below are wider.
  /// </summary>
  private void CustomDisplayButtonText(){
    if(Jaltalia.Setting.IsDrametia()){
      displayButtonText.text = "ひょうじする";
      displayButtonRect.anchoredPosition = new Vector2(290.1f, -45f);
      displayButtonRect.sizeDelta = new Vector2(235.2f, 60f);
    }else{
      displayButtonText.text = "表示する";
      displayButtonRect.anchoredPosition = new Vector2(190f, -45f);
      displayButtonRect.sizeDelta = new Vector2(165f, 60f);
    }
  }

  private void CustomNoDisplayButtonText(){
    if(Jaltalia.Setting.IsDrametia()){
      displayButtonText.text = "ひょうじしない";
      displayButtonRect.anchoredPosition = new Vector2(306.9f, -45f);
      displayButtonRect.sizeDelta = new Vector2(268f, 60f);
    }else{
      displayButtonText.text = "表示しない";
      displayButtonRect.anchoredPosition = new Vector2(207.5f, -45f);
      displayButtonRect.sizeDelta = new Vector2(200f, 60f);
    }
  }

  /// <summary>
  /// Reads the panel's laid-out height, so it runs only once content is present. A height of 1460
  /// against the 730 limit gives a scale of 0.5 on both axes; heights at or under the limit keep
  /// the scale that OnEnable reset.
  /// </summary>
  private void WrapQuestionPanel(){
    var nowHyper = questionPanelRect.sizeDelta.y;
    if(nowHyper > limitQuestionPanelHight){
      questionPanelRect.localScale = new Vector2(limitQuestionPanelHight/nowHyper, limitQuestionPanelHight/nowHyper);
    }
  }

  /// <summary>
  /// Replaces any earlier row with a fresh copy taken from CombiCanvas/ConnectLineScreen, which
  /// GameObject.Find locates only while that object is active.
  /// </summary>
  private void InitializeQuestionPanelForCombination(){
    if(connectLineRow != null){
      Destroy(connectLineRow);
    }

    var connectLineScreenObj = Instantiate(GameObject.Find("CombiCanvas/ConnectLineScreen"));
    connectLineRow = connectLineScreenObj.transform.Find("ConnectLineRow").gameObject;
    var connectLineRowRect =  connectLineRow.GetComponent<RectTransform>();

    // The row moves under questionPanel before the clone is destroyed, so it survives the Destroy;
    // assigning parent keeps its world position.
    connectLineRowRect.parent = questionPanel.transform;
    connectLineRowRect.localScale = new Vector3(0.85f , 0.85f, 1.0f);
    connectLineScreenObj.GetComponent<ConnectLineScreen>().ChangeAllEndpoints(false);
    Destroy(connectLineScreenObj);
  }

  void OnDestroy(){
    c = null;
    manager = null;
    dragDropAnswerPanel = null;

    textDraw = null;
    memoPanel = null;
    closeButton = null;
    destroyButton = null;
    lineModeButtons = null;
    lineModeButtonShapes = null;
    destroyButtonShape = null;

    displayButtonPanel = null; 
    displayText = null; 
    displayButton = null; 
    displayButtonText = null; 
    displayButtonRect = null; 
    displayButtonShape = null; 
    questionPanel = null; 
    questionPanelRect = null; 
    questionTextRuby = null;
    questionTexDraw = null;
    questionImagePanel = null;
    questionImage = null;
    questionImageAspect = null;
    dropImagePanel = null; 
    dropImage = null; 
    dropImageAspect = null; 
    dropPanelPrefabName = null; 
    dropObjects = null;
    compPercentage = 0.0f; 
    displayAreaWidth = 0.0f; 
    displayAreaHeight = 0.0f; 
    isFixedWidth = false; 
    skillImageGameObjectDelta = Vector2.zero; 
    colorCodeConverter = null; 
    dropPanelNoActiveColor = Color.clear; 
    connectLineRow = null; 
    preQuestionIndex = -1; 
    limitQuestionPanelHight = 0.0f; 
    isCalledOnce = false;
  }
}
