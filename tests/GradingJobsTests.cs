using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using Jaltalia;
using UnityEngine;
using Xunit;

// StudyScene's grading jobs (J45–J50, J57–J60) on the host's path: taro studies なんでもドリル 1, term t1 (qb-0001:
// A word "2 + 2", B select, C essay) unless a test says otherwise.
public class GradingJobsTests : HostJob
{
    const string Header = "HeaderCanvas/Header";
    const string Grade = Header + "/GradeButtonPanel/GradeButton";
    const string Result = Header + "/GradeButtonPanel/GradeResultButton";
    const string Content = "NoSkillAnswerCanvas/CommonAnswerPanel/ViewPort/Content";
    const string Yes = "Canvas_CommonDialog/Panel_Common/button1";
    const string Right = "click " + Header + "/NextQuestionButton", Left = "click " + Header + "/PrevQuestionButton";
    const string Menu = "click " + Header + "/QuestionSelectMenu/QuestionNumberPanel/QuestionNumber";

    // Logs taro in and opens the term from the detail page.
    void Study(string chapter = "c1", string section = "s1", string term = "t1", string workbook = "5d7e2a10-0001-4c8e-9a61-3f0b6c1d2e01", bool group = false, System.Func<string, string> edit = null)
    {
        if (group) ServeEdited(workbook, "\"question_groups\": []", "\"question_groups\": [{\"id\": \"q-a1\", \"question_group\": [{\"id\": \"q-a1\"}, {\"id\": \"q-c1\"}]}]");
        else if (edit != null) ServeEdited("workbooks/" + workbook + ".json", edit);
        else Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        StartTerm(workbook, "b1", chapter, section, term);
        Assert.Equal("StudyScene", Scene());
    }

    // Answers 4 to the word question, views every question, writes the essay and grades (confirming).
    string AnswerAndGrade()
    {
        Run("type " + Content + "/AnswerFieldPanel0-1/Container/AnswerField 4", Right, Right,
            "type " + Content + "/AnswerField0-0 春。花がさくから。", "click " + Grade);
        return Run("show Canvas_CommonDialog", "click " + Yes, "wait 3", "show");
    }

    // Self-grades the essay of question 3 as correct and opens the result screen (which sends the answer).
    string Finish()
    {
        Run(Menu + 3, "click " + Content + "/SelfGradePanel1/Correct", "click " + Result, "wait 1");
        return Run("show");
    }

    // The server with the first `from` in a workbook's file replaced (term t1's questions 1 and 3 in one review group).
    void ServeEdited(string workbook, string from, string to)
    {
        ServeEdited("workbooks/" + workbook + ".json", s => { int i = s.IndexOf(from); return s.Substring(0, i) + to + s.Substring(i + from.Length); });
    }

    // The objects drawn on the memo pad's writing space.
    static int Lines()
    {
        return GameObject.Find("MemoCanvas/MemoPanel/TextRecognizePanel/WritingSpace").GetComponentsInChildren<Transform>().Length - 2;
    }

    string Answers()
    {
        var token = JsonUtility.FromJson<AccessToken>(PlayerPrefs.GetString("token"));
        using var http = new HttpClient();
        http.DefaultRequestHeaders.Add("Authorization", "Bearer " + token.access_token);
        return http.GetStringAsync(server.Url + "answers").Result;
    }

    [Fact]
    public void J45_GradingOpensOnceEveryQuestionIsSeenAndMarksEveryPanel()
    {
        Study();
        Assert.Contains("GradeButton: button (off)", Run("show " + Header));
        string screen = AnswerAndGrade();
        Assert.Contains("未解答の問題があります。\\n採点を開始してもよろしいですか？\\n解答済み： 2 / 3問", screen);
        Assert.Contains("JudgeIcon1: image icon_maru", screen);
        Assert.Contains("JudgeIcon2: image icon_batu", screen);
        Assert.Contains("ModelAnswerImage: image icon_correct", screen);
        Assert.DoesNotContain("GradeButton:", screen);
        Assert.DoesNotContain("MessageInput", screen);
    }

