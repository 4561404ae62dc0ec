/*
 * Tests report templates on the fixture's server: keyword search with its limits and folder
 * filter, the recently used list, creating, updating and deleting a template, and the user groups
 * and data sources selected for it. Tests create templates through the client and read them back
 * by id or through the service lists. Most assertions therefore look only at the templates a test
 * made itself.
 */
using evrilix.ReportServer.ClientApi;
using evrilix.ReportServer.ClientApi.Objects;

namespace ClientApi.Tests;

public class ReportTemplateTests(StubServerFixture server) : IClassFixture<StubServerFixture>
{
    [Fact]
    public async Task SearchAsync_MatchesEveryKeywordInNameOrDescription_AndFiltersByFolder()
    {
        var client = await server.ConnectAsync();
        const string folder = "a3c1e6d0-1b2c-4d3e-8f40-5a6b7c8d9e01";
        // The three templates split the two keywords differently. both has INVOICE in its name and
        // Zebra in its description, other has zebra in its name and invoice in its description,
        // and nameOnly lacks zebra. Every keyword must match, case aside, in the name or the
        // description.
        var both = await client.CreateTemplateAsync("Search INVOICE", "for customer Zebra", folder);
        var nameOnly = await client.CreateTemplateAsync("Search invoice list");
        var other = await client.CreateTemplateAsync("Search zebra", "invoice", TemplateFolder.RootFolderId);

        var found = (await client.ReportTemplates.SearchAsync(["invoice", "zebra"])).Select(t => t.Id).ToList();
        // With the folder id only both remains, since other sits in the root folder.
        var inFolder = (await client.ReportTemplates.SearchAsync(["invoice", "zebra"], folder)).Select(t => t.Id).ToList();
        var all = (await client.ReportTemplates.GetAllAsync()).Select(t => t.Id).ToList();
        var byId = await client.ReportTemplates.GetByIdAsync(both.Id);

        // Both lists are sorted before comparing, so the order of search results is not checked.
        Assert.Equal(new[] { both.Id, other.Id }.Order(), found.Order());
        Assert.DoesNotContain(nameOnly.Id, found);
        Assert.Equal([both.Id], inFolder);
        Assert.Contains(nameOnly.Id, all);
        Assert.Equal("for customer Zebra", byId.Description);
    }

    [Fact]
    public async Task GetRecentlyUsedAsync_ListsExportedTemplatesNewestFirst_UpToMaxResults()
    {
        var client = await server.ConnectAsync();
        var profile = (await client.ExportProfiles.GetExportProfilesAsync()).First();
        var first = await client.CreateTemplateAsync("Recently used first");
        var second = await client.CreateTemplateAsync("Recently used second");
        var unused = await client.CreateTemplateAsync("Never used");
        // second is exported after first, so it must come earlier in the recent list. unused is
        // never exported and must not appear.
        await client.Exporter.PrepareExport(first.Id, profile.Id).ExportAsync();
        await client.Exporter.PrepareExport(second.Id, profile.Id).ExportAsync();

        var recent = (await client.ReportTemplates.GetRecentlyUsedAsync(maxDays: 1)).Select(t => t.Id).ToList();
        // With both arguments set to 1, only the newest export, second, is returned.
        var newest = (await client.ReportTemplates.GetRecentlyUsedAsync(1, 1)).Select(t => t.Id).ToList();

        // The >= 0 part is needed: if second were missing, IndexOf would give -1, which is less
        // than any found index of first.
        Assert.True(recent.IndexOf(second.Id) < recent.IndexOf(first.Id) && recent.IndexOf(second.Id) >= 0);
        Assert.DoesNotContain(unused.Id, recent);
        Assert.Equal([second.Id], newest);
    }

