// Stand-in for the EVRAFEN API server (ApiHandler.BaseUrl): login, refresh, satellites, TLEs, ground stations, overpasses, ACE telemetry and space weather, answered from the files in Data/.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

var app = WebApplication.CreateBuilder(args).Build();
var dataDir = Path.Combine(AppContext.BaseDirectory, "Data");
var users = Load("users.json");
var catalogue = Load("catalogue.json");
var groundStations = Load("groundstations.json");
var passes = Load("passes.json").Select(ExpandPass).OrderBy(p => (string)p["aos"]).ToList();
var spaceWeather = Load("spaceweather.json").OrderBy(r => Time(r["time"])).ToList();
var aceTelemetry = File.ReadAllLines(Path.Combine(dataDir, "ace_telemetry.csv")).Where(l => l.Length > 0).Select(l => l.Split(',')).ToList();
var accessLife = TimeSpan.FromMinutes(15);
var refreshLife = TimeSpan.FromDays(30);
var jsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
var tokens = new ConcurrentDictionary<string, (string User, bool IsRefresh, DateTime Expires)>();

app.MapGet("/", () => Message(200, "EVRAFEN API stand-in"));
app.MapGet("/PatchNotes.txt", () => Results.Text(File.ReadAllText(Path.Combine(dataDir, "PatchNotes.txt"))));

app.MapPost("/login", async (HttpRequest request) =>
{
    var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
    string name = form?["username"], password = form?["password"];
    if (name == null || !users.Any(u => (string)u["username"] == name && (string)u["password"] == password))
    {
        return Message(401, "Bad username or password");
    }
    return Json(new JsonObject { ["access_token"] = NewToken(name, false), ["refresh_token"] = NewToken(name, true) });
});

app.MapGet("/refresh", (HttpContext context) =>
    Deny(context, true, out var user) ?? Json(new JsonObject { ["access_token"] = NewToken(user, false) }));

var api = app.MapGroup("").AddEndpointFilter(async (context, next) => Deny(context.HttpContext, false, out _) ?? await next(context));

api.MapGet("/spwx/status", () =>
{
    var latest = spaceWeather.LastOrDefault(r => Time(r["time"]) <= DateTime.UtcNow) ?? spaceWeather[0];
    var day = spaceWeather.Where(r => Time(r["time"]) <= Time(latest["time"]) && Time(r["time"]) > Time(latest["time"]).AddDays(-1)).ToList();
    var status = new JsonObject();
    foreach (var (key, field) in new[] { ("r_hazard", "xray_long"), ("s_hazard", "proton_10mev"), ("g_hazard", "kp") })
    {
        status[key] = (double)latest[field];
        status[key + "_max"] = day.Max(r => (double)r[field]);
    }
    return Json(new JsonObject { ["status"] = status });
});

api.MapGet("/satellite", (HttpRequest request) => Paged(request, "sat_results", catalogue.Select(SatResult)));
api.MapGet("/satellite/{id}", (string id) =>
    FindSatellite(id) is JsonNode sat ? Json(SatResult(sat)) : Message(404, $"Satellite {id} not found"));

api.MapGet("/tle/{id}", (string id) =>
    catalogue.FirstOrDefault(s => s["norad_cat_id"].ToString() == id) is JsonNode sat ? Json(TleResult(sat)) : Message(404, $"No TLE for {id}"));