    [Fact]
    public void J46_ModelAnswersShowAndTheEssayIsSelfGraded()
    {
        Study();
        string screen = AnswerAndGrade();
        Assert.Contains("WordModelAnswerTexDraw: \"4\"", screen);
        Assert.Contains("GradeResultButton: button (off)", screen);
        screen = Run(Menu + 3, "show");
        Assert.Contains("Text_TMP: \"正解：春。花が咲くから。\"", screen);
        screen = Run("click " + Content + "/SelfGradePanel1/Correct", "show");
        Assert.Contains("Icon: image maru_active", screen);
        Assert.Contains("JudgeIcon3: image icon_maru", screen);
        Assert.Contains("GradeResultButton: button\n", screen.Replace("\r", ""));
    }

    [Fact]
    public void J47_TheResultIsShownSentAndKeptLocallyOrKeptUnsent()
    {
        Study(group: true);
        AnswerAndGrade();
        string screen = Finish();
        Assert.Contains("Title: \"採 点 結 果\"", screen);
        Assert.Contains("JudgementResultTotal: \"正解率  67%\"", screen);
        Assert.Contains("\"qb-0001\"", Answers());
        Assert.True(File.Exists(Path.Combine(App, "BestScore", "qb-0001.json")));
        Assert.Contains("\"qb-0001\"", File.ReadAllText(Path.Combine(App, "LastLearnedQuestions", "qb-0001.json")));
        Assert.Contains("\"submitted\":true", File.ReadAllText(Path.Combine(App, "Homeworks", "hw-0001.json")));
        Assert.Single(Directory.GetFiles(Path.Combine(App, "Study", "qb-0001")));
        Assert.False(PlayerPrefs.HasKey("AnswerSaveData"));
        // The review toggles: question 1's ticks question 3's, its group.
        const string panels = "GradeResultCanvas/GradeResultScreen/GradeResultsPanel/ViewPort/Content/Panel/GradeResultPanel";
        screen = Run("click " + panels + "1/Toggle", "show " + panels + "3");
        Assert.Contains("Toggle: [x]", screen);

        Run("click GradeResultCanvas/BackWelcomeSceneButton", "wait 1");
        Run("click \"DetailCanvas/DetailBackgroundPanel/DetailPanel/DetailLayoutPanel/DetailHeader/StartButton\"", "wait 2");
        for (int i = 0; i < 100 && Scene() != "StudyScene"; i++) { System.Threading.Thread.Sleep(100); Run("wait 0.1"); }
        server.Dispose();
        AnswerAndGrade();
        screen = Finish();
        Assert.Contains("解答の送信に失敗しました。", screen);
        Assert.Contains("\"question_bundle_id\":\"qb-0001\"", File.ReadAllText(Directory.GetFiles(Path.Combine(App, "AnswerUnsent")).Single()));
        Assert.Contains("Title: \"採 点 結 果\"", Run("click Canvas_CommonDialog/Panel_Common/button0", "show"));
    }

