// Stands in for a provider's Web API: one URL per provider, GET answers the online check, POST takes
// DTORequest {action, token, provider, parameters} and answers DTOResponse from the back office data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using static Server.State;

namespace Server
{
    internal static class WebApi
    {
        const string BadToken = "Token de identificacion incorrecto<br>";
        const string NotAssigned = "Appointment is not assigned with this user<br>";

        public static (int, string) Handle(Req r, string uid)
        {
            JsonObject p = Provider(uid);
            if (p == null) return (404, Text(Reply(null, null, null, 404, "Unknown provider")));
            if (r.Method == "GET") return (200, Text(Reply(true)));
            JsonObject q = JsonNode.Parse(r.Body).AsObject();
            string action = Str(q["action"]), token = Str(q["token"]), prov = Str(q["provider"]);
            JsonObject par = q["parameters"] as JsonObject ?? new JsonObject();
            r.Note = action + (action == "getQuery" ? ":" + Str(par["query"]) : "") + " ";

            if (action == "satshowstatus")
                return Ok(new JsonObject { ["status"] = new JsonObject { ["version"] = p["apiVersion"] == null ? 181 : Int(p["apiVersion"]), ["release_date"] = Str(p["releaseDate"]) ?? "" } }, token, prov);
            if (action == "getToken")
            {
                string user = Str(par["user"]);
                if (user == null || !Users.TryGetValue(user, out JsonObject u) || Str(u["password"]) != Str(par["password"]) || !ProvidersOf(user).Contains(p))
                    return Ok(null, token, prov, 401, "User is not valid");
                return Ok(new JsonObject(), Issue(user, null, uid).Value, prov);
            }
            Tokens.TryGetValue(token ?? "", out Token t);
            if (t == null || t.Provider != uid || t.Expires < DateTime.Now || (t.Session != null && !Sessions.ContainsKey(t.Session)))
                return Ok(null, token, prov, 403, BadToken);
            int emp = Employee(p, t.User);
            int id;
            switch (action)
            {
                case "refreshToken":
                    Tokens.Remove(t.Value);
                    return Ok(true, Issue(t.User, t.Session, uid).Value, prov);
                case "getQuery":
                    return Query(p, par, emp, token, prov);
                case "getStatus":
                    JsonObject w = Assigned(p, Int(par["idregistry"]), emp);
                    return w == null ? Ok(null, token, prov, 1, NotAssigned) : Ok(new JsonObject { ["status"] = new JsonObject { ["identifier"] = StatusOf(p, w) } }, token, prov);
                case "setworkorderstate":
                    id = Int(par["idmasterdetail"]);
                    if (Assigned(p, id, emp) == null) return Ok(null, token, prov, 1, NotAssigned);
                    Change(p, id, "pgamobilestatus", Int(par["pgamobilestatus"]));
                    return Ok(true, token, prov);
                case "sendmessage":
                    return Send(p, par, emp, token, prov);
                case "getmessages":
                    id = Int(par["idappointment"]);
                    if (Assigned(p, id, emp) == null) return Ok(null, token, prov, 1, NotAssigned);
                    return Ok(new JsonArray(Details(p, id).Select(m => (JsonNode)Ordered(m)).ToArray()), token, prov);
                case "adddocument":
                    return AddDocument(p, par, emp, token, prov);
                case "lockMasterDetail":
                case "unlockMasterDetail":
                    if (!Tmp.TryGetValue(Int(par["idtmpmasterdetail"]), out TmpDetail tmp)) return Ok(false, token, prov);
                    bool lockIt = action == "lockMasterDetail";
                    if (lockIt && Tmp.Values.Any(x => x != tmp && x.Locked && x.Provider == uid && x.WorkOrder == tmp.WorkOrder)) return Ok(false, token, prov);
                    tmp.Locked = lockIt;
                    return Ok(true, token, prov);
                case "getmasterdetail":
                case "loadmasterdetail":
                    id = Int(Field(par, "id", "idmasterdetail", "idremote"));
                    JsonObject wo = Assigned(p, id, emp);
                    if (wo == null) return Ok(null, token, prov, 1, NotAssigned);
                    var n = new TmpDetail { Provider = uid, WorkOrder = id, Lines = wo["lines"].DeepClone().AsArray() };
                    int tmpId = NextId();
                    Tmp[tmpId] = n;
                    return Ok(MasterDetail(p, tmpId, n), token, prov);
                case "modifymasterdetail":
                    return Modify(p, par, token, prov);
                case "savemasterdetail":
                    if (!Tmp.TryGetValue(Int(par["tmpidmasterdetail"]), out TmpDetail saved)) return Ok(null, token, prov, 1, "Temporary detail not found");
                    Change(p, saved.WorkOrder, "lines", saved.Lines.DeepClone());
                    Tmp.Remove(Int(par["tmpidmasterdetail"]));
                    return Ok(MasterDetail(p, 0, null, saved.WorkOrder), token, prov);
                case "employparameters":
                    JsonObject e = p["employparameters"]?.DeepClone() as JsonObject ?? new JsonObject();
                    if (e["guilds"] == null) e["guilds"] = new JsonArray();
                    return Ok(e, token, prov);
                case "sendlocation":
                    Locations.Add(new JsonObject { ["provider"] = uid, ["user"] = t.User, ["date"] = Date(DateTime.Now), ["latitude"] = Str(par["latitude"]), ["longitud"] = Str(par["longitud"]), ["altitude"] = Str(par["altitude"]) });
                    return Ok(true, token, prov);
            }
            return Ok(null, token, prov, 1, "Unknown action " + action);
        }

