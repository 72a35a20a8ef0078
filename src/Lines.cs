using System.Collections.Generic;

/// <summary>
/// One pen stroke. type is "local", or empty/"world" for strokes saved in world coordinates.
/// </summary>
[System.Serializable]
public class Lines
{
    public int index;
    public string type;
    public List<Points> points;
}
