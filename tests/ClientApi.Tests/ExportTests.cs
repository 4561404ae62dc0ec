/*
 * Tests the client's export path against the fixture's server: export and print profiles, a
 * template's declared parameters, exports with parameter values, downloads of the resulting files,
 * caching of repeated exports, zipped output and printing on the server. Most tests first create a
 * template that declares the shared Parameters set. They then build a prepared report from the
 * template id and a profile id looked up by name, set ReportParameters and call ExportAsync or
 * PrintOnServerAsync. The exported files echo the template name and each parameter value, and the
 * assertions read those.
 */
using System.IO.Compression;
using evrilix.ReportServer.ClientApi;
using evrilix.ReportServer.ClientApi.Objects;

namespace ClientApi.Tests;

public class ExportTests(StubServerFixture server) : IClassFixture<StubServerFixture>
{
    /// <summary>
    /// Public so the task tests declare the same set. SourceType is given as a name, a lowercase
    /// name and a number, and FetchReportParameters_GivesTheDeclaredParameters_AndTheirChoices
    /// expects them back as Text, Date and Boolean. Customer's Value is its default key, and its
    /// Choices map keys to display texts.
    /// </summary>
    public const string Parameters = """
        [ { "Guid": "p1", "Name": "Customer", "Value": "ACME", "IsVisible": true, "SourceType": "Text", "ControlType": "Text",
            "Choices": [ { "Key": "ACME", "Value": "Acme Inc." }, { "Key": "GLOBEX", "Value": "Globex" } ] },
          { "Guid": "p2", "Name": "Since", "IsVisible": false, "SourceType": "date", "ControlType": "Date" },
          { "Guid": "p3", "Name": "Regions", "IsVisible": true, "SourceType": 3, "ControlType": "Text", "SelectMultiple": true } ]
        """;

    private async Task<(ReportServerClient Client, ReportTemplate Template)> TemplateWithParametersAsync(string name)
    {
        var client = await server.ConnectAsync();
        var template = await client.CreateTemplateAsync(name);
        await template.DeclareParametersAsync(Parameters);
        return (client, template);
    }

    /// <summary>
    /// Single throws unless exactly one export profile has this name, so profile names must stay
    /// unique on the server.
    /// </summary>
    private static async Task<string> ProfileIdAsync(ReportServerClient client, string name) =>
        (await client.ExportProfiles.GetExportProfilesAsync()).Single(p => p.Name == name).Id;

    [Fact]
    public async Task Profiles_AreTheServersExportAndPrintProfiles()
    {
        var client = await server.ConnectAsync();

        var export = await client.ExportProfiles.GetExportProfilesAsync();
        var forExport = await client.ExportProfiles.GetAllForExportAsync();
        var print = await client.ExportProfiles.GetAllForPrintOnServerAsync();

        Assert.Equal(["HTML:text/html", "PDF:application/pdf", "Text:text/plain"], export.Select(p => p.Name + ":" + p.MimeType));
        // GetAllForExportAsync must give the same profiles, in the same order, as
        // GetExportProfilesAsync.
        Assert.Equal(export.Select(p => p.Id), forExport.Select(p => p.Id));
        Assert.Equal(["Office printer", "Warehouse printer"], print.Select(p => p.Name));
        Assert.All(print, p => Assert.False(string.IsNullOrEmpty(p.Id)));
    }

    [Fact]
    public async Task FetchReportParameters_GivesTheDeclaredParameters_AndTheirChoices()
    {
        var (client, template) = await TemplateWithParametersAsync("Parameters");

        var parameters = (await client.Exporter.PrepareReport(template).FetchReportParameters()).ToList();
        // Choices are looked up by the parameter's Guid ("p1"), not its Name. As the assertions
        // below show, Key holds the stored value and Value the display text.
        var choices = await client.Exporter.GetChoicesOfParameterAsync(template.Id, "p1", null);

        Assert.Equal(["Customer", "Since", "Regions"], parameters.Select(p => p.Name));
        Assert.Equal([ReportDataParameterSourceType.Text, ReportDataParameterSourceType.Date, ReportDataParameterSourceType.Boolean], parameters.Select(p => p.SourceType));
        Assert.Equal([true, false, true], parameters.Select(p => p.IsVisible));
        Assert.Equal(ReportDataParameterControlType.Date, parameters[1].ControlType);
        Assert.True(parameters[2].SelectMultiple);
        Assert.Equal(["Acme Inc.", "Globex"], parameters[0].Choices.Select(c => c.Value));
        Assert.Equal(["ACME", "GLOBEX"], choices.Select(c => c.Key));
        Assert.True((await client.ReportTemplates.GetByIdAsync(template.Id)).HasParameters);
    }

    [Fact]
    public async Task ExportAsync_DownloadsFilesHoldingTheNameAndEveryParameterValue()
    {
        var (client, template) = await TemplateWithParametersAsync("Exported report");
        var report = client.Exporter.PrepareExport(template.Id, await ProfileIdAsync(client, "HTML"));
        // The literal '+' must come back in the page as is, not as a space.
        report.ReportParameters["Customer"] = "Wayne+Sons";
        // The DateTime is written as 2026-01-02T03:04:05 and the list is joined with ';', as the
        // loop below expects.
        report.ReportParameters["Since"] = new DateTime(2026, 1, 2, 3, 4, 5);
        report.ReportParameters["Regions"] = new List<string> { "North", "South" };
        string folder = Path.Combine(server.OutputFolder, "download");

        var result = await report.ExportAsync();
        // Each link is written under its relative path, so pages/2.htm lands in a pages subfolder
        // of folder.
        await result.DownloadFilesAsync(folder);
        string firstPage = await File.ReadAllTextAsync(Path.Combine(folder, "index.htm"));

        Assert.Equal(["index.htm", "pages/2.htm"], result.ExportedFileLinks.Select(l => l.RelativeFilePath));
        Assert.Equal("index.htm", result.FirstPageFileLink.RelativeFilePath);
        Assert.True(result.ExpirationDateUtc > DateTime.UtcNow);
        Assert.False(result.IsFromCache);
        Assert.True(File.Exists(Path.Combine(folder, "pages", "2.htm")));
        foreach (var text in new[] { "Exported report", "Customer = Wayne+Sons", "Since = 2026-01-02T03:04:05", "Regions = North;South" })
            Assert.Contains(text, firstPage);
    }

