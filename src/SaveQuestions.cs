/// <summary>
/// Serializable per-question save record. It has the same fields as AnswerQuestions plus
/// select_pencil_color.
/// </summary>
[System.Serializable]
public class SaveQuestions {
    public string question_id;
    public int question_version;
    public bool review_flag;
    public int question_number;
    public string question_type;
    public bool user_answer_status;
    public EvaluationAxesPoints[] evaluation_axes_points;
    public UserAnswers[] user_answers;
    public DummyDropAnswers[] dummy_drop_answers;
    public Lines[] lines;
    /// <summary>
    /// The selected pencil color is stored as an integer.
    /// </summary>
    public int select_pencil_color;
    public bool no_judge_flag;
    public Lines[] question_writing_lines;
}
