/*
 * Enables the footer's arrow buttons only when scrolling in their direction is possible, checking
 * every frame, and scrolls the footer in steps when an arrow is clicked. It reads Content's
 * current RectTransform width, and Awake uses the inspector-assigned scrollRect right away.
 */
using UnityEngine;
using UnityEngine.UI;

public class DragDropFooterButton : MonoBehaviour
{
    private Manager manager;
    /// <summary>
    /// Assigned in the inspector; Awake reads it at once, so it cannot be left empty.
    /// </summary>
    [SerializeField]
    private ScrollRect scrollRect;
    private Button prevButton;
    private Button nextButton;
    private GameObject content;
    void Awake()
    {
        // FindObjects
        manager = FindObjectOfType<Manager>();
        GameObject parent = gameObject.transform.parent.gameObject;
        prevButton = parent.transform.Find("PrevDragImageButton").GetComponent<Button>();
        nextButton = parent.transform.Find("NextDragImageButton").GetComponent<Button>();
        content = parent.transform.Find("ScrollPanel/Content").gameObject;
        //横スクロールバーの位置が一番左の時、寄り戻るボタンを押せない状態にする
        if (scrollRect.horizontalNormalizedPosition <= 0)
        {
            prevButton.interactable = false;
        }
    }
    void Update()
    {
        // The width comes from Content's sizeDelta as laid out, not from summing card widths as
        // DragDropFooter does.
        float contentWidth = content.GetComponent<RectTransform>().sizeDelta.x;
        if (manager.FooterImageCount > 0)
        {
            // At or below the strip width both arrows are disabled; above it, their state follows
            // the scroll position.
            if (contentWidth <= 542)
            {
                prevButton.interactable = false;
                nextButton.interactable = false;
            }
            else
            {
                ButtonInteractableByScrollRect();
            }
        }
        else
        {
            if (contentWidth <= 728)
            {
                prevButton.interactable = false;
                nextButton.interactable = false;
            }
            else
            {
                ButtonInteractableByScrollRect();
            }
        }
    }

    /// <summary>
    /// The argument is the string set on each button's click event; anything other than "prev" or
    /// "next" does nothing. Each click moves the position by a tenth of the normalized range.
    /// </summary>
    public void OnClick(string arrowButton)
    {
        //prevButtonまたはnextButtonを押されたとき
        //スクロールバーの位置を動かす
        if (arrowButton == "prev")
        {
            scrollRect.horizontalNormalizedPosition -= 0.1f;
        }
        else if (arrowButton == "next")
        {
            scrollRect.horizontalNormalizedPosition += 0.1f;
        }
    }

    /// <summary>
    /// ArrowBtnの状態がスクロールバーの動いている時に更新されない不具合修正用メソッド
    /// </summary>
    private void ButtonInteractableByScrollRect()
    {
        //横スクロールバーの位置が一番左の時、寄り戻るボタンを押せない状態にする
        if (scrollRect.horizontalNormalizedPosition <= 0)
        {
            prevButton.interactable = false;
        }
        else
        {
            prevButton.interactable = true;
        }
        //横スクロールバーの位置が一番右の時、寄り進むボタンを押せない状態にする
        if (scrollRect.horizontalNormalizedPosition >= 0.99)
        {
            nextButton.interactable = false;
        }
        else
        {
            nextButton.interactable = true;
        }
    }
    /// <summary>
    /// Called from DragDropFooter.Start to return the scroll to its left end.
    /// </summary>
    public void InitHorizontalNormalizedPosition()
    {
        scrollRect.horizontalNormalizedPosition = 0;
    }

    private void OnDestroy()
    {
        manager = null;
        scrollRect = null;
        prevButton = null;
        nextButton = null;
        content = null;
    }
}
