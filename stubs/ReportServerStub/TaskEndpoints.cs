// Stand-in for the report server: report tasks, their triggers and actions, and task runs.
// A run renders the report and carries out the actions: "filecopy" writes the files into the
// OutputFolder setting, the others only add a message saying what would be sent where.
using Newtonsoft.Json.Linq;
using static ReportServerStub.StubServer;

namespace ReportServerStub;

public static class TaskEndpoints
{
    public static void Map(WebApplication app, Store store)
    {
        app.MapGet("api/v1/tasks", () => Json(store.Tasks.Values.Select(t => t.Entry)));

        app.MapGet("api/v1/tasks/{id}", (string id) =>
            store.Tasks.TryGetValue(id, out var t) ? Json(t.Entry) : Results.NotFound());

        app.MapPut("api/v1/tasks/{id}", async (HttpContext c, string id) =>
        {
            var entry = (JObject)await ReadJson(c.Request);
            if (!store.Tasks.TryGetValue(id, out var task))
            {
                id = NewId(id);
                task = store.Tasks[id] = new TaskRecord { Entry = new JObject { ["Id"] = id, ["CreatedOnUtc"] = Now(), ["Owner"] = UserName(c) } };
            }
            foreach (var field in new[] { "Name", "ReportTemplateId", "ExportProfileId", "DisableReportCache", "SkipPrintOnServerWhenReportIsEmpty" })
                task.Entry[field] = entry[field];
            // Null means the parameters were never set: the stored ones stay.
            if (entry["ReportParameters"] is JArray parameters)
                task.Entry["ReportParameters"] = parameters;
            task.Entry["ModifiedOnUtc"] = Now();
            task.Entry["ModifiedBy"] = UserName(c);
            return Json(task.Entry);
        });

        app.MapDelete("api/v1/tasks/{id}", (string id) =>
            store.Tasks.Remove(id) ? Results.Ok() : Results.NotFound());

        // The template's declared parameters, with the task's values.
        app.MapGet("api/v1/tasks/{id}/parameters", (string id) =>
        {
            if (!store.Tasks.TryGetValue(id, out var task) || !store.Templates.TryGetValue((string)task.Entry["ReportTemplateId"], out var template))
                return Results.NotFound();
            var parameters = store.DeclaredParameters(template);
            foreach (var value in TaskValues(task))
                foreach (var parameter in parameters.Where(p => (string)p["Name"] == value.Key))
                    parameter["Value"] = value.Value;
            return Json(parameters);
        });

        MapParts(app, store, "triggers", t => t.Triggers);
        MapParts(app, store, "actions", t => t.Actions);

        app.MapPost("api/v1/tasks/{id}/run", (HttpContext c, string id) =>
        {
            if (!store.Tasks.TryGetValue(id, out var task))
                return Results.NotFound();
            string templateId = (string)task.Entry["ReportTemplateId"], profileId = (string)task.Entry["ExportProfileId"];
            if (!store.Templates.TryGetValue(templateId, out var template))
                return RunFailed(c, store, task, "ERR_TEMPLATE_NOT_FOUND", $"The report template '{templateId}' does not exist.");

            var printProfile = store.PrintProfile(profileId);
            if (printProfile != null)
            {
                ExportEndpoints.Print(store, template, printProfile);
                return Results.Ok();
            }
            var profile = store.ExportProfile(profileId);
            if (profile == null)
                return RunFailed(c, store, task, "ERR_PROFILE_NOT_FOUND", $"The export profile '{profileId}' does not exist.");

            var values = TaskValues(task);
            foreach (var value in QueryParameters(c.Request))
                values[value.Key] = value.Value;
            var files = store.Render(template, profile, values, false);
            store.RecentlyUsed.Add((templateId, DateTime.UtcNow));

            foreach (var action in task.Actions)
            {
                string type = ((string)action["ActionType"]).ToLowerInvariant();
                if (type == "filecopy")
                {
                    foreach (var file in files)
                    {
                        string path = Path.Combine(store.OutputFolder, file.Path);
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        File.WriteAllBytes(path, file.Data);
                    }
                    continue;
                }
                string target = type switch
                {
                    "email" => $"by e-mail to {action["Recipients"]}",
                    "ftpupload" => $"by FTP to {action["FtpUrl"]}/{action["RelativePath"]}",
                    "sharepoint" => $"to SharePoint {action["ServerUrl"]}, library {action["LibraryName"]}",
                    "webhook" => $"to the webhook {action["RequestUrl"]}",
                    _ => $"by the unknown action '{type}'"
                };
                store.AddMessage("Information", "Task action", $"Task '{task.Entry["Name"]}' would send {string.Join(", ", files.Select(f => f.Path))} {target}.");
            }
            return Results.Ok();
        });
    }

    /// <summary>The task's own parameter values, by name; those marked UseDefault are left out.</summary>
    private static Dictionary<string, string> TaskValues(TaskRecord task) =>
        (task.Entry["ReportParameters"] as JArray ?? new JArray())
            .Where(p => p["UseDefault"]?.Value<bool>() != true)
            .ToDictionary(p => (string)p["Name"], p => (string)p["Value"]);

    private static IResult RunFailed(HttpContext c, Store store, TaskRecord task, string errorCode, string message)
    {
        store.AddMessage("Error", "Task failed", $"Task '{task.Entry["Name"]}' failed: {message}");
        return Fail(c, 520, "ERR_TASK_FAILED", errorCode + "\n" + message);
    }

    /// <summary>Triggers and actions: stored as the JSON the client sends, with a new Id unless it names a stored part.</summary>
    private static void MapParts(WebApplication app, Store store, string name, Func<TaskRecord, List<JObject>> parts)
    {
        app.MapGet($"api/v1/tasks/{{id}}/{name}", (string id) =>
            store.Tasks.TryGetValue(id, out var t) ? Json(parts(t)) : Results.NotFound());

        app.MapPost($"api/v1/tasks/{{id}}/{name}", async (HttpContext c, string id) =>
        {
            if (!store.Tasks.TryGetValue(id, out var task))
                return Results.NotFound();
            var part = (JObject)await ReadJson(c.Request);
            // A copy turned into another kind keeps the Id of the part it replaces.
            int index = parts(task).FindIndex(p => (string)p["Id"] == (string)part["Id"]);
            if (index < 0)
            {
                part["Id"] = Guid.NewGuid().ToString();
                parts(task).Add(part);
            }
            else
                parts(task)[index] = part;
            return Json(part);
        });

        app.MapPut($"api/v1/tasks/{{id}}/{name}/{{partId}}", async (HttpContext c, string id, string partId) =>
        {
            int index = store.Tasks.TryGetValue(id, out var task) ? parts(task).FindIndex(p => (string)p["Id"] == partId) : -1;
            if (index < 0)
                return Results.NotFound();
            var part = (JObject)await ReadJson(c.Request);
            part["Id"] = partId;
            parts(task)[index] = part;
            return Json(part);
        });

        app.MapDelete($"api/v1/tasks/{{id}}/{name}/{{partId}}", (string id, string partId) =>
            store.Tasks.TryGetValue(id, out var t) && parts(t).RemoveAll(p => (string)p["Id"] == partId) > 0 ? Results.Ok() : Results.NotFound());
    }
}