    [Fact]
    public async Task CreateOrUpdateAsync_CreatesThenUpdates_AndDeleteRemovesTheTemplate()
    {
        var client = await server.ConnectAsync();
        var template = client.ReportTemplates.NewTemplate(ReportProjectType.Label);
        template.Name = "Created";

        // The first save creates the template, giving it an id and IsCreatedOnServer. The second
        // save on the same object updates it.
        await template.CreateOrUpdateAsync();
        string id = template.Id;
        var created = template.ModifiedOnUtc;
        template.Description = "changed";
        await template.CreateOrUpdateAsync();
        var reread = await client.ReportTemplates.GetByIdAsync(id);

        Assert.NotEqual(Globals.NULL_GUID, id);
        Assert.True(template.IsCreatedOnServer);
        Assert.Equal(StubServerFixture.Admin, template.CreatedBy);
        Assert.Equal("changed", reread.Description);
        Assert.Equal(ReportProjectType.Label, reread.ProjectType);
        Assert.True(reread.ModifiedOnUtc >= created);

        // Deletion works through the template object and through the service by id. Afterwards
        // GetByIdAsync throws not-found.
        await template.DeleteAsync();
        await Assert.ThrowsAsync<ReportServerNotFoundException>(() => client.ReportTemplates.GetByIdAsync(id));
        var viaService = await client.CreateTemplateAsync("Deleted through the service");
        await client.ReportTemplates.DeleteTemplateAsync(viaService.Id);
        await Assert.ThrowsAsync<ReportServerNotFoundException>(() => client.ReportTemplates.GetByIdAsync(viaService.Id));
    }

    [Fact]
    public async Task SetSelectedUserGroupsAsync_IsReadBackAmongAllGroups()
    {
        var client = await server.ConnectAsync();
        var template = await client.CreateTemplateAsync("Groups");
        var groups = (await template.GetSelectedAndAvailableUserGroupsAsync()).ToList();

        // The selection is passed as group values from the list just read. None of the three
        // groups starts selected, and afterwards only Sales is.
        await template.SetSelectedUserGroupsAsync([groups[1].Value]);
        var reread = (await template.GetSelectedAndAvailableUserGroupsAsync()).ToList();

        Assert.Equal(["Administrators", "Sales", "Accounting"], groups.Select(g => g.Value.Name));
        Assert.All(groups, g => Assert.False(g.IsSelected));
        Assert.Equal(["Sales"], reread.Where(g => g.IsSelected).Select(g => g.Value.Name));
    }

    [Fact]
    public async Task SetSelectedDataSourcesAsync_IsReadBackAmongAllDataSources()
    {
        var client = await server.ConnectAsync();
        var template = await client.CreateTemplateAsync("Data sources");
        var selected = client.DataSources.NewDataSource(DataSourceTypes.SerializedDataProvider);
        selected.Name = "Selected";
        await selected.CreateOrUpdateAsync();
        var other = client.DataSources.NewDataSource(DataSourceTypes.SerializedDataProvider);
        other.Name = "Not selected";
        await other.CreateOrUpdateAsync();

        // Only the first data source is selected, and the other must still be listed, unselected,
        // among the available ones.
        await template.SetSelectedDataSourcesAsync([selected]);
        var reread = (await template.GetSelectedAndAvailableDataSourcesAsync()).ToList();

        Assert.True(reread.Single(d => d.Value.Id == selected.Id).IsSelected);
        Assert.False(reread.Single(d => d.Value.Id == other.Id).IsSelected);
        Assert.Equal(DataSourceTypes.SerializedDataProvider, reread[0].Value.DataSourceType);
    }

    [Fact]
    public async Task SearchAsync_WithTooManyOrTooLongKeywords_ThrowsArgumentException()
    {
        var client = await server.ConnectAsync();

        // Ten keywords pass and eleven are rejected. A 25-character keyword is rejected even when
        // there are only ten keywords.
        await Assert.ThrowsAsync<ArgumentException>(() => client.ReportTemplates.SearchAsync(Enumerable.Repeat("k", 11).ToArray()));
        await Assert.ThrowsAsync<ArgumentException>(() => client.ReportTemplates.SearchAsync(Enumerable.Repeat(new string('k', 25), 10).ToArray()));
        await client.ReportTemplates.SearchAsync(Enumerable.Repeat("k", 10).ToArray());
    }

    [Fact]
    public async Task TemplateNotYetCreated_RefusesGroupsDataSourcesAndRepository()
    {
        var client = await server.ConnectAsync();
        var template = client.ReportTemplates.NewTemplate(ReportProjectType.List);

        // Each of these calls needs a template already created on the server, and throws
        // InvalidOperationException until then.
        await Assert.ThrowsAsync<InvalidOperationException>(() => template.GetSelectedAndAvailableUserGroupsAsync());
        await Assert.ThrowsAsync<InvalidOperationException>(() => template.SetSelectedUserGroupsAsync([]));
        await Assert.ThrowsAsync<InvalidOperationException>(() => template.GetSelectedAndAvailableDataSourcesAsync());
        await Assert.ThrowsAsync<InvalidOperationException>(() => template.SetSelectedDataSourcesAsync([]));
        await Assert.ThrowsAsync<InvalidOperationException>(() => template.OpenRepositorySessionAsync());
    }
}