        static (int, string) Ok(JsonNode response, string token, string provider, int code = 0, string message = null) =>
            (200, Text(Reply(response, token, provider, code, message)));

        static Token Issue(string user, string session, string provider)
        {
            int ttl = Data["tokenTtl"] == null ? 60 : Int(Data["tokenTtl"]);
            var t = new Token { Value = Guid.NewGuid().ToString("N"), User = user, Session = session, Provider = provider, Expires = DateTime.Now.AddMinutes(ttl) };
            Tokens[t.Value] = t;
            return t;
        }

        /// <summary>The employee the user is in this provider: the one whose "user" is the e-mail, else the first without a user.</summary>
        static int Employee(JsonObject p, string user)
        {
            var all = Arr(p, "employees").OfType<JsonObject>();
            JsonObject e = all.FirstOrDefault(x => string.Equals(Str(x["user"]), user, StringComparison.OrdinalIgnoreCase))
                ?? all.FirstOrDefault(x => string.IsNullOrEmpty(Str(x["user"])));
            return e == null ? 0 : Int(e["id"]);
        }

        static JsonObject Assigned(JsonObject p, int id, int emp)
        {
            JsonObject w = WorkOrder(p, id);
            return w != null && Int(w["idemploy"]) == emp && Int(w["status"]) == 1 ? w : null;
        }

        static bool Match(JsonObject row, JsonNode f)
        {
            string field = Str(f["field"]), type = Str(f["type"]), want = Str(f["value"]), have = Str(row[field]);
            switch (type)
            {
                case "equal": return string.Equals(have, want, StringComparison.OrdinalIgnoreCase);
                case "different": return !string.Equals(have, want, StringComparison.OrdinalIgnoreCase);
                case "less than": return have != null && Num(row[field]) < Num(f["value"]);
                case "greater than": return have != null && Num(row[field]) > Num(f["value"]);
            }
            return true;
        }

