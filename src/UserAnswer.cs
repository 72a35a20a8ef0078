/*
 * Serializable answer records. AnswerQuestions holds one question's evaluation points, per-field
 * user answers, dummy drop indexes and stroke lines. UserAnswers carries one slot per answer
 * style.
 */
using System.Collections.Generic;

[System.Serializable]
public class AnswerQuestions {
    public string question_id;
    public int question_version;
    public int question_number;
    public bool review_flag;
    public string question_type;
    public bool user_answer_status;
    public EvaluationAxesPoints[] evaluation_axes_points;
    public UserAnswers[] user_answers;
    public DummyDropAnswers[] dummy_drop_answers;
    public Lines[] lines;
    public bool no_judge_flag;
    public Lines[] question_writing_lines;
}

[System.Serializable]
public class EvaluationAxesPoints {
    /// <summary>
    /// Each axis stores a type code with solved and quota counts.
    /// </summary>
    public int type;
    public int solved;
    public int quota;
}

[System.Serializable]
public class UserAnswers {
    public string[] select_user_answer;
    public string word_user_answer;
    public string essay_user_answer;
    /// <summary>
    /// Holds the judged result, with self_grade_status kept alongside it.
    /// </summary>
    public bool answer_result;
    public List<int> answer_drop_indexes;
    public string user_marker_text;
    /// <summary>
    /// Tap coordinates are stored as two separate float lists, one for x and one for y.
    /// </summary>
    public List<float> tap_position_x;
    public List<float> tap_position_y;
    /// <summary>
    /// Connect-line answers are two integer lists, top and bottom.
    /// </summary>
    public List<int> connect_line_user_answer_top;
    public List<int> connect_line_user_answer_bottom;
    public bool self_grade_status;
}

[System.Serializable]
public class DummyDropAnswers {
    public List<int> answer_drop_indexes;
}
