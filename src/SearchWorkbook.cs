/*
 * Reads the last answer saved in PlayerPrefs under AnswerSaveData when the object wakes. It copies
 * that record's workbook, block, chapter, section and term ids into the scene's BadgeManager and
 * keeps its question_bundle_id. The BadgeManager must already exist at Awake, because
 * SaveDataQuestionId writes to it whenever the key is present.
 */
using UnityEngine;
using TMPro;
using Jaltalia;

public class SearchWorkbook : MonoBehaviour
{
    WorkbooksManager manager;
    BadgeManager badgeManager;
    string saveDataQuestionId;

    void Awake()
    {
        manager = GameObject.FindObjectOfType<WorkbooksManager>();
        badgeManager = GameObject.FindObjectOfType<BadgeManager>();
        saveDataQuestionId = SaveDataQuestionId();
    }

    /// <summary>
    /// 最新の回答データのquestion_bundle_idを返す
    /// </summary>
    /// <returns></returns>
    public string SaveDataQuestionId()
    {
        if (!PlayerPrefs.HasKey("AnswerSaveData"))
        {
            return null;
        }

        var answeredResult = JsonUtility.FromJson<ResultData>(PlayerPrefs.GetString("AnswerSaveData"));
        badgeManager.saveWorkbookId = answeredResult.workbook_id;
        badgeManager.saveBlockId = answeredResult.block_id;
        badgeManager.saveChapterId = answeredResult.chapter_id;
        badgeManager.saveSectionId = answeredResult.section_id;
        badgeManager.saveTermId = answeredResult.term_id;
        return answeredResult.question_bundle_id;
    }

    void OnDestroy()
    {
        // Managerクリア
        manager = null;
        badgeManager = null;
        // 文字列クリア
        saveDataQuestionId = null;
    }
}
