// Stand-in for the report server: folders, messages, and the backup export and import.
// Every call here needs the ManageSystem right.
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static ReportServerStub.StubServer;

namespace ReportServerStub;

public static class ManagementEndpoints
{
    public class Backup
    {
        public string PasswordHash { get; set; }
        public List<TemplateRecord> Templates { get; set; }
        public List<DataSourceRecord> DataSources { get; set; }
        public List<TaskRecord> Tasks { get; set; }
    }

    public static void Map(WebApplication app, Store store)
    {
        var management = app.MapGroup("api/v1").AddEndpointFilter(async (context, next) =>
            HasRight(context.HttpContext, "ManageSystem") ? await next(context) : Results.StatusCode(403));

        management.MapGet("templatefolders", () => Json(store.Seed["TemplateFolders"]));
        management.MapGet("datasourcefolders", () => Json(store.Seed["DataSourceFolders"]));
        management.MapGet("messages", (string type) =>
            Json(store.Messages.Where(m => string.Equals((string)m["Type"], type, StringComparison.OrdinalIgnoreCase))));

        management.MapPost("management/export", async (HttpContext c) =>
        {
            var request = await ReadJson(c.Request);
            var ids = request["Templates"]?.Type == JTokenType.Array ? request["Templates"].Select(t => (string)t).ToList() : null;
            var backup = new Backup
            {
                PasswordHash = Hash((string)request["Password"]),
                Templates = store.Templates.Values.Where(t => ids == null || ids.Contains((string)t.Entry["Id"], StringComparer.OrdinalIgnoreCase)).ToList(),
                DataSources = store.DataSources.Values.ToList(),
                Tasks = store.Tasks.Values.ToList()
            };
            return Results.Bytes(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(backup)), "application/octet-stream");
        });

        // Adds what is not there (by id) and counts, per object type, what it added and skipped.
        management.MapPost("management/import", async (HttpContext c) =>
        {
            var form = await c.Request.ReadFormAsync();
            var request = JObject.Parse(form["request"]);
            using var reader = new StreamReader(form.Files["file"].OpenReadStream());
            var backup = ParseJson<Backup>(await reader.ReadToEndAsync());
            if (backup.PasswordHash != Hash((string)request["Password"]))
                return Results.BadRequest("The password does not match the backup's password.");

            var templates = new JObject { ["Imported"] = 0, ["Skipped"] = 0 };
            var items = new JObject { ["Imported"] = 0, ["Skipped"] = 0 };
            var dataSources = new JObject { ["Imported"] = 0, ["Skipped"] = 0 };
            foreach (var template in backup.Templates)
            {
                bool add = store.Templates.TryAdd((string)template.Entry["Id"], template);
                Count(templates, add, 1);
                Count(items, add, template.Items.Count);
            }
            foreach (var dataSource in backup.DataSources)
                Count(dataSources, store.DataSources.TryAdd((string)dataSource.Entry["Id"], dataSource), 1);
            foreach (var task in backup.Tasks)
                store.Tasks.TryAdd((string)task.Entry["Id"], task);
            return Json(new { ReportTemplates = templates, TemplateRepoItems = items, DataSources = dataSources });
        }).DisableAntiforgery();
    }

    private static void Count(JObject counts, bool added, int number) =>
        counts[added ? "Imported" : "Skipped"] = (int)counts[added ? "Imported" : "Skipped"] + number;

    private static string Hash(string password) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? "")));
}
