using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// The data side of the engine stand-in: JsonUtility's Unity rules, PlayerPrefs on disk, UnityWebRequest, 2D collisions.
public class EngineDataTests
{
    [Serializable] public class Item { public string label; public int count = 7; }
    [Serializable] public class Inner { public float v; }
    [Serializable]
    public class Doc
    {
        public int id = 5;
        public string name = "init";
        [SerializeField] private string secret = "s0";
        private string hidden = "h";
        public float ratio = 0.5f;
        public string Prop { get; set; } = "p";
        public List<Item> items = new List<Item>();
        public Inner inner;
        public Dictionary<string, int> map = new Dictionary<string, int> { ["a"] = 1 };
        public string Secret { get => secret; set => secret = value; }
        public string Hidden => hidden;
    }

    [Fact]
    public void JsonUtilityFollowsUnityRules()
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a comma decimal separator must not leak in
        try
        {
            var d = new Doc { id = 9, Secret = "kept", ratio = 1.25f, Prop = "changed" };
            d.items.Add(new Item { label = "x" });
            string json = JsonUtility.ToJson(d);
            Assert.Contains("\"secret\":\"kept\"", json);
            Assert.Contains("\"ratio\":1.25", json);
            Assert.Contains("\"inner\":{\"v\":0.0}", json);   // a null nested class is written as an empty instance
            Assert.DoesNotContain("hidden", json);
            Assert.DoesNotContain("Prop", json);
            Assert.DoesNotContain("map", json);

            var back = JsonUtility.FromJson<Doc>(json);
            Assert.Equal(9, back.id);
            Assert.Equal("kept", back.Secret);
            Assert.Equal("p", back.Prop);                        // properties are not serialized
            Assert.Equal("x", Assert.Single(back.items).label);
            Assert.Equal(7, back.items[0].count);

            var partial = JsonUtility.FromJson<Doc>("{\"items\":[{\"label\":\"a\"},{\"count\":2}],\"ratio\":3}");
            Assert.Equal(5, partial.id);                          // missing keys keep the initialisers
            Assert.Equal("init", partial.name);
            Assert.Equal(3f, partial.ratio);
            Assert.Equal(2, partial.items.Count);
            Assert.Equal(7, partial.items[0].count);
            Assert.Null(partial.items[1].label);
            Assert.NotNull(partial.inner);                        // no null for nested serializable classes

            var over = new Doc { id = 1, name = "mine" };
            JsonUtility.FromJsonOverwrite("{\"name\":\"theirs\"}", over);
            Assert.Equal(1, over.id);
            Assert.Equal("theirs", over.name);
            Assert.Contains("\n    \"id\": 1,", JsonUtility.ToJson(over, true));
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void PlayerPrefsLiveInTheirFileAndReloadWithThePath()
    {
        string a = Path.Combine(Path.GetTempPath(), "edt-" + Guid.NewGuid().ToString("N")), b = a + "-b";
        var before = Application.persistentDataPath;
        try
        {
            Application.persistentDataPath = a;
            PlayerPrefs.SetInt("n", 42);
            PlayerPrefs.SetString("s", "日本語");
            PlayerPrefs.SetString("gone", "x");
            PlayerPrefs.DeleteKey("gone");
            Assert.True(File.Exists(Path.Combine(a, "PlayerPrefs.json")));

            Application.persistentDataPath = b;
            Assert.False(PlayerPrefs.HasKey("n"));
            Assert.Equal(-1, PlayerPrefs.GetInt("n", -1));
            Assert.Equal("", PlayerPrefs.GetString("s"));

            Application.persistentDataPath = a;
            Assert.Equal(42, PlayerPrefs.GetInt("n"));
            Assert.Equal("日本語", PlayerPrefs.GetString("s"));
            Assert.Equal("d", PlayerPrefs.GetString("n", "d")); // typed: an int key is no string
            Assert.False(PlayerPrefs.HasKey("gone"));
        }
        finally
        {
            Application.persistentDataPath = before;
            foreach (var dir in new[] { a, b }) if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }
    }

    public class Fetcher : MonoBehaviour
    {
        public List<string> results = new List<string>();
        public IEnumerator Fetch(string url)
        {
            using (var r = UnityWebRequest.Get(url))
            {
                r.SetRequestHeader("Cache-Control", "no-cache");
                r.SetRequestHeader("Expires", "0");
                yield return r.SendWebRequest();
                results.Add(r.isNetworkError ? "net" : r.isHttpError ? "http " + r.responseCode : "ok " + r.downloadHandler.text);
            }
        }
    }

    [Fact]
    public void UnityWebRequestGetsRealRepliesInACoroutine()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using (var http = new HttpListener())
        {
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            var server = new Thread(() =>
            {
                try
                {
                    while (http.IsListening)
                    {
                        var ctx = http.GetContext();
                        bool fail = ctx.Request.Url.AbsolutePath == "/fail";
                        ctx.Response.StatusCode = fail ? 500 : 200;
                        var body = Encoding.UTF8.GetBytes(fail ? "boom" : "hello " + ctx.Request.Headers["Cache-Control"]);
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true };
            server.Start();

            EngineRuntime.Reset();
            var f = new GameObject("fetcher").AddComponent<Fetcher>();
            f.StartCoroutine(f.Fetch("http://127.0.0.1:" + port + "/ok"));
            f.StartCoroutine(f.Fetch("http://127.0.0.1:" + port + "/fail"));
            EngineRuntime.Settle(10);
            http.Stop();

            f.results.Sort(StringComparer.Ordinal);
            Assert.Equal(new[] { "http 500", "ok hello no-cache" }, f.results);
        }
        Assert.Equal("a+b%26c%3d%e3%81%82", UnityWebRequest.EscapeURL("a b&c=あ"));
        Assert.Equal("a b&c=あ", WWW.UnEscapeURL("a+b%26c%3d%e3%81%82"));
    }

    public class Hits : MonoBehaviour
    {
        public List<string> seen = new List<string>();
        void OnCollisionEnter2D(Collision2D c) { seen.Add(c.gameObject.name); }
    }

    static GameObject Body(string name, Vector3 at, float half, bool rigid)
    {
        var go = new GameObject(name);
        go.transform.position = at;
        go.AddComponent<PolygonCollider2D>().points = new[] { new Vector2(-half, -half), new Vector2(half, -half), new Vector2(half, half), new Vector2(-half, half) };
        if (rigid) go.AddComponent<Rigidbody2D>();
        return go;
    }

    [Fact]
    public void OverlappingCollidersGetOneCollisionEnterEach()
    {
        EngineRuntime.Reset();
        var judge = Body("judge", new Vector3(100, 100, 0), 20, false).AddComponent<Hits>();
        var far = Body("far", new Vector3(500, 500, 0), 20, false).AddComponent<Hits>();
        var mark = Body("mark", new Vector3(110, 95, 0), 1, true).AddComponent<Hits>();
        EngineRuntime.Step();
        EngineRuntime.Step();
        Assert.Equal(new[] { "mark" }, judge.seen);
        Assert.Equal(new[] { "judge" }, mark.seen);
        Assert.Empty(far.seen);
        Assert.Equal("judge", Physics2D.Raycast(new Vector2(90, 110), Vector2.zero).transform.name);
        Assert.False(Physics2D.Raycast(new Vector2(300, 300), Vector2.zero));
    }

    [Fact]
    public void TexturesDecodeAndEncodePng()
    {
        var t = new Texture2D(2, 1);
        t.SetPixels32(new[] { new Color32(255, 0, 0, 255), new Color32(0, 0, 255, 128) });
        var png = t.EncodeToPNG();
        var u = new Texture2D(1, 1);
        Assert.True(u.LoadImage(png));
        Assert.Equal(2, u.width);
        Assert.Equal(1, u.height);
        Assert.Equal(128, u.GetPixels32()[1].a);
        Assert.False(new Texture2D(1, 1).LoadImage(new byte[] { 1, 2, 3 }));
    }
}
