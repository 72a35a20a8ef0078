/// <summary>
/// One point of a pen stroke in Lines.points, in local or world coordinates.
/// </summary>
[System.Serializable]
public class Points
{
    public float x;
    public float y;
}
