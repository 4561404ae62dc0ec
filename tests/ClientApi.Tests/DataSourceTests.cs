using System.Reflection;
using System.Reflection.Emit;
using evrilix.ReportServer.ClientApi.Objects;
using evrilix.Reporting.DataProviders;
using Newtonsoft.Json.Linq;

namespace ClientApi.Tests;

public class DataSourceTests(StubServerFixture server) : IClassFixture<StubServerFixture>
{
    /// <summary>
    /// Parent folder id given to some data sources, so that the folder-filtered listing can be
    /// checked to hold them and to leave out the rest.
    /// </summary>
    private const string DatabasesFolder = "b4d2f7e1-2c3d-4e4f-9051-6b7c8d9e0f01";

    /// <summary>
    /// Connects through the fixture, makes an unsaved data source of the given type, sets these
    /// fields and saves it once, which creates it on the server. The default type is the one whose
    /// OpenConfiguration yields a SerializedDataProviderConfiguration.
    /// </summary>
    private async Task<DataSource> CreateAsync(string name, string description = null, string folder = null, DataSourceTypes type = DataSourceTypes.SerializedDataProvider)
    {
        var dataSource = (await server.ConnectAsync()).DataSources.NewDataSource(type);
        dataSource.Name = name;
        dataSource.Description = description;
        dataSource.ParentFolderId = folder;
        await dataSource.CreateOrUpdateAsync();
        return dataSource;
    }

    [Fact]
    public async Task CreateOrUpdateAsync_CreatesThenUpdates()
    {
        var client = await server.ConnectAsync();
        var dataSource = await CreateAsync("Orders", "all orders", DatabasesFolder);
        string id = dataSource.Id;

        // A second save of the same object must change the stored entry in place: GetByIdAsync on
        // the first id must see the new name, and the listing must hold that id exactly once.
        dataSource.Name = "Orders 2026";
        await dataSource.CreateOrUpdateAsync();
        var reread = await client.DataSources.GetByIdAsync(id);

        Assert.True(dataSource.IsCreatedOnServer);
        Assert.NotEqual(evrilix.ReportServer.ClientApi.Globals.NULL_GUID, id);
        // Holds only if the ConnectAsync without arguments used in CreateAsync logs in as the
        // Admin account.
        Assert.Equal(StubServerFixture.Admin, dataSource.CreatedBy);
        Assert.Equal(("Orders 2026", "all orders", DatabasesFolder), (reread.Name, reread.Description, reread.ParentFolderId));
        Assert.Single(await client.DataSources.GetAllAsync(), d => d.Id == id);
    }

    [Fact]
    public async Task GetAllAndSearch_FilterByFolderAndKeywords()
    {
        var client = await server.ConnectAsync();
        var inFolder = await CreateAsync("Find customers", "CRM export", DatabasesFolder);
        var elsewhere = await CreateAsync("Find suppliers", "crm import");

        var all = (await client.DataSources.GetAllAsync()).Select(d => d.Id).ToList();
        var everyOne = (await client.DataSources.GetAllDataSourcesAsync()).Select(d => d.Id).ToList();
        var folder = (await client.DataSources.GetAllAsync(DatabasesFolder)).Select(d => d.Id).ToList();
        var found = (await client.DataSources.SearchAsync(["crm", "FIND"])).Select(d => d.Id).ToList();
        // Every keyword must match in the name or the description, in any case. "crm" matches both
        // entries, but "suppliers" matches only "Find suppliers", so only the second entry
        // remains.
        var one = (await client.DataSources.SearchAsync(["crm", "suppliers"])).Select(d => d.Id).ToList();

        Assert.Contains(inFolder.Id, all);
        Assert.Contains(elsewhere.Id, all);
        // Both listing calls must give the same ids in the same order.
        Assert.Equal(all, everyOne);
        Assert.Contains(inFolder.Id, folder);
        Assert.DoesNotContain(elsewhere.Id, folder);
        Assert.Equal(new[] { inFolder.Id, elsewhere.Id }.Order(), found.Order());
        Assert.Equal([elsewhere.Id], one);
    }

