/*
 * Shows a per-question popup message from a button whose label is that question's popup title. The
 * popup canvas is built on the first click and reused afterwards. Each click fills it with either
 * ruby text or a TeX rendering, depending on the message, and sets the Manager's modal flag until
 * Close hides the popup and clears the flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContactColumnPopupButton : MonoBehaviour
{
  private string popupPrefabName = "ContactPopupCanvas";
  private GameObject modal;
  private Manager manager;
  private Controller controller;
  private Text buttonText;
  private GameObject contactPopupCanvas;
  private GameObject contactColumnPopup;

  void Awake()
  {
    manager = FindObjectOfType<Manager>();
    controller = FindObjectOfType<Controller>();
  }
  void OnEnable()
  {
    buttonText = this.gameObject.GetComponentInChildren<Text>();
    // CurrentQuestionIndex is 1-based, so question 1 reads element 0 of the title list. The label
    // is refreshed on every enable.
    buttonText.text = manager.ContactColumnPopupTitle[manager.CurrentQuestionIndex - 1];
  }

  void OnDestroy()
  {
    modal = null;
    manager = null;
    controller = null;
    buttonText = null;
    popupPrefabName = null;
    contactPopupCanvas = null;
    contactColumnPopup = null;
  }

  public void OnClick()
  {
    // The canvas is created and its close button wired once. Later clicks reuse it, so the Close
    // listener is never added twice.
    if (contactPopupCanvas == null) {
      contactPopupCanvas = controller.CreateGameObject(null, popupPrefabName, true);
      contactPopupCanvas.name = popupPrefabName;
      contactColumnPopup = contactPopupCanvas.transform.Find("ContactColumnPopupPanel").gameObject;
      GameObject closeButton = contactColumnPopup.transform.Find("TitlePanel/CloseButton").gameObject;
      Button closeButtonEvent = closeButton.GetComponent<Button>();
      closeButtonEvent.onClick.AddListener(this.Close);
    }

    GameObject textInstance = null;
    // Only one of the two text objects is left active. The message's is_latex flag selects
    // TEXDraw, otherwise the ruby text component is used, and the other object is hidden.
    if (manager.ContactColumnPopupMessage[manager.CurrentQuestionIndex - 1].is_latex == false) {
      textInstance = contactColumnPopup.transform.Find("TextPanel/Content/Text_Ruby").gameObject;
      if (textInstance != null) {
        contactColumnPopup.transform.Find("TextPanel/Content/TexDraw").gameObject.SetActive(false);
        textInstance.GetComponent<TMPro.RubyTextMeshProUGUI>().UnditedText = manager.ContactColumnPopupMessage[manager.CurrentQuestionIndex - 1].content;
        textInstance.SetActive(true);
      }
    } else {
      textInstance = contactColumnPopup.transform.Find("TextPanel/Content/TexDraw").gameObject;
      if (textInstance != null) {
        contactColumnPopup.transform.Find("TextPanel/Content/Text_Ruby").gameObject.SetActive(false);
        textInstance.GetComponent<TEXDraw>().text = manager.ContactColumnPopupMessage[manager.CurrentQuestionIndex - 1].content;
        textInstance.SetActive(true);
      }
    }

    contactColumnPopup.SetActive(true);
    manager.ModalWindowFlag = true;
  }

  public void Close()
  {
    contactColumnPopup.SetActive(false);
    manager.ModalWindowFlag = false;
  }
}