        static (int, string) Query(JsonObject p, JsonObject q, int emp, string token, string prov)
        {
            string query = Str(q["query"]);
            JsonArray filters = q["filters"] as JsonArray ?? new JsonArray();
            IEnumerable<JsonObject> rows;
            JsonNode single = null;
            switch (query)
            {
                case "workorderbyemploy":
                    bool notLinked = Bool(q["notlinkclaims"]);
                    rows = WorkOrders(p).Where(w => Int(w["idemploy"]) == emp && (Int(w["idclaim"]) > 0) != notLinked);
                    break;
                case "thirds":
                case "firms":
                case "materials":
                case "vehicles":
                case "employees":
                    rows = Arr(p, query).OfType<JsonObject>();
                    break;
                case "scales_company":
                case "scales_repairer":
                case "scales_employ":
                case "scales_administrator":
                    rows = Arr(p, "scales").OfType<JsonObject>().Where(s => "scales_" + Str(s["list"]) == query).Select(s => s.DeepClone().AsObject());
                    foreach (JsonObject s in rows = rows.ToList()) s["sendpgamobile"] ??= 1;
                    break;
                case "documents":
                    rows = DocumentsOf(p);
                    break;
                case "documents_sending_in_workorder":
                    int id = Int(filters.FirstOrDefault(f => Str(f["field"]) == "idDate")?["value"]);
                    var docs = DocumentsOf(p).Where(d => Int(d["idmasterdetail"]) == id).ToList();
                    single = new JsonObject
                    {
                        ["notes"] = new JsonArray(docs.Select(d => (JsonNode)new JsonObject { ["idDocument"] = Int(d["id"]), ["notes"] = Str(d["description"]) ?? "" }).ToArray()),
                        ["documents"] = new JsonArray(docs.Select(d => (JsonNode)new JsonObject { ["id"] = Int(d["id"]), ["base64"] = Str(d["base64"]) ?? "" }).ToArray())
                    };
                    rows = Enumerable.Empty<JsonObject>();
                    break;
                case "resolution_tree":
                    JsonObject tree = p["resolution_tree"]?.DeepClone() as JsonObject ?? new JsonObject();
                    foreach (string list in new[] { "resolutionCatalog", "resolutionNodes", "selectiveNodeCatalog", "selectiveNodes" })
                    {
                        if (tree[list] == null) tree[list] = new JsonArray();
                    }
                    single = tree;
                    rows = Enumerable.Empty<JsonObject>();
                    break;
                default:
                    return Ok(null, token, prov, 1, "Unknown query " + query);
            }
            var all = rows.Where(row => filters.All(f => Str(f["type"]) == null || Match(row, f))).ToList();
            int limit = Int(q["limit"]), start = Int(q["start"]), first = query == "vehicles" ? 0 : 1;
            int pages = limit > 0 ? Math.Max(1, (all.Count + limit - 1) / limit) : 1;
            if (limit > 0) all = all.Skip((Math.Max(start, first) - first) * limit).Take(limit).ToList();
            var reply = new JsonObject
            {
                [query] = single ?? new JsonArray(all.Select(x => (JsonNode)Ordered(Project(x, q["fields"] as JsonArray))).ToArray()),
                ["pages"] = pages
            };
            return Ok(reply, token, prov);
        }

