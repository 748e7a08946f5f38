// Stand-in for the three outside services the app calls, on one port (start it with
// --urls http://127.0.0.1:PORT; --data FILE loads another data file):
// - the company's CMS web API that CMSWebAPIProvider calls: /api/{controller}/{action}/{id},
//   basic authorization with the data file's User and Password, project in the ProjectID header;
// - the APIXU weather API that APIXUWeatherAPI calls: /weather/search.json, /weather/history.json;
// - the update service that UpdateServiceProvider calls: /update/version, /update/{file}.
// State is loaded from data.json beside the program and kept in memory; every write changes what
// later reads return. Dates written "today" or "today-3" in the data file are taken relative to
// the day the server starts.
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

const int RecentDays = 14;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

string dataPath = app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
JsonObject state = JsonNode.Parse(File.ReadAllText(dataPath))!.AsObject();
ResolveDays(state);
JsonObject collections = state["Collections"]!.AsObject();
JsonObject files = state["Files"]!.AsObject();
object gate = new();

// The lists that a parent item carries in its JSON, kept as collections of their own and linked
// by the key that names the parent.
var children = new Dictionary<string, (string Property, string Collection, string Key)[]>
{
    ["dailyreports"] = [("Workers", "workers", "DailyReportID"), ("WorkItems", "workitems", "DailyReportID"),
        ("MachineOperations", "machineoperations", "DailyReportID"), ("MaterialDeliveries", "materialdeliveries", "DailyReportID")],
    ["deficiencies"] = [("DeficiencyCausers", "causers", "DeficiencyID")],
    ["qclists"] = [("QCItems", "qcitems", "QCListID")],
};

app.Map("/api/{controller}/{action}/{id?}", async (HttpContext context, string action, string? id) =>
{
    using var body = new MemoryStream();
    await context.Request.Body.CopyToAsync(body);
    lock (gate)
    {
        return Cms(context.Request, action.ToLowerInvariant(), id, body.ToArray());
    }
});

app.MapGet("/weather/search.json", (string? q) =>
{
    lock (gate)
    {
        var towns = state["Towns"]!.AsArray().Where(x => Str(x, "name")!.Contains(q ?? "", StringComparison.OrdinalIgnoreCase)).ToList();
        return towns.Count == 0 ? WeatherError(1006, "No matching location found.") : Json(new JsonArray(towns.Select(x => x!.DeepClone()).ToArray()));
    }
});

app.MapGet("/weather/history.json", (string? q, string? dt) =>
{
    lock (gate)
    {
        JsonNode? town = state["Towns"]!.AsArray().FirstOrDefault(x => string.Equals(Str(x, "name"), q, StringComparison.OrdinalIgnoreCase));
        if (town == null)
            return WeatherError(1006, "No matching location found.");
        if (!DateTime.TryParseExact(dt, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime day))
            return WeatherError(1007, "Parameter dt is not a date (yyyy-MM-dd).");
        JsonNode? weather = state["Weather"]!.AsArray().FirstOrDefault(x => Str(x, "town") == Str(town, "name") && Date(x, "date") == day);
        if (weather == null)
            return WeatherError(1008, "No weather data found for this date.");
        return Json(new JsonObject
        {
            ["location"] = town.DeepClone(),
            ["forecast"] = new JsonObject { ["forecastday"] = new JsonArray(new JsonObject { ["date"] = dt, ["day"] = weather["day"]!.DeepClone() }) }
        });
    }
});

app.MapGet("/update/{name}", (string name) =>
{
    lock (gate)
    {
        if (name == "version")
            return Results.Text(Str(state, "LatestVersion"));
        JsonNode update = state["UpdateFile"]!;
        return name == Str(update, "Name") ? Results.Bytes(Convert.FromBase64String(Str(update, "Content")!), "application/octet-stream") : Results.NotFound();
    }
});

app.Run();

IResult Cms(HttpRequest request, string action, string? id, byte[] body)
{
    string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Str(state, "User") + ":" + Str(state, "Password")));
    if (request.Headers.Authorization.ToString() != expected)
        return Error(401, "The user name or password is wrong.");
    int? project = int.TryParse(request.Headers["ProjectID"], out int p) ? p : null;

    switch (request.Method)
    {
        case "GET" when action == "apiversion":
            return Json(JsonValue.Create(Str(state, "APIVersion")));
        case "GET" when action is "downloadphoto" or "downloaddrawing":
            return files[FileKey(id)] is JsonNode file ? Results.Bytes(Convert.FromBase64String(file.GetValue<string>()), "application/octet-stream") : Error(404, "The file was not found.");
        case "GET":
            return Read(action, id, project);
        case "POST" when action == "uploadphoto":
            string guid = Guid.NewGuid().ToString();
            files[guid] = Convert.ToBase64String(body);
            return Json(JsonValue.Create(guid));
    }

    // Writes name the item's type, e.g. DailyReports/Worker is kept in "workers".
    string name = Plural(action);
    if (collections[name] is not JsonArray list)
        return Error(404, $"There is no {action}.");
    JsonObject? item = null;
    if (request.Method != "DELETE")
    {
        item = body.Length == 0 ? null : JsonNode.Parse(body)?.AsObject();
        if (item == null)
            return Error(400, "The request has no item.");
        item.Remove("ObjectState");
        foreach (var child in children.GetValueOrDefault(name, []))
            item.Remove(child.Property);
        // A photo's checksum is that of the file uploaded under its GUID.
        if (files[FileKey(Str(item, "GUID"))] is JsonNode file)
            item["CRC"] = Crc32(Convert.FromBase64String(file.GetValue<string>()));
    }

    if (request.Method == "POST")
    {
        item!["ID"] = list.Select(x => Int(x, "ID") ?? 0).DefaultIfEmpty(0).Max() + 1;
        item["ProjectID"] = project;
        list.Add(item);
        return Json(item, 201);
    }

    JsonNode? old = list.FirstOrDefault(x => Int(x, "ID")?.ToString() == id && InProject(x, project));
    if (old == null)
        return Error(404, $"There is no {action} {id}.");
    int index = list.IndexOf(old);
    if (request.Method == "PUT")
    {
        item!["ID"] = Int(old, "ID");
        item["ProjectID"] = Int(old, "ProjectID");
        list[index] = item;
        return Results.NoContent();
    }
    if (request.Method == "DELETE")
    {
        list.RemoveAt(index);
        foreach (var child in children.GetValueOrDefault(name, []))
        {
            JsonArray childList = collections[child.Collection]!.AsArray();
            foreach (JsonNode? row in childList.Where(x => Int(x, child.Key) == Int(old, "ID")).ToList())
                childList.Remove(row);
        }
        return Results.Accepted();
    }
    return Error(405, $"{request.Method} is not served.");
}

