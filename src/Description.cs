/// <summary>
/// The question text; is_latex sends it through TEXDraw instead of the ruby text.
/// </summary>
[System.Serializable]
public class Description
{
    public string text;
    public bool is_latex;
}
