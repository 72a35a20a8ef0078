using System.Collections.Generic;

/// <summary>
/// The model answers of one pen colour in a tap or freeline field.
/// </summary>
[System.Serializable]
public class Colors
{
    public string color;
    public List<Answers> answers;
    public List<Points> passing_points;
    public string passing_points_size;
    public int tapable_count;
    public float tap_size;
    public int required_taps_count;
}
