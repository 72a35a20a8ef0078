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
