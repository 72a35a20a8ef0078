/*
 * Runs the app's start-up scenarios. Each test starts the in-process server with Serve or
 * ServeEdited, then calls Boot, which needs server.Url, so Serve must come first. It then drives
 * the login form through Run and LogIn and checks the active scene, the screen text, PlayerPrefs
 * and files under App. PlayerPrefs persists across Boot calls within one test, so a token saved by
 * one login decides what the next Boot shows.
 */
using System.IO;
using Jaltalia;
using UnityEngine;
using Xunit;

// The start-up jobs on the host's path: the host's scenes and commands, the engine stand-in, the real Login,
// the server replacement in-process.
public class HostTests : HostJob
{
    [Fact]
    public void J01_SavedTokenLogsInAtStartAndExpiredOneShowsTheLoginForm()
    {
        Serve();
        Boot();
        Assert.Contains("inputFieldId: input \"\"", Run("show"));
        LogIn("taro@example.com", "taro-pass1");

        // Booting again after a successful login starts from the saved token, so WelcomeScene is
        // reached without the form.
        Boot();
        Assert.Equal("WelcomeScene", Scene());
        Assert.Contains("UserName: \"山田 太郎\"", Run("show"));

        // The token's expiry is moved into the past and saved back, so the next Boot has to reject
        // it and fall back to the form.
        var token = JsonUtility.FromJson<AccessToken>(PlayerPrefs.GetString("token"));
        token.expired_at = "2020-01-01T00:00:00+09:00";
        token.save();
        Boot();
        Assert.Equal("LoginScene2", Scene());
        Assert.Contains("inputFieldId: input \"\"", Run("show"));
    }

    [Fact]
    public void J02_WrongOrEmptyPasswordShowsTheErrorDialogRightOneLandsOnWelcome()
    {
        Serve();
        Boot();
        Assert.Contains("textMessage: \"ログインに失敗しました\"", LogIn("taro@example.com", "wrong-pass"));
        // Dismisses the error dialog so the form takes the next attempt.
        Run("click Canvas_CommonDialog/Panel_Common/button0");
        Assert.Contains("textMessage: \"ログインに失敗しました\"", LogIn("taro@example.com", ""));
        // Neither failed attempt may leave a token behind.
        Assert.False(PlayerPrefs.HasKey("token"));
        Run("click Canvas_CommonDialog/Panel_Common/button0");

        string screen = LogIn("taro@example.com", "taro-pass1");
        Assert.Equal("WelcomeScene", Scene());
        Assert.Contains("UserName: \"山田 太郎\"", screen);
        Assert.Equal("2f6c9b1e-7a3d-4e52-8c10-aa0000000001", PlayerPrefs.GetString("uuid"));
    }

    [Fact]
    public void J12_TheLoadingStagesStoreTheUsersDataBeforeWelcome()
    {
        Serve();
        Boot();
        LogIn("taro@example.com", "taro-pass1");
        Assert.Equal("WelcomeScene", Scene());     // reached only when all 17 stages have succeeded
        // Each of the user's three workbooks must have its list, publish list, evaluation axes and
        // image stored in the app folder.
        foreach (var wb in new[] { "5d7e2a10-0001-4c8e-9a61-3f0b6c1d2e01", "5d7e2a10-0002-4c8e-9a61-3f0b6c1d2e02", "f4d7bd3c-6826-4872-8393-8fc41b85f855" })
        {
            Assert.True(File.Exists(Path.Combine(App, "List", wb + ".json")), wb);
            Assert.True(File.Exists(Path.Combine(App, "ListPublish", wb + ".json")), wb);
            Assert.True(File.Exists(Path.Combine(App, "EvaluationAxes", wb + ".json")), wb);
            Assert.True(File.Exists(Path.Combine(App, "WorkbookImage", wb)), wb);
        }
        // Each per-user folder must hold at least one file.
        foreach (var folder in new[] { "Sheets", "Message", "Announce", "Homeworks", "Groups", "Licenses" })
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(App, folder)));
        Assert.Equal(1, PlayerPrefs.GetInt("IsBelongingToGroup"));
        Assert.Equal("dashboard", PlayerPrefs.GetString("PREV_LIST_DISPLAY"));
    }

    // A stage that failed sends the user back to the login form, and logging in there again loads every stage once more.
    [Fact]
    public void J12_AfterAFailedLoadTheLoginFormLoadsAgain()
    {
        string good = null;
        // The edit keeps the real file in good and serves "{", which is not valid JSON, so one
        // loading stage fails.
        ServeEdited("publish_settings.json", s => { good = s; return "{"; });
        Boot();
        Assert.Contains("教材読み込み中にエラーが発生しました", LogIn("taro@example.com", "taro-pass1"));
        // The server reads the copy under dir/data, so writing the original back repairs it
        // without a restart.
        File.WriteAllText(Path.Combine(dir, "data", "publish_settings.json"), good);
        Run("click Canvas_CommonDialog/Panel_Common/button0");
        LogIn("taro@example.com", "taro-pass1");
        Assert.Equal("WelcomeScene", Scene());
    }

    [Fact]
    public void J14_MaintenanceAndForcedUpdateStopTheStartANewerVersionIsOffered()
    {
        Serve("{\"version\":\"4.0.1\",\"maintenance\":true,\"maintenance_message\":\"工事中です\",\"force_update\":false}");
        Boot();
        Assert.Contains("textMessage: \"工事中です\"", Run("show"));
        string again = Run("click Canvas_CommonDialog/Panel_Common/button0", "show");
        Assert.Contains("textMessage: \"工事中です\"", again);
        Assert.DoesNotContain("inputFieldId", again);
        // Serve replaces the server field, so each configuration needs the previous server
        // disposed first.
        server.Dispose();

        Serve("{\"version\":\"4.0.1\",\"maintenance\":false,\"force_update\":true}");
        Boot();
        Run("click Canvas_CommonDialog/Panel_Common/button0");
        // The forced-update dialog's button opens the version-up URL, and the start stays on the
        // login scene.
        Assert.Contains(Setting.VERSION_UP_URL, Application.OpenedUrls);
        Assert.Equal("LoginScene2", Scene());
        server.Dispose();

        Serve("{\"version\":\"4.0.2\",\"maintenance\":false,\"force_update\":false}");
        Boot();
        // The newer version is only offered: button2 dismisses the notice, the start continues to
        // Welcome and the version seen is remembered.
        Assert.Contains("アプリの新しいバージョンがあります", LogIn("taro@example.com", "taro-pass1"));
        Run("click Canvas_CommonDialog/Panel_Common/button2");
        Assert.Equal("WelcomeScene", Scene());
        Assert.Equal("4.0.2", PlayerPrefs.GetString("last_check_latest_version"));
    }
}
