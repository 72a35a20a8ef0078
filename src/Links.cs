/// <summary>
/// A serializable pair of a link's title and its target link.
/// </summary>
[System.Serializable]
public class Links
{
    public string title;
    public string link;
}
