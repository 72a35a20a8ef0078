/// <summary>
/// Serializable data holding one string, related_page, for Unity's JSON serialization.
/// </summary>
[System.Serializable]
public class Details
{
    public string related_page;
}
