using System.Collections.Generic;

/// <summary>
/// The scoring view of a saved answer session: the same JSON document as SaveData, read with
/// lists so the per-question results can be counted.
/// </summary>
[System.Serializable]
public class ResultData
{
    public string workbook_id;
    public string block_id;
    public string chapter_id;
    public string section_id;
    public string term_id;
    public string question_bundle_id;
    public string file_name;
    public string created_at;
    public string answer_time;
    public List<Result> data;

    /// <summary>
    /// The keys of SaveQuestions / AnswerQuestions that scoring reads.
    /// </summary>
    [System.Serializable]
    public class Result
    {
        public string question_id;
        public int question_version;
        public List<EvaluationAxesPoints> evaluation_axes_points;
        public List<UserAnswer> user_answers;
        public List<DummyDropAnswer> dummy_drop_answers;

        [System.Serializable]
        public class UserAnswer : UserAnswers
        {
        }

        [System.Serializable]
        public class DummyDropAnswer : DummyDropAnswers
        {
        }
    }
}
