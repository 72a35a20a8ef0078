/// <summary>
/// Serializable pairing of a question id with an image's binary string and pixel size.
/// </summary>
[System.Serializable]
public class QuestionWritingImages
{
    public string question_id;
    public WritingImage image;
}

[System.Serializable]
public class WritingImage
{
    public string binary;
    public int width;
    public int height;
}