// Reads: "recent" and "open" before a list's name filter it; a singular name with an ID gives
// one item (general/project/3); an ID after the drawings list picks their drawing kind.
IResult Read(string action, string? id, int? project)
{
    string filter = action.StartsWith("recent") ? "recent" : action.StartsWith("open") ? "open" : "";
    string name = action[filter.Length..];
    if (collections[name] is not JsonArray list)
    {
        JsonNode? single = collections[Plural(name)]?.AsArray().FirstOrDefault(x => Int(x, "ID")?.ToString() == id && InProject(x, project));
        return single == null ? Error(404, $"There is no {name} {id}.") : Json(Compose(Plural(name), single));
    }

    IEnumerable<JsonNode?> items = list.Where(x => InProject(x, project));
    if (id != null)
        items = items.Where(x => Int(x, "DrawingKindID")?.ToString() == id);
    if (filter == "recent")
        items = items.Where(x => Date(x, "Day") >= DateTime.Today.AddDays(-RecentDays));
    if (filter == "open" && name == "deficiencies")
    {
        var closed = collections["deficiencystatuses"]!.AsArray().Where(x => x?["Closed"]?.GetValue<bool>() == true).Select(x => Int(x, "ID")).ToList();
        items = items.Where(x => !closed.Contains(Int(x, "StatusID")));
    }
    if (filter == "open" && name == "qclists")
        items = items.Where(x => Date(x, "CheckedOn") == null);
    return Json(new JsonArray(items.Select(x => Compose(name, x!)).ToArray()));
}

// A copy of the item with its child lists filled in.
JsonNode Compose(string name, JsonNode item)
{
    JsonNode copy = item.DeepClone();
    foreach (var child in children.GetValueOrDefault(name, []))
        copy[child.Property] = new JsonArray(collections[child.Collection]!.AsArray().Where(x => Int(x, child.Key) == Int(item, "ID")).Select(x => x!.DeepClone()).ToArray());
    return copy;
}

// Items that name no project are shared by all projects.
static bool InProject(JsonNode? item, int? project) => item?["ProjectID"] is null || Int(item, "ProjectID") == project;

static string Plural(string name) => name.EndsWith('y') ? name[..^1] + "ies" : name + "s";

static string FileKey(string? guid) => Guid.TryParse(guid, out Guid g) ? g.ToString() : "";

static string? Str(JsonNode? item, string key) => item?[key] is JsonValue v && v.TryGetValue(out string? s) ? s : null;

static int? Int(JsonNode? item, string key) => item?[key] is JsonValue v && v.TryGetValue(out int i) ? i : null;

static DateTime? Date(JsonNode? item, string key) => DateTime.TryParse(Str(item, key), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) ? d.Date : null;

// Content-Length is always sent: the app reads a created item only when it is given.
static IResult Json(JsonNode? node, int status = 200) => Results.Text(node?.ToJsonString() ?? "null", "application/json", Encoding.UTF8, status);

static IResult Error(int status, string message) => Json(new JsonObject { ["Message"] = message }, status);

static IResult WeatherError(int code, string message) => Json(new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } }, 400);

static uint Crc32(byte[] bytes)
{
    uint crc = 0xFFFFFFFF;
    foreach (byte b in bytes)
    {
        crc ^= b;
        for (int bit = 0; bit < 8; bit++)
            crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
    }
    return ~crc;
}

// Replaces each "today", "today+N" or "today-N" string with that day's date.
static void ResolveDays(JsonNode? node)
{
    IEnumerable<(JsonNode? Value, Action<JsonNode> Set)> slots = node switch
    {
        JsonObject o => o.ToList().Select(x => (x.Value, (Action<JsonNode>)(v => o[x.Key] = v))),
        JsonArray a => a.Select((x, i) => (x, (Action<JsonNode>)(v => a[i] = v))).ToList(),
        _ => []
    };
    foreach (var (value, set) in slots)
    {
        if (value is JsonValue v && v.TryGetValue(out string? s) && Regex.Match(s, @"^today([+-]\d+)?$") is { Success: true } m)
            set(JsonValue.Create(DateTime.Today.AddDays(m.Groups[1].Success ? int.Parse(m.Groups[1].Value) : 0).ToString("yyyy-MM-ddT00:00:00")));
        else
            ResolveDays(value);
    }
}