        /// <summary>The work order's history: the back office's messages from the file and the ones the app sent, by time.</summary>
        static List<JsonObject> Details(JsonObject p, int id)
        {
            var l = new List<JsonObject>();
            foreach (JsonObject m in Arr(WorkOrder(p, id), "messages").OfType<JsonObject>())
            {
                long mark = m["temporary_mark"] != null ? (long)Num(m["temporary_mark"])
                    : DateTimeOffset.TryParse(Str(m["date"]), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d.DateTime.Ticks : 0;
                l.Add(new JsonObject
                {
                    ["direction"] = m["direction"] == null ? 0 : Int(m["direction"]),
                    ["encode_type"] = Int(m["encode_type"]),
                    ["idappointment"] = id,
                    ["requiresAttention"] = Bool(m["requiresAttention"]),
                    ["temporary_mark"] = mark,
                    ["type"] = Int(m["type"]),
                    ["value"] = Str(m["value"])
                });
            }
            l.AddRange(MessagesOf(Str(p["uid"]), id));
            return l.OrderBy(m => (long)Num(m["temporary_mark"])).ToList();
        }

        /// <summary>Stores the message and applies what it means for the work order: received (997), date change (8), close (999).</summary>
        static (int, string) Send(JsonObject p, JsonObject d, int emp, string token, string prov)
        {
            int id = Int(d["idappointment"]);
            JsonObject w = Assigned(p, id, emp);
            if (w == null) return Ok(null, token, prov, 1, NotAssigned);
            MessagesOf(Str(p["uid"]), id).Add(d.DeepClone().AsObject());
            string text = Str(d["value"]);
            if (Int(d["encode_type"]) == 1) text = Unb64(text);
            JsonObject v = null;
            try { v = JsonNode.Parse(text ?? "") as JsonObject; } catch (Exception) { }
            switch (Int(d["type"]))
            {
                case 997:
                    if (Int(w["pgamobilestatus"]) == 1) Change(p, id, "pgamobilestatus", 2);
                    break;
                case 8:
                    SetDate(p, id, Str(v?["new_appointment"]));
                    break;
                case 999:
                    int completion = Int(v?["completion_type"]);
                    if (completion == 0) Change(p, id, "pgamobilestatus", 3);
                    if (completion == 1 || completion == 2) SetDate(p, id, Str(v?["new_appointment_date"]));
                    if (completion == 2 || completion == 4) Change(p, id, "idemploy", 0);
                    if (completion == 3) Change(p, id, "pendingfinalizeinpgawebcol", 1);
                    break;
            }
            return Ok(true, token, prov);
        }

        static void SetDate(JsonObject p, int id, string date)
        {
            if (!DateTimeOffset.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) || d.Year < 2000) return;
            Change(p, id, "hour", d.DateTime.ToString("HH:mm", CultureInfo.InvariantCulture));
            Change(p, id, "appointmentdate", d.DateTime.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
        }

        /// <summary>Stores an uploaded document; its member names are matched loosely. Answers its id, 0 when there is no file.</summary>
        static (int, string) AddDocument(JsonObject p, JsonObject par, int emp, string token, string prov)
        {
            int id = Int(Field(par, "idremote", "idmasterdetail", "idappointment"));
            JsonObject w = Assigned(p, id, emp);
            if (w == null) return Ok(null, token, prov, 1, NotAssigned);
            string b64 = Str(Field(par, "base64"));
            if (string.IsNullOrWhiteSpace(b64)) return Ok(0, token, prov);
            int docId = NextId();
            Documents.Add(new JsonObject
            {
                ["id"] = docId,
                ["provider"] = Str(p["uid"]),
                ["idmasterdetail"] = id,
                ["idclaim"] = Int(w["idclaim"]),
                ["type"] = Int(Field(par, "type")),
                ["category"] = Int(Field(par, "category")),
                ["description"] = Str(Field(par, "description")),
                ["filename"] = Str(Field(par, "filename", "name")),
                ["base64"] = b64
            });
            return Ok(docId, token, prov);
        }

        static JsonObject Detail(int id, JsonArray lines, bool locked) => new JsonObject
        {
            ["id"] = id,
            ["locked"] = locked,
            ["user_can_unlock"] = true,
            ["lines"] = lines.DeepClone()
        };

        static JsonObject MasterDetail(JsonObject p, int tmpId, TmpDetail tmp, int id = 0)
        {
            id = tmp?.WorkOrder ?? id;
            JsonObject w = WorkOrder(p, id);
            bool locked = Tmp.Values.Any(x => x.Locked && x.Provider == Str(p["uid"]) && x.WorkOrder == id);
            return new JsonObject
            {
                ["tmpidmasterdetail"] = tmpId,
                ["tmpmasterdetail"] = tmp == null ? null : Detail(tmpId, tmp.Lines, tmp.Locked),
                ["idmasterdetail"] = id,
                ["masterdetail"] = Detail(id, w["lines"].AsArray(), locked)
            };
        }

        /// <summary>detail_lines entries either add a line from a scale (id_scale, linequantity, idtype) or delete the line at pos_line.</summary>
        static (int, string) Modify(JsonObject p, JsonObject par, string token, string prov)
        {
            int tmpId = Int(par["tmpidmasterdetail"]);
            if (!Tmp.TryGetValue(tmpId, out TmpDetail tmp)) return Ok(null, token, prov, 1, "Temporary detail not found");
            foreach (JsonObject v in Arr(par, "values").OfType<JsonObject>().Where(v => Str(v["name"]) == "detail_lines"))
            {
                foreach (JsonArray line in Arr(v, "value").OfType<JsonArray>())
                {
                    var f = line.OfType<JsonObject>().ToDictionary(x => Str(x["name"]), x => Str(x["value"]));
                    if (f.ContainsKey("delete_line"))
                    {
                        int pos = int.TryParse(f.GetValueOrDefault("pos_line"), out int n) ? n : -1;
                        if (pos >= 0 && pos < tmp.Lines.Count) tmp.Lines.RemoveAt(pos);
                        continue;
                    }
                    JsonObject scale = Arr(p, "scales").OfType<JsonObject>().FirstOrDefault(s => Str(s["id"]) == f.GetValueOrDefault("id_scale"));
                    double qty = double.TryParse((f.GetValueOrDefault("linequantity") ?? "").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double qd) ? qd : 0;
                    tmp.Lines.Add(new JsonObject
                    {
                        ["id_line"] = NextId(),
                        ["id_scale"] = Int(scale?["id"]),
                        ["id_material"] = 0,
                        ["ref_tipoline"] = int.TryParse(f.GetValueOrDefault("idtype"), out int tp) ? tp : Int(scale?["idtype"]),
                        ["linenumber"] = 0,
                        ["linedescription"] = Str(scale?["description"]) ?? "",
                        ["linecode"] = Str(scale?["code"]) ?? "",
                        ["linequantity"] = f.GetValueOrDefault("linequantity") ?? "0",
                        ["total_amount"] = Math.Round((decimal)(qty * Num(scale?["price"])), 2)
                    });
                }
            }
            for (int i = 0; i < tmp.Lines.Count; i++) tmp.Lines[i]["linenumber"] = i + 1;
            return Ok(MasterDetail(p, tmpId, tmp), token, prov);
        }
    }
}
