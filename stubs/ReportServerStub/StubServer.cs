// Stand-in for the report server, which cannot be had here. It keeps everything in memory,
// reads its admin data (users, groups, profiles, folders, messages) from seed.json and speaks
// the client library's wire: JSON written and read with Newtonsoft.Json, PascalCase.
// Settings (command line or environment): RepositorySessionLifetimeSeconds, OutputFolder.
using System.Globalization;
using System.Net.Http.Headers;
using System.Text;
using Microsoft.AspNetCore.Http.Features;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ReportServerStub;

public static class StubServer
{
    public const string NullGuid = "00000000-0000-0000-0000-000000000000";

    /// <summary>Builds the stand-in; call Run or StartAsync on the result.</summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var store = new Store(
            JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json"))),
            TimeSpan.FromSeconds(builder.Configuration.GetValue("RepositorySessionLifetimeSeconds", 600)),
            builder.Configuration["OutputFolder"] ?? Path.Combine(Path.GetTempPath(), "ReportServerStub-output"));
        builder.Services.AddSingleton(store);
        var app = builder.Build();
        var gate = new SemaphoreSlim(1);

        // Every request needs HTTP Basic credentials of a seed user; requests run one at a time.
        app.Use(async (context, next) =>
        {
            var user = Authenticate(store, context.Request.Headers.Authorization);
            if (user == null)
            {
                context.Response.StatusCode = 401;
                context.Response.Headers.WWWAuthenticate = "Basic";
                return;
            }
            context.Items["user"] = user;
            await gate.WaitAsync();
            try { await next(); }
            finally { gate.Release(); }
        });

        app.MapGet("api/v1/userrights", (HttpContext c) => Json(User(c)["Rights"]));
        TemplateEndpoints.Map(app, store);
        DataSourceEndpoints.Map(app, store);
        ExportEndpoints.Map(app, store);
        TaskEndpoints.Map(app, store);
        ManagementEndpoints.Map(app, store);
        return app;
    }

    private static JObject Authenticate(Store store, string header)
    {
        if (!AuthenticationHeaderValue.TryParse(header, out var auth) || auth.Scheme != "Basic" || auth.Parameter == null)
            return null;
        string[] pair;
        try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Parameter)).Split(':', 2); }
        catch (FormatException) { return null; }
        return pair.Length == 2
            ? store.Seed["Users"].Cast<JObject>().FirstOrDefault(u => (string)u["Name"] == pair[0] && (string)u["Password"] == pair[1])
            : null;
    }

    public static JObject User(HttpContext context) => (JObject)context.Items["user"];
    public static string UserName(HttpContext context) => (string)User(context)["Name"];
    public static bool HasRight(HttpContext context, string right) => User(context)["Rights"].Any(r => (string)r == right);

    public static string Now() => DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture);
    public static string NewId(string id) => string.IsNullOrEmpty(id) || id == NullGuid ? Guid.NewGuid().ToString() : id;

    /// <summary>
    /// Whether the entry lies in the folder, when one is given, and holds every keyword of the
    /// query (separated by spaces) in its name or description, in any case.
    /// </summary>
    public static bool Matches(JObject entry, string query, string folder) =>
        (folder == null || string.Equals((string)entry["ParentFolderId"], folder, StringComparison.OrdinalIgnoreCase))
        && (query ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries).All(k =>
            ((string)entry["Name"] ?? "").Contains(k, StringComparison.OrdinalIgnoreCase)
            || ((string)entry["Description"] ?? "").Contains(k, StringComparison.OrdinalIgnoreCase));

    public static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json");

    public static async Task<JToken> ReadJson(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body);
        string text = await reader.ReadToEndAsync();
        return ParseJson<JToken>(text);
    }

    /// <summary>Parses JSON leaving dates as the strings they were sent as.</summary>
    public static T ParseJson<T>(string json) =>
        JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });

    /// <summary>Report parameter values of the query: each "$name=value" pair.</summary>
    public static Dictionary<string, string> QueryParameters(HttpRequest request) =>
        request.Query.Where(q => q.Key.StartsWith('$')).ToDictionary(q => q.Key.Substring(1), q => (string)q.Value);

    public static IResult Fail(HttpContext context, int status, string reasonPhrase, string body)
    {
        context.Response.StatusCode = status;
        context.Features.Get<IHttpResponseFeature>().ReasonPhrase = reasonPhrase;
        return Results.Text(body);
    }
}

/// <summary>A template with its committed repository items and its selections.</summary>
public class TemplateRecord
{
    public JObject Entry { get; set; }
    public HashSet<string> Groups { get; set; } = new();
    public HashSet<string> DataSources { get; set; } = new();
    public Dictionary<string, RepositoryItem> Items { get; set; } = new();
}

public class RepositoryItem
{
    public string ItemId { get; set; }
    public string LastModificationUtc { get; set; }
    public string Type { get; set; }
    public string Descriptor { get; set; }
    public byte[] Content { get; set; }

    public RepositoryItem Copy() => (RepositoryItem)MemberwiseClone();
}

