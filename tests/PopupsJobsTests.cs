using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The StudyScene pop-up, media, handwriting, LaTeX, preview and logging jobs J51–J56, J61, J62 on the host's path.
public class PopupsJobsTests : HostJob
{
    const string Drill = "5d7e2a10-0001-4c8e-9a61-3f0b6c1d2e01";
    const string Player = "AudioCanvas/AudioContainer/AudioPanel(Clone)/AudioPlayer";

    // Signs in as taro and starts a term of なんでもドリル 1.
    string Study(string block, string chapter, string section, string term, string workbook = Drill)
    {
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        StartTerm(workbook, block, chapter, section, term);
        return Run("wait 1", "show");
    }

    // The player's position in seconds, from its time text "m:ss / 0:12" on the screen.
    static int Position(string screen)
    {
        var m = System.Text.RegularExpressions.Regex.Match(screen, "audioTimeDisplay: \"(\\d+):(\\d\\d) / 0:12\"");
        Assert.True(m.Success, screen);
        return int.Parse(m.Groups[1].Value) * 60 + int.Parse(m.Groups[2].Value);
    }

    // The first question of 書く・選ぶ・述べる has the server's 12-second listening file. Each command lets some frames
    // run after it, so positions are checked within a second.
    [Fact]
    public void J53_TheAudioPlayerPlaysPausesSeeksRepeatsAndChangesSpeed()
    {
        Assert.Equal(0, Position(Study("b1", "c1", "s1", "t1")));
        int played = Position(Run("click playButton", "wait 2", "show"));
        Assert.InRange(played, 2, 3);
        Assert.InRange(Position(Run("click pauseButton", "wait 2", "show")), played, played + 1);
        // Dragging the knob: it pauses while held and plays from where it is let go.
        Run("pointer seekBar down 0,0", "call seekBar Slider.set_value 1", "pointer seekBar up 0,0");
        int seeked = Position(Run("show"));
        Assert.InRange(seeked, 1, 2);
        Run("call " + Player + " AudioPlayer.ControlSpeed double");
        int fast = Position(Run("show"));
        Assert.InRange(Position(Run("wait 2", "show")) - fast, 4, 7);
        string end = Run("wait 5", "show");
        Assert.Equal(12, Position(end));
        Assert.Contains("replayButton: button", end);
        Assert.InRange(Position(Run("call " + Player + " AudioPlayer.ControlSpeed constant", "click replayButton", "wait 1", "show")), 1, 2);
    }

    // A file that holds text some seconds after the job (the logger posts and writes off the frame loop), the app running.
    static string Await(string file, string text)
    {
        for (int i = 0; i < 100 && !(File.Exists(file) && File.ReadAllText(file).Contains(text)); i++) { HostJob.Run("wait 0.1"); System.Threading.Thread.Sleep(20); }
        return File.Exists(file) ? File.ReadAllText(file) : "";
    }

    // A saved token whose date is broken makes the app throw; the logger writes the exception into the app's log.txt
    // when the server can't be reached, and sends it to the server's log when it can.
    [Fact]
    public void J62_AnErrorIsWrittenToLogTxtOfflineAndPostedToTheServersLogOnline()
    {
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        var token = JsonUtility.FromJson<Jaltalia.AccessToken>(PlayerPrefs.GetString("token"));
        token.expired_at = "someday";
        token.save();
        string url = server.Url;
        // Stopped off the frame loop's thread: its shutdown's awaits would wait for a frame.
        System.Threading.Tasks.Task.Run(server.Dispose).Wait();
        server = null;
        Host.Program.Boot(url, App);
        Run("click Canvas_CommonDialog/Panel_Common/button0");
        string written = Await(Path.Combine(App, "log.txt"), "FormatException");
        Assert.Contains("FormatException", written);
        Assert.Contains("\"currentScene\":\"WelcomeScene\"", written);

        Serve();
        Boot();
        string posted = Await(Path.Combine(dir, "state", "log.jsonl"), "FormatException");
        Assert.Contains("FormatException", posted);
        Assert.Contains("\"currentScene\":\"LoginScene2\"", posted);
    }

