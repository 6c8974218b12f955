// Stands in for the sign-in and licence server: users, sessions, provider tokens, FCM tokens,
// password reset, provider list, session check and the application check (always refused).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using static Server.State;

namespace Server
{
    internal static class Licence
    {
        static readonly string[] UserFields = { "user", "password", "name", "surname", "phone", "uid", "creationDate", "idSecurityQuestion", "answerSecurityQuestion", "imageprofile" };

        static (int, string) Ok(JsonNode response) => (200, Text(Reply(response)));

        static (int, string) Fail(int code, string message) => (code, Text(Reply(null, null, null, code, message)));

        public static (int, string) Handle(Req r, string[] s)
        {
            // Paths may keep the original base (".../ws/api/"): what follows it is the call.
            int api = Array.IndexOf(s, "api");
            if (api > 0 && s[api - 1] == "ws") s = s.Skip(api + 1).ToArray();
            string m = r.Method, a = s.ElementAtOrDefault(0), b = s.ElementAtOrDefault(1), c = s.ElementAtOrDefault(2);

            if (m == "GET" && a == "system" && b == "isonline") return Ok(true);
            if (m == "GET" && a == "applications" && b == "isenabled") return Ok(false);
            if (m == "POST" && a == "users" && b == null) return Register(r);
            if (m == "GET" && a == "users" && c == "check") return Ok(Users.ContainsKey(b));
            if (m == "POST" && a == "users" && c == "requestpasswordchangetoken") return PasswordToken(r, b);
            if (m == "POST" && a == "users" && c == "requestnewpassword") return NewPassword(r, b);
            if (m == "POST" && a == "sessions" && b == "checksessionidentifier") return CheckSession(r);

            var (name, password) = Basic(r.Auth);
            if (name == null || !Users.TryGetValue(name, out JsonObject user) || Str(user["password"]) != password) return Fail(401, "User is not valid");
            string email = Str(user["user"]);

            if (a == "users" && b != null && c == null && !string.Equals(b, email, StringComparison.OrdinalIgnoreCase)) return Fail(401, "User is not valid");
            if (m == "GET" && a == "users" && c == null) return Ok(UserOut(user));
            if (m == "PUT" && a == "users" && c == null) return Modify(r, user);
            if (a != "sessions") return Fail(404, "Not found");
            if (m == "GET" && b == null) return Ok(new JsonArray(Sessions.Values.Where(x => x.User == email).Select(x => (JsonNode)Lite(x)).ToArray()));
            if (m == "POST" && b == null) return NewSession(r, email);
            if (m == "POST" && b == "setIdDevicebySession") return SetDevice(r, email);
            if (m == "POST" && b == "reports")
            {
                Reports.Add(JsonNode.Parse(r.Body));
                return Ok(true);
            }

            Sessions.TryGetValue(Unb64(b), out Session session);
            if (session == null || session.User != email) return Fail(404, "Session not found");
            if (m == "GET" && c == null) return Ok(Extended(session, r));
            if (m == "DELETE" && c == null)
            {
                Sessions.Remove(session.Id);
                foreach (var t in Tokens.Values.Where(t => t.Session == session.Id).ToList()) Tokens.Remove(t.Value);
                return Ok(true);
            }
            if (m == "PUT" && c == "syncinbackground")
            {
                session.SyncInBackground = Bool(Form(r.Body).GetValueOrDefault("value"));
                return Ok(true);
            }
            if (m == "PUT" && c == "fcmtoken")
            {
                session.Fcm = Form(r.Body).GetValueOrDefault("fcmtoken");
                return Ok(new JsonObject());
            }
            if (m == "GET" && s.Length >= 5 && s[^2] == "token" && s[^1] == "extendinfo") return GetToken(session, c, Bool(r.Query["force"].ToString()));
            return Fail(404, "Not found");
        }

        static JsonObject UserOut(JsonObject u)
        {
            var o = new JsonObject();
            foreach (string f in UserFields) o[f] = u[f]?.DeepClone();
            return o;
        }

        static (int, string) Register(Req r)
        {
            JsonObject p = JsonNode.Parse(r.Body)?["parameters"] as JsonObject;
            string email = Str(p?["user"]);
            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(Str(p["password"]))) return Fail(400, "User and password are required");
            if (Users.ContainsKey(email)) return Fail(409, "User already exists");
            JsonObject u = UserOut(p);
            if (string.IsNullOrEmpty(Str(u["uid"]))) u["uid"] = Guid.NewGuid().ToString("N");
            Users[email] = u;
            return Ok(UserOut(u));
        }

        static (int, string) Modify(Req r, JsonObject user)
        {
            JsonObject p = JsonNode.Parse(r.Body)?["parameters"] as JsonObject ?? new JsonObject();
            foreach (string f in new[] { "name", "surname", "phone", "imageprofile" })
            {
                if (p.ContainsKey(f)) user[f] = p[f]?.DeepClone();
            }
            if (!string.IsNullOrEmpty(Str(p["password"]))) user["password"] = Str(p["password"]);
            return Ok(UserOut(user));
        }

