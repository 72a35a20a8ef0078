/*
 * Drives the app through HostJob's helpers: Serve starts a test server, Boot starts the app (with
 * an optional text link), LogIn signs taro in, and Run sends text commands ("click", "show",
 * "wait") and returns the screen as text. Most tests sign in, post answers straight to the server
 * with the stored token, then reboot on a deep link to a term and assert on the printed screen, on
 * files under App, on PlayerPrefs and on the current scene. Answered has to come after LogIn, and
 * StopServer has to come after the reboot that needs the server.
 */
using System;
using System.IO;
using System.Threading;
using System.Net.Http;
using System.Text;
using Jaltalia;
using UnityEngine;
using Xunit;

// The home jobs J15–J24 of WelcomeScene on the host's path. All the server's licences are expired, so the bookshelf
// shows no workbook; the contents are reached behind it by the code's own deep link (a text link to a term).
public class HomeJobsTests : HostJob
{
    /// <summary>
    /// Workbook ids that go into both the deep links and the posted answers; the contents list
    /// opened from Drill shows "なんでもドリル 1", and English is 英語ワーク.
    /// </summary>
    const string Drill = "5d7e2a10-0001-4c8e-9a61-3f0b6c1d2e01";
    const string English = "5d7e2a10-0002-4c8e-9a61-3f0b6c1d2e02";
    const string Toc = "WorkbooksCanvas/WorkbookPanel(Clone)";
    const string Detail = "DetailCanvas/DetailBackgroundPanel";
    /// <summary>
    /// Header and Row are built on Detail and Toc, so renaming a panel in those two paths changes
    /// every click and show that uses them.
    /// </summary>
    const string Header = Detail + "/DetailPanel/DetailLayoutPanel/DetailHeader";
    const string Row = Toc + "/Scroll View/Viewport/Content/Block(Clone)/Chapter(Clone)/Section(Clone)/Terms/Term(Clone)";

    static string Link(string workbook, string chapter, string section, string term)
    {
        return "jaltalia://open?workbook_id=" + workbook + "&block_id=b1&chapter_id=" + chapter + "&section_id=" + section + "&term_id=" + term;
    }

    // taro signs in, then opens the app again from a text link to a term.
    string Open(string workbook, string chapter, string section, string term)
    {
        // Serve comes first because Boot and LogIn talk to the server.
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        return OpenAgain(workbook, chapter, section, term);
    }

    string OpenAgain(string workbook, string chapter, string section, string term)
    {
        // A new start of the app: the link is pending until Login takes it (statics live on between the tests' boots).
        Login.textLinkProcessCount = 0;
        Boot(Link(workbook, chapter, section, term));
        // The link always lands on WelcomeScene, and the returned screen is what the tests check
        // for the term's detail page.
        Assert.Equal("WelcomeScene", Scene());
        return Run("show");
    }

    // An answer sent earlier from another device: one answer field a question, right or wrong, flagged for review or not.
    void Answered(string workbook, string section, string term, string bundle, params (string id, bool ok, bool flag)[] qs)
    {
        // Builds the answer array by hand, putting a comma before every item after the first;
        // ("q-d1", true, false), ("q-e1", false, true) gives two objects, the second with
        // review_flag true, answer_result false and solved 0 out of quota 1.
        var data = new StringBuilder();
        foreach (var q in qs)
            data.Append(data.Length > 0 ? "," : "").Append("{\"question_id\":\"" + q.id + "\",\"question_version\":1,\"review_flag\":" + (q.flag ? "true" : "false") +
                ",\"user_answers\":[{\"answer_result\":" + (q.ok ? "true" : "false") + "}],\"evaluation_axes_points\":[{\"quota\":1,\"solved\":" + (q.ok ? 1 : 0) + "}]}");
        // Block and chapter are fixed to b1 and c1; file_name "20240501120000" is the value J20
        // later reads back as StudySceneData.file_name, and created_at is where the "2024" date in
        // J19's history row comes from.
        string body = "{\"workbook_id\":\"" + workbook + "\",\"block_id\":\"b1\",\"chapter_id\":\"c1\",\"section_id\":\"" + section + "\",\"term_id\":\"" + term +
            "\",\"question_bundle_id\":\"" + bundle + "\",\"file_name\":\"20240501120000\",\"created_at\":\"2024-05-01T12:00:00+09:00\",\"answer_time\":\"\",\"data\":[" + data + "]}";
        // Reads the token that signing in left in PlayerPrefs, so calling this before LogIn has no
        // token to send.
        var token = JsonUtility.FromJson<AccessToken>(PlayerPrefs.GetString("token"));
        using var http = new HttpClient();
        http.DefaultRequestHeaders.Add("Authorization", "Bearer " + token.access_token);
        // Blocks on .Result so that the answer is on the server before the next reboot reads it.
        var reply = http.PostAsync(server.Url + "answers", new StringContent(body, Encoding.UTF8, "application/json")).Result;
        // Spaces are removed so the check does not depend on how the server spaces its JSON.
        Assert.Contains("\"code\":1", reply.Content.ReadAsStringAsync().Result.Replace(" ", ""));
    }

