using System.Security.Authentication;
using evrilix.ReportServer.ClientApi;

namespace ClientApi.Tests;

/// <summary>
/// One server is shared by every test in this class, so each test creates its own objects and
/// asserts nothing about objects made by other tests.
/// </summary>
public class ClientCoreTests(StubServerFixture server) : IClassFixture<StubServerFixture>
{
    [Fact]
    public async Task ConnectAsync_AsUserWithAllRights_HasPermissionToEveryRight()
    {
        var client = await server.ConnectAsync();

        // Connecting without a user name connects as the fixture's administrator, who is expected
        // to hold every right.
        Assert.All(Enum.GetValues<UserRights>(), right => Assert.True(client.HasPermissionTo(right)));
    }

    [Fact]
    public async Task ConnectAsync_AsUserWithoutManageSystem_HasNoPermissionToManageSystem()
    {
        var client = await server.ConnectAsync(StubServerFixture.Designer, StubServerFixture.DesignerPassword);

        // The designer lacks only ManageSystem among the rights checked here.
        Assert.False(client.HasPermissionTo(UserRights.ManageSystem));
        Assert.True(client.HasPermissionTo(UserRights.ManageReportTemplates));
    }

    [Fact]
    public async Task ConnectAsync_WithWrongPassword_ThrowsInvalidCredentialException()
    {
        // A refused login surfaces as InvalidCredentialException, not as an HTTP error.
        await Assert.ThrowsAsync<InvalidCredentialException>(() => server.ConnectAsync(StubServerFixture.Admin, "wrong"));
    }
}
