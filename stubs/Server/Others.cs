// Stands in for the WebManager log sink, OpenWeather (current weather by postal code), Google
// geocoding/directions (from the data file's addresses) and the beta-update check.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using static Server.State;

namespace Server
{
    internal static class Others
    {
        /// <summary>POST keeps a log line (DTORequest&lt;DTOManager&gt;); GET lists the lines received.</summary>
        public static (int, string) Manager(Req r)
        {
            if (r.Method == "GET") return (200, Text(new JsonArray(ManagerLog.Select(x => (JsonNode)x.DeepClone()).ToArray())));
            JsonObject par = JsonNode.Parse(r.Body)?["parameters"] as JsonObject ?? new JsonObject();
            var line = new JsonObject { ["date"] = Date(DateTime.Now), ["user"] = Basic(r.Auth).User };
            foreach (var kv in par) line[kv.Key] = kv.Value?.DeepClone();
            ManagerLog.Add(line);
            string msg = (Str(par["message"]) ?? "").Replace('\n', ' ').Replace('\r', ' ');
            r.Note = "[" + Str(line["user"]) + " type " + Str(par["type"]) + "] " + (msg.Length > 160 ? msg.Substring(0, 160) + "..." : msg) + " ";
            return (200, Text(Reply(new JsonObject())));
        }

        /// <summary>?zip=CODE,country&amp;units=metric|imperial (Kelvin otherwise), from the data file's "weather" by postal code.</summary>
        public static (int, string) Weather(Req r)
        {
            string zip = r.Query["zip"].ToString().Split(',')[0].Trim();
            if (zip == "") return (400, Text(new JsonObject { ["cod"] = "400", ["message"] = "Nothing to geocode" }));
            if (Data["weather"]?[zip] is not JsonObject w) return (404, Text(new JsonObject { ["cod"] = "404", ["message"] = "city not found" }));
            string units = r.Query["units"].ToString();
            Func<string, double> temp = k => Math.Round(units == "metric" ? Num(w[k]) : units == "imperial" ? Num(w[k]) * 9 / 5 + 32 : Num(w[k]) + 273.15, 2);
            var reply = new JsonObject
            {
                ["weather"] = new JsonArray(new JsonObject { ["main"] = Str(w["main"]), ["description"] = Str(w["description"]) }),
                ["main"] = new JsonObject { ["temp"] = temp("temp"), ["temp_min"] = temp("temp_min"), ["temp_max"] = temp("temp_max"), ["humidity"] = Int(w["humidity"]) },
                ["wind"] = new JsonObject { ["speed"] = Num(w["wind"]) },
                ["name"] = Str(w["name"]) ?? "",
                ["cod"] = 200
            };
            return (200, Text(reply));
        }

