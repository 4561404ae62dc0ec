// Stand-in for the report server: data sources, their configuration and their user groups.
using Newtonsoft.Json.Linq;
using static ReportServerStub.StubServer;

namespace ReportServerStub;

public static class DataSourceEndpoints
{
    public static void Map(WebApplication app, Store store)
    {
        app.MapGet("api/v1/datasources", (string query, string folder) =>
            Json(store.DataSources.Values.Select(d => d.Entry).Where(e => Matches(e, query, folder))));

        app.MapGet("api/v1/datasource/{id}", (string id) =>
            store.DataSources.TryGetValue(id, out var d) ? Json(d.Entry) : Results.NotFound());

        app.MapPut("api/v1/datasource", async (HttpContext c) =>
        {
            var entry = (JObject)await ReadJson(c.Request);
            entry["Id"] = NewId((string)entry["Id"]);
            entry["CreatedOnUTC"] = entry["ModifiedOnUTC"] = Now();
            entry["CreatedBy"] = entry["ModifiedBy"] = UserName(c);
            store.DataSources[(string)entry["Id"]] = new DataSourceRecord { Entry = entry };
            return Json(entry);
        });

        app.MapPost("api/v1/datasource/{id}", async (HttpContext c, string id) =>
        {
            if (!store.DataSources.TryGetValue(id, out var dataSource))
                return Results.NotFound();
            var entry = (JObject)await ReadJson(c.Request);
            foreach (var field in new[] { "Name", "Description", "OwnerOnlyEditable", "ParentFolderId", "ConnectionId" })
                dataSource.Entry[field] = entry[field];
            dataSource.Entry["ModifiedOnUTC"] = Now();
            dataSource.Entry["ModifiedBy"] = UserName(c);
            return Json(dataSource.Entry);
        });

        // One still selected by a template is refused unless references are ignored.
        app.MapDelete("api/v1/datasource/{id}", (string id, bool? ignoreRemainingReferences) =>
        {
            if (!store.DataSources.ContainsKey(id))
                return Results.NotFound();
            if (ignoreRemainingReferences != true && store.Templates.Values.Any(t => t.DataSources.Contains(id)))
                return Results.Conflict("The data source is still selected by a report template.");
            store.DataSources.Remove(id);
            foreach (var template in store.Templates.Values)
                template.DataSources.Remove(id);
            return Results.Ok();
        });

        app.MapPut("api/v1/datasource/{id}/config", async (HttpContext c, string id) =>
        {
            if (!store.DataSources.TryGetValue(id, out var dataSource))
                return Results.NotFound();
            dataSource.Configuration = await ReadJson(c.Request);
            return Json(dataSource.Configuration);
        });

        app.MapGet("api/v1/datasources/{id}/groups", (string id) =>
            store.DataSources.TryGetValue(id, out var d) ? Json(TemplateEndpoints.SelectableGroups(store, d.Groups)) : Results.NotFound());

        app.MapPut("api/v1/datasources/{id}/groups", async (HttpContext c, string id) =>
        {
            if (!store.DataSources.TryGetValue(id, out var dataSource))
                return Results.NotFound();
            dataSource.Groups = (await ReadJson(c.Request)).Select(g => (string)g).ToHashSet(StringComparer.OrdinalIgnoreCase);
            return Results.Ok();
        });
    }
}
