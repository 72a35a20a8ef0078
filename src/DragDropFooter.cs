/*
 * Lays out the footer strip that holds the draggable answer cards and decides whether its scroll
 * arrows are shown. Awake caches the Manager and child objects found by path. Start and OnEnable
 * both move and resize the footer according to the current question's footer-image count and popup
 * message. Start then scrolls back to the left, while OnEnable sums the card widths to show or
 * hide the arrows. When a card is dropped on the footer, OnDrop sets that card's parentTransform
 * to the footer's Content, so the card's end-of-drag handling records no placement for it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DragDropFooter : MonoBehaviour, IDropHandler
{
    private Manager manager;
    private GameObject prevButton;
    private GameObject nextButton;
    private DragDropFooterButton dragDropFooterButton;
    private GameObject scrollPanel;
    private GameObject content;
    private ScrollRect scrollRect;
    private int twoTimes;
    private GameObject contactColumnPopupButton;

    /// <summary>
    /// Width added for each card when summing the content width; text cards are wider than image
    /// cards. For example, two text cards and three image cards give 2×224 + 3×84 = 700.
    /// </summary>
    private const float DRAG_TEXT_PANEL_WIDTH = 224f;
    private const float DRAG_IMAGE_PANEL_WIDTH = 84f;

    void Awake()
    {
        // FindObjects
        manager = FindObjectOfType<Manager>();
        prevButton = gameObject.transform.Find("PrevDragImageButton").gameObject;
        nextButton = gameObject.transform.Find("NextDragImageButton").gameObject;
        // The DragDropFooterButton component is read from the previous-arrow object, so that arrow
        // must carry it; Start uses it to reset the scroll position.
        dragDropFooterButton = prevButton.GetComponent<DragDropFooterButton>();
        scrollPanel = gameObject.transform.Find("ScrollPanel").gameObject;
        content = gameObject.transform.Find("ScrollPanel/Content").gameObject;
        GameObject parent = gameObject.transform.parent.gameObject;
        // The popup button is looked up on the footer's parent, so the footer must sit under an
        // object that has a ContactColumnPopupButton child.
        contactColumnPopupButton = parent.transform.Find("ContactColumnPopupButton").gameObject;
    }

    void Start()
    {
        ChangeDragDropFooterPosition();
        dragDropFooterButton.InitHorizontalNormalizedPosition();
    }
    void OnEnable()
    {
        ChangeDragDropFooterPosition();

        DragPanelScrollDisplay();
    }

    private float ContentWidthCalc()
    {
        float result = 0;
        // CurrentQuestionIndex is used as one-based here, so it is shifted down to index the
        // per-question image id arrays.
        int i = manager.CurrentQuestionIndex - 1;
        for (int j = 0; j < manager.DragImageCount; j++)
        {
            // A null or empty image id marks a text card; any other id counts as an image card,
            // whether or not its file exists.
            if (string.IsNullOrEmpty(manager.DragImageIds[i][j]))
            {
                result += DRAG_TEXT_PANEL_WIDTH;
            }
            else
            {
                result += DRAG_IMAGE_PANEL_WIDTH;

            }
        }
        return result;
    }

    private void DragPanelScrollDisplay()
    {
        float contentWidth = ContentWidthCalc();
        // With footer images the strip is 542 wide (389 with a popup message), without them 728;
        // arrows appear only when the cards overflow that width. 700 shows arrows in the first
        // case but not the second.
        if (manager.FooterImageCount > 0)
        {
            // The same popup-message test also picks the layout in ChangeDragDropFooterPosition,
            // so the strip width used here matches the footer size set there.
            float stripWidth = string.IsNullOrEmpty(manager.ContactColumnPopupMessage[manager.CurrentQuestionIndex - 1].content) ? 542f : 389f;
            if (contentWidth <= stripWidth)
            {
                prevButton.SetActive(false);
                nextButton.SetActive(false);
            }
            else
            {
                prevButton.SetActive(true);
                nextButton.SetActive(true);
            }
        }
        else
        {
            // The comparison is inclusive, so content exactly 728 wide still hides both arrows.
            if (contentWidth <= 728)
            {
                prevButton.SetActive(false);
                nextButton.SetActive(false);
            }
            else
            {
                prevButton.SetActive(true);
                nextButton.SetActive(true);
            }
        }
    }

    public void OnDrop(PointerEventData data)
    {
        DragPanel dragPanel = data.pointerDrag.GetComponent<DragPanel>();
        // Raycast blocking on the footer's CanvasGroup is switched back on whether or not the
        // dropped object carries a DragPanel.
        GetComponent<CanvasGroup>().blocksRaycasts = true;

        // Only the target parent is recorded here. At the end of the drag,
        // DragPanel.AnswerJudgement finds neither the DropObject nor the DummyDropPanel tag on
        // Content, so it adds no index and rebuilds the card in the footer.
        if (dragPanel != null)
        {
            // Change dragPanel Parent
            dragPanel.parentTransform = transform.Find("ScrollPanel/Content");
        }
    }

    /// <summary>
    /// ドロップパネルとDNDフッターの座標変更
    /// </summary>
    void ChangeDragDropFooterPosition()
    {
        int i = manager.CurrentQuestionIndex - 1;
        // Each layout passes the footer position and size, the arrows' x offsets and the
        // ScrollPanel insets. The popup variant makes the footer narrower (581 instead of 790) and
        // pulls the arrows inward.
        if (manager.FooterImageCount > 0)      //　問題文上部に画像追加(ドロップパネル上)
        {
            if (!string.IsNullOrEmpty(manager.ContactColumnPopupMessage[i].content))
            {
                DragDropFooterPos(947f, -50.5f, 581f, 98f, -255.5f, 255.5f, 96, -96);
            }
            else
            {
                DragDropFooterPos(850f, -50.5f, 790f, 98f, -334f, 334f, 124, -124);
            }

        }
        else
        {
            // Without footer images both branches pass identical values, so the popup message does
            // not change this layout.
            if (!string.IsNullOrEmpty(manager.ContactColumnPopupMessage[i].content))
            {
                DragDropFooterPos(775.7f, -50f, 924f, 98f, -426.5f, 426.5f, 98, -98);
            }
            else
            {
                DragDropFooterPos(775.7f, -50f, 924f, 98f, -426.5f, 426.5f, 98, -98);
            }
        }
    }

    /// <summary>
    /// Sets the footer's anchoredPosition and sizeDelta, and replaces only the x of each arrow's
    /// local position. offsetMin becomes the left inset and offsetMax the negated right inset of
    /// ScrollPanel, so 96 and -96 leave 96 units on each side for the arrows.
    /// </summary>
    void DragDropFooterPos(float x, float y, float w, float h, float prevButton_x, float nextButton_x, int offsetMin, int offsetMax)
    {
        gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(w, h);
        Vector3 prevPos = prevButton.transform.localPosition;
        prevPos.x = prevButton_x;
        Vector3 nextPos = nextButton.transform.localPosition;
        nextPos.x = nextButton_x;
        prevButton.transform.localPosition = prevPos;
        nextButton.transform.localPosition = nextPos;
        scrollPanel.GetComponent<RectTransform>().offsetMin = new Vector2(offsetMin, 0);
        scrollPanel.GetComponent<RectTransform>().offsetMax = new Vector2(offsetMax, 0);
    }

    private void OnDestroy()
    {
        manager = null;
        prevButton = null;
        nextButton = null;
        dragDropFooterButton = null;
        scrollPanel = null;
        content = null;
        scrollRect = null;
        contactColumnPopupButton = null;
    }
}
