/// <summary>
/// A draggable panel: type "image" (data is the image id) or "text" (data is the caption).
/// </summary>
[System.Serializable]
public class Panels
{
    public string type;
    public string data;
}
