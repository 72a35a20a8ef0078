using System.IO;
using System.Net.Http;
using System.Text;
using Jaltalia;
using UnityEngine;
using Xunit;

// The home jobs J15–J24 of WelcomeScene on the host's path. All the server's licences are expired, so the bookshelf
// shows no workbook; the contents are reached behind it by the code's own deep link (a text link to a term).
public class HomeJobsTests : HostJob
{
    const string Drill = "5d7e2a10-0001-4c8e-9a61-3f0b6c1d2e01";
    const string Toc = "WorkbooksCanvas/WorkbookPanel(Clone)";
    const string Detail = "DetailCanvas/DetailBackgroundPanel";
    const string Header = Detail + "/DetailPanel/DetailLayoutPanel/DetailHeader";
    const string Row = Toc + "/Scroll View/Viewport/Content/Block(Clone)/Chapter(Clone)/Section(Clone)/Terms/Term(Clone)";

    static string Link(string section, string term, string chapter = "c1")
    {
        return "jaltalia://open?workbook_id=" + Drill + "&block_id=b1&chapter_id=" + chapter + "&section_id=" + section + "&term_id=" + term;
    }

    // taro signs in, then opens the app again from a text link to a term of なんでもドリル 1.
    string Open(string section, string term, string chapter = "c1")
    {
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        return OpenAgain(section, term, chapter);
    }

    string OpenAgain(string section, string term, string chapter = "c1")
    {
        // A new start of the app: the link is pending until Login takes it (statics live on between the tests' boots).
        Login.textLinkProcessCount = 0;
        Boot(Link(section, term, chapter));
        Assert.Equal("WelcomeScene", Scene());
        return Run("show");
    }

    // An answer to なんでもドリル 1's t2 (qb-0002, three one-field questions) sent earlier from another device.
    void Answered(bool allCorrect, bool flagSecond)
    {
        string q(string id, bool ok, bool flag) =>
            "{\"question_id\":\"" + id + "\",\"question_version\":1,\"review_flag\":" + (flag ? "true" : "false") +
            ",\"user_answers\":[{\"answer_result\":" + (ok ? "true" : "false") + "}],\"evaluation_axes_points\":[{\"quota\":1,\"solved\":" + (ok ? 1 : 0) + "}]}";
        string body = "{\"workbook_id\":\"" + Drill + "\",\"block_id\":\"b1\",\"chapter_id\":\"c1\",\"section_id\":\"s2\",\"term_id\":\"t2\"," +
            "\"term_name\":\"しるし・タップ・線\",\"question_bundle_id\":\"qb-0002\",\"file_name\":\"20240501120000\",\"created_at\":\"2024-05-01T12:00:00+09:00\"," +
            "\"answer_time\":\"\",\"data\":[" + q("q-d1", true, false) + "," + q("q-e1", allCorrect, flagSecond) + "," + q("q-f1", true, false) + "]}";
        var token = JsonUtility.FromJson<AccessToken>(PlayerPrefs.GetString("token"));
        using var http = new HttpClient();
        http.DefaultRequestHeaders.Add("Authorization", "Bearer " + token.access_token);
        var reply = http.PostAsync(server.Url + "answers", new StringContent(body, Encoding.UTF8, "application/json")).Result;
        Assert.Contains("\"code\":1", reply.Content.ReadAsStringAsync().Result.Replace(" ", ""));
    }

    [Fact]
    public void J16_ConsentPopupClosesOnlyWithItsToggleOn()
    {
        Serve();
        Boot();
        string screen = LogIn("taro@example.com", "taro-pass1");
        Assert.Contains("Toggle: [ ]", screen);
        Assert.Contains("Button: button (off)", screen);
        Assert.Contains("Button: button (off)", Run("click CanvasLearningHistoryPopup/Panel/Button", "show CanvasLearningHistoryPopup"));
        string on = Run("click CanvasLearningHistoryPopup/Panel/Toggle", "show CanvasLearningHistoryPopup");
        Assert.Contains("Toggle: [x]", on);
        Assert.Contains("Button: button\n", on.Replace("\r", ""));
        Assert.DoesNotContain("CanvasLearningHistoryPopup", Run("click CanvasLearningHistoryPopup/Panel/Button", "show"));
        Assert.Equal(1, PlayerPrefs.GetInt("IsPermitedLearningHistoryHandling"));
        Boot();
        Assert.Equal("WelcomeScene", Scene());
        Assert.DoesNotContain("CanvasLearningHistoryPopup", Run("show"));
    }

    [Fact]
    public void J17_TheBookshelfKeepsExpiredLicencesAwayAndSaysSo()
    {
        Serve();
        Boot();
        string screen = LogIn("taro@example.com", "taro-pass1");
        Assert.Equal("WelcomeScene", Scene());
        Assert.NotEmpty(Directory.GetFiles(Path.Combine(App, "Licenses"), "*.json"));
        Assert.Contains("UnavailableText: \"現在、利用できる教材はありません。\"", screen);
        Assert.DoesNotContain("TeachingMaterialRegionPanelPrefab", screen);
    }

