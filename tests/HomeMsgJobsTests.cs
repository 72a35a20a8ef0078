using System.IO;
using System.Net.Http;
using System.Text;
using Jaltalia;
using UnityEngine;
using Xunit;

// The home screen's jobs J25–J28 of WelcomeScene on the host's path: announcements, the message inbox, the dashboard
// with homework and the reload button, the outlook/reflection sheet.
public class HomeMsgJobsTests : HostJob
{
    const string Tabs = "\"Base Canvas/Tab Labels/";
    const string Sheet = "SheetCanvas/SheetBackgroundPanel/SheetPanel/SheetLayoutPanel/SheetContent/Scroll View/Viewport/Content/";

    // A request of taro's to the server, as another device of his would make it.
    string Ask(HttpMethod method, string path, string body = null)
    {
        var token = JsonUtility.FromJson<AccessToken>(PlayerPrefs.GetString("token"));
        using var http = new HttpClient();
        var request = new HttpRequestMessage(method, server.Url + path);
        request.Headers.Add("Authorization", "Bearer " + token.access_token);
        if (body != null) request.Content = new StringContent(body, Encoding.UTF8, "application/json");
        return http.Send(request).Content.ReadAsStringAsync().Result;
    }

    [Fact]
    public void J25_AnnouncementsOpenedAreMarkedReadAndTheBadgeCountsTheRest()
    {
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        Assert.Contains("Num: \"2\"", Run("show " + Tabs + "Notifications Tab\""));
        // The tab opens the oldest unread one.
        string screen = Run("click " + Tabs + "Notifications Tab\"", "show CanvasAnnounce");
        Assert.Contains("Message: \"新しい教材が使えるようになりました。\"", screen);
        Assert.Contains("Num: \"1\"", Run("show " + Tabs + "Notifications Tab\""));
        screen = Run("click \"CanvasAnnounce/AnnouncePanel/Scroll View/Viewport/Content/AnnounceTitle(Clone)\"", "show CanvasAnnounce");
        Assert.Contains("Message: \"5月1日 2時から4時まで メンテナンスを行います。\"", screen);
        Assert.DoesNotContain("Budge", Run("show " + Tabs + "Notifications Tab\""));
        Assert.Contains("\"check\":true", File.ReadAllText(Path.Combine(App, "Announce", "an-0002.json")));
        Boot();
        Assert.DoesNotContain("Budge", Run("show " + Tabs + "Notifications Tab\""));
    }

    [Fact]
    public void J26_TheInboxShowsTheThreadOfATopicAndMarksItRead()
    {
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        Assert.Contains("UnreadCircle", Run("show " + Tabs + "Messages Tab\""));
        string screen = Run("click " + Tabs + "Messages Tab\"", "show MessageCanvas");
        Assert.Contains("書く・選ぶ・述べる\\nよく書けています。", screen);
        Assert.Contains("ThreadQuestion: \"好きな季節と その理由を 書きましょう。\"", screen);
        Assert.Contains("Date: \"鈴木先生　　2024/04/10", screen);
        Assert.DoesNotContain("UnreadCircle", Run("show " + Tabs + "Messages Tab\""));
        Assert.Contains("\"opened\":true", File.ReadAllText(Path.Combine(App, "Message", "msg-0001.json")));

        // taro answers from another device, with the model answer and his own as the app's first message sends them (in one
        // second); pressing the tab again fetches them into the same thread at once, his text the topic's preview.
        string M(int type, string body) => "{\"question_id\":\"q-c1\",\"is_original_question\":false,\"message_type\":" + type + ",\"body\":\"" + body + "\"}";
        Assert.Contains("\"code\":1", Ask(HttpMethod.Post, "messages",
            "{\"messages\":[" + M(0, "夏が好きです。") + "," + M(1, "正解: 春。") + "," + M(2, "解答: 夏。") + "]}").Replace(" ", ""));
        screen = Run("click " + Tabs + "Top Tab\"", "click " + Tabs + "Messages Tab\"", "show MessageCanvas");
        Assert.Contains("書く・選ぶ・述べる\\n夏が好きです。", screen);
        Assert.Contains("TeacherMessage(Clone)", screen);
        Assert.Contains("UserMessage(Clone)", screen);
        Assert.Contains("Message: \"夏が好きです。\"", screen);
        Assert.Single(Directory.GetFiles(Path.Combine(App, "Message")), f => File.ReadAllText(f).Contains("夏が好きです。"));
    }

