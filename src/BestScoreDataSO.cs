/*
 * ScriptableObject asset, creatable from the editor menu, holding one ResultDataList.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BestScore", menuName = "CreateBestScore")]
public class BestScoreDataSO : ScriptableObject
{
    public ResultDataList resultDataList;
}