    [Fact]
    public void J49_AWorkbookWithAMemoPadShowsTheMemoButton()
    {
        // なんでもドリル 1 has a memo pad and the group's original questions (merged into its list at login).
        Study();
        Assert.Contains("MemoDisplayButton", Run("show"));
        string pad = Run("click MemoDisplayButtonCanvas/MemoDisplayButton", "show");
        Assert.Contains("QuestionRuby: \"2 + 2 は いくつ？\"", pad);
        Assert.DoesNotContain("\ndisplayButtonText", pad.Replace("\r", ""));
        const string square = "MemoCanvas/MemoPanel/TextRecognizePanel/WritingSpace/square0";
        Run("pointer " + square + " down 100,100", "drag " + square + " 100,100 140,100 180,120 220,160", "pointer " + square + " up 220,160");
        int drawn = Lines();
        Assert.True(drawn > 0);
        Run("click MemoCanvas/MemoPanel/CloseButton");
        Assert.DoesNotContain("MemoPanel", Run("show"));
        var memo = Object.FindObjectOfType<Manager>().MemoUserPoints;
        Assert.True(memo[0].Values.Sum(line => line.Count) > 0);
        Run("click MemoDisplayButtonCanvas/MemoDisplayButton");
        Assert.Equal(drawn, Lines());
        Run("click MemoCanvas/MemoPanel/DestroyButton");
        Assert.Equal(0, Lines());
        Run("click MemoCanvas/MemoPanel/CloseButton");
        Assert.Equal(0, memo[0].Values.Sum(line => line.Count));

        // a tap question's memo shows its figure (term t2, question 2)
        Run("click " + Header + "/ExitPageButton", "click " + Yes, "wait 2");
        StartTerm("5d7e2a10-0001-4c8e-9a61-3f0b6c1d2e01", "b1", "c1", "s2", "t2");
        Run(Right, "wait 1", "click MemoDisplayButtonCanvas/MemoDisplayButton", "wait 1");
        Assert.Equal(665, GameObject.Find("MemoCanvas/MemoPanel/QuestionPanel/QuestionImagePanel/QuestionImage").GetComponent<UnityEngine.UI.Image>().sprite.texture.width);

        // 英語ワーク has none.
        Run("click " + Header + "/ExitPageButton", "click " + Yes, "wait 2");
        StartTerm("5d7e2a10-0002-4c8e-9a61-3f0b6c1d2e02", "b1", "c1", "0", "t1");
        string words = Run("show");
        Assert.Contains("QuestionTermTitle: \"Words\"", words);
        Assert.DoesNotContain("MemoDisplayButton", words);
    }

    [Fact]
    public void J58_BackAndNextAfterTheResult()
    {
        Study();
        AnswerAndGrade();
        Assert.DoesNotContain("RetryButton", Finish());   // only the map master's result screen has one
        Run("click GradeResultCanvas/NextQuestionButton", "wait 2");
        for (int i = 0; i < 100 && Scene() != "StudyScene"; i++) { System.Threading.Thread.Sleep(100); Run("wait 0.1"); }
        Assert.Equal("StudyScene", Scene());
        Assert.Contains("QuestionTermTitle: \"しるし・タップ・線\"", Run("show"));
        Run("click " + Header + "/ExitPageButton", "click " + Yes, "wait 2");
        Assert.Equal("WelcomeScene", Scene());
    }

    [Fact]
    public void J59_LeavingMidwayKeepsTheAnswersForTheNextVisit()
    {
        Study();
        Run("type " + Content + "/AnswerFieldPanel0-1/Container/AnswerField 4", Right);
        Assert.Contains("はい", Run("click " + Header + "/ExitPageButton", "show Canvas_CommonDialog"));
        Run("click " + Yes, "wait 2");
        Assert.Equal("WelcomeScene", Scene());
        Assert.True(PlayerPrefs.HasKey("AnswerSaveData"));
        Run("click \"DetailCanvas/DetailBackgroundPanel/DetailPanel/DetailLayoutPanel/DetailHeader/StartButton\"", "wait 2");
        for (int i = 0; i < 100 && Scene() != "StudyScene"; i++) { System.Threading.Thread.Sleep(100); Run("wait 0.1"); }
        string screen = Run(Menu + 1, "show");
        Assert.Contains("TexDraw: \"4\"", screen);
    }

    [Fact]
    public void J57_TheReviewFlagIsSavedWithTheAnswer()
    {
        Study();
        AnswerAndGrade();
        const string review = "click NoSkillAnswerCanvas/AnswerMenuPanel/DescAndMessagePanel/ReviewButton";
        // The saved answer of question 1 (up to question 2's entry).
        string First() { string s = PlayerPrefs.GetString("AnswerSaveData"); int a = s.IndexOf("\"q-a1\""); return s.Substring(a, s.IndexOf("\"question_id\"", a) - a); }
        Assert.Contains("\"review_flag\": false", First());
        Run(review);
        Assert.Contains("\"review_flag\": true", First());
        Run(review);
        Assert.Contains("\"review_flag\": false", First());
    }