    // Frames until the app has done something that runs off the frame loop (the image downloads' HttpClient tasks).
    static void Until(Func<bool> done)
    {
        // Up to 100 rounds, each running 0.1 s of app time and sleeping 50 ms of real time so
        // background tasks can finish; done is checked once more so a timeout fails the test.
        for (int i = 0; i < 100 && !done(); i++) { Run("wait 0.1"); Thread.Sleep(50); }
        Assert.True(done());
    }

    // The server goes away (HostJob.Dispose then has nothing to stop).
    void StopServer()
    {
        server.Dispose();
        // With server null, later requests from the app fail, which J22 and J15 use to reach the
        // download error dialog.
        server = null;
    }

    // t2 of なんでもドリル 1 (qb-0002: three questions of one answer field).
    void AnsweredT2(bool flag = false)
    {
        // Without a flag all three questions are right (J18's gold medal and 100%); with a flag
        // q-e1 is sent wrong and flagged for review, which J23 uses.
        Answered(Drill, "s2", "t2", "qb-0002", ("q-d1", true, false), ("q-e1", !flag, flag), ("q-f1", true, false));
    }

    [Fact]
    public void J16_ConsentPopupClosesOnlyWithItsToggleOn()
    {
        Serve();
        Boot();
        string screen = LogIn("taro@example.com", "taro-pass1");
        // On a first sign-in the consent popup shows with its toggle off and its button marked
        // off.
        Assert.Contains("Toggle: [ ]", screen);
        Assert.Contains("Button: button (off)", screen);
        // Clicking the button while the toggle is off leaves the popup open and the button still
        // off.
        Assert.Contains("Button: button (off)", Run("click CanvasLearningHistoryPopup/Panel/Button", "show CanvasLearningHistoryPopup"));
        string on = Run("click CanvasLearningHistoryPopup/Panel/Toggle", "show CanvasLearningHistoryPopup");
        Assert.Contains("Toggle: [x]", on);
        // "\r" is removed so the match works on either line ending; the newline right after
        // "button" means "(off)" is gone.
        Assert.Contains("Button: button\n", on.Replace("\r", ""));
        Assert.DoesNotContain("CanvasLearningHistoryPopup", Run("click CanvasLearningHistoryPopup/Panel/Button", "show"));
        Assert.Equal(1, PlayerPrefs.GetInt("IsPermitedLearningHistoryHandling"));
        // A new boot after consent goes straight to WelcomeScene with no popup.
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
        // Checks the precondition the other tests rely on: every licence file's expired_at is
        // earlier than now.
        var licences = Directory.GetFiles(Path.Combine(App, "Licenses"), "*.json");
        Assert.NotEmpty(licences);
        foreach (var f in licences)
            Assert.True(DateTime.Parse(JsonUtility.FromJson<LicenseListData>(File.ReadAllText(f)).expired_at) < DateTime.Now, f);
        Assert.Contains("UnavailableText: \"現在、利用できる教材はありません。\"", screen);
        Assert.DoesNotContain("TeachingMaterialRegionPanelPrefab", screen);
        // The shelf's rows would go under its content object, which GenerateBookShelf finds by GameObject.Find.
        Assert.DoesNotContain("no active object", Run("show \"BookShelfCanvas/TeachingMaterialScreenPanel/Scroll View/Viewport/Content\""));
    }

