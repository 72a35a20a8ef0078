/*
 * Holds workbook, block, chapter, section, term and question data in an object kept alive across
 * scene loads, so later scenes can read it. Only the first instance survives, because Awake
 * destroys any later copy. Instance returns the GameObject, so callers need GetComponent to reach
 * the fields.
 */
using System.Collections.Generic;
using UnityEngine;

public class StudySceneData : MonoBehaviour
{
    public string workbook_id;
    public string workbook_name;
    public string block_id;
    public string block_name;
    public string chapter_id;
    public string chapter_name;
    public string section_id;
    public string section_name;
    public string term_id;
    public string term_name;
    public bool is_original_question_bundle;
    public string answer_input_method;
    public bool has_memo;
    public Details detail;
    public string question_bundle_id;
    public List<QuestionGroups> question_groups;
    public ExternalLinkParams external_link_params;
    public List<Questions> questions;
    public string file_name;
    public string save_data;
    private static GameObject mInstance;
    public static GameObject Instance
    {
        get
        {
            return mInstance;
        }
    }
    public bool isSuspended = false;                                 //中断機能が実行済みか

    private void Awake()
    {
        // A destroyed holder compares equal to null under Unity's object equality, so a new one
        // can take over once the old one is gone.
        if (mInstance == null)
        {
            DontDestroyOnLoad(gameObject);
            mInstance = gameObject;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// mInstance is not cleared here; the Awake check above relies on the destroyed object
    /// comparing equal to null.
    /// </summary>
    void OnDestroy()
	{
        workbook_id = null;
        workbook_name = null;
        block_id = null;
        block_name = null;
        chapter_id = null;
        chapter_name = null;
        section_id = null;
        section_name = null;
        term_id = null;
        term_name = null;
        answer_input_method = null;
        detail = null;
        question_bundle_id = null;
        question_groups = null;
        external_link_params = null;
        questions = null;
        file_name = null;
        save_data = null;
    }
}