    [Fact]
    public void J57_TheFlagShowsInTheQuestionMenuUntilGrading()
    {
        Study();
        var flag = GameObject.Find(Header + "/QuestionSelectMenu/QuestionNumberPanel/QuestionNumber1").transform.Find("FlagImage1").gameObject;
        Assert.False(flag.activeSelf);
        Assert.Contains("FlagButton: button", Run("show " + Header));
        Run("click " + Header + "/FlagButton", "wait 0.1");
        Assert.True(flag.activeSelf);
        Assert.False(flag.transform.parent.parent.Find("QuestionNumber2/FlagImage2").gameObject.activeSelf);
        Run("click " + Header + "/FlagButton", "wait 0.1");
        Assert.False(flag.activeSelf);
        Run("click " + Header + "/FlagButton", "wait 0.1");
        AnswerAndGrade();
        Assert.False(flag.activeSelf);
        Assert.DoesNotContain("FlagButton", Run("show " + Header));
    }

    [Fact]
    public void J50_AMessageToTheTeacherCarriesTheAnswersOrWaitsUnsent()
    {
        Study();
        AnswerAndGrade();
        Assert.Contains("MessageInput: input \"\"", Run("click NoSkillAnswerCanvas/AnswerMenuPanel/DescAndMessagePanel/MessageButton", "show MessageCanvas"));
        // An empty message: the send button is off (MessageInputField) and takes no tap.
        Assert.DoesNotContain("textMessage", Run("click MessageCanvas/MessagePanel/SendButton", "show Canvas_CommonDialog"));
        Run("type MessageCanvas/MessagePanel/MessageInput 4 で合っていますか", "click MessageCanvas/MessagePanel/SendButton");
        Assert.Contains("textMessage: \"メッセージを送信しました。\"", Run("show Canvas_CommonDialog"));
        var token = JsonUtility.FromJson<AccessToken>(PlayerPrefs.GetString("token"));
        using (var http = new HttpClient())
        {
            http.DefaultRequestHeaders.Add("Authorization", "Bearer " + token.access_token);
            string sent = http.GetStringAsync(server.Url + "messages").Result;
            Assert.Contains("4 で合っていますか", sent);
            Assert.Contains("正解: ", sent);
            Assert.Contains("解答: ", sent);
        }
        Run("click Canvas_CommonDialog/Panel_Common/button0");
        server.Dispose();
        Run("click NoSkillAnswerCanvas/AnswerMenuPanel/DescAndMessagePanel/MessageButton", "type MessageCanvas/MessagePanel/MessageInput もう一度", "click MessageCanvas/MessagePanel/SendButton");
        Assert.Contains("メッセージの送信に失敗しました。", Run("show Canvas_CommonDialog"));
        string unsent = File.ReadAllText(Directory.GetFiles(Path.Combine(App, "MessageUnsent")).Single());
        Assert.Contains("もう一度", unsent);
        Assert.DoesNotContain("正解: ", unsent);
        // Without a token the button explains the registration instead.
        PlayerPrefs.DeleteKey("token");
        Run("click Canvas_CommonDialog/Panel_Common/button0");
        Assert.Contains("名前とグループIDを登録することで", Run("click NoSkillAnswerCanvas/AnswerMenuPanel/DescAndMessagePanel/MessageButton", "show Canvas_CommonDialog"));
    }

    [Fact]
    public void J60_APastResultReopensAsAPreview()
    {
        Study();
        AnswerAndGrade();
        Finish();
        // A new start of the app from a link to the term opens its detail page with the history row.
        Login.textLinkProcessCount = 0;
        Boot("jaltalia://open?workbook_id=5d7e2a10-0001-4c8e-9a61-3f0b6c1d2e01&block_id=b1&chapter_id=c1&section_id=s1&term_id=t1");
        const string row = "\"DetailCanvas/DetailBackgroundPanel/DetailPanel/DetailLayoutPanel/ResultPanel/ResultScrollView/Viewport/Content/ResultPanel(Clone)/ResultHeader/ResultButton\"";
        Run("click " + row, "wait 3");
        for (int i = 0; i < 100 && Scene() != "StudyScene"; i++) { System.Threading.Thread.Sleep(100); Run("wait 0.1"); }
        string screen = Run("show");
        Assert.Contains("SelectText: \"問題番号を選択して確認することもできます\"", screen);
        Assert.Contains("JudgeIcon1: image icon_maru", screen);
        Assert.Contains("TexDraw: \"4\"", screen);
        Run("click " + Result, "click " + Yes, "wait 2");
        Assert.Equal("WelcomeScene", Scene());
        Assert.Contains("ResultButton: button", Run("show DetailCanvas"));
    }

