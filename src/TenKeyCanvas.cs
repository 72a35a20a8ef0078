using UnityEngine;

/// <summary>
/// The on-screen number pad of math answer fields (tag "FractionDecimal") whose keys type into
/// target. NoSkillQuestionAnswerPanel opens it on a field and clears it with the field.
/// </summary>
public class TenKeyCanvas : MonoBehaviour
{
    /// <summary>
    /// The formula field the keys type into.
    /// </summary>
    public TEXDraw target;

    /// <summary>
    /// Which key groups the pad offers: the number keys, kanji key labels (off for the lower
    /// grades' design), the decimal point and the fraction key.
    /// </summary>
    public bool numberEnabled, kanjiEnabled, decimalEnabled, fractionEnabled;

    public void SetEnabled(bool number, bool kanji, bool decimalPoint, bool fraction)
    {
        numberEnabled = number;
        kanjiEnabled = kanji;
        decimalEnabled = decimalPoint;
        fractionEnabled = fraction;
    }

    /// <summary>
    /// A key types its text at the end of target: a digit, "-", "." (decimal key) or a part of a fraction
    /// 1\frac{1}{2} (fraction keys "\frac{", "}{", "}").
    /// </summary>
    public void OnClickKey(string key)
    {
        if (target == null || (key == "." && !decimalEnabled) || (key.Contains("{") || key.Contains("}")) && !fractionEnabled)
        {
            return;
        }
        target.text += key;
    }

    /// <summary>
    /// Deletes the last key's text (a whole fraction part at once).
    /// </summary>
    public void OnClickBackspace()
    {
        if (target == null || target.text.Length == 0)
        {
            return;
        }
        string text = target.text;
        foreach (string part in new[] { "\\frac{", "}{" })
        {
            if (text.EndsWith(part))
            {
                target.text = text.Substring(0, text.Length - part.Length);
                return;
            }
        }
        target.text = text.Substring(0, text.Length - 1);
    }

    /// <summary>
    /// Enter: the answer is in target; the pad closes.
    /// </summary>
    public void OnClickEnter()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Empties the field the pad types into.
    /// </summary>
    public void Clear()
    {
        if (target != null)
        {
            target.text = "";
        }
    }

    private void OnDestroy()
    {
        target = null;
    }
}
