// Stand-in for the company's REST server, which can't be had here: every endpoint that the app
// calls, with its data in memory, listening where --urls says. It starts with one administrator
// account, admin / admin123, who has never agreed to the agreement.
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
// The app sends PascalCase bodies; answers keep the same names.
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();
var db = new Db();
db.Accounts.Add(new Account { Id = Guid.NewGuid().ToString(), UserName = "admin", Password = "admin123", Email = "admin@example.com", Name = "Admin", Enabled = true, Admin = true });

// Every api/... call needs the bearer token of a signed-in account.
app.Use(async (context, next) =>
{
    if (context.Request.Path.StartsWithSegments("/api", StringComparison.OrdinalIgnoreCase))
    {
        var header = context.Request.Headers.Authorization.ToString();
        Account? account = null;
        lock (db)
            if (header.StartsWith("Bearer ") && db.Tokens.TryGetValue(header.Substring(7), out var session) && session.Expires > DateTime.UtcNow)
                account = db.Accounts.FirstOrDefault(a => a.Id == session.AccountId);
        if (account == null)
        {
            context.Response.StatusCode = 401;
            return;
        }
        context.Items["account"] = account;
    }
    await next();
});
Account Caller(HttpContext context) => (Account)context.Items["account"]!;

// ---- accounts ----
app.MapPost("/token", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    lock (db)
    {
        var account = db.Accounts.FirstOrDefault(a => a.Enabled && a.UserName == form["username"] && a.Password == form["password"]);
        if (form["grant_type"] != "password" || account == null)
            return Results.Json(new Dictionary<string, object> { ["error"] = "invalid_grant" }, statusCode: 400);
        var token = Convert.ToHexString(Guid.NewGuid().ToByteArray()) + Convert.ToHexString(Guid.NewGuid().ToByteArray());
        var expires = DateTime.UtcNow.AddDays(14);
        db.Tokens[token] = (account.Id!, expires);
        return Results.Json(new Dictionary<string, object>
        {
            ["access_token"] = token,
            ["token_type"] = "bearer",
            ["expires_in"] = (int)TimeSpan.FromDays(14).TotalSeconds,
            [".expires"] = expires.ToString("R"),
        });
    }
});
app.MapGet("/api/account/userinfo", (HttpContext context) =>
{
    var a = Caller(context);
    return Results.Json(new { a.Id, a.UserName, a.Email, a.Admin, HasRegistered = true, a.LastAgreeDate });
});
app.MapPost("/api/account/AgreementAccepted", (HttpContext context) =>
{
    lock (db) Caller(context).LastAgreeDate = DateTime.UtcNow;
    return Results.Ok();
});
app.MapGet("/api/Account/AllUsers", () => { lock (db) return Results.Json(db.Accounts.Select(a => a.Public())); });
app.MapPost("/api/Account/Register", (Account body) =>
{
    lock (db)
    {
        body.Id = Guid.NewGuid().ToString();
        db.Accounts.Add(body);
        return Results.Json(body.Public());
    }
});
app.MapPut("/api/Account/UpdateUser", (string id, Account body) =>
{
    lock (db)
    {
        var a = db.Accounts.FirstOrDefault(a => a.Id == id);
        if (a == null) return Results.NotFound();
        (a.UserName, a.Email, a.Name, a.LastName, a.Phone, a.License, a.Notes, a.Enabled, a.Admin) =
            (body.UserName, body.Email, body.Name, body.LastName, body.Phone, body.License, body.Notes, body.Enabled, body.Admin);
        if (!string.IsNullOrEmpty(body.Password)) a.Password = body.Password;
        return Results.Json(a.Public());
    }
});

// ---- vehicles ----
app.MapGet("/api/Vehicles", () => { lock (db) return Results.Json(db.Vehicles.Rows); });
app.MapGet("/api/Vehicles/{id:int}", (int id) => { lock (db) return Answer(db.Vehicles.Find(id)); });
app.MapGet("/api/Vehicles/GetVehicleByQR", (string? id) =>
{
    lock (db) return Answer(db.Vehicles.Rows.FirstOrDefault(v => (string?)v["QRCode"] == id));
});
app.MapPost("/api/Vehicles", (JsonObject body) => { lock (db) return Answer(db.Vehicles.Add(body)); });
app.MapPut("/api/Vehicles/{id:int}", (int id, JsonObject body) => { lock (db) return Answer(db.Vehicles.Update(id, body)); });
app.MapDelete("/api/Vehicles/{id:int}", (int id) => { lock (db) return Answer(db.Vehicles.Remove(id)); });