api.MapGet("/tle", (HttpRequest request) =>
{
    string type = request.Query["type"], time = request.Query["time"];
    DateTime? since = DateTime.TryParseExact(time, new[] { "yyyyMMddHHmmss", "yyyyMMddHHmm", "yyyyMMdd" }, CultureInfo.InvariantCulture,
        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var t) ? t : null;
    if (!string.IsNullOrEmpty(time) && since == null)
    {
        return Message(400, $"Bad time {time}: expected yyyyMMddHHmm");
    }
    double? days = double.TryParse(request.Query["range"], NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;
    var tles = catalogue.Where(s =>
        (string.IsNullOrEmpty(type) || type == "ALL" || (string)s["object_type"] == type) &&
        (since == null || Time(s["last_updated"]) >= since) &&
        (since == null || days == null || Time(s["last_updated"]) <= since.Value.AddDays(days.Value)));
    return Paged(request, "tle_results", tles.Select(TleResult));
});

api.MapGet("/groundstation", (HttpRequest request) => Paged(request, "gs_results", groundStations.Select(GroundStationResult)));
api.MapGet("/groundstation/{id}", (string id) => WithStation(id, gs => GroundStationResult(gs)));
api.MapGet("/groundstation/{id}/status", (string id) => WithStation(id, gs => new JsonObject
{
    ["gs_id"] = id,
    ["status"] = gs["status"].DeepClone(),
    ["checked_at"] = DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture)
}));
api.MapGet("/groundstation/{id}/telecom", (string id) => WithStation(id, gs => gs["telecoms"].DeepClone()));
api.MapGet("/groundstation/{id}/command", (string id) =>
{
    if (FindStation(id) == null)
    {
        return Message(404, $"Ground station {id} not found");
    }
    var next = passes.FirstOrDefault(p => (string)p["gs_id"] == id && (string)p["source"] != "api-autogen" && Time(p["los"]) >= DateTime.UtcNow);
    return next == null ? Message(404, $"No command queued for {id}") : Json(new JsonObject
    {
        ["gs_id"] = id,
        ["command"] = "TRACK",
        ["sat_id"] = next["sat_id"].DeepClone(),
        ["overpass_id"] = next["id"].DeepClone(),
        ["start_time"] = next["aos"].DeepClone(),
        ["end_time"] = next["los"].DeepClone()
    });
});

api.MapGet("/overpass", (HttpRequest request) =>
{
    string satId = request.Query["sat_id"], gsId = request.Query["gs_id"];
    DateTime start = DateTime.MinValue, end = DateTime.MaxValue;
    if ((!string.IsNullOrEmpty(request.Query["start_time"]) && !TryTime(request.Query["start_time"], out start)) ||
        (!string.IsNullOrEmpty(request.Query["end_time"]) && !TryTime(request.Query["end_time"], out end)))
    {
        return Message(400, "Bad start_time or end_time: expected ISO 8601");
    }
    var found = passes.Where(p =>
        (string.IsNullOrEmpty(satId) || (string)p["sat_id"] == satId) &&
        (string.IsNullOrEmpty(gsId) || (string)p["gs_id"] == gsId) &&
        Time(p["los"]) >= start && Time(p["aos"]) <= end);
    return Json(new JsonArray(found.Select(p => p.DeepClone()).ToArray()));
});

api.MapGet("/telemetry/ACE", (HttpRequest request) =>
{
    var formats = new[] { "yyyyMMddHHmmss" };
    var styles = DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal;
    if (!DateTime.TryParseExact(request.Query["start"], formats, CultureInfo.InvariantCulture, styles, out var start) ||
        !DateTime.TryParseExact(request.Query["end"], formats, CultureInfo.InvariantCulture, styles, out var end))
    {
        return Message(400, "Bad start or end: expected yyyyMMddHHmmss");
    }
    var ids = aceTelemetry[0];
    var rows = aceTelemetry.Skip(1).Where(r => Time(r[0]) >= start && Time(r[0]) <= end).Select(r =>
    {
        var data = new JsonObject();
        for (var i = 1; i < ids.Length; i++)
        {
            data[ids[i]] = double.Parse(r[i], CultureInfo.InvariantCulture);
        }
        return (JsonNode)new JsonObject { ["datetime"] = r[0], ["data"] = data };
    });
    return Json(new JsonObject { ["performanceData"] = new JsonArray(rows.ToArray()) });
});

app.Run();

JsonArray Load(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, name))).AsArray();

IResult Json(JsonNode body) => Results.Text(body.ToJsonString(jsonOptions), "application/json");

IResult Message(int status, string msg) => Results.Json(new { msg }, statusCode: status);

