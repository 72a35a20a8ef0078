using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The StudyScene jobs J37–J44 (start-up, moving between questions, answering each type, with J48's undo/redo) on the host's path.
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
    const string Move = "call HeaderCanvas/Header QuestionMoveButton.OnClick ";
    const string Undo = "call PencilFooterCanvas/PencilFooter/UndoButton RedoUndoButton.OnClick UndoButton";
    const string Redo = "call PencilFooterCanvas/PencilFooter/RedoButton RedoUndoButton.OnClick RedoButton";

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
        string screen = Run(Move + "右", "show");
        Assert.Contains("QuestionRuby: \"りんごの色は どれ？\"", screen);
        Assert.DoesNotContain("AnswerFieldPanel0-1/", screen);
        Run("click " + Answers + "AnswerFieldPanel0-1-1/AnswerField0-1-1");
        screen = Run("call HeaderCanvas/Header/QuestionSelectMenu/QuestionNumberPanel/QuestionNumber3 QuestionMenuButton.PushMenuPanel 3", "show");
        Assert.Contains("QuestionRuby: \"好きな季節と その理由を 書きましょう。\"", screen);
        Assert.Contains("NextQuestionButton: button (off)", screen);
        Assert.Equal(3, Saved().last_question_number);
        screen = Run(Move + "左", "show");
        Assert.Contains("QuestionRuby: \"りんごの色は どれ？\"", screen);
        Assert.Equal(new[] { "赤" }, Answer(1).select_user_answer);
        screen = Run(Move + "左", "show NoSkillAnswerCanvas");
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
        Run(Move + "右", "click " + Answers + "AnswerFieldPanel0-1-2/AnswerField0-1-2");
        Assert.False(Answer(1).answer_result);
        Run("click " + Answers + "AnswerFieldPanel0-1-1/AnswerField0-1-1");
        Assert.True(Answer(1).answer_result);
        Assert.Equal(new[] { "赤" }, Answer(1).select_user_answer);
        // essay (C): the count follows the text; over the limit, leaving the question warns
        string screen = Run(Move + "右", "type " + Answers + "AnswerField0-0 春。花が咲くから。", "show NoSkillAnswerCanvas");
        Assert.Contains("EssayCharacterLengthText0-0: \"文字カウント :\u30009/200文字\"", screen);
        Assert.Equal("春。花が咲くから。", Answer(2).essay_user_answer);
        screen = Run("type " + Answers + "AnswerField0-0 " + new string('あ', 201), Move + "左", "show");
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

    const string Dnd = "DNDCanvas/DragDropScreen/";
    const string Cards = Dnd + "Footer/DragDropFooter/ScrollPanel/Content/";
    const string Areas = Dnd + "DropAnswerImagePanel/DropAnswerImage/";

    [Fact]
    public void J40_DragAndDropPutsCardsOnAreasJudgesEachAreaAndResets()
    {
        Study("b1", "c2", "0", "t3");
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
        Run("call " + Dnd + "Footer/UndoButton RedoUndoButton.OnClick UndoButton");
        Assert.False(Answer(0, 1).answer_result);
        Run("call " + Dnd + "Footer/RedoButton RedoUndoButton.OnClick RedoButton");
        Assert.True(Answer(0, 1).answer_result);
    }

    // The free line's image is shown at twice its size around (1241,-639): the model line (100,165)-(560,165) is at
    // y -969 from x 1441 to 2361, the area it must not cross (250,20 100x60) is x 1741..1941, y -679..-799.
    const string Line = "SkillImageCanvas/Screen/SingleFreelineImagePanel";

    [Fact]
    public void J41_AFreeLineIsJudgedAgainstTheModelLineAndTheAreasAndResets()
    {
        Study("b1", "c1", "s2", "t2");
        Run(Move + "右", Move + "右", "wait 1");
        // a tap without a drag leaves a dot, not a line
        Run("pointer " + Line + " down 1441,-969", "pointer " + Line + " up 1441,-969");
        Assert.False(Answer(2).answer_result);
        Assert.True(Saved().data[2].user_answer_status);
        Run("call PencilFooterCanvas/PencilFooter/FreeLineDefaultBackButton FreelineDefaultButton.OnClick");
        Assert.False(Saved().data[2].user_answer_status);
        Run("pointer " + Line + " down 1441,-969", "drag " + Line + " 1441,-969 1481,-969 1521,-969 1561,-969 1601,-969 1641,-969 1681,-969 1721,-969 1761,-969 1801,-969 1841,-969 1881,-969 1921,-969 1961,-969 2001,-969 2041,-969 2081,-969 2121,-969 2161,-969 2201,-969 2241,-969 2281,-969 2321,-969 2361,-969");
        Assert.True(Answer(2).answer_result);
        Run("call PencilFooterCanvas/PencilFooter/FreeLineDefaultBackButton FreelineDefaultButton.OnClick");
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
        Run(Move + "右", "pointer " + Tap + " down 1841,-909", "pointer " + Tap + " up 1841,-909");
        // one tap allowed: a second one is not taken
        Run("pointer " + Tap + " down 1401,-779", "pointer " + Tap + " up 1401,-779");
        Assert.Single(Answer(1).tap_position_x);
        Run(Move + "右");
        Assert.True(Answer(1).answer_result);
        Run(Move + "左", "click PencilFooterCanvas/PencilFooter/TapResetButton");
        Assert.Empty(Answer(1).tap_position_x);
        Run("pointer " + Tap + " down 1401,-779", "pointer " + Tap + " up 1401,-779", Move + "右");
        Assert.False(Answer(1).answer_result);
        Assert.Single(Answer(1).tap_position_x);
        // undo takes the tap back (J48)
        Run(Move + "左", Undo, Move + "右");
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
        Run("call PencilFooterCanvas/PencilFooter/MarkerResetButton MarkerResetButton.OnClick");
        Assert.Equal("吾輩は猫である。名前はまだ無い。", Answer(0).user_marker_text);
        Mark(0, 2);   // 吾輩
        Assert.True(Answer(0).answer_result);
        Assert.Contains("MarkerInputField: input \"<mark=#FF1DCEaa>吾輩</mark>は猫である。", Run("show MarkerCanvas"));
        // undo and redo the mark (J48)
        Run(Undo);
        Assert.Equal("吾輩は猫である。名前はまだ無い。", Answer(0).user_marker_text);
        Run(Redo);
        Assert.True(Answer(0).answer_result);
    }

    const string Rows = "CombiCanvas/ConnectLineScreen/ConnectLineRow/";

    [Fact]
    public void J44_ConnectedPairsAreJudgedATakenBottomIsRefusedAndResetClears()
    {
        Study("b1", "c2", "0", "t3");
        // りんご–黄色, バナナ–赤: wrong
        Run(Move + "右", "click " + Rows + "ConnectLineTopRow/ConnectLineButton1", "click " + Rows + "ConnectLineBottomRow/ConnectLineButton1",
            "click " + Rows + "ConnectLineTopRow/ConnectLineButton2", "click " + Rows + "ConnectLineBottomRow/ConnectLineButton2");
        Assert.False(Answer(1).answer_result);
        Assert.Equal(new[] { 1, 2 }, Answer(1).connect_line_user_answer_bottom);
        Run("call CombiCanvas/ConnectLineScreen/ConnectLineDefaultButton ConnectLineDefaultButton.OnClick");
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
}