// ---- inspections and work orders belong to a vehicle and a user, which answers carry nested ----
JsonObject AddOwned(Table table, JsonObject body, int vehicleId, string userId)
{
    var row = table.Add(body);
    row["VehicleId"] = vehicleId;
    row["UserId"] = userId;
    return row;
}
JsonObject WithOwners(JsonObject row)
{
    var o = row.DeepClone().AsObject();
    o["User"] = db.Accounts.FirstOrDefault(a => a.Id == (string?)row["UserId"])?.Node();
    o["Vehicle"] = db.Vehicles.Find((int?)row["VehicleId"])?.DeepClone();
    return o;
}

// ---- inspections and defects ----
JsonObject? InspectionOut(JsonObject? row)
{
    if (row == null) return null;
    var o = WithOwners(row);
    o["Defect"] = db.Defects.Find((int?)row["Defect_Id"])?.DeepClone();
    return o;
}
app.MapGet("/api/Inspections/Limited", (int offset, int limit, string? search) =>
{
    lock (db)
        return Results.Json(Db.Page(db.Inspections.Rows.Select(r => InspectionOut(r)!), offset, limit, search,
            o => [o["User"]?["UserName"], o["User"]?["Name"], o["User"]?["LastName"], o["Vehicle"]?["Make"], o["Vehicle"]?["Model"], o["Vehicle"]?["Plate"]]));
});
app.MapGet("/api/Inspections/TodayInspection", (int vehicleId, string userId) =>
{
    lock (db)
        return Answer(InspectionOut(db.Inspections.Rows.LastOrDefault(r => (int?)r["VehicleId"] == vehicleId && (string?)r["UserId"] == userId
            && r["DateAdded"]!.GetValue<DateTime>().ToLocalTime().Date == DateTime.Today)));
});
app.MapPost("/api/Inspections", (int vehicleId, string userId, JsonObject body) =>
{
    lock (db) return Answer(InspectionOut(AddOwned(db.Inspections, body, vehicleId, userId)));
});
app.MapPut("/api/Inspections/{id:int}", (int id, JsonObject body) => { lock (db) return Answer(InspectionOut(db.Inspections.Update(id, body))); });
app.MapDelete("/api/Inspections/{id:int}", (int id) => { lock (db) return Answer(db.Inspections.Remove(id)); });
app.MapPost("/api/Defects", (JsonObject body) => { lock (db) return Answer(db.Defects.Add(body)); });
app.MapPut("/api/Defects/{id:int}", (int id, JsonObject body) => { lock (db) return Answer(db.Defects.Update(id, body)); });

