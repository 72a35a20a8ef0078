/*
 * Holds the best scores that LoadResults.LoadAllBestScore reads into BestScoreDataSO, one per
 * file.
 */
using System.Collections.Generic;

[System.Serializable]
public class ResultDataList
{
    public List<ResultData> resultDataList;
}