    const string Line = "SkillImageCanvas/Screen/SingleFreelineImagePanel", Pen = "PencilFooterCanvas/PencilFooter/";

    // Term t2's question 3 is a free line from (1441,-969) to (2361,-969) (see StudyJobsTests.J41) with one pen.
    [Fact]
    public void J48_UndoRedoAndResetOfAFreeLine()
    {
        Study(section: "s2", term: "t2");
        Run(Right, Right, "wait 1");
        // Unity's input module sends the pointer-up before the end of a drag, which then saves the stroke once.
        Run("pointer " + Line + " down 1441,-969",
            "drag " + Line + " 1441,-969 1641,-969 1841,-969 2041,-969 2241,-969 2361,-969");
        Assert.Contains("\"answer_result\": true", Third());
        const string undo = "click " + Pen + "UndoButton";
        Run(undo);
        Assert.Contains("\"answer_result\": false", Third());
        Run("click " + Pen + "RedoButton");
        Assert.Contains("\"answer_result\": true", Third());
        Run("click " + Pen + "FreeLineDefaultBackButton");
        Assert.Contains("\"answer_result\": false", Third());
        Run(undo);
        Assert.Contains("\"answer_result\": true", Third());
    }

    // Term t2's question 1: the user marks 猫 (character 3) of 吾輩は猫である。, the model answer is 吾輩 (0–1); x -50..50, 6.25 a
    // character (see StudyJobsTests.Mark).
    [Fact]
    public void J46_TheMarkerModelAnswerIsDrawnBesideTheUsersMark()
    {
        Study(section: "s2", term: "t2");
        const string marker = "MarkerCanvas/MarkerScreen/MarkerInputField";
        Run("pointer " + marker + " down -31.25,0", "drag " + marker + " -31.25,0 -25,0", "pointer " + marker + " up -25,0");
        string screen = GradeAndShow(1);
        // The model answer in bold blue, the user's mark as marked.
        Assert.Contains("MarkerAnswerField: input \"<color=#2878DC><b>吾輩</b></color>は<mark=#FF1DCEaa>猫</mark>である。", screen);
        Assert.Contains("正解 （必須）", screen);
        Assert.Contains("JudgeIcon1: image icon_batu", screen);
        Assert.Contains("SkillModelAnswerImage(Clone): image skillIncorrect", screen);
    }

    // Term t2's question 3: a free line drawn as in J48; after grading its model line is drawn over the image.
    [Fact]
    public void J46_TheFreeLineModelAnswerIsDrawnAfterGrading()
    {
        Study(section: "s2", term: "t2");
        Run(Right, Right, "wait 1");
        var image = GameObject.Find(Line + "/Image").transform;
        string Drawn() => string.Join(",", image.Cast<Transform>().Select(c => c.name));
        Run("pointer " + Line + " down 1441,-969", "drag " + Line + " 1441,-969 1641,-969 1841,-969 2041,-969 2241,-969 2361,-969");
        Assert.DoesNotContain("LineRendererObject", Drawn());
        Run("click " + Grade, "click " + Yes, "wait 1");
        string screen = Run(Menu + 3, "wait 0.1", "show");
        // The model line (one object a segment) and the outline of the area to avoid (CommonSkillDraw), beside the user's line.
        Assert.Contains("LineRendererObject01,", Drawn());
        Assert.Contains("IncorrectJudgeObject01Line", Drawn());
        Assert.Contains("FreeLineObject0", Drawn());
        Assert.Contains("正解　　　　：点線", screen);
        Assert.Contains("SkillModelAnswerImage(Clone): image skillCorrect", screen);
    }

    // From question 1 of a skill term: views its three questions (leaving one judges it), grades and shows question n.
    string GradeAndShow(int n)
    {
        Run(Right, Right, Left, Left, "click " + Grade, "click " + Yes, "wait 1");
        return Run(Menu + n, "wait 0.1", "show");
    }