    [Fact]
    public void J18_TheContentsListBlocksChaptersSectionsTermsLocksAndMedals()
    {
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        // The answer is posted before the reboot so the contents list can show t2's medal and
        // rate.
        AnsweredT2();
        OpenAgain(Drill, "c1", "s1", "t1");
        // Tapping the header's name opens the contents list of the linked workbook.
        string toc = Run("click \"" + Toc + "/Header/Name\"", "show WorkbooksCanvas");
        foreach (var text in new[] { "Name: \"なんでもドリル 1\"", "Name: \"第1部 いろいろな答え方\"", "Name: \"第1章 ことばで答える\"",
            "Name: \"第2節 しるしをつける\"", "Name: \"ならべる・つなぐ\"", "Name: \"先生のオリジナル問題\"" })
            Assert.Contains(text, toc);
        // qb-0004 is unpublished in the publish settings: its row is locked and offers no download.
        Assert.Contains("Term(Clone): button (off)\n                    Name: \"まとめ（未公開）\"\n                    AnsweredResultText", toc.Replace("\r", ""));
        // t2 answered all right: a gold medal and 100%.
        Assert.Contains("Name: \"しるし・タップ・線\"\n                    Medal: image gold\n                    CorrectText: \"正解率  \"\n                    CorrectResultText: \"100%\"", toc.Replace("\r", ""));
    }

    [Fact]
    public void J18_ABundlePublishedAsAJsonBooleanIsOpen()
    {
        // Rewrites publish_settings.json so "published" is a JSON boolean and not a string, then
        // checks that such a bundle still opens.
        ServeEdited("publish_settings.json", s => s.Replace("\"published\": \"true\"", "\"published\": true"));
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        OpenAgain(Drill, "c1", "s1", "t1");
        string toc = Run("click \"" + Toc + "/Header/Name\"", "show WorkbooksCanvas").Replace("\r", "");
        // An open row prints as "button" with no "(off)", while the unpublished まとめ stays off.
        Assert.Contains("Term(Clone): button\n                    Name: \"書く・選ぶ・述べる\"", toc);
        Assert.Contains("Term(Clone): button (off)\n                    Name: \"まとめ（未公開）\"", toc);
    }

    [Fact]
    public void J19_TheDetailPageMovesClosesAndShowsTheResultHistory()
    {
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        AnsweredT2();
        string page = OpenAgain(Drill, "c1", "s2", "t2");
        Assert.Contains("第2節 しるしをつける　しるし・タップ・線", page);
        // qb-0002 has three questions, hence 全 3 問.
        Assert.Contains("Text: \"全 3 問\"", page);
        // The history row of the answer: its date, rate and medal, and the button that opens it again.
        Assert.Contains("Text: \"2024", page);
        Assert.Contains("CorrectAnswerText: \"正解率  100%\"", page);
        Assert.Contains("ResultButton: button", page);
        // Next moves from t2 to the following term, ならべる・つなぐ.
        Assert.Contains("ならべる・つなぐ　", Run("click " + Detail + "/ButtonControlePanel/NextQuestionButton", "show DetailCanvas"));
        // Two Back clicks go t3 → t2 → t1.
        Run("click " + Detail + "/ButtonControlePanel/BackQuestionButton", "click " + Detail + "/ButtonControlePanel/BackQuestionButton");
        string first = Run("show DetailCanvas");
        Assert.Contains("第1節 書く・選ぶ　書く・選ぶ・述べる", first);
        Assert.Contains("解答結果はありません。", first);
        // The bare name followed by a newline means the object is listed with no button on it.
        Assert.Contains("BackQuestionButton\n", first.Replace("\r", ""));   // no button: t1 is the first term
        string list = Run("click " + Detail + "/ButtonControlePanel/DetailCloseButton", "show");
        Assert.DoesNotContain("DetailCanvas", list);
        Assert.Contains("Name: \"書く・選ぶ・述べる\"", list);
    }

