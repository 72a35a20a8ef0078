using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using ImaginationOverflow.UniversalDeepLinking;
using UnityEngine;
using Xunit;

public class PluginTests
{
    [Fact]
    public void MiniJsonGivesTheStandardShapes()
    {
        var d = (Dictionary<string, object>)MiniJSON.Json.Deserialize(
            "{ \"i\": 12, \"n\": -3, \"f\": 2.5, \"e\": 1e3, \"t\": true, \"no\": false, \"z\": null, \"a\": [1, \"x\", {\"k\": []}] }");
        Assert.IsType<long>(d["i"]);
        Assert.Equal(12L, d["i"]);
        Assert.Equal(-3L, d["n"]);
        Assert.Equal(2.5, d["f"]);
        Assert.Equal(1000.0, d["e"]);
        Assert.Equal(true, d["t"]);
        Assert.Equal(false, d["no"]);
        Assert.True(d.ContainsKey("z") && d["z"] == null);
        var a = (List<object>)d["a"];
        Assert.Equal(3, a.Count);
        Assert.Equal(1L, a[0]);
        Assert.Equal("x", a[1]);
        Assert.Empty((List<object>)((Dictionary<string, object>)a[2])["k"]);
        Assert.Null(MiniJSON.Json.Deserialize("{\"a\": "));
    }

