using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The StudyScene pop-up, media, handwriting, LaTeX, preview and logging jobs J51–J56, J61, J62 (and the study header's
// tutorial list, J31) on the host's path.
public class PopupsJobsTests : HostJob
{
    const string Drill = "5d7e2a10-0001-4c8e-9a61-3f0b6c1d2e01";
    const string Player = "AudioCanvas/AudioContainer/AudioPanel(Clone)/AudioPlayer/";
    const string Right = "click HeaderCanvas/Header/NextQuestionButton", Left = "click HeaderCanvas/Header/PrevQuestionButton";

    // Signs in as taro and starts a term of なんでもドリル 1 or another workbook (its file edited by edit).
    string Study(string block, string chapter, string section, string term, string workbook = Drill, System.Action<System.Text.Json.Nodes.JsonNode> edit = null)
    {
        if (edit == null) Serve();
        else ServeEdited("workbooks/" + workbook + ".json", s => { var w = System.Text.Json.Nodes.JsonNode.Parse(s); edit(w); return w.ToJsonString(); });
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        StartTerm(workbook, block, chapter, section, term);
        return Run("wait 1", "show");
    }

    // The player's position in seconds, from its time text "m:ss / 0:12" on the screen.
    static int Position(string screen)
    {
        var m = System.Text.RegularExpressions.Regex.Match(screen, "AudioTimeDisplay: \"(\\d+):(\\d\\d) / 0:12\"");
        Assert.True(m.Success, screen);
        return int.Parse(m.Groups[1].Value) * 60 + int.Parse(m.Groups[2].Value);
    }

    // The first question of 書く・選ぶ・述べる has the server's 12-second listening file. Each command lets some frames
    // run after it, so positions are checked within a second. Leaving the question takes the player away with it; coming
    // back brings a new one from the start.
    [Fact]
    public void J53_TheAudioPlayerPlaysPausesSeeksRepeatsAndChangesSpeed()
    {
        Assert.Equal(0, Position(Study("b1", "c1", "s1", "t1")));
        int played = Position(Run("click " + Player + "Panel/PlayButton", "wait 2", "show"));
        Assert.InRange(played, 2, 3);
        Assert.InRange(Position(Run("click " + Player + "Panel/PauseButton", "wait 2", "show")), played, played + 1);
        // Dragging the knob from the bar's left end to a quarter along (its rect is 100 wide about its position): it
        // pauses while held and plays from 0:03 when let go.
        const string Bar = Player + "Panel/SeekBar";
        var at = GameObject.Find(Bar).transform.position;
        int x = (int)at.x - 50, y = (int)at.y;
        string from = System.FormattableString.Invariant($"{x},{y}"), to = System.FormattableString.Invariant($"{x + 25},{y}");
        Run("pointer " + Bar + " down " + from, "drag " + Bar + " " + from + " " + to, "pointer " + Bar + " up " + to);
        int seeked = Position(Run("show"));
        Assert.InRange(seeked, 3, 4);
        int fast = Position(Run("click " + Player + "Panel/Speed/Double", "show"));
        Assert.InRange(Position(Run("wait 2", "show")) - fast, 4, 7);
        string end = Run("wait 5", "show");
        Assert.Equal(12, Position(end));
        Assert.Contains("ReplayButton: button", end);
        Assert.InRange(Position(Run("click " + Player + "Panel/Speed/Constant", "click " + Player + "Panel/ReplayButton", "wait 1", "show")), 1, 2);

        Assert.DoesNotContain("AudioTimeDisplay", Run(Right, "wait 1", "show"));
        Assert.Equal(0, Position(Run(Left, "wait 1", "show")));
        Assert.InRange(Position(Run("click " + Player + "Panel/PlayButton", "wait 1", "show")), 1, 2);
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

    // After grading, the explanation button of the select question 色 opens the yellow pop-up with its explanation; its
    // close button puts it away. The header's tutorial button opens the tutorial list over the question (J31).
    [Fact]
    public void J51_TheExplanationPopupShowsTheQuestionsExplanationAfterGrading()
    {
        Study("b1", "c1", "s1", "t1");
        Assert.Contains("Text: \"問題を解く\"", Run("click HeaderCanvas/Header/TutorialButton", "wait 1", "show TutorialCanvas"));
        Assert.DoesNotContain("TutorialListPanel", Run("click TutorialCanvas/TutorialListPanel/CloseButton", "show"));
        Run(Right, Right, "click HeaderCanvas/Header/GradeButtonPanel/GradeButton", "click Canvas_CommonDialog/Panel_Common/button1", "wait 3");
        Run("click HeaderCanvas/Header/QuestionSelectMenu/QuestionNumberPanel/QuestionNumber2");
        Assert.DoesNotContain("YellowPopUpPanel", Run("show"));
        string popup = Run("click NoSkillAnswerCanvas/AnswerMenuPanel/DescAndMessagePanel/DescriptionButton", "show ExpAndLinkPopupCanvas");
        Assert.Contains("Title: \"解説\"", popup);
        Assert.Contains("\"解説: 色\"", popup);
        Assert.DoesNotContain("YellowPopUpPanel", Run("click ExpAndLinkPopupCanvas/YellowPopUpPanel/TitlePanel/CloseButton", "show"));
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
        Run(Right, Right);
        var seen = new System.Collections.Generic.HashSet<Sprite>();
        for (int i = 0; i < 20; i++) { Run("wait 0.05"); seen.Add(image.sprite); }
        Assert.Equal(8, image.sprite.texture.width);
        Assert.Equal(2, seen.Count);
    }

    // The second question of Sentences (英語ワーク, answered by handwriting) is a LaTeX question: TEXDraw shows it without
    // the $ delimiters; its math essay field is answered through the handwriting pad (a stroke down reads "1") and the
    // answer is recorded.
    [Fact]
    public void J56_ALatexQuestionShowsThroughTexDrawAndItsFormulaIsAnswered()
    {
        Study("b1", "c1", "0", "t2", "5d7e2a10-0002-4c8e-9a61-3f0b6c1d2e02", w => w["answer_input_method"] = "handwriting");
        string screen = Run(Right, "wait 1", "show");
        Assert.Contains("QuestionLaTex: \"\\frac{1}{2} + \\frac{1}{2} を式で書きましょう。\"", screen);
        const string pad = "TextRecognizeCanvas(Clone)/TextRecognizePanel/", square = pad + "WhiteBoard/WritingSpace/square0";
        Run("click NoSkillAnswerCanvas/CommonAnswerPanel/ViewPort/Content/AnswerField0-0", "pointer " + square + " down 100,-50",
            "drag " + square + " 100,-50 100,-150 100,-250", "pointer " + square + " up 100,-250", "click " + pad + "Recognize", "wait 1",
            "click " + pad + "Panel/ReflectAnswerFieldButton", "wait 0.5");
        Assert.Contains("\"essay_user_answer\": \"1\"", PlayerPrefs.GetString("AnswerSaveData"));
    }

    // The first question's footer image 資料 shows as a thumbnail in the footer; clicking it opens the footer image modal
    // with the picture, which zooms by a click and moves by a drag, and the modal's close button puts it away. With more
    // than four images and a contact column, the strip's arrows step through them.
    [Fact]
    public void J52_TheFooterImageShowsAndOpensInTheModal()
    {
        Study("b1", "c1", "s1", "t1", edit: w =>
        {
            var q = w["blocks"][0]["chapters"][0]["sections"][0]["terms"][0]["questions"][0];
            for (int i = 2; i <= 5; i++) q["footer_images"].AsArray().Add(new System.Text.Json.Nodes.JsonObject { ["id"] = "m-footer1", ["title"] = "資料" + i });
            q["message"]["content"] = "お知らせ";
        });
        const string Thumb = "FooterCanvas/Footer/FooterImagePanel/Viewport/Content/FooterImage(Clone)";
        const string Figure = "FooterPopupCanvas/SkillFooterImageModal/MovingPanel/MaskPanel/FooterImagePanel/FooterImage1";
        string footer = Run("show FooterCanvas");
        Assert.Contains("Caption: \"資料\"", footer);
        Assert.Contains("PrevImageButton: button (off)", footer);
        Assert.Contains("PrevImageButton: button\n", Run("click FooterCanvas/Footer/NextImageButton", "show FooterCanvas").Replace("\r", ""));
        Assert.Contains("PrevImageButton: button (off)", Run("click FooterCanvas/Footer/PrevImageButton", "show FooterCanvas"));
        Assert.Equal(64, GameObject.Find(Thumb + "/Thumbnail").GetComponent<Image>().sprite.texture.width);
        Assert.DoesNotContain("FooterImage1", Run("show FooterPopupCanvas"));
        Assert.Contains("FooterImage1: button, image", Run("click " + Thumb + "/Thumbnail", "wait 1", "show FooterPopupCanvas"));
        var figure = GameObject.Find(Figure).transform;
        Assert.Equal(64, figure.GetComponent<Image>().sprite.texture.width);
        Run("click " + Figure);
        Assert.Equal(2.5f, figure.localScale.x);
        var before = figure.localPosition;
        Run("drag " + Figure + " 0,0 10,5 20,10");
        Assert.Equal(before + new Vector3(600, 300, 0), figure.localPosition);
        Assert.DoesNotContain("FooterImage1", Run("click FooterPopupCanvas/SkillFooterImageModal/CloseButton", "show"));
        // Each thumbnail opens its own figure, which zooms as the first.
        Assert.Contains("FooterImage3: button, image", Run("click " + Thumb + "#3/Thumbnail", "wait 1", "show FooterPopupCanvas"));
        Run("click " + Figure.Replace("FooterImage1", "FooterImage3"));
        Assert.Equal(2.5f, GameObject.Find(Figure.Replace("FooterImage1", "FooterImage3")).transform.localScale.x);
    }

    // The tap question's picture (t2's second question) zooms with the scale buttons and goes back to its size on reset;
    // its window's mode toggles are one group (描画モード on until 拡大モード is chosen).
    [Fact]
    public void J52_TheSkillImageZoomsAndResets()
    {
        Study("b1", "c1", "s2", "t2");
        const string Header = "SkillImageScaleHeaderCanvas/HeaderBg/";
        string modes = Run(Right, "wait 0.5", "show SkillImageScaleHeaderCanvas");
        Assert.Contains("ScaleToggle: [ ]", modes);
        Assert.Contains("DrawToggle: [x]", modes);
        modes = Run("click " + Header + "ScaleToggle", "show SkillImageScaleHeaderCanvas");
        Assert.Contains("ScaleToggle: [x]", modes);
        Assert.Contains("DrawToggle: [ ]", modes);
        var panel = GameObject.Find("SkillImageCanvas/Screen/SingleTapImagePanel").transform;
        Assert.Equal(1f, panel.localScale.x);
        Run("click " + Header + "positive");
        Assert.Equal(1.5f, panel.localScale.x, 3);
        Run("click " + Header + "negative", "click " + Header + "positive", "click " + Header + "positive");
        Assert.Equal(2f, panel.localScale.x, 3);
        Run("click " + Header + "ScaleResetButton");
        Assert.Equal(1f, panel.localScale.x, 3);
    }

    // The picture card of the drag-and-drop question (t3's first question, third card) opens its figure in the footer
    // image modal by its loupe, and the figure zooms by a click. The contact column opens from the drag-and-drop footer
    // and, on the connect-line question after it, from the skill footer.
    [Fact]
    public void J52_ADragCardsLoupeOpensItsFigureAndTheSkillFootersOpenTheContactColumn()
    {
        Study("b1", "c2", "0", "t3", edit: w =>
        {
            foreach (var q in w["blocks"][0]["chapters"][1]["sections"][0]["terms"][0]["questions"].AsArray()) q["message"]["content"] = "お知らせ";
        });
        const string Figure = "FooterPopupCanvas/SkillFooterImageModal/MovingPanel/MaskPanel/FooterImagePanel/FooterImage3";
        Assert.Contains("FooterImage3: button, image", Run("click DNDCanvas/DragDropScreen/Footer/DragDropFooter/ScrollPanel/Content/DragPanel3/Image/Loupe",
            "wait 1", "show FooterPopupCanvas"));
        Run("click " + Figure);
        Assert.Equal(2.5f, GameObject.Find(Figure).transform.localScale.x);
        Run("click FooterPopupCanvas/SkillFooterImageModal/CloseButton");
        const string Contact = "ContactPopupCanvas/ContactColumnPopupPanel";
        Assert.Contains("\"お知らせ\"", Run("click DNDCanvas/DragDropScreen/Footer/ContactColumnPopupButton", "show " + Contact));
        Run("click " + Contact + "/TitlePanel/CloseButton", Right, "wait 1");
        Assert.Contains("\"お知らせ\"", Run("click PencilFooterCanvas/PencilFooter/ContactColumnPopupButton", "show " + Contact));
    }
}