    [Fact]
    public void J20_StartAndAHistoryRowFillStudySceneDataAndOpenStudyScene()
    {
        // 英語ワーク's Words has no images, so its start goes straight to StudyScene.
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        // English's section id is "0"; q-w2 is sent wrong and flagged.
        Answered(English, "0", "t1", "qb-0101", ("q-w1", true, false), ("q-w2", false, true));
        OpenAgain(English, "c1", "0", "t1");
        Run("click " + Header + "/StartButton", "wait 1");
        Assert.Equal("StudyScene", Scene());
        var data = StudySceneData.Instance.GetComponent<StudySceneData>();
        // Tuples compare the four values in one assertion.
        Assert.Equal(("t1", "qb-0101", "英語ワーク", "Words"), (data.term_id, data.question_bundle_id, data.workbook_name, data.term_name));
        Assert.Equal(2, data.questions.Count);
        // A plain start carries no saved answer.
        Assert.True(string.IsNullOrEmpty(data.save_data));

        OpenAgain(English, "c1", "0", "t1");
        // The history row's button path is derived from Header by swapping DetailHeader for the
        // result list's path.
        Run("click \"" + Header.Replace("DetailHeader", "ResultPanel/ResultScrollView/Viewport/Content/ResultPanel(Clone)/ResultHeader/ResultButton") + "\"", "wait 1");
        Assert.Equal("StudyScene", Scene());
        data = StudySceneData.Instance.GetComponent<StudySceneData>();
        Assert.Equal(("t1", "20240501120000"), (data.term_id, data.file_name));
        // Opening from the history row loads that answer, whose data names q-w2.
        Assert.Contains("q-w2", data.save_data);
    }

    [Fact]
    public void J24_ABookmarkIsSentSavedAndShownThenRemoved()
    {
        Open(Drill, "c1", "s2", "t2");
        string page = Run("click " + Header + "/ButtonBookMark", "show DetailCanvas");
        Assert.Contains("ButtonBookMark: button\n            Image: image icon_bookmark", page.Replace("\r", ""));
        // The bookmark is written locally under App/Bookmark and also appears in state.json under
        // dir.
        Assert.Contains("\"term_id\":\"t2\"", File.ReadAllText(Path.Combine(App, "Bookmark", "bookmarks.json")));
        Assert.Contains("\"term_id\":\"t2\"", File.ReadAllText(Path.Combine(dir, "state", "state.json")));
        Assert.Contains("BookmarkIcon: image icon_bookmark", Run("click \"" + Toc + "/Header/Name\"", "show WorkbooksCanvas"));

        // A second tap removes it again, from both files and from the page.
        page = Run("click " + Header + "/ButtonBookMark", "show DetailCanvas");
        Assert.DoesNotContain("icon_bookmark", page);
        Assert.DoesNotContain("t2", File.ReadAllText(Path.Combine(App, "Bookmark", "bookmarks.json")));
        Assert.DoesNotContain("\"term_id\":\"t2\"", File.ReadAllText(Path.Combine(dir, "state", "state.json")));
    }

    [Fact]
    public void J21_ARowWithoutItsImagesDownloadsThemThenOpensTheDetail()
    {
        Open(Drill, "c1", "s2", "t2");
        Run("click \"" + Toc + "/Header/Name\"");
        // Before download the row shows 0% and the image_download icon.
        Assert.Contains("Name: \"書く・選ぶ・述べる\"\n                    AnsweredResultText: \"0%\"\n                    imageDownloadButton: button, image image_download",
            Run("show WorkbooksCanvas").Replace("\r", ""));
        // The tap starts the download instead of opening a row whose images are missing.
        Assert.DoesNotContain("書く・選ぶ・述べる", Run("click \"" + Row + "\"", "show DetailCanvas"));
        // The icon turns to image_update once the images are on disk.
        const string done = "Name: \"書く・選ぶ・述べる\"\n                    AnsweredResultText: \"0%\"\n                    imageDownloadButton: button, image image_update";
        Until(() => Run("show WorkbooksCanvas").Replace("\r", "").Contains(done));
        // Each of the three images gets both a png and an info json.
        foreach (var id in new[] { "m-q1", "m-footer1", "m-expl1" })
        {
            Assert.True(File.Exists(Path.Combine(App, "Image", id + ".png")), id);
            Assert.True(File.Exists(Path.Combine(App, "ImageInfo", id + ".json")), id);
        }
        Assert.Contains("第1節 書く・選ぶ　書く・選ぶ・述べる", Run("click \"" + Row + "\"", "show DetailCanvas"));
    }

