/*
 * Underlines text that an input method is still composing in a TMP_InputField. Awake hides the
 * field's own text and shows a rich-text copy over it. While the field is selected, a coroutine
 * polls the composition string and redraws the copy with the composed part wrapped in underline
 * tags. Any committed edit, and the end of editing, resets the copy to the field's plain text.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using TMPro;
using Debug = UnityEngine.Debug;

[RequireComponent(typeof(TMP_InputField))]
public class HighlightCompositionString : MonoBehaviour
{
    // 入力中の変換予測(下線表示)制御を行うスクリプト
    private Coroutine _coroutine;
    private TMP_InputField m_InputField;
    private TMP_Text m_ViewText;
    private string _CompositionString;
    private string _previousText;

    private const string OPEN_TAG = "<u>";
    private const string CLOSE_TAG = "</u>";

    private void Awake()
    {
        m_InputField = GetComponent<TMP_InputField>();

        var defaultText = m_InputField.textComponent;
        // The copy is made a child of the original text so it shares its layout, and it keeps the
        // original colour because the copy is taken before the original is cleared.
        m_ViewText = Instantiate(defaultText, defaultText.transform);
        m_ViewText.richText = true;
        m_ViewText.name = "ViewText";

        // Viewに表示するため、defaultTextは非表示にする
        defaultText.color = Color.clear;

        m_InputField.customCaretColor = true;
        m_InputField.caretColor = m_ViewText.color;
    }

    private void Start()
    {
        m_ViewText.text = m_InputField.text;
        _previousText = m_InputField.text;

        // InputFieldが選択されたら、入力中のテキストを監視する
        // InputFieldの選択が解除されたら、入力中テキストの監視終了
        m_InputField.onSelect.AddListener((string a) => { _coroutine = StartCoroutine(CustomUpdate()); });
        m_InputField.onEndEdit.AddListener((string a) => { OnEndEdit(); });
        m_InputField.onValueChanged.AddListener((string a) => { OnValueChanged(); });
    }

    private IEnumerator CustomUpdate()
    {
        var waitTime = new WaitForSeconds(0.01f);

        while (true)
        {
            if (!string.IsNullOrEmpty(Input.compositionString))
            {
                OnCompositionUpdate(Input.compositionString);
            }
            else
            {
                // Clearing the cached string lets the next composition redraw even if it matches
                // the previous one.
                _CompositionString = null;
            }
            yield return waitTime;
        }
    }

    private void OnCompositionUpdate(string compositionString)
    {
        if (_CompositionString != compositionString)
        {
            _CompositionString = compositionString;

            var sb = new StringBuilder(m_InputField.text);
            // Assumes the caret sits after the composed text: with caretPosition 5 and a
            // 2-character composition, the tags are inserted at index 3.
            int insertPosition = m_InputField.caretPosition - compositionString.Length;
            sb.Insert(insertPosition, OPEN_TAG + compositionString + CLOSE_TAG);
            m_ViewText.text = sb.ToString();
        }
    }

    /** 変換途中に編集が完了しなかったら現在入力されている文字列を表示したい */
    private void OnEndEdit()
    {
        if (_coroutine != null)
        {
            StopCoroutine(_coroutine);
            _coroutine = null;
        }

        _previousText = m_InputField.text;
        m_ViewText.text = m_InputField.text;
    }

    /** 置き換えられた文字を表示したい */
    private void OnValueChanged()
    {
        _previousText = m_InputField.text;
        m_ViewText.text = m_InputField.text;
    }
}
