using System.Collections.Generic;

/// <summary>
/// The body posted to ApiCode.ANSWER: the saved SaveData read through these keys, so only they
/// reach the server (the questions as AnswerQuestions, without the pen colour).
/// </summary>
[System.Serializable]
public class Answer
{
    public string workbook_id;
    public string block_id;
    public string chapter_id;
    public string section_id;
    public string term_id;
    public string workbook_name;
    public string block_name;
    public string chapter_name;
    public string section_name;
    public string term_name;
    public string question_bundle_id;
    public string file_name;
    public string created_at;
    public string answer_time;
    public bool judge_status;
    public bool is_homework;
    public bool is_original_question_bundle;
    public int last_question_number;
    public List<AnswerQuestions> data;
    public QuestionWritingImages[] question_writing_image;
}