    [Fact]
    public void J22_LoadingSceneDownloadsTheImagesThenStudiesAndShowsTheDialogOnAServerError()
    {
        Open(Drill, "c1", "s1", "t1");
        Run("click " + Header + "/StartButton");
        // The download may finish within the click, so either scene is accepted.
        Assert.Contains(Scene(), new[] { "LoadingScene", "StudyScene" });
        Until(() => Scene() == "StudyScene");
        foreach (var id in new[] { "m-q1", "m-footer1", "m-expl1" })
            Assert.True(File.Exists(Path.Combine(App, "Image", id + ".png")), id);
        Assert.Equal("t1", StudySceneData.Instance.GetComponent<StudySceneData>().term_id);

        // Deleting the images makes the next start download again, and stopping the server makes
        // that download fail.
        Directory.Delete(Path.Combine(App, "Image"), true);
        OpenAgain(Drill, "c1", "s1", "t1");
        StopServer();
        Run("click " + Header + "/StartButton");
        Assert.Equal("LoadingScene", Scene());
        Assert.Contains("textMessage: \"画像データの読み込みに失敗しました。", Run("show"));
        // Closing the error dialog returns to WelcomeScene.
        Run("click Canvas_CommonDialog/Panel_Common/button0", "wait 1");
        Assert.Equal("WelcomeScene", Scene());
    }

    [Fact]
    public void J23_FlaggedQuestionsAreReviewedFromATermOrRefusedFromAChapterWithoutImages()
    {
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        // Drill's t2 gets a flagged q-e1, and English's t1 a flagged q-w2.
        AnsweredT2(flag: true);
        Answered(English, "0", "t1", "qb-0101", ("q-w1", true, false), ("q-w2", false, true));
        OpenAgain(Drill, "c1", "s2", "t2");
        string chapter = Toc + "/Scroll View/Viewport/Content/Block(Clone)/Chapter(Clone)/Header/ReviewButton";
        Assert.Contains("ReviewButton: button\n", Run("show \"" + chapter + "\"").Replace("\r", ""));
        Run("click \"" + chapter + "\"");
        // Reviewing the chapter is refused with a dialog because Drill's images were never
        // downloaded here, and the scene stays.
        Assert.Contains("textMessage: \"復習問題の中に画像がダウンロードされていないものがあります。", Run("show Canvas_CommonDialog"));
        Assert.Equal("WelcomeScene", Scene());

        string page = OpenAgain(English, "c1", "0", "t1");
        // English has no images, so its term review opens StudyScene directly.
        Assert.Contains("TermReviewButton: button\n", page.Replace("\r", ""));
        Run("click " + Header + "/TermReviewButton", "wait 1");
        Assert.Equal("StudyScene", Scene());
        Assert.True(GameObject.Find("isReviewButton").GetComponent<ReviewButtonData>().is_review_button);
        var review = GameObject.Find("ReviewStudyDataObject0").GetComponent<StudySceneReviewData>();
        Assert.Equal(("t1", "qb-0101"), (review.term_id, review.question_bundle_id));
        // Only the flagged question is reviewed; q-w1 was right and unflagged.
        Assert.Equal(new[] { "q-w2" }, review.questions.ConvertAll(q => q.id).ToArray());
        // One term under review gives one review data object.
        Assert.Null(GameObject.Find("ReviewStudyDataObject1"));
    }

    [Fact]
    public void J15_HomeStartsOnTheDashboardAndAReturnToWelcomeReopensTheList()
    {
        Serve();
        Boot();
        string home = LogIn("taro@example.com", "taro-pass1");
        // Home opens on the dashboard tab, with the no-workbook text from the expired licences.
        Assert.Contains("TextCanvasTitle: \"ダッシュボード\"", home);
        Assert.Contains("UnavailableText", home);
        // English's Words is answered last, so it becomes the last learned term.
        Answered(English, "0", "t1", "qb-0101", ("q-w1", true, false), ("q-w2", true, false));

        // Back from LoadingScene (its download fails with the server away): the list tab and the list of the last
        // learned term open again.
        OpenAgain(Drill, "c1", "s1", "t1");
        // Opening through the link sets the list display preference to "list".
        Assert.Equal("list", PlayerPrefs.GetString("PREV_LIST_DISPLAY"));
        StopServer();
        // With the server gone the start fails; button0 closes the dialog and goes back.
        Run("click " + Header + "/StartButton", "click Canvas_CommonDialog/Panel_Common/button0", "wait 1");
        Assert.Equal("WelcomeScene", Scene());
        string list = Run("show WorkbooksCanvas");
        // The list reopened is English's, the last learned term, not the Drill term the link
        // opened.
        Assert.Contains("Name: \"英語ワーク\"", list);
        Assert.Contains("Name: \"Words\"", list);
        Assert.DoesNotContain("なんでもドリル", list);
        Assert.Contains("BackBookShelf: button", Run("show \"Base Canvas\""));
        Assert.Equal("WelcomeScene", PlayerPrefs.GetString("PrevSceneName"));
    }
}
