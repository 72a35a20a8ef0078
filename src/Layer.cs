/*
 * Serializable data classes describing question content: answer time limits, question groups,
 * external links, popup messages, footer images and answer fields. Each answer field can hold
 * answers, answer patterns, colors, panels, areas and upper/lower items. Marker text ranges and
 * writing fields are also defined. The classes hold data only, and field names are the keys
 * matched during JSON (de)serialization.
 */
using System.Collections.Generic;

[System.Serializable]
public class AnswerTime
{
    /// <summary>
    /// Minutes and seconds are kept as two separate float fields.
    /// </summary>
    public float min;
    public float sec;
}

[System.Serializable]
public class QuestionGroups
{
    public string id;
    public List<QuestionGroup> question_group;
}

[System.Serializable]
public class QuestionGroup
{
    public string id;
}

[System.Serializable]
public class ExternalLinkParams
{
    public Links[] links;
}

[System.Serializable]
public class PopupMessage
{
    public string title;
    public string content;
    public bool is_latex;
}

[System.Serializable]
public class FooterImages
{
    public string id;
    public string title;
}

/// <summary>
/// One shape covers many field kinds, selected by type and judge_type. Fields absent from a given
/// entry stay at their defaults (null, 0, false).
/// </summary>
[System.Serializable]
public class AnswerFields
{
    public string type;
    public string judge_type;
    public string title;
    public string suffix;
    public List<Answers> answers;
    public string display_answer;
    /// <summary>
    /// The number of columns the answers are laid out in.
    /// </summary>
    public int answer_column_count;
    public List<AnswerPatterns> answer_patterns;
    public int max_choice_count;
    public int max_char_count;
    public string answer;
    public bool is_latex;
    public string text;
    public int answer_count;
    public string image;
    public List<Colors> colors;
    public Geom geom;
    public List<Panels> panels;
    public List<Areas> areas;
    public List<Upper> upper;
    public List<Lower> lower;
    public string selectable_type;
    public string character_recognition_type;
}

[System.Serializable]
public class Answers
{
    public string prefix;
    public List<WordTexts> texts;
    public string value;
    public string type;
    /// <summary>
    /// These two use camelCase, unlike the snake_case fields around them. JSON keys must match each
    /// spelling exactly.
    /// </summary>
    public int startIndex;
    public int endIndex;
    public string color;
    public string stroke_width;
    public Polyline polyline;
    public Geom geom;
    /// <summary>
    /// Defaults to true, so an Answers built without setting it counts as correct.
    /// </summary>
    public bool correct = true;
}

[System.Serializable]
public class AnswerPatterns
{
    /// <summary>
    /// Each pattern is a list of integer values.
    /// </summary>
    public List<SelectList> list;
}

[System.Serializable]
public class SelectList
{
    public int value;
}

[System.Serializable]
public class WordTexts
{
    public string value;
}

[System.Serializable]
public class Upper
{
    /// <summary>
    /// Upper and Lower have identical fields but are kept as distinct types.
    /// </summary>
    public string data;
    public string id;
    public string target_id;
    public string type;
}

[System.Serializable]
public class Lower
{
    public string data;
    public string id;
    public string target_id;
    public string type;
}

[System.Serializable]
public class QuestionMarkerModelAnswerText
{
    public string model_answer_text_color;
    /// <summary>
    /// Start and end positions mark the span of model-answer text. The other-answer class below
    /// uses the same pair.
    /// </summary>
    public int model_answer_start_position;
    public int model_answer_end_position;
}

[System.Serializable]
public class QuestionMarkerOtherAnswerText
{
    public string other_answer_text_color;
    public int other_answer_start_position;
    public int other_answer_end_position;
}

[System.Serializable]
public class QuestionWritingField
{
    public string title;
    public string text;
}
