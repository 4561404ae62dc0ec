/*
 * Starts the server in-process with a per-fixture temporary output folder and session lifetime. It
 * exposes the server's address and its Store so that tests can inspect server state, and it
 * connects clients using Basic credentials. The ClientSteps extensions bundle template creation
 * and the committing of parameter items that tests share.
 */
using System.Net.Http.Headers;
using System.Text;
using evrilix.ReportServer.ClientApi;
using evrilix.ReportServer.ClientApi.Objects;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using ReportServerStub;

namespace ClientApi.Tests;

/// <summary>Basic credentials, as a program using the library hands them in.</summary>
public sealed class BasicAuthenticator(string user, string password) : IHttpAuthenticator
{
    /// <summary>
    /// The handler is left unchanged; the credentials travel in a header on each request instead.
    /// </summary>
    public void ApplyToHttpHandler(HttpClientHandler handler) { }

    /// <summary>
    /// The Basic scheme takes the base64 of the UTF-8 text "user:password".
    /// </summary>
    public void ApplyToRequest(HttpRequestMessage request) =>
        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
}

/// <summary>The stand-in server started in-process on a free port of 127.0.0.1.</summary>
public class StubServerFixture : IAsyncLifetime
{
    /// <summary>
    /// Two accounts; ConnectAsync uses the admin pair unless told otherwise.
    /// </summary>
    public const string Admin = "admin", AdminPassword = "admin-secret", Designer = "designer", DesignerPassword = "designer-secret";

    private WebApplication _app;

    public Uri Uri { get; private set; }
    /// <summary>
    /// Resolved from the running app's services, so tests read the same state the server uses, such
    /// as its open sessions.
    /// </summary>
    public Store Store => _app.Services.GetRequiredService<Store>();
    /// <summary>
    /// A new GUID makes the folder unique to each fixture instance; DisposeAsync removes it.
    /// </summary>
    public string OutputFolder { get; } = Path.Combine(Path.GetTempPath(), "ClientApi.Tests-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Overridden by subclasses and passed to the server as a command-line setting.
    /// </summary>
    protected virtual int SessionLifetimeSeconds => 600;

    public async Task InitializeAsync()
    {
        // Port 0 lets the operating system pick a free port; the address actually used is read
        // back after the start.
        _app = StubServer.Create(["--urls", "http://127.0.0.1:0", "--OutputFolder", OutputFolder,
            "--RepositorySessionLifetimeSeconds", SessionLifetimeSeconds.ToString()]);
        await _app.StartAsync();
        // The trailing slash makes the address a directory-style base for resolving relative
        // paths.
        Uri = new Uri(_app.Urls.First() + "/");
    }

    public async Task DisposeAsync()
    {
        // The app is stopped before its output folder is deleted.
        await _app.DisposeAsync();
        if (Directory.Exists(OutputFolder))
            Directory.Delete(OutputFolder, true);
    }

    public Task<ReportServerClient> ConnectAsync(string user = Admin, string password = AdminPassword) =>
        ReportServerClient.ConnectAsync(Uri, new BasicAuthenticator(user, password));
}

/// <summary>Steps that several tests take through the public API.</summary>
public static class ClientSteps
{
    public static async Task<ReportTemplate> CreateTemplateAsync(this IReportServerClient client, string name, string description = null, string folder = null)
    {
        var template = client.ReportTemplates.NewTemplate(ReportProjectType.List);
        template.Name = name;
        template.Description = description;
        // A null folder keeps the default parent that NewTemplate assigned.
        template.ParentFolderId = folder ?? template.ParentFolderId;
        await template.CreateOrUpdateAsync();
        return template;
    }

    /// <summary>Commits a root project item that declares the given report parameters (JSON array).</summary>
    public static async Task DeclareParametersAsync(this ReportTemplate template, string parametersJson)
    {
        using var session = await template.OpenRepositorySessionAsync();
        // The item sits at the root project id, and its content is the parameter JSON encoded as
        // UTF-8.
        await session.NewItem(session.RootProjectItemId, "Project").SavePropertiesAndContentAsync(Encoding.UTF8.GetBytes(parametersJson));
        await session.CommitChangesAsync();
    }
}