    [Fact]
    public async Task DeleteAsync_OfDataSourceSelectedByTemplate_IsRefusedUnlessReferencesAreIgnored()
    {
        var client = await server.ConnectAsync();
        var selected = await CreateAsync("Selected by a template");
        var free = await CreateAsync("Not selected");
        var template = await client.CreateTemplateAsync("Uses a data source");
        await template.SetSelectedDataSourcesAsync([selected]);

        await Assert.ThrowsAsync<HttpRequestException>(() => selected.DeleteAsync(false));
        // Must not throw, which shows that the refused delete left the data source in place;
        // passing true then deletes it despite the template's selection.
        await client.DataSources.GetByIdAsync(selected.Id);
        await selected.DeleteAsync(true);
        await client.DataSources.DeleteAsync(free.Id, false);

        await Assert.ThrowsAsync<evrilix.ReportServer.ClientApi.ReportServerNotFoundException>(() => client.DataSources.GetByIdAsync(selected.Id));
        await Assert.ThrowsAsync<evrilix.ReportServer.ClientApi.ReportServerNotFoundException>(() => client.DataSources.GetByIdAsync(free.Id));
    }

    [Fact]
    public async Task Configuration_FromDataProvider_IsStoredWithTheParentDataSource()
    {
        var dataSource = await CreateAsync("Configured");
        var configuration = Assert.IsType<SerializedDataProviderConfiguration>(await dataSource.OpenConfiguration());

        configuration.InitializeFromDataProvider(new CsvDataProvider { FileName = "orders.csv", TableName = "Orders" });
        await configuration.CreateOrUpdateAsync();

        var stored = (JObject)server.Store.DataSources[dataSource.Id].Configuration;
        Assert.Equal(dataSource.Id, (string)stored["Id"]);
        Assert.Equal((int)DataSourceTypes.SerializedDataProvider, (int)stored["DataSourceType"]);
        Assert.Equal("CsvDataProvider", (string)stored["TypeName"]);
        Assert.Equal("orders.csv", (string)JObject.Parse((string)stored["JsonData"])["FileName"]);
    }

    [Fact]
    public async Task SetSelectedUserGroupsAsync_IsReadBackAmongAllGroups()
    {
        var dataSource = await CreateAsync("With groups");
        var groups = (await dataSource.GetSelectedAndAvailableUserGroupsAsync()).ToList();

        await dataSource.SetSelectedUserGroupsAsync([groups[0].Value, groups[2].Value]);
        var reread = await dataSource.GetSelectedAndAvailableUserGroupsAsync();

        Assert.Equal(3, groups.Count);
        // The expected names assume the three groups come back in a fixed order, with
        // Administrators first and Accounting third, and that the reread keeps that order.
        Assert.Equal(["Administrators", "Accounting"], reread.Where(g => g.IsSelected).Select(g => g.Value.Name));
    }

    [Fact]
    public async Task InitializeFromDataProvider_RefusesNullForeignAndNonSerializableObjects()
    {
        var configuration = (SerializedDataProviderConfiguration)await (await CreateAsync("Refusing")).OpenConfiguration();
        // A provider in an assembly of the accepted name that does not implement ISerializable.
        var module = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("evrilix.ListLabel.Dynamic"), AssemblyBuilderAccess.Run).DefineDynamicModule("m");
        var type = module.DefineType("PlainProvider", TypeAttributes.Public);
        type.AddInterfaceImplementation(typeof(IDataProvider));
        var notSerializable = Activator.CreateInstance(type.CreateType());

        // Null must give ArgumentNullException. An object that is no data provider and the type
        // built above must each give NotSupportedException, the latter with a message mentioning
        // serialization, and no refusal may set TypeName.
        Assert.Throws<ArgumentNullException>(() => configuration.InitializeFromDataProvider(null));
        Assert.Throws<NotSupportedException>(() => configuration.InitializeFromDataProvider(new List<string>()));
        var refused = Assert.Throws<NotSupportedException>(() => configuration.InitializeFromDataProvider(notSerializable));
        Assert.Contains("serialization", refused.Message);
        Assert.Null(configuration.TypeName);
    }

    [Fact]
    public async Task DataSourceNotYetCreated_RefusesConfigurationAndGroups_AndTypeWithoutConfigurationThrows()
    {
        var client = await server.ConnectAsync();
        var unsaved = client.DataSources.NewDataSource(DataSourceTypes.SerializedDataProvider);
        var internalType = await CreateAsync("Internal", type: DataSourceTypes.UnknownOrInternal);

        // A data source never saved must refuse to open its configuration and to read or set its
        // groups. One that exists but has the UnknownOrInternal type must throw
        // NotImplementedException from OpenConfiguration instead.
        await Assert.ThrowsAsync<InvalidOperationException>(() => unsaved.OpenConfiguration());
        await Assert.ThrowsAsync<InvalidOperationException>(() => unsaved.GetSelectedAndAvailableUserGroupsAsync());
        await Assert.ThrowsAsync<InvalidOperationException>(() => unsaved.SetSelectedUserGroupsAsync([]));
        await Assert.ThrowsAsync<NotImplementedException>(() => internalType.OpenConfiguration());
    }
}
