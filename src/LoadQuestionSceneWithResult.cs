using Jaltalia;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The detail page's start button and each history row's result button: hands the current term
/// to StudyScene through StudySceneData. file_name and save_data are set on a history row only,
/// and open that saved result as the answer preview.
/// </summary>
public class LoadQuestionSceneWithResult : MonoBehaviour
{
    public string file_name;
    public string save_data;

    void Awake()
    {
        GetComponent<Button>().onClick.AddListener(LoadScene);
    }

    public void LoadScene()
    {
        WorkbooksManager manager = FindObjectOfType<WorkbooksManager>();

        // Blocks the page while the scene changes, as the review button does.
        GameObject.Find("DetailCanvas").transform.Find("Blank").gameObject.SetActive(true);

        // Review objects left over would make StudyScene open in review mode.
        FindObjectOfType<BlocksList>().DestroyReviewData();

        StudySceneData data = GameObject.Find("StudySceneDataObject").GetComponent<StudySceneData>();
        data.workbook_id = manager.CurrentWorkBookId;
        data.workbook_name = manager.CurrentWorkbook.workbook_name;
        data.block_id = manager.CurrentBlockId;
        data.block_name = manager.CurrentBlock.block_name;
        data.chapter_id = manager.CurrentChapterId;
        data.chapter_name = manager.CurrentChapter.chapter_name;
        data.section_id = manager.CurrentSectionId;
        data.section_name = manager.CurrentSection.section_name;
        data.term_id = manager.CurrentTermId;
        data.term_name = manager.CurrentTerm.term_name;
        data.is_original_question_bundle = manager.CurrentTerm.is_original_question_bundle;
        data.answer_input_method = manager.CurrentWorkbook.answer_input_method;
        data.has_memo = manager.CurrentWorkbook.has_memo;
        data.detail = manager.CurrentTerm.details;
        data.questions = manager.CurrentTerm.questions;
        data.question_bundle_id = manager.CurrentTerm.question_bundle_id;
        data.external_link_params = manager.CurrentTerm.external_link_params;
        data.question_groups = manager.CurrentTerm.question_groups;
        data.file_name = file_name;
        data.save_data = save_data;
        data.isSuspended = false;

        // The answer in progress has one slot for all bundles; SaveSetting would resume another
        // bundle's answers in this one, so it is dropped when it belongs elsewhere.
        if (string.IsNullOrEmpty(save_data) && PlayerPrefs.HasKey("AnswerSaveData")
            && JsonUtility.FromJson<ResultData>(PlayerPrefs.GetString("AnswerSaveData")).question_bundle_id != data.question_bundle_id)
        {
            PlayerPrefs.DeleteKey("AnswerSaveData");
            PlayerPrefs.DeleteKey("MIDDLE_ANSWER_SECOND");
        }

        manager.IsGroupAvailableWorkbook();
        manager.ReleaseSpriteMemory();
        System.GC.Collect();
        Resources.UnloadUnusedAssets();
        if (!manager.IsQuestionImageDownloadFinishedCheck())
        {
            // Missing images are downloaded in LoadingScene, which then opens StudyScene.
            ImageDownload.isLoadingScene = true;
            SceneManager.LoadScene("LoadingScene");
        }
        else
        {
            FadeManager.Instance.LoadScene("StudyScene", 0.25f);
        }
    }
}