    [Fact]
    public void MiniJsonEscapesAndRoundTrips()
    {
        var s = (string)MiniJSON.Json.Deserialize("\"q\\\"b\\\\s\\/n\\n\\u3042\"");
        Assert.Equal("q\"b\\s/n\nあ", s);
        var prev = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            string json = MiniJSON.Json.Serialize(new Dictionary<string, object>
            {
                { "s", "a\"b\\c\n\t\u0001" }, { "l", 5L }, { "d", 0.25 }, { "b", false }, { "z", null },
                { "list", new List<object> { 1, "two", new Dictionary<string, string> { { "k", "v" } } } }, { "o", new Uri("http://h/") },
            });
            Assert.Equal("{\"s\":\"a\\\"b\\\\c\\n\\t\\u0001\",\"l\":5,\"d\":0.25,\"b\":false,\"z\":null,\"list\":[1,\"two\",{\"k\":\"v\"}],\"o\":\"http://h/\"}", json);
            Assert.Equal(json, MiniJSON.Json.Serialize(MiniJSON.Json.Deserialize(json)));
        }
        finally { Thread.CurrentThread.CurrentCulture = prev; }
    }

    // 2x2 canvas, 4-colour table (red, green, blue, white). Frame 1 (100 ms, kept): red green / blue white.
    // Frame 2 (200 ms): a 1x1 red patch at (1,1), the rest shows frame 1.
    static readonly byte[] Gif =
    {
        0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 2, 0, 2, 0, 0x81, 0, 0,
        0xFF, 0, 0, 0, 0xFF, 0, 0, 0, 0xFF, 0xFF, 0xFF, 0xFF,
        0x21, 0xF9, 4, 0x04, 10, 0, 0, 0,
        0x2C, 0, 0, 0, 0, 2, 0, 2, 0, 0, 2, 3, 0x44, 0x34, 0x05, 0,
        0x21, 0xF9, 4, 0x00, 20, 0, 0, 0,
        0x2C, 1, 0, 1, 0, 1, 0, 1, 0, 0, 2, 2, 0x44, 0x01, 0,
        0x3B,
    };

    static string Px(Texture2D t)
    {
        var b = new StringBuilder();
        foreach (var c in t.GetPixels32()) b.Append($"{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2} ");
        return b.ToString().Trim();
    }

    [Fact]
    public void GifFramesDecodeComposedAndBottomUp()
    {
        var textures = new List<Texture2D>();
        var delays = new List<int>();
        using (var d = new MG.GIF.Decoder(Gif))
        {
            for (var img = d.NextImage(); img != null; img = d.NextImage())
            {
                textures.Add(img.CreateTexture());
                delays.Add(img.Delay);
            }
            Assert.Equal(2, (int)d.Width);
            Assert.Equal(2, (int)d.Height);
        }
        Assert.Equal(new[] { 100, 200 }, delays);
        Assert.Equal(2, textures[0].width);
        // Unity order: bottom row first.
        Assert.Equal("0000FFFF FFFFFFFF FF0000FF 00FF00FF", Px(textures[0]));
        Assert.Equal("0000FFFF FF0000FF FF0000FF 00FF00FF", Px(textures[1]));
    }

    [Fact]
    public void DeepLinkGivenAtStartReachesTheFirstSubscriberOnce()
    {
        EngineRuntime.Reset(); // an earlier run's subscribers (a Login) are gone
        DeepLinkManager.StartWith("jaltalia://open?workbook_id=3&term_id=9");
        var got = new List<string>();
        LinkActivationHandler h = s => got.Add(s.RawQueryString);
        DeepLinkManager.Instance.LinkActivated += h;
        DeepLinkManager.Instance.LinkActivated -= h;
        DeepLinkManager.Instance.LinkActivated += h;
        DeepLinkManager.Instance.LinkActivated -= h;
        Assert.Equal(new[] { "workbook_id=3&term_id=9" }, got);
    }

    [Fact]
    public void FadeManagerLoadsTheSceneAfterTheInterval()
    {
        EngineRuntime.Reset();
        var built = new List<string>();
        var prev = EngineRuntime.SceneBuilder;
        EngineRuntime.SceneBuilder = built.Add;
        try
        {
            FadeManager.Instance.LoadScene("WelcomeScene", 0.25f);
            EngineRuntime.RunFor(0.2f);
            Assert.Empty(built);
            EngineRuntime.RunFor(0.1f);
            Assert.Equal(new[] { "WelcomeScene" }, built);
            Assert.True(FadeManager.Instance != null);
        }
        finally { EngineRuntime.SceneBuilder = prev; }
    }

    class Probe : MonoBehaviour { }

    static async UniTaskVoid Hop(List<string> log, int main)
    {
        await UniTask.SwitchToThreadPool();
        log.Add(Thread.CurrentThread.IsThreadPoolThread ? "pool" : "?");
        await UniTask.SwitchToMainThread();
        log.Add(Thread.CurrentThread.ManagedThreadId == main ? "main" : "?");
    }

    [Fact]
    public void UniTaskVoidSwitchesThreadsAndDestroyCancelsItsToken()
    {
        EngineRuntime.Reset();
        var go = new GameObject("probe");
        var token = go.AddComponent<Probe>().GetCancellationTokenOnDestroy();
        var log = new List<string>();
        Hop(log, Thread.CurrentThread.ManagedThreadId).Forget();
        for (int i = 0; i < 200 && log.Count < 2; i++) { EngineRuntime.Step(); Thread.Sleep(5); }
        Assert.Equal(new[] { "pool", "main" }, log);
        Assert.False(token.IsCancellationRequested);
        UnityEngine.Object.Destroy(go);
        EngineRuntime.Step();
        Assert.True(token.IsCancellationRequested);
    }

    [Fact]
    public void BestHttpPostsAndCallsBackOnTheFrameLoop()
    {
        EngineRuntime.Reset();
        int port = 5600 + Environment.ProcessId % 300;
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        string seen = null;
        var serve = System.Threading.Tasks.Task.Run(() =>
        {
            var ctx = listener.GetContext();
            using (var r = new System.IO.StreamReader(ctx.Request.InputStream))
                seen = ctx.Request.HttpMethod + " " + ctx.Request.Headers["Authorization"] + " " + ctx.Request.ContentType + " " + r.ReadToEnd();
            ctx.Response.StatusCode = 201;
            var body = Encoding.UTF8.GetBytes("{\"code\":1}");
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        });
        int mainThread = Thread.CurrentThread.ManagedThreadId, callbackThread = -1;
        BestHTTP.HTTPRequestStates state = BestHTTP.HTTPRequestStates.Initial;
        string text = null; int code = 0;
        var req = new BestHTTP.HTTPRequest(new Uri($"http://127.0.0.1:{port}/recognize/math"), BestHTTP.HTTPMethods.Post, (q, res) =>
        {
            callbackThread = Thread.CurrentThread.ManagedThreadId;
            state = q.State; code = res.StatusCode; text = res.DataAsText;
        });
        req.RawData = Encoding.UTF8.GetBytes("{\"a\":1}");
        req.AddHeader("Authorization", "Bearer tok");
        req.AddHeader("Content-Type", "application/json");
        req.Send();
        EngineRuntime.Settle(10);
        Assert.Equal("POST Bearer tok application/json {\"a\":1}", seen);
        Assert.Equal(BestHTTP.HTTPRequestStates.Finished, state);
        Assert.Equal(201, code);
        Assert.Equal("{\"code\":1}", text);
        Assert.Equal(mainThread, callbackThread);
    }
}