// ---- work orders and attachments ----
JsonObject? WorkOrderOut(JsonObject? row)
{
    if (row == null) return null;
    var o = WithOwners(row);
    var id = (int)row["Id"]!;
    o["Attachments"] = new JsonArray(db.Attachments.Where(a => a.WorkOrderId == id).Select(a => (JsonNode?)a.Node()).ToArray());
    return o;
}
app.MapGet("/api/WorkOrders/Limited", (int offset, int limit, string? search) =>
{
    lock (db)
        return Results.Json(Db.Page(db.WorkOrders.Rows.Select(r => WorkOrderOut(r)!), offset, limit, search,
            o => [o["Number"], o["Location"], o["Mission"], o["Notes"]]));
});
app.MapPost("/api/WorkOrders", (int vehicleId, string userId, JsonObject body) =>
{
    lock (db)
    {
        var row = AddOwned(db.WorkOrders, body, vehicleId, userId);
        row["TimeIn"] = row["DateAdded"]!.DeepClone();
        row["TimeOut"] = null;
        return Answer(WorkOrderOut(row));
    }
});
app.MapPut("/api/WorkOrders/{id:int}", (int id, bool? timeOut, JsonObject body) =>
{
    lock (db)
    {
        var row = db.WorkOrders.Update(id, body);
        if (row != null && timeOut == true) row["TimeOut"] = DateTime.UtcNow;
        return Answer(WorkOrderOut(row));
    }
});
app.MapDelete("/api/WorkOrders/{id:int}", (int id) =>
{
    lock (db)
    {
        db.Attachments.RemoveAll(a => a.WorkOrderId == id);
        return Answer(db.WorkOrders.Remove(id));
    }
});
app.MapPost("/api/Attachments", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var file = form.Files["file"];
    if (file == null) return Results.BadRequest();
    using var bytes = new MemoryStream();
    await file.CopyToAsync(bytes);
    int? Id(string key) => int.TryParse(form[key], out var n) ? n : null;
    lock (db)
    {
        var attachment = new Attachment
        {
            Id = db.NextAttachmentId++, Name = Path.GetFileName(file.FileName), DateAdded = DateTime.UtcNow, Bytes = bytes.ToArray(),
            WorkOrderId = Id("WorkOrderId"), VehicleId = Id("VehicleId"), DefectId = Id("DefectId"), UserId = form["UserId"].FirstOrDefault(),
        };
        db.Attachments.Add(attachment);
        return Answer(attachment.Node());
    }
});
app.MapDelete("/api/Attachments/{id:int}", (int id) =>
{
    lock (db)
    {
        var attachment = db.Attachments.FirstOrDefault(a => a.Id == id);
        if (attachment == null) return Results.NotFound();
        db.Attachments.Remove(attachment);
        return Answer(attachment.Node());
    }
});
app.MapGet("/documents/{name}", (string name) =>
{
    lock (db)
    {
        var attachment = db.Attachments.LastOrDefault(a => a.Name == name);
        return attachment == null ? Results.NotFound()
            : Results.File(attachment.Bytes, name.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ? "image/jpeg" : "application/octet-stream");
    }
});

// ---- reports: the lines of the report as plain text; the PDF drawing is not rebuilt ----
IResult Report(string title, string from, string to, IEnumerable<JsonObject> rows, string dateKey, Func<JsonObject, string> line)
{
    if (!DateTime.TryParse(from, CultureInfo.CurrentCulture, out var start) || !DateTime.TryParse(to, CultureInfo.CurrentCulture, out var end))
        return Results.BadRequest("from and to must be dates");
    var text = new StringBuilder($"{title} {start:yyyy-MM-dd} to {end:yyyy-MM-dd}\n");
    foreach (var row in rows.Where(r => r[dateKey]!.GetValue<DateTime>().ToLocalTime().Date >= start.Date && r[dateKey]!.GetValue<DateTime>().ToLocalTime().Date <= end.Date))
        text.Append(line(row)).Append('\n');
    return Results.Text(text.ToString());
}
string When(JsonNode? date) => date == null ? "-" : date.GetValue<DateTime>().ToLocalTime().ToString("yyyy-MM-dd HH:mm");
string InspectionLine(JsonObject o) =>
    $"{When(o["DateAdded"])} {o["User"]?["UserName"]} {o["Vehicle"]?["Make"]} {o["Vehicle"]?["Model"]} {o["Vehicle"]?["Plate"]} miles {o["Miles"]} location {o["Location"]}";
app.MapGet("/Reports/InspectionsListGeneratePdf", (string from, string to) =>
{
    lock (db) return Report("Inspections List", from, to, db.Inspections.Rows.Select(r => InspectionOut(r)!), "DateAdded", InspectionLine);
});
app.MapGet("/Reports/InspectionsGeneratePdf", (string from, string to) =>
{
    lock (db)
        return Report("Inspections", from, to, db.Inspections.Rows.Select(r => InspectionOut(r)!), "DateAdded", o => InspectionLine(o) + " failed: " +
            string.Join(",", Db.Checklist.Where(item => o[item]?.GetValue<bool>() != true)) + (o["Defect"] == null ? "" : $" defect {o["Defect"]!["Id"]}"));
});
app.MapGet("/Reports/TimesheetGeneratePdf", (string from, string to) =>
{
    lock (db)
        return Report("Timesheet", from, to, db.WorkOrders.Rows.Select(r => WorkOrderOut(r)!), "TimeIn",
            o => $"{o["Number"]} {o["User"]?["UserName"]} in {When(o["TimeIn"])} out {When(o["TimeOut"])} {o["Location"]}");
});

