using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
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
    const string Yes = "Canvas_CommonDialog/panel/button1";

    // Logs taro in and opens the term from the detail page (the term is chosen behind the bookshelf's licence check).
    void Study(string chapter = "c1", string section = "s1", string term = "t1")
    {
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        const string m = "call WorkbooksManager WorkbooksManager.set_Current";
        Run(m + "WorkBookId 5d7e2a10-0001-4c8e-9a61-3f0b6c1d2e01", m + "BlockId b1", m + "ChapterId " + chapter,
            m + "SectionId " + section, m + "TermId " + term,
            "click \"DetailCanvas/DetailBackgroundPanel/DetailPanel/DetailLayoutPanel/DetailHeader/StartButton\"", "wait 2");
        Assert.Equal("StudyScene", Scene());
    }

    // The app's JSON stores keep the data folder of their first use in static fields; a host process starts with one.
    new void Boot()
    {
        base.Boot();
        foreach (var t in new[] { typeof(HomeworkJson), typeof(LastLearnedQuestionJson), typeof(SubmittedAllNumberJson) })
        {
            var f = t.GetField("_path", BindingFlags.Static | BindingFlags.NonPublic);
            f.SetValue(null, Application.persistentDataPath + "/" + ((string)f.GetValue(null)).TrimEnd('/').Split('/').Last() + "/");
        }
    }

    // Answers 4 to the word question, views every question, writes the essay and grades (confirming).
    string AnswerAndGrade()
    {
        Run("type " + Content + "/AnswerFieldPanel0-1/Container/AnswerField 4",
            "call " + Header + " QuestionMoveButton.OnClick 右", "call " + Header + " QuestionMoveButton.OnClick 右",
            "type " + Content + "/AnswerField0-0 春。花がさくから。", "click " + Grade);
        return Run("show Canvas_CommonDialog", "click " + Yes, "wait 1", "show");
    }

    // Self-grades the essay of question 3 as correct and opens the result screen (which sends the answer).
    string Finish()
    {
        Run("call " + Header + "/QuestionSelectMenu/QuestionNumberPanel/QuestionNumber3 QuestionMenuButton.PushMenuPanel 3",
            "click " + Content + "/SelfGradePanel1/Correct", "click " + Result, "wait 1");
        return Run("show");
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
    }

    [Fact]
    public void J46_ModelAnswersShowAndTheEssayIsSelfGraded()
    {
        Study();
        string screen = AnswerAndGrade();
        Assert.Contains("WordModelAnswerTexDraw: \"4\"", screen);
        Assert.Contains("GradeResultButton: button (off)", screen);
        screen = Run("call " + Header + "/QuestionSelectMenu/QuestionNumberPanel/QuestionNumber3 QuestionMenuButton.PushMenuPanel 3", "show");
        Assert.Contains("Text_TMP: \"正解：春。花が咲くから。\"", screen);
        screen = Run("click " + Content + "/SelfGradePanel1/Correct", "show");
        Assert.Contains("Icon: image maru_active", screen);
        Assert.Contains("JudgeIcon3: image icon_maru", screen);
        Assert.Contains("GradeResultButton: button\n", screen.Replace("\r", ""));
    }

    [Fact]
    public void J47_TheResultIsShownSentAndKeptLocallyOrKeptUnsent()
    {
        Study();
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

        Run("click GradeResultCanvas/BackWelcomeSceneButton", "wait 1");
        server.Dispose();
        Run("click \"DetailCanvas/DetailBackgroundPanel/DetailPanel/DetailLayoutPanel/DetailHeader/StartButton\"", "wait 2");
        AnswerAndGrade();
        screen = Finish();
        Assert.Contains("解答の送信に失敗しました。", screen);
        Assert.Contains("\"question_bundle_id\":\"qb-0001\"", File.ReadAllText(Directory.GetFiles(Path.Combine(App, "AnswerUnsent")).Single()));
        Assert.Contains("Title: \"採 点 結 果\"", Run("click Canvas_CommonDialog/panel/button0", "show"));
    }
}
