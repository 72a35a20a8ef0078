/*
 * Shows a button only when the manager has workbook links, and on request opens the shared yellow
 * popup as a list of those links. Start caches the popup's parts from the ExpAndLinkPopupCanvas
 * object and decides visibility; Update hides the button once the grade result screen is flagged.
 * ShowWorkBookLink resizes the popup, swaps its content for a link panel filled with one prefab
 * per link, and sets ModalWindowFlag.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorkBookButton : MonoBehaviour
{
    private Manager manager;
    private GameObject yellowPopupPanel;
    private RectTransform yellowPopupRect;
    private RectTransform textPanelRect;
    private RectTransform titlePanelRect;
    private RectTransform scrollbarRect;
    private RectTransform bgRect;
    private bool holdJudgeStatus;

    string externalLinkTextPrefabPath = "Prefabs/Study/ExternalLinkText";
    string workbookLogoImagePath = "Images/Study/work-book-logo@2x";

    private void Start()
    {
        manager = FindObjectOfType<Manager>();
        GameObject linkCanvas = GameObject.Find("ExpAndLinkPopupCanvas");
        yellowPopupPanel = linkCanvas.transform.Find("YellowPopUpPanel").gameObject;
        titlePanelRect = yellowPopupPanel.transform.Find("TitlePanel").gameObject.GetComponent<RectTransform>();
        bgRect = yellowPopupPanel.transform.Find("Bg").gameObject.GetComponent<RectTransform>();

        yellowPopupRect = yellowPopupPanel.GetComponent<RectTransform>();
        textPanelRect = yellowPopupPanel.transform.Find("Viewport").gameObject.GetComponent<RectTransform>();
        scrollbarRect = yellowPopupPanel.transform.Find("Viewport/Scrollbar").gameObject.GetComponent<RectTransform>();

        holdJudgeStatus = manager.JudgeStatus;

        if (manager.LinksCount > 0)
        {
            //ボタンを表示する
            gameObject.SetActive(true);
        }
        else
        {
            //ボタンを非表示にする
            gameObject.SetActive(false);
        }
    }
    private void Update()
    {
        // Deactivating the object stops Update, and nothing in this class turns the button back
        // on.
        if (manager.DisplayGradeResultScreenFlg)
        {
            //ボタンを非表示にする
            gameObject.SetActive(false);
            return;
        }
    }

    public void ShowWorkBookLink()
    {
        // offsetMin moves the lower-left corner and offsetMax the upper-right from the anchors, so
        // these values inset the popup 300 units on each side, 620 from the bottom and 100 from
        // the top.
        yellowPopupRect.offsetMin = new Vector2(300, 620);
        yellowPopupRect.offsetMax = new Vector2(-300, -100);

        bgRect.offsetMin = new Vector2(-300, -616);
        bgRect.offsetMax = new Vector2(300, 100);

        textPanelRect.offsetMin = new Vector2(20, 42);
        textPanelRect.offsetMax = new Vector2(-14, -118);

        titlePanelRect.offsetMin = new Vector2(0, 240);
        titlePanelRect.offsetMax = new Vector2(0, 0);

        yellowPopupPanel.SetActive(true);
        yellowPopupPanel.transform.Find("Viewport/Content").gameObject.SetActive(false);
        yellowPopupPanel.transform.Find("TitlePanel/PopupLogo").gameObject.GetComponent<Image>().sprite
            = (Sprite)Resources.Load(workbookLogoImagePath, typeof(Sprite));
        yellowPopupPanel.transform.Find("TitlePanel/Title").gameObject.GetComponent<Text>().text
            = "デジタル教科書 + デジタル教材へのリンク";
        GameObject workBookLinkPanel = yellowPopupPanel.transform.Find("Viewport/WorkBookLinkPanel").gameObject;
        workBookLinkPanel.SetActive(true);

        // Removes links added by an earlier opening, which Unity names with "(Clone)"; Destroy
        // takes effect at the end of the frame, so the child count and indices stay stable during
        // this loop.
        for (int i = 0; i < workBookLinkPanel.transform.childCount; i++)
        {
            Transform t = workBookLinkPanel.transform.GetChild(i);
            if (t.gameObject.name.Contains("Clone"))
            {
                Destroy(t.gameObject);
                t = null;
            }
        }
        // Links and LinkTitles are read in parallel by index, so both must hold at least
        // LinksCount entries.
        for (int i = 0; i < manager.LinksCount; i++)
        {
            GameObject prefab = Instantiate((GameObject)Resources.Load(externalLinkTextPrefabPath), workBookLinkPanel.transform);
            prefab.GetComponent<ExternalLink>().Url = manager.Links[i];
            prefab.GetComponent<ExternalLink>().Title = manager.LinkTitles[i];
        }
        manager.ModalWindowFlag = true;
    }

    private void OnDestroy()
    {
        manager = null;
        yellowPopupPanel = null;
        yellowPopupRect = null;
        textPanelRect = null;
        titlePanelRect = null;
        scrollbarRect = null;
        bgRect = null;
        externalLinkTextPrefabPath = null;
        workbookLogoImagePath = null;
    }
}
