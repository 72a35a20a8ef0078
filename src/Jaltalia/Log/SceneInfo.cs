/*
 * Records where the app was when an error was logged, for embedding in ErrorLog. The one-argument
 * constructor covers scenes with no study data and fills only the current and previous scene
 * names. The full constructor also stores the list display value and the workbook, block, chapter,
 * section and term ids and names as passed. Both read the previous scene from PlayerPrefs rather
 * than from the scene manager.
 */
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace Jaltalia.Log
{
    /// <summary>
    /// ErrorLogで使用するシーン情報
    /// </summary>
    [System.Serializable]
    public class SceneInfo
    {
        public string currentScene;
        public string previousScene;
        public string prevListDisplay;
        public string workbookId;
        public string workbookName;
        public string blockId;
        public string blockName;
        public string chapterId;
        public string chapterName;
        public string sectionId;
        public string sectionName;
        public string termId;
        public string termName;

        /// <summary>
        /// Every other field stays null here.
        /// </summary>
        public SceneInfo(string currentScene)
        {
            this.currentScene = currentScene;
            // PlayerPrefで手動で管理した時のPrev
            previousScene = PlayerPrefs.GetString("PrevSceneName");
        }

        public SceneInfo(string currentScene,
                         string workbookId, string workbookName,
                         string blockId, string blockName,
                         string chapterId, string chapterName,
                         string sectionId, string sectionName,
                         string termId, string termName)
        {
            this.currentScene = currentScene;
            // When the key was never set, PlayerPrefs.GetString gives an empty string here, not
            // null.
            previousScene = PlayerPrefs.GetString("PrevSceneName");
            prevListDisplay = PlayerPrefs.GetString("PREV_LIST_DISPLAY");
            this.workbookId = workbookId;
            this.workbookName = workbookName;
            this.blockId = blockId;
            this.blockName = blockName;
            this.chapterId = chapterId;
            this.chapterName = chapterName;
            this.sectionId = sectionId;
            this.sectionName = sectionName;
            this.termId = termId;
            this.termName = termName;
        }
    }
}
