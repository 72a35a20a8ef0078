using UnityEngine;

/// <summary>
/// A progress bar of 0 to 100 percent. The screens hold one per skin (original and Drametia)
/// and show the one the design uses.
/// </summary>
public class BaseProgressBar : MonoBehaviour
{
    /// <summary>
    /// The filled part; its right anchor follows the value.
    /// </summary>
    [SerializeField]
    RectTransform fill = null;
    /// <summary>
    /// The percentage marks, shown only once something has been answered.
    /// </summary>
    [SerializeField]
    GameObject percents = null;

    float value;

    /// <summary>
    /// Percentage, clamped to 0..100: 25 fills a quarter of the bar.
    /// </summary>
    public float Value
    {
        get { return value; }
        set
        {
            this.value = Mathf.Clamp(value, 0f, 100f);
            fill.anchorMax = new Vector2(this.value / 100f, fill.anchorMax.y);
        }
    }

    public void SetActivePercents(bool isActive)
    {
        percents.SetActive(isActive);
    }

    private void OnDestroy()
    {
        fill = null;
        percents = null;
    }
}