        static bool Point(string s, out double lat, out double lng)
        {
            string[] p = (s ?? "").Split(',');
            lat = lng = 0;
            return p.Length == 2 && double.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat) && double.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lng);
        }

        static double Metres(double lat1, double lng1, double lat2, double lng2)
        {
            double r = Math.PI / 180, a = Math.Pow(Math.Sin((lat2 - lat1) * r / 2), 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Pow(Math.Sin((lng2 - lng1) * r / 2), 2);
            return 2 * 6371000 * Math.Asin(Math.Sqrt(a));
        }

        static JsonObject Component(string name, params string[] types) =>
            new JsonObject { ["long_name"] = name, ["short_name"] = name, ["types"] = new JsonArray(types.Select(t => (JsonNode)t).ToArray()) };

        static JsonObject Result(JsonObject a, string type, string formatted) => new JsonObject
        {
            ["address_components"] = new JsonArray(
                Component(Str(a["address"]), "route"), Component(Str(a["postalcode"]), "postal_code"), Component(Str(a["city"]), "locality", "political"),
                Component(Str(a["province"]), "administrative_area_level_2", "political"), Component(Str(a["country"]), "country", "political")),
            ["formatted_address"] = formatted,
            ["geometry"] = new JsonObject { ["location"] = new JsonObject { ["lat"] = Num(a["lat"]), ["lng"] = Num(a["lng"]) } },
            ["types"] = new JsonArray(type)
        };

        /// <summary>geocode: by address, the data file's address whose street (else postal code) the text holds; by latlng, the data file's address nearest the point (within 25 km), as street address, premise, postal code and locality results. directions: one straight step.</summary>
        public static (int, string) Google(Req r, string[] s)
        {
            if (s.Contains("directions"))
            {
                if (!Point(r.Query["origin"], out double la1, out double ln1) || !Point(r.Query["destination"], out double la2, out double ln2))
                    return (200, Text(new JsonObject { ["routes"] = new JsonArray(), ["status"] = "INVALID_REQUEST", ["error_message"] = "Invalid origin or destination" }));
                var step = new JsonObject { ["start_location"] = new JsonObject { ["lat"] = la1, ["lng"] = ln1 }, ["end_location"] = new JsonObject { ["lat"] = la2, ["lng"] = ln2 } };
                var leg = new JsonObject { ["steps"] = new JsonArray(step), ["distance"] = new JsonObject { ["value"] = (int)Metres(la1, ln1, la2, ln2) } };
                return (200, Text(new JsonObject { ["routes"] = new JsonArray(new JsonObject { ["legs"] = new JsonArray(leg) }), ["status"] = "OK" }));
            }
            string q = r.Query["address"].ToString();
            if (q != "")
            {
                var all = Arr(Data, "addresses").OfType<JsonObject>();
                Func<JsonObject, string, bool> has = (x, k) => !string.IsNullOrEmpty(Str(x[k])) && q.Contains(Str(x[k]), StringComparison.OrdinalIgnoreCase);
                JsonObject street = all.FirstOrDefault(x => has(x, "address")), zone = street ?? all.FirstOrDefault(x => has(x, "postalcode"));
                if (zone == null) return (200, Text(new JsonObject { ["results"] = new JsonArray(), ["status"] = "ZERO_RESULTS" }));
                return (200, Text(new JsonObject { ["results"] = new JsonArray(street != null
                    ? Result(zone, "street_address", $"{Str(zone["address"])}, {Str(zone["postalcode"])} {Str(zone["city"])}, {Str(zone["province"])}, {Str(zone["country"])}")
                    : Result(zone, "postal_code", $"{Str(zone["postalcode"])} {Str(zone["city"])}, {Str(zone["country"])}")), ["status"] = "OK" }));
            }
            if (!Point(r.Query["latlng"], out double lat, out double lng))
                return (200, Text(new JsonObject { ["results"] = new JsonArray(), ["status"] = "INVALID_REQUEST", ["error_message"] = "Invalid latlng" }));
            JsonObject a = Arr(Data, "addresses").OfType<JsonObject>()
                .Select(x => (x, d: Metres(lat, lng, Num(x["lat"]), Num(x["lng"])))).Where(x => x.d < 25000).OrderBy(x => x.d).Select(x => x.x).FirstOrDefault();
            if (a == null) return (200, Text(new JsonObject { ["results"] = new JsonArray(), ["status"] = "ZERO_RESULTS" }));
            string full = $"{Str(a["address"])}, {Str(a["postalcode"])} {Str(a["city"])}, {Str(a["province"])}, {Str(a["country"])}";
            var results = new JsonArray(Result(a, "street_address", full), Result(a, "premise", full),
                Result(a, "postal_code", $"{Str(a["postalcode"])} {Str(a["city"])}, {Str(a["country"])}"), Result(a, "locality", $"{Str(a["city"])}, {Str(a["country"])}"));
            return (200, Text(new JsonObject { ["results"] = results, ["status"] = "OK" }));
        }

        /// <summary>Form user, pass, version, so: answers the data file's beta URL when its version is newer than the one sent, else nothing.</summary>
        public static (int, string) Beta(Req r)
        {
            Dictionary<string, string> f = Form(r.Body);
            JsonNode beta = Data["beta"];
            string sent = f.GetValueOrDefault("version") ?? "", offered = Str(beta?["version"]) ?? "";
            bool newer = Version.TryParse(offered, out Version o) && Version.TryParse(sent, out Version v) ? o > v : string.CompareOrdinal(offered, sent) > 0;
            r.Note = "version " + sent + " ";
            return (200, beta != null && newer ? Str(beta["url"]) ?? "" : "");
        }
    }
}
