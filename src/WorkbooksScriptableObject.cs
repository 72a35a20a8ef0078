using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The permitted workbooks, filled from List/*.json by LoadMasterDataFromJson.
/// </summary>
[CreateAssetMenu(fileName = "Workbooks", menuName = "CreateWorkbooks")]
public class WorkbooksScriptableObject : ScriptableObject
{
    public List<Jaltalia.Model.Workbook> books;
}
