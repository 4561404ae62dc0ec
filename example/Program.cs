// Connects to a report server, creates a template declaring one report parameter, exports it
// with a value for that parameter and downloads the files.
// Usage: dotnet run --project example -- http://127.0.0.1:5080/ <user> <password>
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Text;
using evrilix.ReportServer.ClientApi;
using evrilix.ReportServer.ClientApi.Objects;

if (args.Length != 3)
{
    Console.Error.WriteLine("Usage: example <server url> <user> <password>");
    return 2;
}

ReportServerClient client;
try
{
    client = await ReportServerClient.ConnectAsync(new Uri(args[0]), new BasicAuthenticator(args[1], args[2]));
}
catch (InvalidCredentialException)
{
    Console.Error.WriteLine($"The server refused the credentials of user '{args[1]}'.");
    return 1;
}

var template = client.ReportTemplates.NewTemplate(ReportProjectType.List);
template.Name = "Example report";
await template.CreateOrUpdateAsync();

// The template's root project item declares its report parameters.
using (var session = await template.OpenRepositorySessionAsync())
{
    var project = session.NewItem(session.RootProjectItemId, "Project");
    await project.SavePropertiesAndContentAsync(Encoding.UTF8.GetBytes("""[ { "Guid": "customer", "Name": "Customer", "SourceType": "Text", "IsVisible": true } ]"""));
    await session.CommitChangesAsync();
}

var profile = (await client.ExportProfiles.GetAllForExportAsync()).First();
var report = client.Exporter.PrepareExport(template.Id, profile.Id);
report.ReportParameters["Customer"] = "Acme Inc.";
var result = await report.ExportAsync();

string folder = Path.Combine(Path.GetTempPath(), "report-" + template.Id);
await result.DownloadFilesAsync(folder);
foreach (var link in result.ExportedFileLinks)
    Console.WriteLine(Path.Combine(folder, link.RelativeFilePath));
return 0;

/// <summary>Sends the user's name and password as HTTP Basic credentials with every request.</summary>
class BasicAuthenticator(string user, string password) : IHttpAuthenticator
{
    public void ApplyToHttpHandler(HttpClientHandler handler) { }

    public void ApplyToRequest(HttpRequestMessage request) =>
        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
}
