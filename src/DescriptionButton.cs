/*
 * Opens a shared yellow popup that shows the explanation for the current question. Start finds the
 * Manager and the popup's panels once by hierarchy path. ShowDescription then resizes those
 * panels, sets the title icon and text, puts the explanation into either a ruby text component or
 * a TEXDraw component according to its is_latex flag, and queues an optional image. Each
 * per-question list is read at CurrentQuestionIndex - 1, so that index is treated as one-based.
 * Showing the popup sets ModalWindowFlag on the Manager, which is not cleared in this class.
 */
using Jaltalia;
using UnityEngine;
using UnityEngine.UI;

public class DescriptionButton : MonoBehaviour {

    private GameObject yellowPopupPanel;
    private RectTransform bgRect;
    private RectTransform yellowPopupRect;
    private RectTransform scrollbarRect;
    private RectTransform textPanelRect;
    private RectTransform titlePanelRect;

    private Manager manager;
    private Controller controller;

    private string desctiptionIconImagePath = "Images/Study/kaisetu-icon";

    private bool isFirstOnClick;
 
    void Start()
    {
        manager = FindObjectOfType<Manager>();
        controller = FindObjectOfType<Controller>();

        // GameObject.Find matches only active objects, so ExpAndLinkPopupCanvas must be active
        // when Start runs. The panels below it are reached with transform.Find, which also finds
        // inactive children, so the yellow panel may start hidden.
        GameObject expAndLinkPopupCanvas = GameObject.Find("ExpAndLinkPopupCanvas");
        yellowPopupPanel = expAndLinkPopupCanvas.transform.Find("YellowPopUpPanel").gameObject;
        bgRect = yellowPopupPanel.transform.Find("Bg").gameObject.GetComponent<RectTransform>();
        yellowPopupRect = yellowPopupPanel.GetComponent<RectTransform>();
        scrollbarRect = yellowPopupPanel.transform.Find("Viewport/Scrollbar").gameObject.GetComponent<RectTransform>();
        titlePanelRect = yellowPopupPanel.transform.Find("TitlePanel").gameObject.GetComponent<RectTransform>();
        textPanelRect = yellowPopupPanel.transform.Find("Viewport").gameObject.GetComponent<RectTransform>();
    }

    private void OnEnable()
    {
        isFirstOnClick = true;
    }

    public void ShowDescription()
    {
        yellowPopupPanel.SetActive(true);
        // With these values the popup is inset 300 from its parent's left and right edges and 50
        // from the top and bottom. Bg gets the opposite offsets, so it reaches about 300 beyond
        // the popup on each side and about 50 above and below it.
        float offsetMinMaxX = 150f * 2f;
        float offsetMinMaxY = 100f;
        yellowPopupRect.offsetMin = new Vector2(offsetMinMaxX, offsetMinMaxY * 0.5f);
        yellowPopupRect.offsetMax = new Vector2(-offsetMinMaxX, -offsetMinMaxY * 0.5f);
        bgRect.offsetMin = new Vector2(-offsetMinMaxX, -99.89f * 0.5f);
        bgRect.offsetMax = new Vector2(offsetMinMaxX, offsetMinMaxY * 0.5f);
        // The text viewport is inset 20 at the sides, 42 from the bottom and 120 from the top. The
        // title panel's bottom edge is raised 865 above its bottom anchor, and its top edge sits
        // on its top anchor.
        textPanelRect.offsetMin = new Vector2(20, 42);
        textPanelRect.offsetMax = new Vector2(-20, -120);
        titlePanelRect.offsetMin = new Vector2(0, 865);
        titlePanelRect.offsetMax = new Vector2(0, 0);

        // The workbook link panel lives in the same popup, so it is hidden here, where only the
        // explanation is shown.
        GameObject workBookLinkPanelObj = yellowPopupPanel.transform.Find("Viewport/WorkBookLinkPanel").gameObject;
        workBookLinkPanelObj.SetActive(false);

        GameObject titlePopupLogo = yellowPopupPanel.transform.Find("TitlePanel/PopupLogo").gameObject;
        titlePopupLogo.GetComponent<Image>().sprite = Resources.Load<Sprite>(desctiptionIconImagePath);
        // Opaque white leaves the sprite's own colours unchanged and makes the icon fully visible.
        titlePopupLogo.GetComponent<Image>().color = new Vector4(1, 1, 1, 1);
        GameObject titlePopupTitle = yellowPopupPanel.transform.Find("TitlePanel/Title").gameObject;
        titlePopupTitle.GetComponent<Text>().text = SentenceController.sentence.DescAndReviewText("description");

        GameObject contentPanelObj = yellowPopupPanel.transform.Find("Viewport/Content").gameObject;
        contentPanelObj.SetActive(true);

        GameObject textObj = null;
        // When is_latex is false, the text goes to the ruby component. Otherwise it goes to
        // TEXDraw. The unused component is deactivated so that only one of them renders.
        if (!manager.ExplanationList[manager.CurrentQuestionIndex - 1].is_latex == true)
        {
            GameObject textLaTexObj = contentPanelObj.transform.Find("TexDraw").gameObject;
            textLaTexObj.SetActive(false);
            textObj = contentPanelObj.transform.Find("Text_Ruby").gameObject;
            textObj.GetComponent<TMPro.RubyTextMeshProUGUI>().UnditedText = manager.ExplanationList[manager.CurrentQuestionIndex - 1].text;

        }
        else
        {
            GameObject textRubyObj = contentPanelObj.transform.Find("Text_Ruby").gameObject;
            textRubyObj.SetActive(false);
            textObj = contentPanelObj.transform.Find("TexDraw").gameObject;
            textObj.GetComponent<TEXDraw>().text = manager.ExplanationList[manager.CurrentQuestionIndex - 1].text;

        }
        if (textObj != null)
        {
            textObj.SetActive(true);
        }

        GameObject imageObj = contentPanelObj.transform.Find("ImagePanel").gameObject;
        LoadImageHandler loadImg = imageObj.transform.Find("DescriptionImage").gameObject.GetComponent<LoadImageHandler>();
        // Init runs each time the popup is shown, before any path is added for this question.
        loadImg.Init();
        string keyImageId = manager.ExplanationImageIds[manager.CurrentQuestionIndex - 1];
        // An image is shown only when the question's image id is non-empty, is a key of
        // AllImageUrls and maps to a non-empty value. That value is appended to
        // JaltaliaPath.ImagePath to form the load path. In every other case the whole image panel
        // is hidden.
        if (!string.IsNullOrEmpty(keyImageId) && manager.AllImageUrls.ContainsKey(keyImageId) && !string.IsNullOrEmpty(manager.AllImageUrls[keyImageId]))
        {
            imageObj.SetActive(true);
            var path = Jaltalia.JaltaliaPath.ImagePath() + manager.AllImageUrls[keyImageId];
            loadImg.Add(path);
            loadImg.Active(true);
            loadImg.Loading();
        }
        else
        {
            imageObj.SetActive(false);
        }
        // Marks a modal window as open for other code that reads this Manager flag.
        manager.ModalWindowFlag = true;
    }

    private void OnDestroy()
    {
        yellowPopupPanel = null;
        bgRect = null;
        yellowPopupRect = null;
        scrollbarRect = null;
        textPanelRect = null;
        titlePanelRect = null;
        manager = null;
        controller = null;

    }
}
