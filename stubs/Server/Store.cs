// Stands in for the backend's database: seed data read from data/ (read-only), what the app sends kept in state/state.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server
{
    public sealed class Store
    {
        public readonly object Gate = new object();
        readonly string dataDir, stateDir;
        readonly JsonObject st;

        public Store(string dataDir, string stateDir)
        {
            this.dataDir = dataDir;
            this.stateDir = stateDir;
            Directory.CreateDirectory(stateDir);
            string file = Path.Combine(stateDir, "state.json");
            st = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsObject()
                : new JsonObject { ["users"] = Data("users.json"), ["tokens"] = new JsonObject(), ["answers"] = new JsonObject(),
                    ["messages"] = new JsonObject(), ["bookmarks"] = new JsonObject(), ["sheets"] = new JsonObject(), ["mails"] = new JsonArray() };
        }

        // A fresh copy of a seed file, or null when it does not exist.
        public JsonNode Data(string rel)
        {
            string path = Path.Combine(dataDir, rel);
            return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) : null;
        }

        public string DataPath(string rel) => Path.Combine(dataDir, rel);

        public void Save()
        {
            string file = Path.Combine(stateDir, "state.json"), tmp = file + ".tmp";
            File.WriteAllText(tmp, st.ToJsonString(App.JsonOpts));
            File.Move(tmp, file, true);
        }

        public void AppendLog(string line) => File.AppendAllText(Path.Combine(stateDir, "log.jsonl"), line + "\n");

        public JsonArray Users => st["users"].AsArray();
        public JsonArray Mails => st["mails"].AsArray();
        public JsonObject FindUser(Func<JsonObject, bool> p) => Users.Select(u => u.AsObject()).FirstOrDefault(p);

        // The per-user list of a state section (answers, messages, bookmarks), created on first use.
        public JsonArray List(string section, JsonObject user)
        {
            var sec = st[section].AsObject();
            string uuid = S(user["uuid"]);
            if (sec[uuid] == null) sec[uuid] = new JsonArray();
            return sec[uuid].AsArray();
        }

        public JsonObject SheetInputs(JsonObject user)
        {
            var sec = st["sheets"].AsObject();
            string uuid = S(user["uuid"]);
            if (sec[uuid] == null) sec[uuid] = new JsonObject();
            return sec[uuid].AsObject();
        }

        public JsonObject IssueToken(JsonObject user)
        {
            string token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
            string expires = DateTimeOffset.Now.AddDays(30).ToString("yyyy-MM-ddTHH:mm:sszzz");
            st["tokens"][token] = new JsonObject { ["uuid"] = S(user["uuid"]), ["expired_at"] = expires };
            return new JsonObject { ["access_token"] = token, ["uuid"] = S(user["uuid"]), ["expired_at"] = expires };
        }

        // ID tokens of the sign-in page (auth/apple), each with the uid it signed in.
        public string IssueIdToken(string uid)
        {
            string token = Guid.NewGuid().ToString("N");
            (st["idtokens"] ??= new JsonObject())[token] = uid;
            return token;
        }

        public string IdTokenUid(string token) => token == null ? null : S(st["idtokens"]?[token]);

        public JsonObject Authenticate(string header)
        {
            if (header == null || !header.StartsWith("Bearer ")) return null;
            var t = st["tokens"][header.Substring(7).Trim()];
            if (t == null || DateTimeOffset.Parse(S(t["expired_at"])) < DateTimeOffset.Now) return null;
            return FindUser(u => S(u["uuid"]) == S(t["uuid"]));
        }

        // Groups: the seed list; a user's memberships are {id, applying} entries on the user.
        public IEnumerable<JsonObject> Groups() => Data("groups.json").AsArray().Select(g => g.AsObject());
        public JsonObject Group(Func<JsonObject, bool> p) => Groups().FirstOrDefault(g => !B(g["deleted"]) && p(g));
        public JsonArray Memberships(JsonObject user) => user["groups"].AsArray();

        public IEnumerable<JsonObject> ApprovedGroups(JsonObject user) =>
            Memberships(user).Where(m => I(m["applying"]) == 1).Select(m => Group(g => S(g["id"]) == S(m["id"]))).Where(g => g != null);

        public JsonArray UserGroups(JsonObject user) => new JsonArray(Memberships(user)
            .Select(m => (m, g: Group(g => S(g["id"]) == S(m["id"])))).Where(x => x.g != null)
            .Select(x => (JsonNode)new JsonObject { ["id"] = x.g["id"].DeepClone(), ["display_id"] = x.g["display_id"].DeepClone(),
                ["name"] = x.g["name"].DeepClone(), ["organization_name"] = x.g["organization_name"].DeepClone(),
                ["organization_id"] = x.g["organization_id"].DeepClone(), ["applying"] = I(x.m["applying"]),
                ["workbooks"] = x.g["workbooks"].DeepClone() }).ToArray());

        // Workbooks a user may read: their own list and those of the groups that approved them.
        public List<string> Permitted(JsonObject user) => user["permitted_workbooks"].AsArray().Select(S)
            .Concat(ApprovedGroups(user).SelectMany(g => g["workbooks"].AsArray().Select(w => S(w["workbook_id"]))))
            .Distinct().Where(id => File.Exists(DataPath("workbooks/" + id + ".json"))).ToList();

        public IEnumerable<JsonNode> OriginalBlocks(JsonObject user, string workbookId) => ApprovedGroups(user)
            .SelectMany(g => g["original_questions"].AsArray()).Where(o => S(o["workbook_id"]) == workbookId)
            .SelectMany(o => o["blocks"].AsArray());

        public List<string> OriginalWorkbooks(JsonObject user)
        {
            var permitted = Permitted(user);
            return permitted.Where(id => OriginalBlocks(user, id).Any()).ToList();
        }

        public JsonObject Workbook(JsonObject user, string id) =>
            Permitted(user).Contains(id) ? Data("workbooks/" + id + ".json").AsObject() : null;

        // Every term the user can reach, with its path, original blocks included.
        public IEnumerable<(JsonObject wb, JsonObject b, JsonObject c, JsonObject s, JsonObject t)> Terms(JsonObject user)
        {
            foreach (string id in Permitted(user))
            {
                var wb = Workbook(user, id);
                foreach (var b in wb["blocks"].AsArray().Concat(OriginalBlocks(user, id)))
                    foreach (var c in b["chapters"].AsArray())
                        foreach (var s in c["sections"].AsArray())
                            foreach (var t in s["terms"].AsArray())
                                yield return (wb, b.AsObject(), c.AsObject(), s.AsObject(), t.AsObject());
            }
        }

        public static string S(JsonNode n) => n == null ? null : n is JsonValue v && v.TryGetValue(out string s) ? s : n.ToJsonString();
        public static int I(JsonNode n) => n == null ? 0 : (int)double.Parse(S(n), CultureInfo.InvariantCulture);
        public static bool B(JsonNode n) => n != null && n.GetValueKind() == JsonValueKind.True;
        public static DateTimeOffset Date(JsonNode n) => DateTimeOffset.TryParse(S(n), out var d) ? d : DateTimeOffset.MinValue;
    }
}
