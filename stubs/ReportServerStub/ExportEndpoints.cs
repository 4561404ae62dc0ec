// Stand-in for the report server: export and print profiles, report parameters, export with
// its cache and downloads, and print on the server.
using Newtonsoft.Json.Linq;
using static ReportServerStub.StubServer;

namespace ReportServerStub;

public static class ExportEndpoints
{
    public static void Map(WebApplication app, Store store)
    {
        app.MapGet("api/v1/exportprofiles", () => Json(store.Seed["ExportProfiles"]));
        app.MapGet("api/v1/printprofiles", () => Json(store.Seed["PrintProfiles"]));

        app.MapPost("api/v1/template/{id}/reportparameters", (string id) =>
            store.Templates.TryGetValue(id, out var t) ? Json(store.DeclaredParameters(t)) : Results.NotFound());

        app.MapGet("api/v1/template/{id}/parameters/{guid}/choices", (string id, string guid) =>
        {
            if (!store.Templates.TryGetValue(id, out var template))
                return Results.NotFound();
            var parameter = store.DeclaredParameters(template).FirstOrDefault(p => string.Equals((string)p["Guid"], guid, StringComparison.OrdinalIgnoreCase));
            return parameter == null ? Results.NotFound() : Json(parameter["Choices"] ?? new JArray());
        });

        app.MapPost("api/v1/template/{id}/export", async (HttpContext c, string id, bool? disablecaching, bool? getAsZipArchive) =>
        {
            var request = (JObject)await ReadJson(c.Request);
            if (!store.Templates.TryGetValue(id, out var template))
                return Results.NotFound();
            // Without a profile the template's default is used, and the first profile without that.
            string profileId = (string)request?["ExportProfileId"] ?? (string)template.Entry["DefaultExportProfileId"];
            var profile = profileId == null || profileId == NullGuid ? store.Seed["ExportProfiles"].First as JObject : store.ExportProfile(profileId);
            if (profile == null)
                return Results.NotFound();

            var values = QueryParameters(c.Request);
            bool zip = getAsZipArchive == true;
            string cacheKey = $"{id}|{profile["Id"]}|{zip}|" + string.Join("&", values.OrderBy(v => v.Key).Select(v => v.Key + "=" + v.Value));
            bool fromCache = disablecaching != true && store.ExportCache.ContainsKey(cacheKey);
            if (!fromCache)
            {
                string exportId = Guid.NewGuid().ToString("N");
                var files = store.Render(template, profile, values, zip);
                store.ExportFiles[exportId] = files.ToDictionary(f => f.Path, f => f.Data);
                store.ExportCache[cacheKey] = (exportId, files.Select(f => f.Path).ToList());
            }
            store.RecentlyUsed.Add((id, DateTime.UtcNow));

            var (cachedId, paths) = store.ExportCache[cacheKey];
            return Json(new
            {
                IsFromCache = fromCache,
                ExpiresOnUtc = DateTime.UtcNow.AddHours(1).ToString("s"),
                FileUrls = paths.Select(p => $"api/v1/exportfiles/{cachedId}/{p}"),
                RelativeFilePaths = paths,
                FirstPageFilePath = paths.Contains("index.htm") ? "index.htm" : null
            });
        });

        app.MapGet("api/v1/exportfiles/{exportId}/{**path}", (string exportId, string path) =>
            store.ExportFiles.TryGetValue(exportId, out var files) && files.TryGetValue(path, out var data)
                ? Results.Bytes(data) : Results.NotFound());

        // Needs a print profile; adds an Information message naming the template and the printer.
        app.MapPost("api/v1/template/{id}/printonserver", (HttpContext c, string id, string exportProfileId) =>
        {
            var profile = store.PrintProfile(exportProfileId);
            if (!store.Templates.TryGetValue(id, out var template) || profile == null)
                return Results.NotFound();
            Print(store, template, profile);
            return Results.Ok();
        });
    }

    public static void Print(Store store, TemplateRecord template, JObject printProfile)
    {
        store.AddMessage("Information", "Printed on server", $"The report '{template.Entry["Name"]}' was printed on printer '{printProfile["Printer"]}'.");
        store.RecentlyUsed.Add(((string)template.Entry["Id"], DateTime.UtcNow));
    }
}
