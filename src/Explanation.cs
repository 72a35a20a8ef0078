/// <summary>
/// Explanation text with an is_latex flag, shaped like Description's two fields.
/// </summary>
[System.Serializable]
public class Explanation
{
    public string text;
    public bool is_latex;
}
