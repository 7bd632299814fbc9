// Stand-in for the learning platform's API server: a small working replacement, run on loopback,
// that serves the app's API from catalog.json and keeps students in memory.
using System.Collections.Concurrent;
using System.Text.Encodings.Web;
using System.Text.Json.Nodes;
using Microsoft.Extensions.FileProviders;

const int PageSize = 10;
var builder = WebApplication.CreateBuilder(args);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping);
var app = builder.Build();
var dir = AppContext.BaseDirectory;
var catalog = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "catalog.json")));
var sims = catalog["simulations"].AsArray().OrderByDescending(s => int.Parse((string)s["simulation_id"])).ToList();
var students = new ConcurrentDictionary<string, Student>(StringComparer.OrdinalIgnoreCase);
var tokens = new ConcurrentDictionary<string, string>();

app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.Combine(dir, "files")),
    RequestPath = "/files",
    ServeUnknownFileTypes = true,
    DefaultContentType = "application/octet-stream",
});

var api = app.MapGroup("/api");

api.MapPost("/student/register", async (HttpRequest r) =>
{
    var f = await Form(r);
    string name = f["fullname"], email = f["email"], pass = f["password"], grade = f["grade_id"];
    if (new[] { name, email, pass, grade }.Any(string.IsNullOrWhiteSpace))
    {
        return Answer("422", "Fullname, email, password and grade are required");
    }
    if (!students.TryAdd(email.Trim(), new Student { Fullname = name, Password = pass, GradeId = grade }))
    {
        return Answer("422", "The email has already been taken");
    }
    return Answer("200", "Registered successfully", new { fullname = name });
});

api.MapPost("/student/login", async (HttpRequest r) =>
{
    var f = await Form(r);
    var email = f["email"].ToString().Trim();
    if (!students.TryGetValue(email, out var s) || s.Password != f["password"].ToString())
    {
        return Answer("401", "Invalid email or password");
    }
    var token = Guid.NewGuid().ToString("N");
    tokens[token] = email;
    return Answer("200", "Logged in successfully", new { token, fullname = s.Fullname });
});

api.MapPost("/student/password/change", async (HttpRequest r) =>
{
    var f = await Form(r);
    var s = Who(r);
    string password = f["password"];
    if (s == null)
    {
        return Answer("401", "Unauthenticated");
    }
    if (s.Password != f["current_password"].ToString())
    {
        return Answer("422", "The current password is incorrect");
    }
    if (string.IsNullOrWhiteSpace(password))
    {
        return Answer("422", "The new password is required");
    }
    if (password != f["password_confirmation"].ToString())
    {
        return Answer("422", "The password confirmation does not match");
    }
    s.Password = password;
    return Answer("200", "Password changed successfully");
});

api.MapPost("/student/simulation-answers", async (HttpRequest r) =>
{
    var f = await Form(r);
    var s = Who(r);
    string report = f["report"];
    if (s == null)
    {
        return Answer("401", "Unauthenticated");
    }
    lock (s.Reports)
    {
        s.Reports.Add(report);
    }
    return Answer("200", "Report saved");
});

api.MapPost("/school-types", () => Answer("200", "OK", catalog["school_types"].AsArray().ToArray<object>()));

api.MapPost("/whats-new", async (HttpRequest r) =>
{
    var f = await Form(r);
    var last = Math.Max(1, (sims.Count + PageSize - 1) / PageSize);
    var page = int.TryParse(f["page[number]"].ToString(), out var p) && p > 0 ? p : 1;
    var items = page > last ? [] : sims.Skip((page - 1) * PageSize).Take(PageSize).Select(s => new
    {
        simulation_id = (string)s["simulation_id"],
        name = (string)s["name"],
        description = (string)s["description"],
        subject_name = (string)s["subject_name"],
        image = Url(r, (string)s["image"]),
    }).ToList();
    return Answer("200", "OK", new { current_page = page, last_page = last, items });
});

api.MapPost("/simulation", async (HttpRequest r) =>
{
    var f = await Form(r);
    var s = sims.FirstOrDefault(x => (string)x["simulation_id"] == f["simulation_id"].ToString().Trim());
    if (s == null)
    {
        return Answer("404", "Simulation not found");
    }
    return Answer("200", "OK", new
    {
        simulation_id = (string)s["simulation_id"],
        sort = (string)s["sort"],
        name = (string)s["name"],
        goals = (string)s["goals"],
        description = (string)s["description"],
        image = Url(r, (string)s["image"]),
        mainScene = (string)s["mainScene"],
        unityQuest = (string)s["unityQuest"],
        files = s["files"].AsArray().Select(n => new { name = (string)n, path = Url(r, (string)n) }),
    });
});

app.Run();

static IResult Answer(string code, string msg, params object[] data)
{
    return Results.Json(new { status = code == "200", code, msg, data });
}

static async Task<IFormCollection> Form(HttpRequest r)
{
    return r.HasFormContentType ? await r.ReadFormAsync() : FormCollection.Empty;
}

static string Url(HttpRequest r, string name)
{
    return $"{r.Scheme}://{r.Host}/files/{Uri.EscapeDataString(name)}";
}

Student Who(HttpRequest r)
{
    var token = r.Headers.Authorization.ToString().Split(' ').Last();
    return tokens.TryGetValue(token, out var email) ? students[email] : null;
}

class Student
{
    public string Fullname { get; set; }
    public string Password { get; set; }
    public string GradeId { get; set; }
    public List<string> Reports { get; } = new();
}