    [Fact]
    public async Task ExportAsync_OfOtherProfile_GivesOneFileThatDownloadAsyncWrites()
    {
        var (client, template) = await TemplateWithParametersAsync("Plain text");
        var report = client.Exporter.PrepareExport(template.Id, await ProfileIdAsync(client, "Text"));
        // Since takes a plain string and echoes it unformatted. A null list prints as empty.
        // Customer is left unset, so it falls back to its declared default key ACME rather than
        // the display text.
        report.ReportParameters["Since"] = "yesterday";
        report.ReportParameters["Regions"] = null;
        string path = Path.Combine(server.OutputFolder, "single.txt");

        var result = await report.ExportAsync();
        await Assert.Single(result.ExportedFileLinks).DownloadAsync(path);

        // Unlike the HTML export, the text export has no first-page link.
        Assert.Null(result.FirstPageFileLink);
        Assert.Equal("Report: Plain text\nCustomer = ACME\nSince = yesterday\nRegions = \n", await File.ReadAllTextAsync(path));
    }

    [Fact]
    public async Task ExportAsync_SameRequestAgain_IsFromCacheUnlessCachingIsDisabled()
    {
        var (client, template) = await TemplateWithParametersAsync("Cached");
        string profileId = await ProfileIdAsync(client, "PDF");
        // Each call builds a fresh PreparedReport, so no setting carries over between the exports
        // compared below.
        PreparedReport Prepare(string customer)
        {
            var report = client.Exporter.PrepareExport(template.Id, profileId);
            report.ReportParameters["Customer"] = customer;
            return report;
        }

        // Repeating the same template, profile and value "A" is served from cache with the same
        // download URI. Value "B" is not served from cache, and DisableCaching forces a fresh
        // export even though an "A" result exists.
        var first = await Prepare("A").ExportAsync();
        var again = await Prepare("A").ExportAsync();
        var otherValue = await Prepare("B").ExportAsync();
        var disabled = Prepare("A");
        disabled.DisableCaching = true;

        Assert.False(first.IsFromCache);
        Assert.True(again.IsFromCache);
        Assert.Equal(first.ExportedFileLinks.Single().DownloadUri, again.ExportedFileLinks.Single().DownloadUri);
        Assert.False(otherValue.IsFromCache);
        Assert.False((await disabled.ExportAsync()).IsFromCache);
    }

    [Fact]
    public async Task ExportAsync_WithZipArchiveRequested_GivesOneZipOfThePages()
    {
        var (client, template) = await TemplateWithParametersAsync("Zipped");
        var report = client.Exporter.PrepareExport(template.Id, await ProfileIdAsync(client, "HTML"));
        // With RequestZipArchive the two HTML pages come as one report.zip link, whose entries
        // keep their relative paths and order.
        report.RequestZipArchive = true;
        string folder = Path.Combine(server.OutputFolder, "zip");

        var result = await report.ExportAsync();
        await result.DownloadFilesAsync(folder);
        using var zip = ZipFile.OpenRead(Path.Combine(folder, "report.zip"));

        Assert.Equal("report.zip", Assert.Single(result.ExportedFileLinks).RelativeFilePath);
        Assert.Equal(["index.htm", "pages/2.htm"], zip.Entries.Select(e => e.FullName));
    }

    [Fact]
    public async Task PrintOnServerAsync_WithPrintProfile_AddsMessageNamingTemplateAndPrinter()
    {
        var (client, template) = await TemplateWithParametersAsync("Printed report");
        // First is the "Office printer" profile, whose message names the device Office-Laser-1
        // rather than the profile name.
        var printer = (await client.ExportProfiles.GetAllForPrintOnServerAsync()).First();
        var report = client.Exporter.PrepareExport(template.Id, printer.Id);
        report.ReportParameters["Customer"] = "GLOBEX";

        await report.PrintOnServerAsync();
        var messages = await client.Management.GetMessages(MessageType.Information);

        Assert.Contains(messages, m => m.Content.Contains("Printed report") && m.Content.Contains("Office-Laser-1"));
    }

    [Fact]
    public async Task UnknownExportProfile_OrPrintWithExportProfile_ThrowsReportServerNotFoundException()
    {
        var (client, template) = await TemplateWithParametersAsync("Wrong profiles");

        // A random GUID matches no profile. Printing with an export profile such as PDF gets the
        // same not-found error.
        await Assert.ThrowsAsync<ReportServerNotFoundException>(() => client.Exporter.PrepareExport(template.Id, Guid.NewGuid().ToString()).ExportAsync());
        await Assert.ThrowsAsync<ReportServerNotFoundException>(async () =>
            await client.Exporter.PrepareExport(template.Id, await ProfileIdAsync(client, "PDF")).PrintOnServerAsync());
    }
}
