/*
 * ScriptableObject asset holding the stored Sheets that the sheet form reads and updates.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Sheets", menuName = "CreateSheets")]
public class SheetsSO : ScriptableObject
{
    public Sheets sheets;
}
