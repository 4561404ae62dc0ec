/*
 * Exercises repository sessions through the public client against an in-process server that each
 * fixture starts. The tests cover saving, reading and deleting items, the isolation of uncommitted
 * changes, expiry, and renewal. Each test class takes its own fixture subclass, and the only
 * difference between the subclasses is the session lifetime they hand to the server.
 */
using evrilix.ReportServer.ClientApi;

namespace ClientApi.Tests;

public class RepositoryTests(StubServerFixture server) : IClassFixture<StubServerFixture>
{
    [Fact]
    public async Task RepositorySession_SavesReadsDeletesItems_AndOthersSeeThemOnlyAfterCommit()
    {
        var client = await server.ConnectAsync();
        var template = await client.CreateTemplateAsync("Repository");
        var session = await template.OpenRepositorySessionAsync();
        // A second session on the same template, used only to check that the first session's
        // uncommitted work stays invisible.
        var other = await template.OpenRepositorySessionAsync();

        var item = session.NewItem("repository://{11111111-2222-3333-4444-555555555555}", "Image");
        item.Descriptor = "logo";
        await item.SavePropertiesAndContentAsync([1, 2, 3]);
        // This item is saved and then deleted before the commit, so the commit leaves exactly one
        // item; the Assert.Single below depends on this.
        var gone = session.NewItem("repository://{99999999-2222-3333-4444-555555555555}", "Image");
        await gone.SavePropertiesAsync();
        await session.DeleteItemAsync(gone);
        // Read before the commit and checked later, at the assertions, to be empty.
        var beforeCommit = await other.GetAllItemsAsync();
        await session.CommitChangesAsync();
        await session.CloseRepositorySession();
        other.Dispose();

        // A fresh session opened after the commit, so it reads what the server stored rather than
        // what the client cached.
        using var later = await template.OpenRepositorySessionAsync();
        var stored = Assert.Single(await later.GetAllItemsAsync());
        using var content = new MemoryStream();
        await (await stored.GetContentStreamAsync()).CopyToAsync(content);

        Assert.Empty(beforeCommit);
        Assert.Equal(("Image", "logo"), (stored.Type, stored.Descriptor));
        Assert.True(stored.LastModificationUtc > DateTime.MinValue);
        Assert.Equal([1, 2, 3], content.ToArray());
        // Close and Dispose both drop their session on the server; Dispose does it in the background.
        for (int i = 0; i < 50 && server.Store.Sessions.Values.Count(s => s.TemplateId == template.Id) > 1; i++)
            await Task.Delay(100);
        // The polling above waits at most 50 × 100 ms = 5 s; after that, only the later session
        // should remain on the server for this template.
        Assert.Single(server.Store.Sessions.Values, s => s.TemplateId == template.Id);
        // The closed session refuses further calls instead of reaching the server.
        await Assert.ThrowsAsync<ObjectDisposedException>(() => session.GetAllItemsAsync());
    }
}

public class ShortSessionServerFixture : StubServerFixture
{
    /// <summary>
    /// One second is shorter than the test's 1500 ms wait, so the session has expired by the time
    /// of the calls.
    /// </summary>
    protected override int SessionLifetimeSeconds => 1;
}

public class RepositorySessionExpiryTests(ShortSessionServerFixture server) : IClassFixture<ShortSessionServerFixture>
{
    [Fact]
    public async Task RepositorySession_PastItsLifetime_ThrowsRepositorySessionExpiredException()
    {
        var client = await server.ConnectAsync();
        var template = await client.CreateTemplateAsync("Expiring");
        using var session = await template.OpenRepositorySessionAsync();
        // The item is created before the expiry so that its save can be tried afterwards.
        var item = session.NewItem("repository://{33333333-2222-3333-4444-555555555555}", "Text");

        await Task.Delay(1500);

        // Reads, item saves and commits all report expiry with the same exception type.
        await Assert.ThrowsAsync<RepositorySessionExpiredException>(() => session.GetAllItemsAsync());
        await Assert.ThrowsAsync<RepositorySessionExpiredException>(() => item.SavePropertiesAsync());
        await Assert.ThrowsAsync<RepositorySessionExpiredException>(() => session.CommitChangesAsync());
    }
}

public class KeepAliveServerFixture : StubServerFixture
{
    /// <summary>
    /// This lifetime is just over a minute, so a renewal can happen before it runs out.
    /// </summary>
    protected override int SessionLifetimeSeconds => 63;
}

public class RepositorySessionKeepAliveTests(KeepAliveServerFixture server) : IClassFixture<KeepAliveServerFixture>
{
    /// <summary>The session renews itself every minute, so it outlives a lifetime of 63 seconds.</summary>
    [Fact]
    public async Task RepositorySession_KeptOpen_IsRenewedBeyondItsLifetime()
    {
        var client = await server.ConnectAsync();
        var template = await client.CreateTemplateAsync("Kept alive");
        using var session = await template.OpenRepositorySessionAsync();

        // 70 s is 7 s past the 63 s lifetime, so the call below succeeds only if the session was
        // renewed during the wait.
        await Task.Delay(TimeSpan.FromSeconds(70));

        Assert.Empty(await session.GetAllItemsAsync());
    }
}
