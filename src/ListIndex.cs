/*
 * Data holder for list entries, carrying the ids and names of one workbook, block, chapter,
 * section and term position plus a map number, height and tag.
 */
using UnityEngine;
using UnityEngine.UI;


public class ListIndex : MonoBehaviour
{

    public int mapNumber = 0;
    public float height = 0.0f;
    //座学キー項目
    public string workbookId = "";    //問題集ID
    public string blockId = "";    //ブロックID
    public string chapterId = "";    //章ID
    public string sectionId = "";    //節ID
    public string termId = "";    //項IDとする
    public string workbookName = "";
    public string blockName = "";
    public string chapterName = "";
    public string sectionName = "";
    public string termName = "";
    public string tag = "";

    /// <summary>
    /// The strings are nulled on destroy, so any later read returns null rather than an empty
    /// string.
    /// </summary>
    private void OnDestroy()
    {
        workbookId = null;
        blockId = null;
        chapterId = null;
        sectionId = null;
        termId = null;
        workbookName = null;
        blockName = null;
        chapterName = null;
        sectionName = null;
        termName = null;
        tag = null;
    }
}
