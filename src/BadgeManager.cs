/*
 * Holds a WorkbooksManager reference found at Start and five public save id strings for workbook,
 * block, chapter, section and term, all of which are cleared when the object is destroyed.
 */
using UnityEngine;
using Jaltalia.Model;
using Jaltalia.Toc;
using TMPro;

public class BadgeManager : MonoBehaviour
{
    WorkbooksManager manager;

    public string saveWorkbookId;
    public string saveBlockId;
    public string saveChapterId;
    public string saveSectionId;
    public string saveTermId;


    // Start is called before the first frame update
    void Start()
    {
        manager = FindObjectOfType<WorkbooksManager>();
    }

    void OnDestroy()
    {
        manager = null;
        saveWorkbookId = null;
        saveBlockId = null;
        saveChapterId = null;
        saveSectionId = null;
        saveTermId = null;
    }
}
