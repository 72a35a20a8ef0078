using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using JNode = System.Text.Json.Nodes.JsonNode;
using Xunit;

// The backend replacement (stubs/Server) started in-process on a free loopback port with its seed data and a fresh state folder.
public class ServerTests : IDisposable
{
    readonly string state = Path.Combine(Path.GetTempPath(), "server-tests-" + Guid.NewGuid().ToString("N"));
    readonly Server.App server;
    readonly HttpClient http = new HttpClient();

    public ServerTests()
    {
        server = Server.App.Start(0, Server.App.DefaultDataDir, state);
        http.BaseAddress = new Uri(server.Url);
    }

    public void Dispose()
    {
        http.Dispose();
        server.Dispose();
        Directory.Delete(state, true);
    }

    (HttpStatusCode status, JNode json) Send(string method, string path, string body = null, string token = null)
    {
        var req = new HttpRequestMessage(new HttpMethod(method), path);
        if (body != null) req.Content = new StringContent(body, Encoding.UTF8, "application/json");
        if (token != null) req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        var res = http.Send(req);
        string text = res.Content.ReadAsStringAsync().Result;
        return (res.StatusCode, text.StartsWith("{") || text.StartsWith("[") ? JNode.Parse(text) : null);
    }

    string Login(string id, string password)
    {
        var (status, json) = Send("POST", "user/login", "{\"login_id\":\"" + id + "\",\"password\":\"" + password + "\",\"device_id\":\"d1\"}");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(1, (int)json["code"]);
        DateTime.Parse((string)json["data"]["token"]["expired_at"]);
        return (string)json["data"]["token"]["access_token"];
    }

    [Fact]
    public void LoginSendAnswerAndReadItBack()
    {
        string token = Login("taro@example.com", "taro-pass1");
        const string wb = "5d7e2a10-0001-4c8e-9a61-3f0b6c1d2e01";
        string answer = "{\"workbook_id\":\"" + wb + "\",\"block_id\":\"b1\",\"chapter_id\":\"c1\",\"section_id\":\"s1\",\"term_id\":\"t1\","
            + "\"term_name\":\"書く・選ぶ・述べる\",\"question_bundle_id\":\"qb-0001\",\"file_name\":\"f-1\",\"created_at\":\"2024-05-01T00:00:00Z\","
            + "\"data\":[{\"question_id\":\"q-a1\",\"question_version\":1,\"evaluation_axes_points\":[{\"type\":1,\"solved\":1,\"quota\":1}],"
            + "\"user_answers\":[{\"word_user_answer\":\"4\",\"answer_result\":true}]}]}";
        Assert.Equal(1, (int)Send("POST", "answers", answer, token).json["code"]);

        var all = Send("GET", "answers", null, token).json["data"]["answers"].AsArray();
        Assert.Single(all);
        Assert.Equal("f-1", (string)all[0]["file_name"]);
        Assert.Equal("4", (string)all[0]["data"][0]["user_answers"][0]["word_user_answer"]);
        Assert.Equal("qb-0001", (string)Send("GET", "answers?best=true", null, token).json["data"]["answers"][0]["question_bundle_id"]);
        var homeworks = Send("GET", "homeworks", null, token).json["data"];
        Assert.Equal(1, (int)homeworks["submitted_all_number"]);
        Assert.Equal("qb-0001", (string)Send("GET", "last_learned_questions", null, token).json["data"]["last_learned_questions"][0]["question_bundle_id"]);
        // An answer for a bundle the user cannot reach is refused.
        Assert.Equal(400002, (int)Send("POST", "answers", answer.Replace("qb-0001", "qb-none"), token).json["code"]);
    }

    [Fact]
    public void WrongPasswordIsRefused()
    {
        var (status, json) = Send("POST", "user/login", "{\"login_id\":\"taro@example.com\",\"password\":\"wrong-pass\",\"device_id\":\"d1\"}");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(101001, (int)json["code"]);
        Assert.Null(json["data"]);
        string token = Login("hanako@example.com", "hanako-pass1");
        Assert.Equal(901001, (int)Send("POST", "setting/change_password", "{\"old_password\":\"nope-nope\",\"new_password\":\"newpass-1\"}", token).json["code"]);
    }

    [Fact]
    public void RequestsWithoutTokenGet401AndLicencesStayRefused()
    {
        Assert.Equal(HttpStatusCode.Unauthorized, Send("GET", "user").status);
        Assert.Equal(HttpStatusCode.Unauthorized, Send("GET", "answers", null, "not-a-token").status);
        Assert.Equal(HttpStatusCode.OK, Send("GET", "__config/cf.json").status);
        string token = Login("taro@example.com", "taro-pass1");
        Assert.Equal(205002, (int)Send("POST", "licenses/regist", "{\"license_key\":\"ANY-KEY\"}", token).json["code"]);
        foreach (var licence in Send("GET", "licenses", null, token).json["data"].AsArray())
            Assert.True(DateTime.Parse((string)licence["expired_at"]) < DateTime.Now);
    }
}