app.Run();

// An empty answer is what the app reads as null.
static IResult Answer(JsonNode? node) => node == null ? Results.Content("", "application/json") : Results.Json(node);

class Db
{
    public static readonly string[] Checklist = ["Luces", "Gomas", "Aros", "Enganche", "Bocina", "Frenos", "FrenoMano", "Whiper", "Steering", "Emergencias", "Retrovisores"];
    public List<Account> Accounts = [];
    public Dictionary<string, (string AccountId, DateTime Expires)> Tokens = [];
    public Table Vehicles = new(), Inspections = new(), Defects = new(), WorkOrders = new();
    public List<Attachment> Attachments = [];
    public int NextAttachmentId = 1;

    /// <summary>Newest first, limit rows from offset, kept where search occurs in one of the fields.</summary>
    public static IEnumerable<JsonObject> Page(IEnumerable<JsonObject> rows, int offset, int limit, string? search, Func<JsonObject, JsonNode?[]> fields) =>
        rows.Where(o => string.IsNullOrEmpty(search) || fields(o).Any(f => f is JsonValue v && v.TryGetValue<string>(out var s) && s.Contains(search, StringComparison.OrdinalIgnoreCase)))
            .OrderByDescending(o => o["DateAdded"]!.GetValue<DateTime>()).ThenByDescending(o => (int)o["Id"]!)
            .Skip(offset).Take(limit).ToList();
}

/// <summary>Rows kept as the JSON the app sends, with the fields the server owns set by the server.</summary>
class Table
{
    static readonly HashSet<string> Owned = new(StringComparer.OrdinalIgnoreCase)
        { "Id", "DateAdded", "TimeIn", "TimeOut", "VehicleId", "UserId", "User", "Vehicle", "Defect", "Company", "Attachments" };
    public List<JsonObject> Rows = [];
    int nextId = 1;

    public JsonObject? Find(int? id) => Rows.FirstOrDefault(r => (int)r["Id"]! == id);

    public JsonObject Add(JsonObject body)
    {
        var row = Merge(new JsonObject { ["Id"] = nextId++, ["DateAdded"] = DateTime.UtcNow }, body);
        Rows.Add(row);
        return row;
    }

    public JsonObject? Update(int id, JsonObject body)
    {
        var row = Find(id);
        return row == null ? null : Merge(row, body);
    }

    public JsonObject? Remove(int id)
    {
        var row = Find(id);
        if (row != null) Rows.Remove(row);
        return row;
    }

    static JsonObject Merge(JsonObject row, JsonObject body)
    {
        foreach (var (key, value) in body)
            if (!Owned.Contains(key)) row[key] = Stored(key, value);
        return row;
    }

    // Times are stored in UTC, whatever zone the app wrote them in.
    static JsonNode? Stored(string key, JsonNode? value)
    {
        if ((key.StartsWith("Date") || key.StartsWith("Time")) && value is JsonValue v && v.TryGetValue<DateTime>(out var time))
            return time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);
        return value?.DeepClone();
    }
}

class Account
{
    public string? Id { get; set; }
    public string? UserName { get; set; }
    public string? Email { get; set; }
    public string? Password { get; set; }
    public string? Name { get; set; }
    public string? LastName { get; set; }
    public string? Phone { get; set; }
    public string? License { get; set; }
    public string? Notes { get; set; }
    public bool Enabled { get; set; }
    public bool Admin { get; set; }
    public DateTime? LastAgreeDate { get; set; }

    public object Public() => new { Id, UserName, Email, Name, LastName, Phone, License, Notes, Enabled, Admin, LastAgreeDate };
    public JsonNode Node() => JsonSerializer.SerializeToNode(Public())!;
}

class Attachment
{
    public int Id;
    public string? Name;
    public DateTime DateAdded;
    public int? WorkOrderId, VehicleId, DefectId;
    public string? UserId;
    public byte[] Bytes = [];

    // The owner is not carried back, so nested answers hold no cycle.
    public JsonObject Node() => new() { ["Id"] = Id, ["Name"] = Name, ["DateAdded"] = DateAdded };
}
