/*
 * Watches the TEXDraw component on the same object every frame and calls the registered callback
 * whenever its text differs from the last value seen, passing the stored smallQIdx, ansIdx and
 * textType so the receiver knows which field changed. Because prevText starts empty, the first
 * non-empty text also triggers it, so SetOnChangeCallback must run before that.
 */
using TexDrawLib;
using UnityEngine;

public class TEXDrawCustom : MonoBehaviour
{
    /* *
     * メンバー変数
    **/
    public TEXDraw texDraw;
    public int smallQIdx;
    public int ansIdx;
    public string textType = "normal";
    public string prevText = "";

    /* *
     * デリゲートメソッド
    **/
    public delegate void OnChangedCallback(int smallQIdx, int ansIdx, string textType);
    public OnChangedCallback callback_func;

    /* *
     * 開始時の初期化
    **/
    private void Awake()
    {
        // TEXDrawのコンポーネントを取得
        texDraw = gameObject.GetComponent<TEXDraw>();
        // TEXDrawのテキスト格納変数を初期化
        prevText = "";
    }

    public void SetOnChangeCallback(OnChangedCallback _callback, int _smallQIdx, int _ansIdx, string _textType)
    {
        callback_func = _callback;
        smallQIdx = _smallQIdx;
        ansIdx = _ansIdx;
        textType = _textType;
    }

    /* *
     * 毎フレーム呼ばれる処理
    **/
    private void Update()
    {
        // 変更のない文字列入力は処理停止
        if (prevText == texDraw.text) return;
        else
        {
            // TEXDrawに入力されている文字列を格納
            callback_func(smallQIdx, ansIdx, textType);
            // Stored after the callback, so each change fires the callback exactly once.
            prevText = texDraw.text;
        }
    }
}