        static (int, string) PasswordToken(Req r, string email)
        {
            if (email == null || !Users.TryGetValue(email, out JsonObject u)) return Fail(404, "User not found");
            var f = Form(r.Body);
            if (Unb64(f.GetValueOrDefault("idsecurityquestion")) != Str(u["idSecurityQuestion"]) || Unb64(f.GetValueOrDefault("answersecurityquestion")) != Str(u["answerSecurityQuestion"]))
                return Fail(400, "The security question or its answer is not valid");
            string token = string.Concat(Enumerable.Range(0, 8).Select(i => "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[RandomNumberGenerator.GetInt32(32)]));
            PasswordTokens[email] = (token, DateTime.Now.AddHours(24));
            Console.WriteLine("password change token for " + email + ": " + token);
            return Ok(new JsonObject());
        }

        static (int, string) NewPassword(Req r, string email)
        {
            var f = Form(r.Body);
            if (email == null || !Users.TryGetValue(email, out JsonObject u) || !PasswordTokens.TryGetValue(email, out var t)
                || t.Expires < DateTime.Now || !string.Equals(t.Value, Unb64(f.GetValueOrDefault("token")), StringComparison.OrdinalIgnoreCase))
                return Fail(400, "The token is not valid");
            u["password"] = Unb64(f.GetValueOrDefault("newpassword"));
            PasswordTokens.Remove(email);
            return Ok(true);
        }

        static (int, string) CheckSession(Req r)
        {
            var f = Form(r.Body);
            if (!Sessions.TryGetValue(Unb64(f.GetValueOrDefault("session")), out Session s) || !Users.ContainsKey(s.User)) return Ok(false);
            s.LastCheck = DateTime.Now;
            s.AppVersion = Unb64(f.GetValueOrDefault("appversion"));
            s.OsType = Unb64(f.GetValueOrDefault("ostype"));
            s.OsVersion = Unb64(f.GetValueOrDefault("osversion"));
            return Ok(true);
        }

        static (int, string) NewSession(Req r, string email)
        {
            var f = Form(r.Body);
            var s = new Session
            {
                Id = Guid.NewGuid().ToString("N"),
                User = email,
                Description = f.GetValueOrDefault("description") ?? "",
                Fcm = f.GetValueOrDefault("firebase_token"),
                IdDevice = f.GetValueOrDefault("id_device"),
                LastCheck = DateTime.Now
            };
            Sessions[s.Id] = s;
            return Ok(Lite(s));
        }

        static (int, string) SetDevice(Req r, string email)
        {
            JsonObject p = JsonNode.Parse(r.Body)?["parameters"] as JsonObject ?? new JsonObject();
            if (!Sessions.TryGetValue(Str(p["identifier"]) ?? "", out Session s) || s.User != email) return Ok(false);
            s.IdDevice = Str(p["IdDevice"]);
            s.Description = Str(p["description"]) ?? s.Description;
            s.LastCheck = DateTime.Now;
            return Ok(true);
        }

        static int Ttl => Data["tokenTtl"] == null ? 60 : Int(Data["tokenTtl"]);

        static JsonObject Lite(Session s) => new JsonObject
        {
            ["description"] = s.Description,
            ["identifier"] = s.Id,
            ["lastCheck"] = Date(s.LastCheck),
            ["ttl"] = Ttl,
            ["IdDevice"] = s.IdDevice,
            ["providers"] = new JsonArray(ProvidersOf(s.User).Select(p => (JsonNode)Str(p["name"])).ToArray())
        };

        static JsonObject Extended(Session s, Req r) => new JsonObject
        {
            ["description"] = s.Description,
            ["identifier"] = s.Id,
            ["lastCheck"] = Date(s.LastCheck),
            ["ttl"] = Ttl,
            ["providers"] = new JsonArray(ProvidersOf(s.User).Select(p => (JsonNode)new JsonObject
            {
                ["uid"] = Str(p["uid"]),
                ["name"] = Str(p["name"]),
                ["eMail"] = Str(p["eMail"]),
                ["endpoint"] = (Str(p["endpoint"]) ?? "").StartsWith("http") ? Str(p["endpoint"]) : r.BaseUrl + "/webapi/" + Str(p["uid"]),
                ["idProvider"] = Str(p["idProvider"]),
                ["isGroupCollaborators"] = Bool(p["isGroupCollaborators"])
            }).ToArray())
        };

        /// <summary>A valid token is handed back unless it is forced or has less than 11 minutes left; the TTL is in minutes, as the app reads it.</summary>
        static (int, string) GetToken(Session s, string provider, bool force)
        {
            if (!ProvidersOf(s.User).Any(p => Str(p["uid"]) == provider)) return Fail(403, "The provider is not enabled for this user");
            var old = Tokens.Values.Where(t => t.Session == s.Id && t.Provider == provider).ToList();
            Token valid = old.FirstOrDefault(t => t.Expires > DateTime.Now.AddMinutes(11));
            if (force || valid == null)
            {
                foreach (var t in old) Tokens.Remove(t.Value);
                valid = new Token { Value = Guid.NewGuid().ToString("N"), User = s.User, Session = s.Id, Provider = provider, Expires = DateTime.Now.AddMinutes(Ttl) };
                Tokens[valid.Value] = valid;
            }
            s.LastCheck = DateTime.Now;
            return Ok(new JsonObject { ["token"] = valid.Value, ["ttl"] = (int)Math.Round((valid.Expires - DateTime.Now).TotalMinutes) });
        }
    }
}
