/*
 * Expands and collapses a thread's question and model-answer section, using the arrow's y scale as
 * the state: 1 means collapsed and -1 means expanded. Each click flips the scale. Expanding makes
 * the question, model answer and both borders opaque, grows the menu, header and topic renderer by
 * the two texts' preferred heights plus two margins, and shifts the body panel by the same amount.
 * Collapsing reverses this. Hidden parts change only alpha and stay active.
 */
using UnityEngine;
using UnityEngine.UI;

public class ThreadArrowButton : MonoBehaviour
{

    [SerializeField]
    GameObject topicRenderer;
    [SerializeField]
    GameObject threadHeaderPanel;
    [SerializeField]
    GameObject threadMenu;
    [SerializeField]
    GameObject threadTitle;
    [SerializeField]
    GameObject threadQuestion;
    [SerializeField]
    GameObject threadModelAnswer;
    [SerializeField]
    GameObject threadBodyPanel;
    [SerializeField]
    GameObject threadBorder1;
    [SerializeField]
    GameObject threadBorder2;

    /// <summary>
    /// Start sets this to 40, and it is added twice around the two texts. A click before Start runs
    /// uses 0.
    /// </summary>
    float margin;

    void Start()
    {
        this.margin = 40;
    }

    public void OnClick()   // Thread 表示切り替えボタン押下時呼び出し
    {
        Vector3 arrowScaleY = this.transform.localScale;
        float threadTitleHeight = threadTitle.GetComponent<Text>().preferredHeight;
        float threadQuestionHeight = threadQuestion.GetComponent<Text>().preferredHeight;
        float threadModelAnswerHeight = threadModelAnswer.GetComponent<Text>().preferredHeight;
        RectTransform topicRendererSize = topicRenderer.GetComponent<RectTransform>();
        RectTransform threadMenuSize = threadMenu.GetComponent<RectTransform>();
        RectTransform threadHeaderPanelSize = threadHeaderPanel.GetComponent<RectTransform>();
        RectTransform threadBodyPanelPos = threadBodyPanel.GetComponent<RectTransform>();
        RectTransform threadModelAnswerSize = threadModelAnswer.GetComponent<RectTransform>();

        // This is the menu height when collapsed. Expanded, the menu becomes 65 plus both text
        // heights plus two margins.
        float ThreadMenuHeight = 65f;

        // ARROW : None
        //  ↓
        // ARROW : Up
        if (arrowScaleY.y == 1)
        {
            // The scale is compared exactly with 1 and -1. Any other y scale matches neither
            // branch, and the click writes the same scale back unchanged.
            arrowScaleY.y = -1;

            Color threadQuestionColor = threadQuestion.GetComponent<Text>().color;
            threadQuestionColor.a = 1f;
            threadQuestion.GetComponent<Text>().color = threadQuestionColor;

            Color threadModelAnswerColor = threadModelAnswer.GetComponent<Text>().color;
            threadModelAnswerColor.a = 1f;
            threadModelAnswer.GetComponent<Text>().color = threadModelAnswerColor;

            Color threadBorder1Color = threadBorder1.GetComponent<Image>().color;
            threadBorder1Color.a = 1;
            threadBorder1.GetComponent<Image>().color = threadBorder1Color;

            Color threadBorder2Color = threadBorder2.GetComponent<Image>().color;
            threadBorder2Color.a = 1;
            threadBorder2.GetComponent<Image>().color = threadBorder2Color;

            // Worked example: with question height 100, model answer height 60 and margin 40, the
            // menu becomes 65 + 100 + 60 + 80 = 305, and the header grows by 240.
            threadMenuSize.sizeDelta = new Vector2(threadMenuSize.rect.width, ThreadMenuHeight + threadQuestionHeight + threadModelAnswerHeight + this.margin + this.margin);
            threadHeaderPanelSize.sizeDelta = new Vector2(threadHeaderPanelSize.rect.width, threadHeaderPanelSize.rect.height + threadQuestionHeight + threadModelAnswerHeight + this.margin + this.margin);
            // This reads the header rect after the header resize above, so the order matters. The
            // height is the header height plus the body height plus the header's absolute y
            // offset.
            topicRendererSize.sizeDelta = new Vector2(topicRendererSize.rect.width, threadHeaderPanelSize.rect.height + threadBodyPanelPos.rect.height + Mathf.Abs(threadHeaderPanelSize.anchoredPosition.y));

            Vector2 threadHeaderPanelPos = threadHeaderPanelSize.anchoredPosition;
            Vector2 threadBodyPanelPosVec = threadBodyPanelPos.anchoredPosition;

            // The body panel moves by the same 240, away from zero: a negative y becomes more
            // negative and a positive y more positive. A y of exactly 0 counts as positive because
            // Mathf.Sign(0) is 1.
            if (Mathf.Sign(threadBodyPanelPosVec.y) == -1f)
            {
                threadBodyPanelPosVec.y += (-threadQuestionHeight + -threadModelAnswerHeight + -this.margin + -this.margin);
            }
            else if (Mathf.Sign(threadBodyPanelPosVec.y) == 1f)
            {
                threadBodyPanelPosVec.y += (threadQuestionHeight + threadModelAnswerHeight + this.margin + this.margin);
            }

            threadBodyPanelPos.anchoredPosition = threadBodyPanelPosVec;
        }
        // ARROW : Up
        //  ↓
        // ARROW : None
        else if (arrowScaleY.y == -1)
        {
            arrowScaleY.y = 1;

            Color threadQuestionColor = threadQuestion.GetComponent<Text>().color;
            threadQuestionColor.a = 0f;
            threadQuestion.GetComponent<Text>().color = threadQuestionColor;

            Color threadModelAnswerColor = threadModelAnswer.GetComponent<Text>().color;
            threadModelAnswerColor.a = 0f;
            threadModelAnswer.GetComponent<Text>().color = threadModelAnswerColor;

            Color threadBorder1Color = threadBorder1.GetComponent<Image>().color;
            threadBorder1Color.a = 0;
            threadBorder1.GetComponent<Image>().color = threadBorder1Color;

            Color threadBorder2Color = threadBorder2.GetComponent<Image>().color;
            threadBorder2Color.a = 0;
            threadBorder2.GetComponent<Image>().color = threadBorder2Color;

            // The menu is reset to the fixed 65. The header instead subtracts the current
            // preferred heights, so it returns to its earlier size only if those heights have not
            // changed since it expanded.
            threadMenuSize.sizeDelta = new Vector2(threadMenuSize.rect.width, ThreadMenuHeight);
            threadHeaderPanelSize.sizeDelta = new Vector2(threadHeaderPanelSize.rect.width, threadHeaderPanelSize.rect.height - threadQuestionHeight - threadModelAnswerHeight - this.margin - this.margin);
            topicRendererSize.sizeDelta = new Vector2(topicRendererSize.rect.width, threadHeaderPanelSize.rect.height + threadBodyPanelPos.rect.height + Mathf.Abs(threadHeaderPanelSize.anchoredPosition.y));
            
            Vector2 threadBodyPanelPosVec = threadBodyPanelPos.anchoredPosition;


            // This undoes the expand shift, using the same sign rule for y = 0.
            if (Mathf.Sign(threadBodyPanelPosVec.y) == -1f)
            {
                threadBodyPanelPosVec.y += (threadQuestionHeight + threadModelAnswerHeight + this.margin + this.margin);
            }
            else if (Mathf.Sign(threadBodyPanelPosVec.y) == 1f)
            {
                threadBodyPanelPosVec.y += (-threadQuestionHeight + -threadModelAnswerHeight + -this.margin + -this.margin);
                
            }
            threadBodyPanelPos.anchoredPosition = threadBodyPanelPosVec;
        }

        // Writing the scale both flips the arrow graphic and records the new state for the next
        // click.
        this.transform.localScale = arrowScaleY;
    }


    private void OnDestroy()
    {
        topicRenderer = null;
        threadHeaderPanel = null;
        threadMenu = null;
        threadTitle = null;
        threadQuestion = null;
        threadModelAnswer = null;
        threadBodyPanel = null;
        threadBorder1 = null;
        threadBorder2 = null;
    }

}
