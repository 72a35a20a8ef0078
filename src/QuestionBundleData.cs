/*
 * Serializable shape of a question bundle, as loaded by QuestionBundleJson.Find. It holds ids and
 * names for each level from workbook down to term, answer settings, question groups, external
 * links and the question list.
 */
using System.Collections.Generic;

[System.Serializable]
public class QuestionBundleData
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
    public string file_name;
    /// <summary>
    /// Kept as a plain string rather than a typed object.
    /// </summary>
    public string save_data;
    public Details details;
    public bool is_original_question_bundle;
    public string answer_input_method;
    public bool has_memo;
    public string question_bundle_id;
    public AnswerTime answer_time;
    public List<QuestionGroups> question_groups;
    public ExternalLinkParams external_link_params;
    public List<Questions> questions;
}