    // Term t2's question 2: a tap on the right circle (see StudyJobsTests.J42). After grading the pens and the reset are
    // put away, the areas' outlines are drawn beside the tap and the footer shows ○.
    [Fact]
    public void J46_TheTapModelAnswerShowsTheAreasAndTheJudgement()
    {
        Study(section: "s2", term: "t2");
        const string tap = "SkillImageCanvas/Screen/SingleTapImagePanel";
        Run(Right, "pointer " + tap + " down 1841,-909", "pointer " + tap + " up 1841,-909");
        string Drawn() => string.Join(",", GameObject.Find(tap + "/Image").transform.Cast<Transform>().Select(c => c.name));
        Assert.DoesNotContain("Line", Drawn().Replace("LineObject0", ""));
        Run(Left);
        string screen = GradeAndShow(2);
        Assert.Contains("JudgeIcon2: image icon_maru", screen);
        Assert.Contains("SkillModelAnswerImage(Clone): image skillCorrect", screen);
        Assert.DoesNotContain("TapResetButton", screen);
        Assert.False(GameObject.Find("PencilFooterCanvas/PencilFooter").transform.Find("PencilPanels").gameObject.activeSelf);
        Assert.Equal("LineObject0,ModelJudgeObject01Line,ModelJudgeObject01,IncorrectJudgeObject01Line,IncorrectJudgeObject01", Drawn());
        // J57: the skill answer's 解き直し flags the question for review, as the other answers' does.
        string Flag() => Regex.Match(PlayerPrefs.GetString("AnswerSaveData"), "\"q-e1\"[^}]*?\"review_flag\": (\\w+)").Groups[1].Value;
        Assert.Equal("false", Flag());
        Run("click SkillQuestionPanelCanvas/SkillQuestionPanel/DescAndMessagePanel/ReviewButton");
        Assert.Equal("true", Flag());
    }

    // Term t3's question 1: 西 on the area of 東; question 3 (GC): 東 on its area beside an essay. After grading the footer's
    // button opens the model answer in a modal, the mixed question's from its own footer.
    [Fact]
    public void J46_TheDragAndDropModelAnswerOpensInAModal()
    {
        Study(chapter: "c2", section: "0", term: "t3");
        const string dnd = "DNDCanvas/DragDropScreen/", gc = "DNDFooterCanvas/MultiDragDropFooter/";
        Run("drag " + dnd + "Footer/DragDropFooter/ScrollPanel/Content/DragPanel2 100,100 200,200 --to " + dnd + "DropAnswerImagePanel/DropAnswerImage/DropPanel1",
            Menu + 3, "drag " + gc + "DragDropFooter/ScrollPanel/Content/DragPanel1 100,100 200,200 --to ContentCanvas/QuestionPanel/QuestionInfo/SkillContent/DragDropPanel/DropAnswerImagePanel/DropAnswerImage/DropPanel1",
            "type " + Content + "/AnswerField1-0 太陽は東から昇るから。", Menu + 1);
        Assert.DoesNotContain("ModelAnswerModalButton", Run("show"));
        GradeAndShow(1);
        string modal = Run("click " + dnd + "Footer/ModelAnswerModalButton", "show ModelAnswerModalCanvas(Clone)").Replace("\r", "");
        Assert.Contains("DropPanel1\n          DragPanel1\n            Text: \"東\"", modal);
        Assert.Contains("DropPanel2\n          DragPanel2\n            Text: \"西\"", modal);
        Assert.DoesNotContain("ModelAnswerModalCanvas", Run("click ModelAnswerModalCanvas(Clone)/ModelAnswerModal/CloseButton", "show"));
        // The first modal stays, put away, beside the one the mixed question's button makes.
        modal = Run(Menu + 3, "click " + gc + "ModelAnswerModalButton", "show").Replace("\r", "");
        Assert.Contains("DropPanel2\n          DragPanel2\n            Text: \"西\"", modal);
        string screen = Run("click " + Content + "/SelfGradePanel1/Correct", "show");
        Assert.Contains("JudgeIcon3: image icon_batu", screen);
        Assert.Contains("GradeResultButton: button\n", screen.Replace("\r", ""));
    }

