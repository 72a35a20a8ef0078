using System.Collections.Generic;

/// <summary>
/// A drop area. An empty panel_indexes marks a dummy area, which must stay empty.
/// </summary>
[System.Serializable]
public class Areas
{
    public Geom geom;
    public List<int> panel_indexes;
}
