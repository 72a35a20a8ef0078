/// <summary>
/// Only the key Answers.polyline refers to it; no member is read.
/// </summary>
[System.Serializable]
public class Polyline
{
}
