using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Jaltalia;

/// <summary>
/// Loads the answers saved on this device into the shared assets: the best score of each bundle
/// (BestScore/{question_bundle_id}.json) and every answer session
/// (Study/{question_bundle_id}/{file_name}.json).
/// </summary>
public class LoadResults : MonoBehaviour
{

    public BestScoreDataSO bestScoreDataSO;
    public ResultDataSO resultDataSO;

    public void LoadAllBestScore()
    {
        bestScoreDataSO = UnityEngine.Resources.Load<BestScoreDataSO>("ScriptableObject/BestScore");
        bestScoreDataSO.resultDataList = new ResultDataList();
        bestScoreDataSO.resultDataList.resultDataList = new List<ResultData>();

        // GradeResultButton writes the best score into this folder without creating it.
        if (!Directory.Exists(JaltaliaPath.BestScorePath()))
        {
            Directory.CreateDirectory(JaltaliaPath.BestScorePath());
        }

        foreach (string path in Directory.GetFiles(JaltaliaPath.BestScorePath(), "*.json"))
        {
            bestScoreDataSO.resultDataList.resultDataList.Add(JsonUtility.FromJson<ResultData>(File.ReadAllText(path)));
        }
    }

    public void LoadAllResults()
    {
        resultDataSO = UnityEngine.Resources.Load<ResultDataSO>("ScriptableObject/Results");
        resultDataSO.saveDataList = new SaveDataList();
        resultDataSO.saveDataList.saveDataList = new List<SaveData>();

        if (!Directory.Exists(JaltaliaPath.StudyLogPath()))
        {
            Directory.CreateDirectory(JaltaliaPath.StudyLogPath());
        }

        // One folder per question bundle.
        foreach (string path in Directory.GetFiles(JaltaliaPath.StudyLogPath(), "*.json", SearchOption.AllDirectories))
        {
            resultDataSO.saveDataList.saveDataList.Add(JsonUtility.FromJson<SaveData>(File.ReadAllText(path)));
        }
    }
}
