using System.Collections.Generic;

/// <summary>
/// Root of sheets.json and unsendsheets.json.
/// </summary>
[System.Serializable]
public class Sheets
{
    public List<Sheet> sheets;
}