public class RepositorySessionRecord
{
    public string TemplateId { get; set; }
    public Dictionary<string, RepositoryItem> Items { get; set; }
    public DateTime ExpiresUtc { get; set; }
}

public class DataSourceRecord
{
    public JObject Entry { get; set; }
    public HashSet<string> Groups { get; set; } = new();
    public JToken Configuration { get; set; }
}

public class TaskRecord
{
    public JObject Entry { get; set; }
    public List<JObject> Triggers { get; set; } = new();
    public List<JObject> Actions { get; set; } = new();
}

/// <summary>The stand-in's whole state.</summary>
public class Store
{
    public const string RootProjectItemId = "repository://{00000000-0000-0000-0000-000000000000}";

    public Store(JObject seed, TimeSpan sessionLifetime, string outputFolder)
    {
        Seed = seed;
        SessionLifetime = sessionLifetime;
        OutputFolder = outputFolder;
        Messages = seed["Messages"].Cast<JObject>().ToList();
    }

    public JObject Seed { get; }
    public TimeSpan SessionLifetime { get; }
    public string OutputFolder { get; }
    public List<JObject> Messages { get; }
    public Dictionary<string, TemplateRecord> Templates { get; } = new(StringComparer.OrdinalIgnoreCase);
    public System.Collections.Concurrent.ConcurrentDictionary<string, RepositorySessionRecord> Sessions { get; } = new();
    public Dictionary<string, DataSourceRecord> DataSources { get; } = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, TaskRecord> Tasks { get; } = new(StringComparer.OrdinalIgnoreCase);
    public List<(string TemplateId, DateTime UsedUtc)> RecentlyUsed { get; } = new();
    public Dictionary<string, (string ExportId, List<string> Paths)> ExportCache { get; } = new();
    public Dictionary<string, Dictionary<string, byte[]>> ExportFiles { get; } = new();

    public JObject ExportProfile(string id) => Seed["ExportProfiles"].Cast<JObject>().FirstOrDefault(p => string.Equals((string)p["Id"], id, StringComparison.OrdinalIgnoreCase));
    public JObject PrintProfile(string id) => Seed["PrintProfiles"].Cast<JObject>().FirstOrDefault(p => string.Equals((string)p["Id"], id, StringComparison.OrdinalIgnoreCase));

    /// <summary>Forgets a template's cached exports once its fields or its committed content change.</summary>
    public void DropCachedExports(string templateId)
    {
        foreach (var key in ExportCache.Keys.Where(k => k.StartsWith(templateId + "|", StringComparison.OrdinalIgnoreCase)).ToList())
            ExportCache.Remove(key);
    }

    public void AddMessage(string type, string title, string content) =>
        Messages.Add(new JObject { ["Title"] = title, ["Content"] = content, ["Type"] = type });

    /// <summary>The report parameters that the committed root project item declares.</summary>
    public JArray DeclaredParameters(TemplateRecord template) =>
        template.Items.TryGetValue(RootProjectItemId, out var root) && root.Content != null
            ? StubServer.ParseJson<JArray>(Encoding.UTF8.GetString(root.Content))
            : new JArray();

    /// <summary>The template's entry as the client reads it.</summary>
    public JObject TemplateEntry(TemplateRecord template)
    {
        var entry = (JObject)template.Entry.DeepClone();
        entry["HasParameters"] = DeclaredParameters(template).Count > 0;
        return entry;
    }

    /// <summary>
    /// Renders a template: a text holding its name and each report parameter with its value.
    /// Values given override the declared defaults. Gives the files by relative path.
    /// </summary>
    public List<(string Path, byte[] Data)> Render(TemplateRecord template, JObject profile, IDictionary<string, string> values, bool zip)
    {
        var text = new StringBuilder($"Report: {template.Entry["Name"]}\n");
        var all = DeclaredParameters(template).ToDictionary(p => (string)p["Name"], p => (string)p["Value"]);
        foreach (var value in values)
            all[value.Key] = value.Value;
        foreach (var parameter in all)
            text.Append($"{parameter.Key} = {parameter.Value}\n");

        var files = new List<(string Path, byte[] Data)>();
        if ((string)profile["MimeType"] == "text/html")
        {
            string body = System.Net.WebUtility.HtmlEncode(text.ToString());
            files.Add(("index.htm", Encoding.UTF8.GetBytes($"<html><body><pre>{body}</pre><a href=\"pages/2.htm\">2</a></body></html>")));
            files.Add(("pages/2.htm", Encoding.UTF8.GetBytes($"<html><body><pre>Page 2\n{body}</pre></body></html>")));
        }
        else
        {
            files.Add(((string)profile["FileName"] ?? "report.bin", Encoding.UTF8.GetBytes(text.ToString())));
        }

        if (!zip)
            return files;
        using var buffer = new MemoryStream();
        using (var archive = new System.IO.Compression.ZipArchive(buffer, System.IO.Compression.ZipArchiveMode.Create))
        {
            foreach (var file in files)
            {
                using var stream = archive.CreateEntry(file.Path).Open();
                stream.Write(file.Data);
            }
        }
        return new List<(string, byte[])> { ("report.zip", buffer.ToArray()) };
    }
}
