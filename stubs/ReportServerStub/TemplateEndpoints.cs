// Stand-in for the report server: report templates, their user groups and data sources, and
// their repository sessions.
using Newtonsoft.Json.Linq;
using static ReportServerStub.StubServer;

namespace ReportServerStub;

public static class TemplateEndpoints
{
    public static void Map(WebApplication app, Store store)
    {
        app.MapGet("api/v1/templates", (string query, string folder) =>
            Json(store.Templates.Values.Where(t => Matches(t.Entry, query, folder)).Select(store.TemplateEntry)));

        app.MapGet("api/v1/templates/recentlyused", (int? maxResults, int? maxDays) =>
        {
            var since = maxDays == null ? DateTime.MinValue : DateTime.UtcNow.AddDays(-maxDays.Value);
            var used = store.RecentlyUsed.Where(u => u.UsedUtc >= since && store.Templates.ContainsKey(u.TemplateId))
                .GroupBy(u => u.TemplateId.ToLowerInvariant())
                .OrderByDescending(g => g.Max(u => u.UsedUtc))
                .Select(g => store.TemplateEntry(store.Templates[g.Key]));
            return Json(maxResults == null ? used : used.Take(maxResults.Value));
        });

        app.MapGet("api/v1/templates/{id}", (string id) =>
            store.Templates.TryGetValue(id, out var t) ? Json(store.TemplateEntry(t)) : Results.NotFound());

        app.MapPost("api/v1/templates", async (HttpContext c) =>
        {
            var entry = (JObject)await ReadJson(c.Request);
            entry["Id"] = NewId((string)entry["Id"]);
            entry["CreatedOnUtc"] = entry["ModifiedOnUtc"] = Now();
            entry["CreatedBy"] = entry["ModifiedBy"] = UserName(c);
            var template = new TemplateRecord { Entry = entry };
            store.Templates[(string)entry["Id"]] = template;
            return Json(store.TemplateEntry(template));
        });

        app.MapMethods("api/v1/templates/{id}", new[] { "PATCH" }, async (HttpContext c, string id) =>
        {
            if (!store.Templates.TryGetValue(id, out var template))
                return Results.NotFound();
            var entry = (JObject)await ReadJson(c.Request);
            foreach (var field in new[] { "Name", "Description", "DefaultExportProfileId", "DataMember", "MaxCacheTime", "ParentFolderId", "AdhocType", "Language" })
                template.Entry[field] = entry[field];
            template.Entry["ModifiedOnUtc"] = Now();
            template.Entry["ModifiedBy"] = UserName(c);
            store.DropCachedExports(id);
            return Json(store.TemplateEntry(template));
        });

        app.MapDelete("api/v1/templates/{id}", (string id) =>
        {
            store.DropCachedExports(id);
            return store.Templates.Remove(id) ? Results.Ok() : Results.NotFound();
        });

        app.MapGet("api/v1/templates/{id}/groups", (string id) =>
            store.Templates.TryGetValue(id, out var t) ? Json(SelectableGroups(store, t.Groups)) : Results.NotFound());

        app.MapPut("api/v1/templates/{id}/groups", async (HttpContext c, string id) =>
        {
            if (!store.Templates.TryGetValue(id, out var template))
                return Results.NotFound();
            template.Groups = (await ReadJson(c.Request)).Select(g => (string)g).ToHashSet(StringComparer.OrdinalIgnoreCase);
            return Results.Ok();
        });

        app.MapGet("api/v1/templates/{id}/datasources", (string id) =>
        {
            if (!store.Templates.TryGetValue(id, out var template))
                return Results.NotFound();
            return Json(store.DataSources.Values.Select(d =>
            {
                var entry = (JObject)d.Entry.DeepClone();
                entry["IsSelected"] = template.DataSources.Contains((string)d.Entry["Id"]);
                return entry;
            }));
        });

        app.MapPut("api/v1/templates/{id}/datasources", async (HttpContext c, string id) =>
        {
            if (!store.Templates.TryGetValue(id, out var template))
                return Results.NotFound();
            template.DataSources = (await ReadJson(c.Request)).Select(d => (string)d).ToHashSet(StringComparer.OrdinalIgnoreCase);
            return Json(template.DataSources);
        });

        MapRepository(app, store);
    }

