using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The StudyScene jobs J37–J44 (start-up, moving between questions, answering each type) on the host's path.
public class StudyJobsTests : HostJob
{
    const string Drill = "5d7e2a10-0001-4c8e-9a61-3f0b6c1d2e01";

    // Signs in as taro and starts a term of なんでもドリル 1. The bookshelf's licence check keeps the user away from the
    // contents (all licences are expired), so the term is chosen behind it as TermButton.SelectTerm does, and the detail
    // page's start (LoadQuestionSceneWithResult) opens it.
    string Study(string block, string chapter, string section, string term)
    {
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        const string m = "call WorkbooksManager WorkbooksManager.set_Current";
        Run(m + "WorkBookId " + Drill, m + "BlockId " + block, m + "ChapterId " + chapter, m + "SectionId " + section, m + "TermId " + term);
        return Run("click \"DetailCanvas/DetailBackgroundPanel/DetailPanel/DetailLayoutPanel/DetailHeader/StartButton\"", "wait 2", "show");
    }

    [Fact]
    public void J37_Probe()
    {
        var err = new StreamWriter("/tmp/study/err.txt") { AutoFlush = true };
        System.Console.SetError(err);
        string s = Study("b1", "c1", "s1", "t1");
        s += "TIME " + PlayerPrefs.GetInt("MIDDLE_ANSWER_SECOND") + "\n";
        s += Run("wait 3");
        s += "TIME " + PlayerPrefs.GetInt("MIDDLE_ANSWER_SECOND") + "\n";
        const string word = "NoSkillAnswerCanvas/CommonAnswerPanel/ViewPort/Content/AnswerFieldPanel0-1/Container/AnswerField";
        s += Run("type " + word + " 4", "call HeaderCanvas/Header QuestionMoveButton.OnClick 右", "wait 1", "show");
        s += "SAVE " + PlayerPrefs.GetString("AnswerSaveData") + "\n";
        s += Run("call HeaderCanvas/Header/QuestionSelectMenu/QuestionNumberPanel/QuestionNumber3 QuestionMenuButton.PushMenuPanel 3", "wait 1", "show");
        s += Run("call HeaderCanvas/Header QuestionMoveButton.OnClick 左", "call HeaderCanvas/Header QuestionMoveButton.OnClick 左", "wait 1", "show");
        File.WriteAllText("/tmp/study/probe.txt", Scene() + "\n" + s);
    }
}
