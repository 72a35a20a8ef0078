using UnityEngine;

/// <summary>
/// Every answer session saved on this device (the history list), filled by LoadResults.
/// </summary>
[CreateAssetMenu(fileName = "Results", menuName = "CreateResults")]
public class ResultDataSO : ScriptableObject
{
    public SaveDataList saveDataList;
}
