// Stands in for the servers' stores: the provider back office (the data file, read again when it
// changes) and what the app has sent (users, sessions, tokens, messages, documents...), kept in the
// state file: read at start, written when it changes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Server
{
    internal class Session
    {
        public string Id, User, Description, IdDevice, Fcm, AppVersion, OsType, OsVersion;
        public bool SyncInBackground;
        public DateTime LastCheck;
    }

    internal class Token
    {
        public string Value, User, Session, Provider;
        public DateTime Expires;
    }

    internal class TmpDetail
    {
        public string Provider;
        public int WorkOrder;
        public JsonArray Lines;
        public bool Locked;
    }

    /// <summary>What the state file keeps: what the app has sent, the last id handed out and the data file's work orders as last read.</summary>
    internal class Kept
    {
        public Dictionary<string, JsonObject> Users = new Dictionary<string, JsonObject>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, (string Value, DateTime Expires)> PasswordTokens = new Dictionary<string, (string, DateTime)>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        public Dictionary<string, Token> Tokens = new Dictionary<string, Token>();
        public List<JsonNode> Reports = new List<JsonNode>();
        public Dictionary<string, JsonObject> Overrides = new Dictionary<string, JsonObject>();
        public Dictionary<string, List<JsonObject>> Messages = new Dictionary<string, List<JsonObject>>();
        public List<JsonObject> Documents = new List<JsonObject>();
        public Dictionary<int, TmpDetail> Tmp = new Dictionary<int, TmpDetail>();
        public List<JsonObject> Locations = new List<JsonObject>();
        public List<JsonObject> ManagerLog = new List<JsonObject>();
        public int LastId = 100000;
        public Dictionary<string, string> FileOrders = new Dictionary<string, string>();
    }

    internal static class State
    {
        public static readonly object Gate = new object();
        public static string DataPath;
        public static JsonObject Data = new JsonObject();
        static DateTime loadedAt;

        public static Dictionary<string, JsonObject> Users => kept.Users;
        public static Dictionary<string, (string Value, DateTime Expires)> PasswordTokens => kept.PasswordTokens;
        public static Dictionary<string, Session> Sessions => kept.Sessions;
        public static Dictionary<string, Token> Tokens => kept.Tokens;
        public static List<JsonNode> Reports => kept.Reports;
        public static Dictionary<string, JsonObject> Overrides => kept.Overrides;
        public static Dictionary<string, List<JsonObject>> Messages => kept.Messages;
        public static List<JsonObject> Documents => kept.Documents;
        public static Dictionary<int, TmpDetail> Tmp => kept.Tmp;
        public static List<JsonObject> Locations => kept.Locations;
        public static List<JsonObject> ManagerLog => kept.ManagerLog;
        public static string StatePath;
        static Kept kept = new Kept();
        static string saved;
        static readonly JsonSerializerOptions Keep = new JsonSerializerOptions
        {
            IncludeFields = true,
            PreferredObjectCreationHandling = JsonObjectCreationHandling.Populate,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        static readonly JsonSerializerOptions Out = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static int NextId() => ++kept.LastId;

        public static string Text(JsonNode n) => n == null ? "null" : n.ToJsonString(Out);

        /// <summary>Reads the state file, when there is one.</summary>
        public static void Load()
        {
            if (!File.Exists(StatePath)) return;
            saved = File.ReadAllText(StatePath);
            kept = JsonSerializer.Deserialize<Kept>(saved, Keep);
        }

        /// <summary>Writes the state file when the state has changed.</summary>
        public static void Save()
        {
            string text = JsonSerializer.Serialize(kept, Keep);
            if (text == saved) return;
            File.WriteAllText(StatePath + ".tmp", text);
            File.Move(StatePath + ".tmp", StatePath, true);
            saved = text;
        }

        /// <summary>Reads the data file when it is new or has changed; the app's changes to a work order are dropped when the file changes that work order.</summary>
        public static void Refresh()
        {
            DateTime t = File.GetLastWriteTimeUtc(DataPath);
            if (t == loadedAt) return;
            JsonObject d;
            try
            {
                d = JsonNode.Parse(File.ReadAllText(DataPath), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }).AsObject();
            }
            catch (Exception e)
            {
                Console.WriteLine("data file not read: " + e.Message);
                return;
            }
            loadedAt = t;
            Data = d;
            var orders = new Dictionary<string, string>();
            foreach (JsonObject p in Providers())
            {
                foreach (JsonObject w in Arr(p, "workorders").OfType<JsonObject>())
                {
                    string key = Key(Str(p["uid"]), Int(w["idmasterdetail"]));
                    orders[key] = w.ToJsonString();
                    if (kept.FileOrders.TryGetValue(key, out string old) && old != orders[key]) Overrides.Remove(key);
                }
            }
            kept.FileOrders = orders;
            Console.WriteLine("data file read: " + DataPath);
        }

        public static IEnumerable<JsonObject> Providers() => Arr(Data, "providers").OfType<JsonObject>();

        public static JsonObject Provider(string uid) => Providers().FirstOrDefault(p => Str(p["uid"]) == uid);

        public static IEnumerable<JsonObject> ProvidersOf(string user) => Providers().Where(p =>
            Arr(p, "users").Count == 0 || Arr(p, "users").Any(u => string.Equals(Str(u), user, StringComparison.OrdinalIgnoreCase)));

        public static string Key(string provider, int id) => provider + "/" + id;

        /// <summary>The work order as the back office holds it now: the file's record, the app's changes over it, and the state defaults.</summary>
        public static JsonObject WorkOrder(JsonObject p, int id)
        {
            JsonObject w = Arr(p, "workorders").OfType<JsonObject>().FirstOrDefault(x => Int(x["idmasterdetail"]) == id);
            if (w == null) return null;
            w = w.DeepClone().AsObject();
            if (Overrides.TryGetValue(Key(Str(p["uid"]), id), out JsonObject o))
            {
                foreach (var kv in o) w[kv.Key] = kv.Value?.DeepClone();
            }
            if (w["status"] == null) w["status"] = 1;
            if (w["pgamobilestatus"] == null) w["pgamobilestatus"] = 1;
            if (w["pendingfinalizeinpgawebcol"] == null) w["pendingfinalizeinpgawebcol"] = 0;
            if (w["lines"] == null) w["lines"] = new JsonArray();
            return w;
        }

        public static IEnumerable<JsonObject> WorkOrders(JsonObject p) =>
            Arr(p, "workorders").OfType<JsonObject>().Select(w => WorkOrder(p, Int(w["idmasterdetail"]))).ToList();

        public static void Change(JsonObject p, int id, string field, JsonNode value)
        {
            string k = Key(Str(p["uid"]), id);
            if (!Overrides.TryGetValue(k, out JsonObject o)) Overrides[k] = o = new JsonObject();
            o[field] = value;
        }

        public static List<JsonObject> MessagesOf(string provider, int id)
        {
            string k = Key(provider, id);
            if (!Messages.TryGetValue(k, out List<JsonObject> l)) Messages[k] = l = new List<JsonObject>();
            return l;
        }

        /// <summary>The provider's documents: the file's and the uploaded ones.</summary>
        public static IEnumerable<JsonObject> DocumentsOf(JsonObject p) =>
            Arr(p, "documents").OfType<JsonObject>().Concat(Documents.Where(d => Str(d["provider"]) == Str(p["uid"])));

        /// <summary>Changes whenever the work order, its messages or its documents change.</summary>
        public static string StatusOf(JsonObject p, JsonObject w)
        {
            int id = Int(w["idmasterdetail"]);
            string all = w.ToJsonString() + string.Join("", MessagesOf(Str(p["uid"]), id).Select(m => m.ToJsonString()))
                + string.Join(",", DocumentsOf(p).Where(d => Int(d["idmasterdetail"]) == id).Select(d => Str(d["id"])));
            return Md5(all);
        }

        public static JsonArray Arr(JsonNode o, string name) => o?[name] as JsonArray ?? new JsonArray();

        public static string Str(JsonNode n) => n == null ? null : (n is JsonValue v && v.TryGetValue(out string s) ? s : n.ToJsonString());

        public static int Int(JsonNode n) => (int)Num(n);

        public static double Num(JsonNode n) => double.TryParse(Str(n), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;

        public static bool Bool(JsonNode n) => Str(n) is "true" or "True" or "1";

        /// <summary>Member lookup that ignores case and underscores, for request members whose wire names vary.</summary>
        public static JsonNode Field(JsonObject o, params string[] names)
        {
            foreach (var kv in o)
            {
                string k = kv.Key.Replace("_", "");
                if (names.Any(n => string.Equals(n, k, StringComparison.OrdinalIgnoreCase))) return kv.Value;
            }
            return null;
        }

        /// <summary>Copy with "hour" first (its setter must run before "appointmentdate") and "value" last (after "type" and "encode_type").</summary>
        public static JsonObject Ordered(JsonObject o)
        {
            var r = new JsonObject();
            if (o.ContainsKey("hour")) r["hour"] = o["hour"]?.DeepClone();
            foreach (var kv in o.Where(kv => kv.Key != "hour" && kv.Key != "value")) r[kv.Key] = kv.Value?.DeepClone();
            if (o.ContainsKey("value")) r["value"] = o["value"]?.DeepClone();
            return r;
        }

        public static JsonObject Project(JsonObject o, JsonArray fields)
        {
            if (fields == null || fields.Count == 0) return o;
            var names = new HashSet<string>(fields.Select(Str));
            var r = new JsonObject();
            foreach (var kv in o.Where(kv => names.Contains(kv.Key))) r[kv.Key] = kv.Value?.DeepClone();
            return r;
        }

        public static JsonObject Reply(JsonNode response, string token = null, string provider = null, int code = 0, string message = null)
        {
            var r = new JsonObject
            {
                ["type"] = "response",
                ["debug"] = false,
                ["token"] = token,
                ["provider"] = provider,
                ["error"] = code == 0 ? null : new JsonObject { ["ecode"] = code, ["emsg"] = message }
            };
            if (response != null) r["response"] = response;
            return r;
        }

        public static string Date(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);

        public static string Md5(string s) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();

        public static string Unb64(string s)
        {
            try { return Encoding.UTF8.GetString(Convert.FromBase64String(s ?? "")); }
            catch (FormatException) { return s; }
        }

        /// <summary>Form fields; empty pairs (the "&amp;&amp;" separators) are skipped.</summary>
        public static Dictionary<string, string> Form(string body)
        {
            var r = new Dictionary<string, string>();
            foreach (string pair in (body ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split('=', 2);
                r[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "";
            }
            return r;
        }

        /// <summary>User name and password from a Basic header, or nulls.</summary>
        public static (string User, string Password) Basic(string header)
        {
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return (null, null);
            string[] up = Unb64(header.Substring(6).Trim()).Split(':', 2);
            return (up[0], up.Length > 1 ? up[1] : "");
        }
    }
}