    [Fact]
    public void J27_TheDashboardListsHomeworkOpensNoExpiredWorkbookAndItsReloadSyncsAgain()
    {
        Serve();
        Boot();
        string screen = LogIn("taro@example.com", "taro-pass1").Replace("\r", "");
        Assert.Contains("hw-0002: button\n          Title: \"ならべる・つなぐ\"\n          Deadline: \"2099/07/31 23:59\"", screen);
        Assert.Contains("SubmittedAllNumber: \"0\"", screen);

        // The reload button goes through LoginScene2 again, which downloads what is new (here a message).
        Assert.Contains("\"code\":1", Ask(HttpMethod.Post, "messages",
            "{\"messages\":[{\"question_id\":\"q-c1\",\"is_original_question\":false,\"message_type\":0,\"body\":\"夏が好きです。\"}]}").Replace(" ", ""));
        Run("click TopCanvas/TopPanel/ReloadButton");
        Assert.Equal("WelcomeScene", Scene());
        Assert.False(Login.pressReloadButton);
        Assert.Contains("夏が好きです。", Run("click " + Tabs + "Messages Tab\"", "show MessageCanvas"));
        Run("click " + Tabs + "Top Tab\"");

        // A row of a workbook without an unexpired licence opens nothing, as the bookshelf shows nothing (J17).
        Assert.DoesNotContain("ならべる・つなぐ", Run("click TopCanvas/TopPanel/Homework/Content/hw-0002", "show DetailCanvas"));
        // Behind the check, as the row does it: prev_homework 1 and its term.
        PlayerPrefs.SetInt("prev_homework", 1);
        StartTerm("5d7e2a10-0001-4c8e-9a61-3f0b6c1d2e01", "b1", "c2", "0", "t3");
        Assert.Equal("StudyScene", Scene());
        var save = JsonUtility.FromJson<SaveData>(PlayerPrefs.GetString("AnswerSaveData"));
        Assert.Equal("qb-0003", save.question_bundle_id);
        Assert.True(save.is_homework);
    }

    [Fact]
    public void J28_TheSheetIsSentAndKeptUnsentWhenNoReplyComes()
    {
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        Login.textLinkProcessCount = 0;
        Boot("jaltalia://open?workbook_id=5d7e2a10-0001-4c8e-9a61-3f0b6c1d2e01&block_id=b1&chapter_id=c1&section_id=s1&term_id=t1");
        string screen = Run("click \"WorkbooksCanvas/WorkbookPanel(Clone)/Scroll View/Viewport/Content/Block(Clone)/Chapter(Clone)/Header/SheetButton\"",
            "wait 1", "show SheetCanvas");
        Assert.Contains("SheetSectionName: \"第1章 見通し振り返りシート\"", screen);
        Assert.Contains("Heading: \"できるようになりたいこと\"", screen);
        screen = Run("type \"" + Sheet + "OutlookParts/Panel/Panel2/FormPairPanel(Clone)/Input\" 漢字を書けるようになりたい",
            "click \"" + Sheet + "Panel/Button\"", "show Canvas_CommonDialog");
        Assert.Contains("データを送信しました。", screen);
        Assert.Contains("漢字を書けるようになりたい", Ask(HttpMethod.Get, "sheets"));
        Assert.Contains("漢字を書けるようになりたい", File.ReadAllText(Path.Combine(App, "Sheets", "sheets.json")));

        // No server: the sheet stays queued for the next start.
        Run("click Canvas_CommonDialog/Panel_Common/button0",
            "click \"WorkbooksCanvas/WorkbookPanel(Clone)/Scroll View/Viewport/Content/Block(Clone)/Chapter(Clone)/Header/SheetButton\"");
        Api.api_server = "http://127.0.0.1:9/";   // nothing listens there
        try
        {
            screen = Run("type \"" + Sheet + "ReviewParts/Panel/Panel2/FormPairPanel(Clone)/Input\" 書けるようになった",
                "click \"" + Sheet + "Panel/Button\"", "show Canvas_CommonDialog");
        }
        finally { Api.SwitchToApiServer(); }
        Assert.Contains("送信に失敗しました。インターネット接続を確認してください。", screen);
        Assert.Contains("書けるようになった", File.ReadAllText(Path.Combine(App, "Sheets", "unsendsheets.json")));
    }
    // A sheet whose send found no server is opened again and sent once the server answers.
    [Fact]
    public void J28_ASheetLeftUnsentIsSentAgain()
    {
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        Login.textLinkProcessCount = 0;
        Boot("jaltalia://open?workbook_id=5d7e2a10-0001-4c8e-9a61-3f0b6c1d2e01&block_id=b1&chapter_id=c1&section_id=s1&term_id=t1");
        const string open = "click \"WorkbooksCanvas/WorkbookPanel(Clone)/Scroll View/Viewport/Content/Block(Clone)/Chapter(Clone)/Header/SheetButton\"";
        Run(open, "wait 1", "type \"" + Sheet + "OutlookParts/Panel/Panel2/FormPairPanel(Clone)/Input\" 漢字を書けるようになりたい");
        Api.api_server = "http://127.0.0.1:9/";   // nothing listens there
        try { Run("click \"" + Sheet + "Panel/Button\""); }
        finally { Api.SwitchToApiServer(); }
        string screen = Run("click Canvas_CommonDialog/Panel_Common/button0", open, "wait 1", "click \"" + Sheet + "Panel/Button\"", "show Canvas_CommonDialog");
        Assert.Contains("データを送信しました。", screen);
        Assert.Contains("漢字を書けるようになりたい", Ask(HttpMethod.Get, "sheets"));
    }
}
