using System;
using System.IO;
using System.Threading;
using Jaltalia;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The start-up jobs on the host's path: the host's scenes and commands, the engine stand-in, the real Login,
// the server replacement in-process.
public class HostTests : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), "host-tests-" + Guid.NewGuid().ToString("N"));
    Server.App server;

    // The server on a free port; config replaces its cf.json.
    void Serve(string config = null)
    {
        string data = Server.App.DefaultDataDir;
        if (config != null)
        {
            string copy = Path.Combine(dir, "data");
            foreach (var f in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(copy, Path.GetRelativePath(data, f));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to, true);
            }
            File.WriteAllText(Path.Combine(copy, "config.json"), config);
            data = copy;
        }
        server = Server.App.Start(0, data, Path.Combine(dir, "state"));
    }

    void Boot() { Host.Program.Boot(server.Url, Path.Combine(dir, "app")); }

    static string Run(params string[] lines)
    {
        var output = new StringWriter();
        foreach (var line in lines) Host.Commands.Run(line, output);
        return output.ToString();
    }

    static string LogIn(string id, string password)
    {
        return Run("type canvasLogin/inputFieldId " + id, "type canvasLogin/inputFieldPassword " + password,
            "click canvasLogin/buttonLogin", "show");
    }

    static string Scene() { return SceneManager.GetActiveScene().name; }

    // Off the frame loop's synchronization context, which only the frames pump.
    void Stop()
    {
        SynchronizationContext.SetSynchronizationContext(null);
        server?.Dispose();
    }

    public void Dispose()
    {
        Stop();
        try { Directory.Delete(dir, true); } catch (IOException) { }
    }

    [Fact]
    public void J01_SavedTokenLogsInAtStartAndExpiredOneShowsTheLoginForm()
    {
        Serve();
        Boot();
        Assert.Contains("inputFieldId: input \"\"", Run("show"));
        LogIn("taro@example.com", "taro-pass1");

        Boot();
        Assert.Equal("WelcomeScene", Scene());
        Assert.Contains("UserName: \"山田 太郎\"", Run("show"));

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
        Run("click Canvas_CommonDialog/panel/button0");
        Assert.Contains("textMessage: \"ログインに失敗しました\"", LogIn("taro@example.com", ""));
        Assert.False(PlayerPrefs.HasKey("token"));
        Run("click Canvas_CommonDialog/panel/button0");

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
        Assert.Equal("WelcomeScene", Scene());
        string app = Path.Combine(dir, "app");
        foreach (var wb in new[] { "5d7e2a10-0001-4c8e-9a61-3f0b6c1d2e01", "5d7e2a10-0002-4c8e-9a61-3f0b6c1d2e02", "f4d7bd3c-6826-4872-8393-8fc41b85f855" })
        {
            Assert.True(File.Exists(Path.Combine(app, "List", wb + ".json")), wb);
            Assert.True(File.Exists(Path.Combine(app, "ListPublish", wb + ".json")), wb);
            Assert.True(File.Exists(Path.Combine(app, "EvaluationAxes", wb + ".json")), wb);
            Assert.True(File.Exists(Path.Combine(app, "WorkbookImage", wb)), wb);
        }
        foreach (var folder in new[] { "Sheets", "Message", "Announce", "Homeworks", "Groups", "Licenses" })
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(app, folder)));
        Assert.Equal(1, PlayerPrefs.GetInt("IsBelongingToGroup"));
        Assert.Equal("dashboard", PlayerPrefs.GetString("PREV_LIST_DISPLAY"));
    }

    [Fact]
    public void J14_MaintenanceAndForcedUpdateStopTheStartANewerVersionIsOffered()
    {
        Serve("{\"version\":\"4.0.1\",\"maintenance\":true,\"maintenance_message\":\"工事中です\",\"force_update\":false}");
        Boot();
        Assert.Contains("textMessage: \"工事中です\"", Run("show"));
        string again = Run("click Canvas_CommonDialog/panel/button0", "show");
        Assert.Contains("textMessage: \"工事中です\"", again);
        Assert.DoesNotContain("inputFieldId", again);
        Stop();

        Serve("{\"version\":\"4.0.1\",\"maintenance\":false,\"force_update\":true}");
        Boot();
        Run("click Canvas_CommonDialog/panel/button0");
        Assert.Contains(Setting.VERSION_UP_URL, Application.OpenedUrls);
        Assert.Equal("LoginScene2", Scene());
        Stop();

        Serve("{\"version\":\"4.0.2\",\"maintenance\":false,\"force_update\":false}");
        Boot();
        Assert.Contains("アプリの新しいバージョンがあります", LogIn("taro@example.com", "taro-pass1"));
        Run("click Canvas_CommonDialog/panel/button2");
        Assert.Equal("WelcomeScene", Scene());
        Assert.Equal("4.0.2", PlayerPrefs.GetString("last_check_latest_version"));
    }
}