    // Term t3's question 2 served with its pairs straight down (りんご–黄色, バナナ–赤): a crossing pair gets ceil(distance)×8
    // dots, none here where no layout spreads the buttons. Only りんご is connected: バナナ's pair gets the dotted line.
    [Fact]
    public void J46_TheConnectLineModelAnswerDotsEachWrongPair()
    {
        Study(chapter: "c2", section: "0", term: "t3", edit: s => Regex.Replace(s, "(?<=target_id\": \"u)[12]", m => m.Value == "1" ? "2" : "1"));
        const string rows = "CombiCanvas/ConnectLineScreen/ConnectLineRow/";
        Run(Right, "click " + rows + "ConnectLineTopRow/ConnectLineButton1", "click " + rows + "ConnectLineBottomRow/ConnectLineButton1", Left);
        Assert.Contains("SkillModelAnswerImage(Clone): image skillIncorrect", GradeAndShow(2));
        int Dots(int top) => GameObject.Find(rows + "ConnectLineTopRow/ConnectLineButton" + top + "/ModelAnswerBottomObject").transform.childCount;
        Assert.Equal(0, Dots(1));
        Assert.Equal(8, Dots(2));
    }

    // Term t2's question 3 served as self-graded: after grading the footer offers ○/× instead of the model answer, and the
    // result screen opens only once the line is self-graded.
    [Fact]
    public void J46_ASelfGradedFreeLineHoldsTheResultUntilItIsGraded()
    {
        Study(section: "s2", term: "t2", edit: s => s.Replace("\"F\",\n             \"judge_type\": \"auto", "\"F\",\n             \"judge_type\": \"manual"));
        Run(Right, Right, "wait 1", "pointer " + Line + " down 1441,-969", "drag " + Line + " 1441,-969 1841,-969 2361,-969", Left, Left);
        string screen = GradeAndShow(3);
        Assert.Contains("Correct: button, image skillSelfGradeCorrect", screen);
        Assert.DoesNotContain("SkillModelAnswerImage", screen);
        Assert.DoesNotContain("採 点 結 果", Run("click " + Result, "wait 1", "show"));
        screen = Run("click " + Pen + "ScrollGradePanel/ScrollPanel/Content/SkillSelfGradePanel1/Correct", "show");
        Assert.Contains("Correct: button, image skillCorrect", screen);
        Assert.Contains("JudgeIcon3: image icon_maru", screen);
        Assert.Contains("Title: \"採 点 結 果\"", Run("click " + Result, "wait 1", "show"));
    }

    // The saved answer of question 3.
    static string Third() { string s = PlayerPrefs.GetString("AnswerSaveData"); return s.Substring(s.IndexOf("\"q-f1\"")); }
    // Term t1 served with eight more copies of its first question: the first ten open and are graded, the last is left out.
    [Fact]
    public void J45_ABundleOfMoreThanTenQuestionsOpensItsFirstTenAndIsGraded()
    {
        Study(edit: s =>
        {
            var d = System.Text.Json.Nodes.JsonNode.Parse(s);
            var questions = d["blocks"][0]["chapters"][0]["sections"][0]["terms"][0]["questions"].AsArray();
            for (int n = 0; n < 8; n++) { var q = questions[0].DeepClone(); q["id"] = "q-copy" + n; questions.Add(q); }
            return d.ToJsonString();
        });
        Assert.Contains("QuestionRuby: \"2 + 2 は いくつ？\"", Run("show"));
        Run("type " + Content + "/AnswerFieldPanel0-1/Container/AnswerField 4");
        for (int n = 0; n < 9; n++) Run(Right, "wait 0.1");
        string screen = Run("click " + Grade, "show Canvas_CommonDialog", "click " + Yes, "wait 3", "show");
        Assert.Contains("解答済み： 1 / 10問", screen);
        Assert.Contains("JudgeIcon1: image icon_maru", screen);
        Assert.Contains("JudgeIcon10: image icon_batu", screen);
    }
}
