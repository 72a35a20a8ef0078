using System.Collections.Generic;

/// <summary>
/// A shape in the editor's coordinates: type "circle", "rect" or "polyline". scaleX/scaleY of 0
/// mean not scaled; angle is in degrees.
/// </summary>
[System.Serializable]
public class Geom
{
    public string type;
    public float left;
    public float top;
    public float width;
    public float height;
    public float radius;
    public float scaleX;
    public float scaleY;
    public float angle;
    public List<Points> points;
}
