/*
 * Shows text in a vertical scroll view and applies the inspector colour and font size at start.
 * Update reacts only when the content height changes, centring short content vertically and
 * pinning tall content to the top. SetText resets the scroll position to the top after each text
 * change.
 */
using UnityEngine;
using UnityEngine.UI;

public class VerticalScrollText : MonoBehaviour
{
    [SerializeField]
    private ScrollRect _scrollViewScrollRect;
    [SerializeField]
    private RectTransform _contentRectTransform;
    [SerializeField]
    private Text _contentText;
    public Color textColor;
    public int fontSize = 28;
    private float _prevScrollContentHeight;

    private void Start()
    {
        _contentText.color = textColor;
        _contentText.fontSize = fontSize;
    }

    private void Update()
    {
        float scrollContentHeight = _contentRectTransform.sizeDelta.y;
        // Comparing with the last height keeps the pivot from being reassigned every frame.
        if (scrollContentHeight == _prevScrollContentHeight)
        {
            return;
        }
        _prevScrollContentHeight = scrollContentHeight;

        // コンテンツの方が、表示範囲より小さい場合は、ピボットを真ん中に、大きい場合は、ピボットを上に置く。
        if (this.gameObject.GetComponent<RectTransform>().sizeDelta.y > scrollContentHeight)
        {
            _contentRectTransform.pivot = new Vector2(0, 0.5f);
        }
        else
        {
            _contentRectTransform.pivot = new Vector2(0, 1);
        }
    }

    public void SetText(string text)
    {
        _contentText.text = text;
        // テキスト更新後、直ぐに別テキストに更新すると、ScrollViewの更新処理が重なり、Y位置が最下段にならないことが
        // あるため、念のため、Y位置を最上段に更新しておく。
        _scrollViewScrollRect.verticalNormalizedPosition = 1;
    }
}
