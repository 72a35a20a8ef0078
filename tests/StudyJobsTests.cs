using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The StudyScene jobs J37–J44 (start-up, moving between questions, answering each type and the mixed ones, with J48's pens,
// undo/redo and resets) on the host's path.
public class StudyJobsTests : HostJob
{
    const string Drill = "5d7e2a10-0001-4c8e-9a61-3f0b6c1d2e01";

    // Signs in as taro and starts a term of なんでもドリル 1.
    string Study(string block, string chapter, string section, string term)
    {
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        StartTerm(Drill, block, chapter, section, term);
        return Run("wait 1", "show");
    }

    // The answer in progress as the app records it (SaveSetting.AutoSave: PlayerPrefs AnswerSaveData).
    static SaveData Saved() { return JsonUtility.FromJson<SaveData>(PlayerPrefs.GetString("AnswerSaveData")); }

    static UserAnswers Answer(int question, int field = 0) { return Saved().data[question].user_answers[field]; }

    const string Answers = "NoSkillAnswerCanvas/CommonAnswerPanel/ViewPort/Content/";
    const string Next = "click HeaderCanvas/Header/NextQuestionButton", Prev = "click HeaderCanvas/Header/PrevQuestionButton";
    const string Menu = "click HeaderCanvas/Header/QuestionSelectMenu/QuestionNumberPanel/QuestionNumber";
    const string Pen = "click PencilFooterCanvas/PencilFooter/", Undo = Pen + "UndoButton", Redo = Pen + "RedoButton";

    [Fact]
    public void J37_StudySceneStartsShowsTheFirstQuestionAndCountsTheAnswerTime()
    {
        string screen = Study("b1", "c1", "s1", "t1");
        Assert.Equal("StudyScene", Scene());
        Assert.Contains("QuestionTermTitle: \"書く・選ぶ・述べる\"", screen);
        Assert.Contains("QuestionTitleRuby: \"たし算\"", screen);
        Assert.Contains("QuestionRuby: \"2 + 2 は いくつ？\"", screen);
        Assert.Contains("AnswerFieldPanel0-1", screen);
        Assert.Contains("QuestionNumber3: button\n", screen.Replace("\r", ""));
        Assert.Contains("QuestionNumber4: button (off)", screen);
        Assert.DoesNotContain("CanvasWaitCircle", screen);
        int second = PlayerPrefs.GetInt("MIDDLE_ANSWER_SECOND");
        Run("wait 3");
        Assert.InRange(PlayerPrefs.GetInt("MIDDLE_ANSWER_SECOND") - second, 2, 4);
    }

    [Fact]
    public void J38_NextPreviousAndTheMenuMoveBetweenQuestionsKeepingEachAnswer()
    {
        Study("b1", "c1", "s1", "t1");
        Run("type " + Answers + "AnswerFieldPanel0-1/Container/AnswerField 4");
        string screen = Run(Next, "show");
        Assert.Contains("QuestionRuby: \"りんごの色は どれ？\"", screen);
        Assert.DoesNotContain("AnswerFieldPanel0-1/", screen);
        Run("click " + Answers + "AnswerFieldPanel0-1-1/AnswerField0-1-1");
        screen = Run(Menu + 3, "show");
        Assert.Contains("QuestionRuby: \"好きな季節と その理由を 書きましょう。\"", screen);
        Assert.Contains("NextQuestionButton: button (off)", screen);
        Assert.Equal(3, Saved().last_question_number);
        screen = Run(Prev, "show");
        Assert.Contains("QuestionRuby: \"りんごの色は どれ？\"", screen);
        Assert.Equal(new[] { "赤" }, Answer(1).select_user_answer);
        screen = Run(Prev, "show NoSkillAnswerCanvas");
        Assert.Contains("TexDraw: \"4\"", screen);
        Assert.Equal("4", Answer(0).word_user_answer);
    }

    [Fact]
    public void J39_SelectWordAndEssayAnswersAreJudgedAndTheEssayCountsItsCharacters()
    {
        Study("b1", "c1", "s1", "t1");
        // word (A): wrong, right (a listed variant), then blank: trimmed to nothing, no answer
        Run("type " + Answers + "AnswerFieldPanel0-1/Container/AnswerField 5");
        Assert.False(Answer(0).answer_result);
        Assert.True(Saved().data[0].user_answer_status);
        Run("type " + Answers + "AnswerFieldPanel0-1/Container/AnswerField ４");
        Assert.True(Answer(0).answer_result);
        Run("type " + Answers + "AnswerFieldPanel0-1/Container/AnswerField \u3000 ");
        Assert.False(Answer(0).answer_result);
        Assert.Equal("", Answer(0).word_user_answer);
        Assert.False(Saved().data[0].user_answer_status);
        // select (B): a wrong choice, then the right one replaces it (one choice allowed)
        Run(Next, "click " + Answers + "AnswerFieldPanel0-1-2/AnswerField0-1-2");
        Assert.False(Answer(1).answer_result);
        Run("click " + Answers + "AnswerFieldPanel0-1-1/AnswerField0-1-1");
        Assert.True(Answer(1).answer_result);
        Assert.Equal(new[] { "赤" }, Answer(1).select_user_answer);
        // essay (C): the count follows the text; over the limit, leaving the question warns
        string screen = Run(Next, "type " + Answers + "AnswerField0-0 春。花が咲くから。", "show NoSkillAnswerCanvas");
        Assert.Contains("EssayCharacterLengthText0-0: \"文字カウント :\u30009/200文字\"", screen);
        Assert.Equal("春。花が咲くから。", Answer(2).essay_user_answer);
        screen = Run("type " + Answers + "AnswerField0-0 " + new string('あ', 201), Prev, "show");
        Assert.Contains("文字カウント :\u3000201/200文字", screen);
        Assert.Contains("textMessage: \"入力可能な最大文字数を超えている解答欄があります。\"", screen);
        Assert.Contains("QuestionRuby: \"好きな季節と その理由を 書きましょう。\"", screen);
        screen = Run("click Canvas_CommonDialog/Panel_Common/button0", "show");
        Assert.Contains("QuestionRuby: \"りんごの色は どれ？\"", screen);
    }

    [Fact]
    public void J39_AMixedWordAndSelectQuestionTakesTheWordsInAnyOrderButNotTwice()
    {
        Study("b1", "c2", "0", "t5");
        Run("type " + Answers + "AnswerFieldPanel0-1/Container/AnswerField 大阪", "type " + Answers + "AnswerFieldPanel0-2/Container/AnswerField とうきょう");
        Assert.True(Answer(0, 0).answer_result);
        Assert.True(Answer(0, 1).answer_result);
        Run("type " + Answers + "AnswerFieldPanel0-2/Container/AnswerField 大阪");
        Assert.True(Answer(0, 0).answer_result);
        Assert.False(Answer(0, 1).answer_result);
        Run("click " + Answers + "AnswerFieldPanel1-1-1/AnswerField1-1-1");
        Assert.False(Answer(0, 2).answer_result);
        Run("click " + Answers + "AnswerFieldPanel1-1-2/AnswerField1-1-2");
        Assert.True(Answer(0, 2).answer_result);
    }

    // A word typed over with a wrong one no longer holds its place in the group: the other field may take it.
    [Fact]
    public void J39_AWordTypedOverInOneFieldCountsInTheOther()
    {
        Study("b1", "c2", "0", "t5");
        Run("type " + Answers + "AnswerFieldPanel0-1/Container/AnswerField 大阪", "type " + Answers + "AnswerFieldPanel0-1/Container/AnswerField 名古屋",
            "type " + Answers + "AnswerFieldPanel0-2/Container/AnswerField 大阪");
        Assert.False(Answer(0, 0).answer_result);
        Assert.True(Answer(0, 1).answer_result);
    }

    const string Dnd = "DNDCanvas/DragDropScreen/", Skill = "ContentCanvas/QuestionPanel/QuestionInfo/SkillContent/";
    const string Cards = Dnd + "Footer/DragDropFooter/ScrollPanel/Content/";
    const string Areas = Dnd + "DropAnswerImagePanel/DropAnswerImage/";

    [Fact]
    public void J40_DragAndDropPutsCardsOnAreasJudgesEachAreaAndResets()
    {
        Study("b1", "c2", "0", "t3");
        // the strip holds more cards (4 words, a figure) than it shows: its arrows move it and turn off at its ends
        const string strip = Dnd + "Footer/DragDropFooter";
        Assert.Contains("PrevDragImageButton: button (off)", Run("show " + strip));
        for (int i = 0; i < 10; i++) Run("click " + strip + "/NextDragImageButton");
        string arrows = Run("show " + strip);
        Assert.Contains("NextDragImageButton: button (off)", arrows);
        Assert.DoesNotContain("PrevDragImageButton: button (off)", arrows);
        // wrong: 西 on the area of 東
        Run("drag " + Cards + "DragPanel2 100,100 200,200 --to " + Areas + "DropPanel1");
        Assert.False(Answer(0, 0).answer_result);
        Assert.Equal(new[] { 1 }, Answer(0, 0).answer_drop_indexes);
        // reset: the cards go back to the footer
        string screen = Run("click " + Dnd + "Footer/DragDropDefaultButton", "show DNDCanvas");
        Assert.Contains("Text: \"西\"", screen);
        Assert.DoesNotContain("DropPanel1", screen);
        Assert.Empty(Answer(0, 0).answer_drop_indexes);
        // dropped beside every area: the card goes back and nothing is recorded
        Run("drag " + Cards + "DragPanel1 100,100 200,200");
        Assert.Empty(Answer(0, 0).answer_drop_indexes);
        // right: 東 and 西 on their areas
        Run("drag " + Cards + "DragPanel1 100,100 200,200 --to " + Areas + "DropPanel1",
            "drag " + Cards + "DragPanel2 100,100 200,200 --to " + Areas + "DropPanel2");
        Assert.True(Answer(0, 0).answer_result);
        Assert.True(Answer(0, 1).answer_result);
        screen = Run("show " + Areas.TrimEnd('/'));
        Assert.Contains("DropPanel1\n    DragPanel1\n      Text: \"東\"", screen.Replace("\r", ""));
        // undo takes 西 off its area again, redo puts it back (J48: the buttons sit in the footer)
        Run("click " + Dnd + "Footer/UndoButton");
        Assert.False(Answer(0, 1).answer_result);
        Run("click " + Dnd + "Footer/RedoButton");
        Assert.True(Answer(0, 1).answer_result);
        // question 3 (GC) holds a drag and drop beside an essay: its cards sit in the footer canvas, its areas in the question
        const string gc = "DNDFooterCanvas/MultiDragDropFooter/", areas = Skill + "DragDropPanel/DropAnswerImagePanel/DropAnswerImage/";
        Run(Menu + 3, "drag " + gc + "DragDropFooter/ScrollPanel/Content/DragPanel1 100,100 200,200 --to " + areas + "DropPanel1",
            "drag " + gc + "DragDropFooter/ScrollPanel/Content/DragPanel2 100,100 200,200 --to " + areas + "DropPanel2",
            "type " + Answers + "AnswerField1-0 太陽は東から昇るから。");
        Assert.True(Answer(2, 0).answer_result);
        Assert.True(Answer(2, 1).answer_result);
        Assert.Equal("太陽は東から昇るから。", Answer(2, 2).essay_user_answer);
        Run("click " + gc + "UndoButton");
        Assert.False(Answer(2, 1).answer_result);
    }

    // Question 1 served with a footer image, a message and only 東 and 西 (448 wide): the strip beside the message button
    // is 389 wide, so its arrows show.
    [Fact]
    public void J40_TheStripBesideAMessageShowsItsArrowsForTwoWords()
    {
        ServeEdited("workbooks/" + Drill + ".json", s =>
        {
            var w = System.Text.Json.Nodes.JsonNode.Parse(s);
            var q = w["blocks"][0]["chapters"][1]["sections"][0]["terms"].AsArray().First(t => (string)t["term_id"] == "t3")["questions"][0];
            Assert.Equal("q-g1", (string)q["id"]);
            q["footer_images"] = System.Text.Json.Nodes.JsonNode.Parse("[{\"id\": \"m-footer1\", \"title\": \"資料\"}]");
            q["message"]["content"] = "ヒント";
            var panels = q["answer_fields"][0]["panels"].AsArray();
            while (panels.Count > 2) panels.RemoveAt(2);
            return w.ToJsonString();
        });
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        StartTerm(Drill, "b1", "c2", "0", "t3");
        Assert.Contains("NextDragImageButton: button", Run("wait 1", "show " + Dnd + "Footer/DragDropFooter"));
    }

    // The free line's image is shown at twice its size around (1241,-639): the model line (100,165)-(560,165) is at
    // y -969 from x 1441 to 2361, the area it must not cross (250,20 100x60) is x 1741..1941, y -679..-799.
    const string Line = "SkillImageCanvas/Screen/SingleFreelineImagePanel";

    [Fact]
    public void J41_AFreeLineIsJudgedAgainstTheModelLineAndTheAreasAndResets()
    {
        Study("b1", "c1", "s2", "t2");
        Run(Next, Next, "wait 1");
        // a tap without a drag leaves a dot, not a line
        Run("pointer " + Line + " down 1441,-969", "pointer " + Line + " up 1441,-969");
        Assert.False(Answer(2).answer_result);
        Assert.True(Saved().data[2].user_answer_status);
        Run(Pen + "FreeLineDefaultBackButton");
        Assert.False(Saved().data[2].user_answer_status);
        Run("pointer " + Line + " down 1441,-969", "drag " + Line + " 1441,-969 1481,-969 1521,-969 1561,-969 1601,-969 1641,-969 1681,-969 1721,-969 1761,-969 1801,-969 1841,-969 1881,-969 1921,-969 1961,-969 2001,-969 2041,-969 2081,-969 2121,-969 2161,-969 2201,-969 2241,-969 2281,-969 2321,-969 2361,-969");
        Assert.True(Answer(2).answer_result);
        Run(Pen + "FreeLineDefaultBackButton");
        Assert.False(Answer(2).answer_result);
        Run("pointer " + Line + " down 1441,-969", "drag " + Line + " 1441,-969 1481,-969 1521,-969 1561,-969 1601,-969 1641,-969 1681,-969 1721,-969 1761,-739 1801,-739 1841,-739 1881,-739 1921,-739 1961,-969 2001,-969 2041,-969 2081,-969 2121,-969 2161,-969 2201,-969 2241,-969 2281,-969 2321,-969 2361,-969");
        Assert.False(Answer(2).answer_result);
        Assert.True(Saved().data[2].user_answer_status);
    }

    // The tap image is shown at twice its size around (1241,-639): the right circle (300,135 r30) is at (1841,-909),
    // the wrong rectangle (40,40 80x60) around (1401,-779).
    const string Tap = "SkillImageCanvas/Screen/SingleTapImagePanel";

    [Fact]
    public void J42_TapsAreJudgedByCollisionsWithTheAreasWhenLeavingTheQuestionAndReset()
    {
        Study("b1", "c1", "s2", "t2");
        Run(Next, "pointer " + Tap + " down 1841,-909", "pointer " + Tap + " up 1841,-909");
        // one tap allowed: a second one is not taken
        Run("pointer " + Tap + " down 1401,-779", "pointer " + Tap + " up 1401,-779");
        Assert.Single(Answer(1).tap_position_x);
        Run(Next);
        Assert.True(Answer(1).answer_result);
        Run(Prev, "click PencilFooterCanvas/PencilFooter/TapResetButton");
        Assert.Empty(Answer(1).tap_position_x);
        Run("pointer " + Tap + " down 1401,-779", "pointer " + Tap + " up 1401,-779", Next);
        Assert.False(Answer(1).answer_result);
        Assert.Single(Answer(1).tap_position_x);
        // undo takes the tap and its circle back, redo draws it again (J48)
        int Circles() => GameObject.Find(Tap + "/Image").transform.Cast<Transform>().Count(c => c.name.StartsWith("LineObject"));
        Run(Prev, Undo);
        Assert.Equal(0, Circles());
        Run(Redo);
        Assert.Equal(1, Circles());
        Run(Undo, Next);
        Assert.Empty(Answer(1).tap_position_x);
    }

    const string Marker = "MarkerCanvas/MarkerScreen/MarkerInputField";

    // The marker's text 吾輩は猫である。名前はまだ無い。 (16 characters) lies in x -50..50: a character is 6.25 wide.
    static void Mark(int from, int to)
    {
        string a = (-50 + from * 6.25 + 1).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",0";
        string b = (-50 + to * 6.25).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",0";
        Run("pointer " + Marker + " down " + a, "drag " + Marker + " " + a + " " + b, "pointer " + Marker + " up " + b);
    }

    [Fact]
    public void J43_AMarkedSpanIsJudgedOverlapsAreRefusedAndResetClears()
    {
        Study("b1", "c1", "s2", "t2");
        Mark(3, 4);   // 猫
        Assert.False(Answer(0).answer_result);
        Assert.Equal("吾輩は<mark=#FF1DCEaa>猫</mark>である。名前はまだ無い。", Answer(0).user_marker_text);
        Mark(2, 4);   // overlaps 猫: refused
        Assert.Equal("吾輩は<mark=#FF1DCEaa>猫</mark>である。名前はまだ無い。", Answer(0).user_marker_text);
        Run(Pen + "MarkerResetButton");
        Assert.Equal("吾輩は猫である。名前はまだ無い。", Answer(0).user_marker_text);
        Mark(0, 2);   // 吾輩
        Assert.True(Answer(0).answer_result);
        Mark(8, 10);  // 名前, a second span in the same visit, dragged over the characters shown
        Assert.Equal("<mark=#FF1DCEaa>吾輩</mark>は猫である。<mark=#FF1DCEaa>名前</mark>はまだ無い。", Answer(0).user_marker_text);
        // undo takes back the second mark only, redo marks it again (J48)
        Run(Undo);
        Assert.Equal("<mark=#FF1DCEaa>吾輩</mark>は猫である。名前はまだ無い。", Answer(0).user_marker_text);
        Assert.Contains("MarkerInputField: input \"<mark=#FF1DCEaa>吾輩</mark>は猫である。名前", Run("show MarkerCanvas"));
        Run(Redo);
        Assert.Contains("<mark=#FF1DCEaa>名前</mark>", Answer(0).user_marker_text);
    }

    [Fact]
    public void J43_APlainClickAfterARefusedOverlapMarksNothingAndMarkingGoesOn()
    {
        Study("b1", "c1", "s2", "t2");
        Mark(3, 4);   // 猫
        Mark(2, 4);   // overlaps 猫: refused
        Run("pointer " + Marker + " down 0,0", "pointer " + Marker + " up 0,0");
        Mark(8, 10);  // 名前
        Assert.Equal("吾輩は<mark=#FF1DCEaa>猫</mark>である。<mark=#FF1DCEaa>名前</mark>はまだ無い。", Answer(0).user_marker_text);
    }

    const string Rows = "CombiCanvas/ConnectLineScreen/ConnectLineRow/";

    [Fact]
    public void J44_ConnectedPairsAreJudgedATakenBottomIsRefusedAndResetClears()
    {
        Study("b1", "c2", "0", "t3");
        // りんご–黄色, バナナ–赤: wrong
        Run(Next, "click " + Rows + "ConnectLineTopRow/ConnectLineButton1", "click " + Rows + "ConnectLineBottomRow/ConnectLineButton1",
            "click " + Rows + "ConnectLineTopRow/ConnectLineButton2", "click " + Rows + "ConnectLineBottomRow/ConnectLineButton2");
        Assert.False(Answer(1).answer_result);
        Assert.Equal(new[] { 1, 2 }, Answer(1).connect_line_user_answer_bottom);
        Run("click CombiCanvas/ConnectLineScreen/ConnectLineDefaultButton");
        Assert.Equal(new[] { 0, 0 }, Answer(1).connect_line_user_answer_bottom);
        // りんご–赤, then バナナ to 赤 too: 赤 has one line, which moves to バナナ
        Run("click " + Rows + "ConnectLineTopRow/ConnectLineButton1", "click " + Rows + "ConnectLineBottomRow/ConnectLineButton2",
            "click " + Rows + "ConnectLineTopRow/ConnectLineButton2", "click " + Rows + "ConnectLineBottomRow/ConnectLineButton2");
        Assert.Equal(new[] { 0, 2 }, Answer(1).connect_line_user_answer_bottom);
        Assert.False(Answer(1).answer_result);
        // りんご–赤, バナナ–黄色: right
        Run("click " + Rows + "ConnectLineTopRow/ConnectLineButton1", "click " + Rows + "ConnectLineBottomRow/ConnectLineButton2",
            "click " + Rows + "ConnectLineTopRow/ConnectLineButton2", "click " + Rows + "ConnectLineBottomRow/ConnectLineButton1");
        Assert.Equal(new[] { 2, 1 }, Answer(1).connect_line_user_answer_bottom);
        Assert.True(Answer(1).answer_result);
        // undo takes the last line back, redo draws it again (J48)
        Run(Undo);
        Assert.Equal(new[] { 2, 0 }, Object.FindObjectOfType<Manager>().ConnectLineUserAnswersBottomRow);
        Run(Redo);
        Assert.Equal(new[] { 2, 1 }, Object.FindObjectOfType<Manager>().ConnectLineUserAnswersBottomRow);
    }

    // Term t6 (qb-0006): a marker (DC), a tap with two pens (EC) and a free line (FC), each with an essay below. The marker's
    // field is 1023 wide around x -2.5 (63.94 a character); the tap image is shown 1.714 times its size around (583,-632),
    // the line's 1.654 times around (580,-577.3): the first pen's circle is at (1097,-863), the second's rectangle at
    // (720,-752), the model line from (746,-850) to (1506,-850).
    [Fact]
    public void J41_J43_MixedSkillAndEssayQuestionsAreAnsweredSavedAndGraded()
    {
        Study("b1", "c2", "0", "t6");
        const string marker = Skill + "MarkerPanel/MarkerInputField", tap = "SkillImageCanvas/Screen/MultiTapImagePanel";
        const string line = "SkillImageCanvas/Screen/MultiFreelineImagePanel", essay = "type " + Answers + "AnswerField1-0 ";
        // 吾輩, then 名前 as a second span (taken, then undone)
        Run("pointer " + marker + " down -513,0", "drag " + marker + " -513,0 -386,0", "pointer " + marker + " up -386,0");
        Run("pointer " + marker + " down -1,0", "drag " + marker + " -1,0 125,0", "pointer " + marker + " up 125,0");
        Assert.Equal("<mark=#FF1DCEaa>吾輩</mark>は猫である。<mark=#FF1DCEaa>名前</mark>はまだ無い。", Answer(0).user_marker_text);
        Run(Undo, essay + "「は」の前にあるから。");
        // the tap's second pen is chosen by its panel (J48)
        Run(Next, "pointer " + tap + " down 1097,-863", "pointer " + tap + " up 1097,-863", Pen + "PencilPanels/PencilPanel2",
            "pointer " + tap + " down 720,-752", "pointer " + tap + " up 720,-752", essay + "形が ちがうから。", Next, "wait 1");
        Run("pointer " + line + " down 746,-850", "drag " + line + " 746,-850 936,-850 1126,-850 1316,-850 1506,-850", essay + "まっすぐ。");
        Assert.Equal("<mark=#FF1DCEaa>吾輩</mark>は猫である。名前はまだ無い。", Answer(0).user_marker_text);
        Assert.Equal(1, Saved().data[1].select_pencil_color);
        Assert.True(Answer(1, 1).answer_result);
        Assert.Equal("形が ちがうから。", Answer(1, 2).essay_user_answer);
        for (int q = 0; q < 3; q++) Assert.True(Answer(q).answer_result);
        // grading shows each model answer; the essays are self-graded, then the result opens
        string screen = Run("click HeaderCanvas/Header/GradeButtonPanel/GradeButton", "click Canvas_CommonDialog/Panel_Common/button1", "wait 1", "show");
        Assert.Contains("MarkerAnswerField: input \"<color=#2878DC><b><mark=#FF1DCEaa>吾輩", screen);
        for (int q = 1; q <= 3; q++)
        {
            screen = Run(Menu + q, "wait 0.1", "click " + Answers + "SelfGradePanel1/Correct", "show");
            Assert.Contains("JudgeIcon" + q + ": image icon_maru", screen);
        }
        Assert.Contains("SkillModelAnswerImage(Clone): image skillCorrect", screen);
        Assert.Contains("JudgementResultTotal: \"正解率  100%\"", Run("click HeaderCanvas/Header/GradeButtonPanel/GradeResultButton", "wait 1", "show"));
    }
}
