/*
 * ScriptableObject asset holding the Sheets queued for the next send.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SendSheets", menuName = "CreateSendSheets")]
public class SendSheetsSo : ScriptableObject
{
    public Sheets sheets;
}