bool TryTime(string text, out DateTime time) => DateTime.TryParse(text, CultureInfo.InvariantCulture,
    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out time);

DateTime Time(object text) => TryTime(text.ToString(), out var time) ? time : throw new FormatException($"Bad time {text}");

string NewToken(string user, bool isRefresh)
{
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
    tokens[token] = (user, isRefresh, DateTime.UtcNow + (isRefresh ? refreshLife : accessLife));
    return token;
}

// Null when the request carries a live token of the wanted kind, else the error answer.
IResult Deny(HttpContext context, bool wantRefresh, out string user)
{
    user = null;
    string header = context.Request.Headers.Authorization;
    if (header == null || !header.StartsWith("Bearer ", StringComparison.Ordinal))
    {
        return Message(401, "Missing Authorization Header");
    }
    var token = header.Substring(7).Trim();
    if (!tokens.TryGetValue(token, out var entry))
    {
        return Message(401, "Invalid token");
    }
    if (entry.Expires < DateTime.UtcNow)
    {
        tokens.TryRemove(token, out _);
        return Message(401, "Token has expired");
    }
    if (entry.IsRefresh != wantRefresh)
    {
        return Message(422, wantRefresh ? "Only refresh tokens are allowed" : "Only access tokens are allowed");
    }
    user = entry.User;
    return null;
}

IResult Paged(HttpRequest request, string key, IEnumerable<JsonNode> items)
{
    var all = items.ToList();
    var size = int.TryParse(request.Query["page_size"], out var s) && s > 0 ? s : 10;
    var page = int.TryParse(request.Query["page"], out var p) && p > 0 ? p : 1;
    return Json(new JsonObject
    {
        ["page"] = page,
        ["page_size"] = size,
        ["total_pages"] = (all.Count + size - 1) / size,
        ["total_results"] = all.Count,
        [key] = new JsonArray(all.Skip((page - 1) * size).Take(size).ToArray())
    });
}

JsonObject Pick(JsonNode source, params string[] keys)
{
    var result = new JsonObject();
    foreach (var key in keys)
    {
        result[key] = source[key]?.DeepClone();
    }
    return result;
}

JsonNode FindSatellite(string id) => catalogue.FirstOrDefault(s => (string)s["sat_id"] == id || s["norad_cat_id"].ToString() == id);

JsonNode SatResult(JsonNode sat)
{
    var result = Pick(sat, "sat_id", "norad_cat_id", "object_type", "intldes");
    result["sat_name"] = sat["tle_line_0"].DeepClone();
    return result;
}

JsonNode TleResult(JsonNode sat) => Pick(sat, "norad_cat_id", "object_type", "tle_line_0", "tle_line_1", "tle_line_2", "last_updated");

JsonNode FindStation(string id) => groundStations.FirstOrDefault(gs => (string)gs["gs_id"] == id);

JsonNode GroundStationResult(JsonNode gs) => Pick(gs, "gs_id", "gs_name", "latitude", "longitude", "altitude", "commission_date", "telecoms");

IResult WithStation(string id, Func<JsonNode, JsonNode> answer) =>
    FindStation(id) is JsonNode gs ? Json(answer(gs)) : Message(404, $"Ground station {id} not found");

// A recorded pass holds its start, its sample step and one azimuth/elevation row a sample; the rest follows from them.
JsonNode ExpandPass(JsonNode pass)
{
    var start = Time(pass["start"]);
    var rows = pass["azel"].AsArray();
    var times = Enumerable.Range(0, rows.Count).Select(i => start.AddSeconds(i * (int)pass["step"]).ToString("s", CultureInfo.InvariantCulture)).ToList();
    var result = Pick(pass, "id", "sat_id", "gs_id", "source");
    result["aos"] = times[0];
    result["los"] = times[^1];
    result["maximum_el"] = rows.Max(r => (double)r[1]);
    result["azimuth_elevation"] = rows.DeepClone();
    result["timestamps"] = new JsonArray(times.Select(t => (JsonNode)t).ToArray());
    return result;
}
