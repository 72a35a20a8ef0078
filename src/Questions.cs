using System.Collections.Generic;

/// <summary>
/// One question of a bundle; the field names are the JSON keys. type is the question kind (A to H
/// or a pair such as "AC"), version is compared with the saved question_version.
/// </summary>
[System.Serializable]
public class Questions
{
    public string id;
    public int version;
    public string type;
    public string title;
    public Description description;
    public Explanation explanation;
    public string explanation_image;
    public string image;
    public string audio;
    public string external_link;
    public PopupMessage message;
    public List<int> evaluation_axis;
    public List<FooterImages> footer_images;
    public List<AnswerFields> answer_fields;
}
