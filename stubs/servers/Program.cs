// Stand-in servers for the course platform (vr.platform.example, port 19527 on it) and for OSS
// (<bucket>.oss-cn-shanghai.aliyuncs.com). Listens on 127.0.0.1; the program reaches it through http_proxy,
// so requests arrive with absolute targets and their own Host header.
using System.Text.Json;
using System.Text.Json.Nodes;

var app = WebApplication.CreateBuilder(args).Build();
string here = AppContext.BaseDirectory;
var accounts = JsonNode.Parse(File.ReadAllText(Path.Combine(here, "data/accounts.json"))).AsArray();
var catalogues = JsonNode.Parse(File.ReadAllText(Path.Combine(here, "data/catalogue.json"))).AsObject();

// Sign-in: checks the account against the data file and hands out a new token.
app.MapPost("/vrLogin/in", (HttpRequest r) =>
{
    var form = r.Form;
    var a = accounts.FirstOrDefault(x => (string)x["user"] == form["userName"] && (string)x["password"] == form["password"]);
    if (a == null) return Results.Json(new { success = false, msg = "用户名或密码错误" });
    return Results.Json(new
    {
        success = true,
        data = new { id = (int)a["id"], token = Guid.NewGuid().ToString("N"), subordinate = new { name = (string)a["name"], linkman = (string)a["linkman"], icon = (string)a["icon"] } }
    });
});

// The licence server always refuses: no setting changes that.
app.MapPost("/vrUsDeviceBind/getInfo", () => Results.Json(new { success = true, data = "nobuy" }));

IResult Catalogue(string uid) => catalogues.TryGetPropertyValue(uid ?? "", out var c)
    ? Results.Text(c.ToJsonString(new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }), "application/json")
    : Results.Json(new { success = false, msg = "no such account" });

app.MapPost("/vr/VrGetInfo", async (HttpRequest r) =>
{
    var body = await JsonNode.ParseAsync(r.Body);
    return Catalogue((string)body?["uid"]);
});
app.MapPost("/vrCourse/getVrCourseList", (HttpRequest r) => Catalogue(r.Form["uid"]));

// Pictures and files of the platform; OSS objects by bucket (the first label of the host name).
app.MapMethods("/{**path}", new[] { "GET", "HEAD" }, (HttpRequest r, string path) =>
{
    bool oss = r.Host.Host.EndsWith(".aliyuncs.com");
    string root = oss ? Path.Combine(here, "oss", r.Host.Host.Split('.')[0]) : Path.Combine(here, "files");
    string file = Path.GetFullPath(Path.Combine(oss ? root : here, path ?? ""));
    if (file.StartsWith(root + "/") && File.Exists(file))
        return Results.File(file, "application/octet-stream", enableRangeProcessing: true);
    if (!oss) return Results.NotFound();
    r.HttpContext.Response.Headers["x-oss-request-id"] = Guid.NewGuid().ToString("N");
    return Results.Content("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Error><Code>NoSuchKey</Code><Message>The specified key does not exist.</Message>"
        + $"<RequestId>{Guid.NewGuid():N}</RequestId><HostId>{r.Host.Host}</HostId><Key>{path}</Key></Error>", "application/xml", null, 404);
});

app.Run();
