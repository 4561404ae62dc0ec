using System.Net.Http.Headers;
using System.Text;
using evrilix.ReportServer.ClientApi;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using ReportServerStub;

namespace ClientApi.Tests;

/// <summary>Basic credentials, as a program using the library hands them in.</summary>
public sealed class BasicAuthenticator(string user, string password) : IHttpAuthenticator
{
    public void ApplyToHttpHandler(HttpClientHandler handler) { }

    public void ApplyToRequest(HttpRequestMessage request) =>
        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
}

/// <summary>The stand-in server started in-process on a free port of 127.0.0.1.</summary>
public class StubServerFixture : IAsyncLifetime
{
    public const string Admin = "admin", AdminPassword = "admin-secret", Designer = "designer", DesignerPassword = "designer-secret";

    private WebApplication _app;

    public Uri Uri { get; private set; }
    public Store Store => _app.Services.GetRequiredService<Store>();
    public string OutputFolder { get; } = Path.Combine(Path.GetTempPath(), "ClientApi.Tests-" + Guid.NewGuid().ToString("N"));
    protected virtual int SessionLifetimeSeconds => 600;

    public async Task InitializeAsync()
    {
        _app = StubServer.Create(["--urls", "http://127.0.0.1:0", "--OutputFolder", OutputFolder,
            "--RepositorySessionLifetimeSeconds", SessionLifetimeSeconds.ToString()]);
        await _app.StartAsync();
        Uri = new Uri(_app.Urls.First() + "/");
    }

    public async Task DisposeAsync()
    {
        await _app.DisposeAsync();
        if (Directory.Exists(OutputFolder))
            Directory.Delete(OutputFolder, true);
    }

    public Task<ReportServerClient> ConnectAsync(string user = Admin, string password = AdminPassword) =>
        ReportServerClient.ConnectAsync(Uri, new BasicAuthenticator(user, password));
}
