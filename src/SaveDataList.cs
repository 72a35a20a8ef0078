/*
 * Holds ResultDataSO's answer sessions, which LoadResults.LoadAllResults fills with every saved
 * session file.
 */
using System.Collections.Generic;

[System.Serializable]
public class SaveDataList
{
    public List<SaveData> saveDataList;
}