    /// <summary>Every seed group, flagged with whether it is selected.</summary>
    public static IEnumerable<JObject> SelectableGroups(Store store, HashSet<string> selected) =>
        store.Seed["Groups"].Select(g => new JObject
        {
            ["GroupId"] = g["GroupId"],
            ["Name"] = g["Name"],
            ["IsSelected"] = selected.Contains((string)g["GroupId"])
        });

    private static void MapRepository(WebApplication app, Store store)
    {
        app.MapPost("api/v1/template/{id}/OpenRepository", (string id) =>
        {
            if (!store.Templates.TryGetValue(id, out var template))
                return Results.NotFound();
            string sessionId = Guid.NewGuid().ToString();
            store.Sessions[sessionId] = new RepositorySessionRecord
            {
                TemplateId = id,
                Items = template.Items.ToDictionary(i => i.Key, i => i.Value.Copy()),
                ExpiresUtc = DateTime.UtcNow + store.SessionLifetime
            };
            return Results.Text(sessionId);
        });

        // A session unknown, closed or past its lifetime answers 410.
        RepositorySessionRecord Session(string sessionId) =>
            store.Sessions.TryGetValue(sessionId, out var s) && s.ExpiresUtc > DateTime.UtcNow ? s : null;

        app.MapGet("api/v1/repository/{sid}", (string sid) =>
            Session(sid) is { } s ? Json(s.Items.Values.Select(i => new { i.ItemId, i.LastModificationUtc, i.Type, i.Descriptor })) : Results.StatusCode(410));

        app.MapGet("api/v1/repository/{sid}/item", (string sid, string itemId) =>
        {
            if (Session(sid) is not { } s)
                return Results.StatusCode(410);
            return s.Items.TryGetValue(itemId, out var item) ? Results.Bytes(item.Content ?? Array.Empty<byte>()) : Results.NotFound();
        });

        app.MapPut("api/v1/repository/{sid}/item", async (HttpContext c, string sid, string itemId) =>
        {
            if (Session(sid) is not { } s)
                return Results.StatusCode(410);
            var sent = (await ReadJson(c.Request)).ToObject<RepositoryItem>();
            var item = s.Items.TryGetValue(itemId, out var existing) ? existing : new RepositoryItem { ItemId = itemId };
            item.Type = sent.Type;
            item.Descriptor = sent.Descriptor;
            item.LastModificationUtc = Now();
            if (sent.Content != null)
                item.Content = sent.Content;
            s.Items[itemId] = item;
            return Json(new { item.ItemId, item.LastModificationUtc, item.Type, item.Descriptor });
        });

        app.MapDelete("api/v1/repository/{sid}/item", (string sid, string itemId) =>
        {
            if (Session(sid) is not { } s)
                return Results.StatusCode(410);
            return s.Items.Remove(itemId) ? Results.Ok() : Results.NotFound();
        });

        app.MapPost("api/v1/repository/{sid}/commit", (string sid) =>
        {
            if (Session(sid) is not { } s)
                return Results.StatusCode(410);
            if (!store.Templates.TryGetValue(s.TemplateId, out var template))
                return Results.NotFound();
            template.Items = s.Items.ToDictionary(i => i.Key, i => i.Value.Copy());
            store.DropCachedExports(s.TemplateId);
            return Results.Ok();
        });

        app.MapPost("api/v1/repository/{sid}/close", (string sid) =>
            Session(sid) != null && store.Sessions.TryRemove(sid, out _) ? Results.Ok() : Results.StatusCode(410));

        app.MapPost("api/v1/repository/{sid}/keepalive", (string sid) =>
        {
            if (Session(sid) is not { } s)
                return Results.StatusCode(410);
            s.ExpiresUtc = DateTime.UtcNow + store.SessionLifetime;
            return Results.Ok();
        });
    }
}