    // The authoring page (signin's PreviewScene) hands the app one question (the select question 色 of the server's data).
    [Fact]
    public void J61_TheQuestionPreviewedFromTheAuthoringPageShowsInStudy()
    {
        Serve();
        Boot();
        var workbook = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Path.Combine(Server.App.DefaultDataDir, "workbooks", Drill + ".json")));
        var question = workbook["blocks"][0]["chapters"][0]["sections"][0]["terms"][0]["questions"][1];
        Assert.Equal("q-b1", (string)question["id"]);
        string preview = "{\"workbook_id\":\"preview\",\"term_name\":\"プレビュー\",\"question_bundle_id\":\"preview\",\"questions\":[" + question.ToJsonString() + "]}";
        Run("scene PreviewScene", "call PreviewLoadSceneData PreviewLoadSceneData.OnPreviewSuccess " + preview);
        string screen = Run("wait 1", "show");
        Assert.Equal("StudyScene", Scene());
        Assert.Contains("\"りんごの色は どれ？\"", screen);
    }

    // After grading, the explanation button of the select question 色 opens the yellow pop-up with its explanation.
    [Fact]
    public void J51_TheExplanationPopupShowsTheQuestionsExplanationAfterGrading()
    {
        Study("b1", "c1", "s1", "t1");
        const string Header = "call HeaderCanvas/Header QuestionMoveButton.OnClick ";
        Run(Header + "右", Header + "右", "click HeaderCanvas/Header/GradeButtonPanel/GradeButton", "click Canvas_CommonDialog/Panel_Common/button1", "wait 3");
        Run("call HeaderCanvas/Header/QuestionSelectMenu/QuestionNumberPanel/QuestionNumber2 QuestionMenuButton.PushMenuPanel 2");
        Assert.DoesNotContain("YellowPopUpPanel", Run("show"));
        string popup = Run("click NoSkillAnswerCanvas/AnswerMenuPanel/DescAndMessagePanel/DescriptionButton", "show ExpAndLinkPopupCanvas");
        Assert.Contains("Title: \"解説\"", popup);
        Assert.Contains("\"解説: 色\"", popup);
    }

    // The question images are downloaded into the app's Image folder before study and read from there (the first
    // question's picture); the third question's animated GIF is decoded frame by frame and plays its two frames in turn.
    [Fact]
    public void J54_QuestionImagesLoadFromTheAppsCacheAndTheGifAnimates()
    {
        Study("b1", "c1", "s1", "t1");
        Assert.True(File.Exists(Path.Combine(App, "Image", "m-q1.png")));
        Assert.True(File.Exists(Path.Combine(App, "Image", "m-gif1.gif")));
        var image = GameObject.Find("ContentCanvas/QuestionPanel/QuestionInfo/Content/QuestionImagePanel/QuestionImage").GetComponent<Image>();
        Assert.Equal(665, image.sprite.texture.width);
        const string Header = "call HeaderCanvas/Header QuestionMoveButton.OnClick ";
        Run(Header + "右", Header + "右");
        var seen = new System.Collections.Generic.HashSet<Sprite>();
        for (int i = 0; i < 20; i++) { Run("wait 0.05"); seen.Add(image.sprite); }
        Assert.Equal(8, image.sprite.texture.width);
        Assert.Equal(2, seen.Count);
    }

    // The second question of Sentences (英語ワーク) is a LaTeX question: TEXDraw shows it without the $ delimiters; its
    // math essay field is answered through its TEXDraw (as the handwriting pad fills it) and the answer is recorded.
    [Fact]
    public void J56_ALatexQuestionShowsThroughTexDrawAndItsFormulaIsAnswered()
    {
        Study("b1", "c1", "0", "t2", "5d7e2a10-0002-4c8e-9a61-3f0b6c1d2e02");
        string screen = Run("call HeaderCanvas/Header QuestionMoveButton.OnClick 右", "wait 1", "show");
        Assert.Contains("QuestionLaTex: \"\\frac{1}{2} + \\frac{1}{2} を式で書きましょう。\"", screen);
        Run("call \"NoSkillAnswerCanvas/CommonAnswerPanel/ViewPort/Content/AnswerField0-0/Scroll View/Viewport/Content/TexDraw\" TEXDraw.set_text \\frac{1}{2}+\\frac{1}{2}=1", "wait 0.5");
        Assert.Contains("\"essay_user_answer\": \"\\\\frac{1}{2}+\\\\frac{1}{2}=1\"", PlayerPrefs.GetString("AnswerSaveData"));
    }

    // The first question's footer image 資料 shows as a thumbnail in the footer; clicking it opens the footer image modal
    // with the picture.
    [Fact]
    public void J52_TheFooterImageShowsAndOpensInTheModal()
    {
        Study("b1", "c1", "s1", "t1");
        const string Thumb = "FooterCanvas/Footer/FooterImagePanel/Viewport/Content/FooterImage(Clone)";
        string footer = Run("show FooterCanvas");
        Assert.Contains("Caption: \"資料\"", footer);
        Assert.Equal(64, GameObject.Find(Thumb + "/Thumbnail").GetComponent<Image>().sprite.texture.width);
        Assert.DoesNotContain("FooterImage1", Run("show FooterPopupCanvas"));
        Assert.Contains("FooterImage1: image", Run("click " + Thumb + "/Thumbnail", "wait 1", "show FooterPopupCanvas"));
        Assert.Equal(64, GameObject.Find("FooterPopupCanvas/SkillFooterImageModal/MovingPanel/MaskPanel/FooterImagePanel/FooterImage1").GetComponent<Image>().sprite.texture.width);
    }

    // The tap question's picture (t2's second question) zooms with the scale buttons and goes back to its size on reset.
    [Fact]
    public void J52_TheSkillImageZoomsAndResets()
    {
        Study("b1", "c1", "s2", "t2");
        const string Tap = "SkillImageCanvas/Screen/SingleTapImagePanel";
        Run("call HeaderCanvas/Header QuestionMoveButton.OnClick 右", "wait 0.5");
        var panel = GameObject.Find(Tap).transform;
        Assert.Equal(1f, panel.localScale.x);
        Run("call " + Tap + " SkillImageScaleHandler.ControlScale positive");
        Assert.Equal(1.5f, panel.localScale.x, 3);
        Run("call " + Tap + " SkillImageScaleHandler.ControlScale negative");
        Run("call " + Tap + " SkillImageScaleHandler.ControlScale positive", "call " + Tap + " SkillImageScaleHandler.ControlScale positive");
        Assert.Equal(2f, panel.localScale.x, 3);
        Run("call " + Tap + " SkillImageScaleHandler.ReturnDefault");
        Assert.Equal(1f, panel.localScale.x, 3);
    }
}