    [Fact]
    public void J18_TheContentsListBlocksChaptersSectionsTermsLocksAndMedals()
    {
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        Answered(true, false);
        OpenAgain("s1", "t1");
        string toc = Run("click \"" + Toc + "/Header/Name\"", "show WorkbooksCanvas");
        File.WriteAllText("/tmp/home-dbg18.txt", Run("show"));
        foreach (var text in new[] { "Name: \"なんでもドリル 1\"", "Name: \"第1部 いろいろな答え方\"", "Name: \"第1章 ことばで答える\"",
            "Name: \"第2節 しるしをつける\"", "Name: \"ならべる・つなぐ\"", "Name: \"先生のオリジナル問題\"" })
            Assert.Contains(text, toc);
        // qb-0004 is unpublished in the publish settings: its row is locked and offers no download.
        Assert.Contains("Term(Clone): button (off)\n                    Name: \"まとめ（未公開）\"\n                    AnsweredResultText", toc.Replace("\r", ""));
        // t2 answered all right: a gold medal and 100%.
        Assert.Contains("Name: \"しるし・タップ・線\"\n                    Medal: image gold\n                    CorrectText: \"正解率  \"\n                    CorrectResultText: \"100%\"", toc.Replace("\r", ""));
    }

    [Fact]
    public void J19_TheDetailPageMovesClosesAndShowsTheResultHistory()
    {
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        Answered(true, false);
        string page = OpenAgain("s2", "t2");
        File.WriteAllText("/tmp/home-dbg19.txt", page);
        Assert.Contains("第2節 しるしをつける　しるし・タップ・線", page);
        Assert.Contains("Text: \"全 3 問\"", page);
        // The history row of the answer: its date, rate and medal, and the button that opens it again.
        Assert.Contains("Text: \"2024", page);
        Assert.Contains("CorrectAnswerText: \"正解率  100%\"", page);
        Assert.Contains("ResultButton: button", page);
        Assert.Contains("ならべる・つなぐ　", Run("click " + Detail + "/ButtonControlePanel/NextQuestionButton", "show DetailCanvas"));
        Run("click " + Detail + "/ButtonControlePanel/BackQuestionButton", "click " + Detail + "/ButtonControlePanel/BackQuestionButton");
        string first = Run("show DetailCanvas");
        Assert.Contains("第1節 書く・選ぶ　書く・選ぶ・述べる", first);
        Assert.Contains("解答結果はありません。", first);
        Assert.Contains("BackQuestionButton\n", first.Replace("\r", ""));   // no button: t1 is the first term
        Run("click " + Detail + "/ButtonControlePanel/DetailCloseButton");
        Assert.False(GameObject.Find("DetailCanvas").GetComponent<Canvas>().enabled);
        Assert.True(GameObject.Find(Toc).activeInHierarchy);
    }

    [Fact]
    public void J20_StartAndAHistoryRowFillStudySceneDataAndOpenStudyScene()
    {
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        Answered(true, false);
        var err = new StreamWriter("/tmp/home-dbg20.err") { AutoFlush = true };
        System.Console.SetError(err);
        File.WriteAllText("/tmp/home-dbg20.txt", OpenAgain("s2", "t2"));
        Run("click " + Header + "/StartButton");
        Assert.Equal("StudyScene", Scene());
        var data = StudySceneData.Instance.GetComponent<StudySceneData>();
        Assert.Equal(("t2", "qb-0002", "なんでもドリル 1", "第2節 しるしをつける"), (data.term_id, data.question_bundle_id, data.workbook_name, data.section_name));
        Assert.Equal(3, data.questions.Count);
        Assert.True(string.IsNullOrEmpty(data.save_data));

        OpenAgain("s2", "t2");
        Run("click \"" + Header.Replace("DetailHeader", "ResultPanel/ResultScrollView/Viewport/Content/ResultPanel(Clone)/ResultHeader/ResultButton") + "\"");
        Assert.Equal("StudyScene", Scene());
        data = StudySceneData.Instance.GetComponent<StudySceneData>();
        Assert.Equal(("t2", "20240501120000"), (data.term_id, data.file_name));
        Assert.Contains("q-e1", data.save_data);
    }

    [Fact]
    public void J24_ABookmarkIsSentSavedAndShownThenRemoved()
    {
        Open("s2", "t2");
        string page = Run("click " + Header + "/ButtonBookMark", "show DetailCanvas");
        Assert.Contains("ButtonBookMark: button\n            Image: image icon_bookmark", page.Replace("\r", ""));
        Assert.Contains("\"term_id\":\"t2\"", File.ReadAllText(Path.Combine(App, "Bookmark", "bookmarks.json")));
        Assert.Contains("\"term_id\":\"t2\"", File.ReadAllText(Path.Combine(dir, "state", "state.json")));
        Assert.Contains("BookmarkIcon: image icon_bookmark", Run("click \"" + Toc + "/Header/Name\"", "show WorkbooksCanvas"));

        page = Run("click " + Header + "/ButtonBookMark", "show DetailCanvas");
        Assert.DoesNotContain("icon_bookmark", page);
        Assert.DoesNotContain("t2", File.ReadAllText(Path.Combine(App, "Bookmark", "bookmarks.json")));
        Assert.DoesNotContain("\"term_id\":\"t2\"", File.ReadAllText(Path.Combine(dir, "state", "state.json")));
    }
}
