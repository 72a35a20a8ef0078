/*
 * Points the app's Api at a local HttpListener, which binds a free loopback port and answers with
 * canned replies. The listener's loop runs on a background task and records every request in seen.
 * Each test starts calls through Jaltalia.Api, pumps EngineRuntime frames until a callback has
 * fired, and checks both the callback values and the recorded requests. Dispose closes the
 * listener and puts the saved base URL back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Jaltalia;
using UnityEngine;
using Xunit;

// Jaltalia.Api sends real requests to a loopback listener of the test; frames run on EngineRuntime.
public class ApiTests : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    /// <summary>
    /// Filled by Serve on a pool thread; the tests read it after Pump returns.
    /// </summary>
    readonly List<string> seen = new List<string>(); // "METHOD url | Authorization | body"
    readonly string baseUrl;
    /// <summary>
    /// Captured before the constructor overwrites it, so that Dispose can restore the base URL for
    /// whatever runs next.
    /// </summary>
    readonly string savedBase = Setting.API_URL_BASE;

    public ApiTests()
    {
        baseUrl = "http://127.0.0.1:" + FreePort() + "/";
        listener.Prefixes.Add(baseUrl);
        listener.Start();
        // Not awaited. The loop runs until the listener stops listening.
        Task.Run(Serve);
        EngineRuntime.Reset();
        Setting.API_URL_BASE = baseUrl;
        Api.SwitchToApiServer();
    }

    public void Dispose()
    {
        listener.Close();
        Setting.API_URL_BASE = savedBase;
        Api.SwitchToApiServer();
    }

    /// <summary>
    /// Binding port 0 lets the OS choose a free loopback port. The port is read and then released
    /// so that HttpListener can bind it.
    /// </summary>
    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            // Closing the listener, in Dispose or in the refused test, makes GetContextAsync
            // throw, and that ends the loop.
            try { ctx = await listener.GetContextAsync(); } catch (Exception) { return; }
            string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
            lock (seen) seen.Add(ctx.Request.HttpMethod + " " + ctx.Request.RawUrl + " | " + ctx.Request.Headers["Authorization"] + " | " + body);
            // /messages refuses as the server does for a missing group; everything else answers in the envelope.
            bool refuse = ctx.Request.RawUrl.StartsWith("/messages");
            // Only the exact path "/user" gets code 104001. "/user/login" still gets 1, so one
            // test can check both codes.
            string reply = refuse ? "error: group not exists" : "{\"code\":" + (ctx.Request.RawUrl == "/user" ? 104001 : 1) + ",\"data\":{\"name\":\"Taro\"}}";
            ctx.Response.StatusCode = refuse ? 500 : 200;
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }

    static void Pump(Func<bool> done)
    {
        // Runs at most 100 frames of 0.1 s each, which is 10 simulated seconds, and stops as soon
        // as done() is true. A timeout throws nothing, so the assertions that follow are what
        // catch a callback that never fired.
        for (int i = 0; i < 100 && !done(); i++) EngineRuntime.RunFor(0.1f);
    }

    [Fact]
    public void Success_GetsNodeAndExtra_WithBearer()
    {
        var token = new AccessToken { access_token = "tok123", uuid = "u1" };
        JsonNode got = null; string gotText = null, failed = "none";
        // The path parts "wb1" and "?x=1" are expected to be joined as /workbooks/wb1?x=1. The
        // final "wb1" is expected back as the text argument of the success callback.
        new Api(false).CallGet(ApiCode.WORKBOOKS, "GET", new[] { "wb1", "?x=1" },
            (node, text) => { got = node; gotText = text; }, text => failed = text, token, "wb1");
        Pump(() => got != null || failed != "none");

        Assert.Equal("none", failed);
        Assert.Equal(1, got["code"].GetInt());
        Assert.Equal("Taro", got["data"]["name"].GetString());
        Assert.Equal("wb1", gotText);
        // The recorded entry ends in "| " because a GET carries an empty body.
        Assert.Contains("GET /workbooks/wb1?x=1 | Bearer tok123 | ", seen);

        // An application error (another code in a 200 reply) reaches OnSuccess with the body.
        JsonNode login = null, user = null; string userText = null;
        new Api().Call(ApiCode.USER_LOGIN, "POST", "{\"login_id\":\"a\"}", (node, text) => login = node, null);
        new Api().CallGet(ApiCode.USER, "GET", new string[] { }, (node, text) => { user = node; userText = text; }, null);
        Pump(() => login != null && user != null);
        Assert.Equal(1, login["code"].GetInt());
        Assert.Equal(104001, user["code"].GetInt());
        Assert.StartsWith("{\"code\":104001", userText);
        // No token is passed, so the Authorization field is empty and leaves two spaces between
        // the bars.
        Assert.Contains("POST /user/login |  | {\"login_id\":\"a\"}", seen);
    }

    [Fact]
    public void Refused_GoesToOnFailure_WithBodyOrNull()
    {
        string failed = "none"; bool succeeded = false;
        new Api().Call(ApiCode.MESSAGE_SEND, "POST", "{}", (n, t) => succeeded = true, text => failed = text, new AccessToken { access_token = "t" });
        Pump(() => failed != "none");
        Assert.False(succeeded);
        Assert.Equal("error: group not exists", failed);

        // Nothing listening: no reply came, so OnFailure gets null.
        listener.Close();
        failed = "none";
        // CallWapi takes a full URL. The listener is already closed, so no reply arrives.
        new Api().CallWapi(baseUrl + "__config/cf.json", (n, t) => succeeded = true, text => failed = text);
        Pump(() => failed != "none");
        Assert.False(succeeded);
        Assert.Null(failed);
    }

    [Fact]
    public void InitConfig_And_VersionCompare()
    {
        // The results these asserts expect: 1 for an empty config, 0 for a normal config (which
        // also sets latestVersion), and 2 when force_update is true.
        Assert.Equal(1, Setting.InitConfig(JsonNode.Parse("{}")));
        Assert.Equal(0, Setting.InitConfig(JsonNode.Parse("{\"version\":\"4.0.10\",\"maintenance\":false,\"force_update\":false}")));
        Assert.Equal("4.0.10", Api.latestVersion);
        Assert.Equal(2, Setting.InitConfig(JsonNode.Parse("{\"maintenance\":false,\"force_update\":true}")));
        // Shows that versions compare part by part as numbers. 9 < 10 gives true, even though the
        // string "4.0.9" sorts after "4.0.10". Equal versions give false.
        Assert.True(Api.versionCompare("4.0.9", "4.0.10"));
        Assert.False(Api.versionCompare("4.0.1", "4.0.1"));
    }
}
