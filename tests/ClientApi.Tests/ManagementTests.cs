/*
 * Tests the management service on the fixture's server: the template and data-source folder trees,
 * server messages filtered by type, backup export and import, and the rights check for a user
 * without the manage-system right. xUnit shares one fixture across all tests of the class, so
 * counts are read from the server at run time rather than fixed.
 */
using evrilix.ReportServer.ClientApi;
using evrilix.ReportServer.ClientApi.Objects;

namespace ClientApi.Tests;

public class ManagementTests(StubServerFixture server) : IClassFixture<StubServerFixture>
{
    [Fact]
    public async Task Folders_AreTheNestedTreesBelowTheRootFolder()
    {
        var client = await server.ConnectAsync();

        var templates = await client.Management.GetReportTemplateFoldersAsync();
        var dataSources = await client.Management.GetDatasourceFoldersAsync();

        // Both trees start at their root folder constant. Invoices holds one subfolder, Archive,
        // and Lists holds none.
        Assert.Equal(TemplateFolder.RootFolderId, templates.Id);
        Assert.Equal(["Invoices", "Lists"], templates.SubItems.Select(f => f.Name));
        Assert.Equal("Archive", templates.SubItems.First().SubItems.Single().Name);
        Assert.Empty(templates.SubItems.Last().SubItems);
        Assert.Equal(DatasourceFolder.RootFolderId, dataSources.Id);
        Assert.Equal(["Databases", "Files"], dataSources.SubItems.Select(f => f.Name));
    }

    [Fact]
    public async Task GetMessages_GivesOnlyMessagesOfThatType_SeedAndAdded()
    {
        var client = await server.ConnectAsync();
        var template = await client.CreateTemplateAsync("Message source");
        var printer = (await client.ExportProfiles.GetAllForPrintOnServerAsync()).Last();
        // Printing on the last print profile adds an information message naming its device,
        // Warehouse-Label-2, which the query below must return.
        await client.Exporter.PrepareExport(template.Id, printer.Id).PrintOnServerAsync();

        var information = (await client.Management.GetMessages(MessageType.Information)).ToList();
        var warnings = await client.Management.GetMessages(MessageType.Warning);

        Assert.All(information, m => Assert.Equal(MessageType.Information, m.Type));
        Assert.Contains(information, m => m.Title == "Server started");
        Assert.Contains(information, m => m.Content.Contains("Warehouse-Label-2"));
        // Only the seeded Disk space warning is expected, so no test using this server may add
        // warnings.
        Assert.Equal(["Disk space"], warnings.Select(m => m.Title));
    }

    [Fact]
    public async Task Backup_ImportSkipsWhatIsThere_AndAddsBackADeletedTemplateWithItsItems()
    {
        var client = await server.ConnectAsync();
        var kept = await client.CreateTemplateAsync("Backed up, kept");
        var deleted = await client.CreateTemplateAsync("Backed up, deleted");
        await deleted.DeclareParametersAsync("[]");
        // The count covers every template on the shared server, not just the two made here,
        // because the full backup below holds them all.
        int templateCount = (await client.ReportTemplates.GetAllAsync()).Count();

        using var all = await client.Management.Export("pw");
        using var chosen = await client.Management.Export([deleted.Id], "pw");
        // Importing the full backup into the server it came from skips every template and imports
        // none. The order matters: both backups are taken first, this import runs before the
        // delete, and the chosen backup is imported only after it.
        var sameServer = await client.Management.Import(all, "pw");
        await deleted.DeleteAsync();
        var restored = await client.Management.Import(chosen, new ImportRequest { Password = "pw" });
        using var session = await (await client.ReportTemplates.GetByIdAsync(deleted.Id)).OpenRepositorySessionAsync();

        Assert.Equal((0, templateCount), (sameServer.ReportTemplates.Imported, sameServer.ReportTemplates.Skipped));
        Assert.Equal((1, 0), (restored.ReportTemplates.Imported, restored.ReportTemplates.Skipped));
        Assert.Equal(1, restored.TemplateRepoItems.Imported);
        // The restored template's repository holds exactly one item, its root project item.
        Assert.Equal(session.RootProjectItemId, Assert.Single(await session.GetAllItemsAsync()).ItemId);
        // Throws if the kept template went missing during the imports.
        await client.ReportTemplates.GetByIdAsync(kept.Id);
    }

    [Fact]
    public async Task Import_WithAnotherPassword_Fails()
    {
        var client = await server.ConnectAsync();
        using var backup = await client.Management.Export("right");

        // A wrong backup password shows up as a plain HttpRequestException, not one of the
        // ReportServer exceptions.
        await Assert.ThrowsAsync<HttpRequestException>(() => client.Management.Import(backup, "wrong"));
    }

    [Fact]
    public async Task Management_WithoutManageSystemRight_ThrowsReportServerUnauthorizedException()
    {
        var client = await server.ConnectAsync(StubServerFixture.Designer, StubServerFixture.DesignerPassword);

        await Assert.ThrowsAsync<ReportServerUnauthorizedException>(() => client.Management.GetReportTemplateFoldersAsync());
        await Assert.ThrowsAsync<ReportServerUnauthorizedException>(() => client.Management.GetMessages(MessageType.Error));
        await Assert.ThrowsAsync<ReportServerUnauthorizedException>(() => client.Management.Export("pw"));
        // Even an empty stream is expected to get the rights error rather than any error about the
        // backup content.
        await Assert.ThrowsAsync<ReportServerUnauthorizedException>(() => client.Management.Import(new MemoryStream(), "pw"));
    }
}
