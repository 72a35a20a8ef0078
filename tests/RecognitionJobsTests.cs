using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The handwriting recognition (J55) and the contact-column and link pop-ups (J51) on the host's path.
public class RecognitionJobsTests : HostJob
{
    const string Drill = "5d7e2a10-0001-4c8e-9a61-3f0b6c1d2e01";
    const string Field = "NoSkillAnswerCanvas/CommonAnswerPanel/ViewPort/Content/AnswerFieldPanel0-1/Container/AnswerField";
    const string Pad = "TextRecognizeCanvas(Clone)/TextRecognizePanel/";

    // taro studies なんでもドリル 1 term t1 (q-a1: a math word field) with the workbook's answer input method, each question
    // carrying a contact-column message with a link.
    void Study(string inputMethod = "handwriting")
    {
        ServeEdited("workbooks/" + Drill + ".json", s => s.Replace("\"answer_input_method\": \"keyboard\"", "\"answer_input_method\": \"" + inputMethod + "\"")
            .Replace("\"content\": \"\",", "\"content\": \"<link=\\\"http://127.0.0.1/contact\\\">お知らせ</link>\","));
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        StartTerm(Drill, "b1", "c1", "s1", "t1");
        Run("wait 1");
        Assert.Equal("StudyScene", Scene());
    }

    // One straight stroke in the pad's writing box, down unless told otherwise (the server's stand-in reads it as "1").
    static void Stroke(int x0 = 100, int y0 = -50, int x1 = 100, int y1 = -250)
    {
        const string square = Pad + "WhiteBoard/WritingSpace/square0";
        string points = string.Join(" ", Enumerable.Range(0, 5).Select(i => (x0 + (x1 - x0) * i / 4) + "," + (y0 + (y1 - y0) * i / 4)));
        Run("pointer " + square + " down " + x0 + "," + y0, "drag " + square + " " + points, "pointer " + square + " up " + x1 + "," + y1);
    }

    [Fact]
    public void J55_AStrokeDrawnOnThePadIsRecognisedIntoTheWordField()
    {
        Study();
        Assert.DoesNotContain("TextRecognizePanel", Run("show"));
        Assert.Contains("TextRecognizePanel", Run("click " + Field, "show"));
        Stroke();
        Run("click " + Pad + "Recognize", "wait 1");
        Assert.Contains("TexDraw: \"1\"", Run("show " + Pad + "Panel/WordTextPanel"));
        string screen = Run("click " + Pad + "Panel/ReflectAnswerFieldButton", "wait 0.5", "show");
        Assert.DoesNotContain("TextRecognizePanel", screen);
        Assert.Contains("TexDraw: \"1\"", Run("show " + Field));
        Assert.Equal("1", JsonUtility.FromJson<SaveData>(PlayerPrefs.GetString("AnswerSaveData")).data[0].user_answers[0].word_user_answer);
        // The essay's Japanese pad puts each character after the last: 一 then 十.
        Run("click HeaderCanvas/Header/NextQuestionButton", "click HeaderCanvas/Header/NextQuestionButton",
            "click NoSkillAnswerCanvas/CommonAnswerPanel/ViewPort/Content/AnswerField0-0");
        Stroke(50, -150, 350, -150);
        Run("click " + Pad + "Recognize", "wait 1");
        Stroke(200, -50, 200, -300);
        Stroke(50, -150, 350, -150);
        Assert.Contains("input \"一十\"", Run("click " + Pad + "Recognize", "wait 1", "show " + Pad + "Panel"));

        // A token the server no longer takes: the session-expired dialog, then the login screen without the token.
        var token = JsonUtility.FromJson<Jaltalia.AccessToken>(PlayerPrefs.GetString("token"));
        token.access_token = "expired";
        PlayerPrefs.SetString("token", JsonUtility.ToJson(token));
        Run("click " + Field);
        Stroke();
        Assert.Contains("ログインの有効期限が切れました。", Run("click " + Pad + "Recognize", "wait 1", "show Canvas_CommonDialog"));
        Run("click Canvas_CommonDialog/Panel_Common/button0", "wait 1");
        Assert.Equal("LoginScene2", Scene());
        Assert.False(PlayerPrefs.HasKey("token"));
    }

    [Fact]
    public void J51_ContactColumnAndWorkbookLinksOpenTheirPopupsAndUrls()
    {
        Study("keyboard");
        const string Contact = "ContactPopupCanvas/ContactColumnPopupPanel";
        Assert.Contains("ContactColumnPopupButton: button, \"連絡欄\"", Run("show"));
        Assert.Contains("Text_Ruby: \"<link=\"http://127.0.0.1/contact\">お知らせ</link>\"",
            Run("click FooterCanvas/Footer/ContactColumnPopupButton", "show " + Contact));
        Run("click " + Contact + "/TextPanel/Content/Text_Ruby");
        Assert.Equal("http://127.0.0.1/contact", Application.OpenedUrls[^1]);
        Run("click " + Contact + "/TitlePanel/CloseButton");
        Assert.DoesNotContain("ContactColumnPopupPanel", Run("show"));

        const string Row = "ExpAndLinkPopupCanvas/YellowPopUpPanel/Viewport/WorkBookLinkPanel/ExternalLinkText(Clone)";
        Assert.Contains("ExternalLinkText(Clone): button, \"・参考ページ\"", Run("click HeaderCanvas/Header/WorkBookButton", "show"));
        Run("click " + Row);
        Assert.Equal("http://127.0.0.1/reference", Application.OpenedUrls[^1]);
    }
}
