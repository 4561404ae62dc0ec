/*
 * Tests report tasks on the fixture's server: creating, reading, renaming and deleting a task,
 * round-tripping every trigger and action kind, running a task with parameter overrides, and the
 * refusals of a task not yet saved. CreateTaskAsync builds each task on a new template that
 * declares ExportTests.Parameters and uses the Text export profile. It stores values for Customer
 * and Since only, leaving Regions unset. Triggers and actions are compared with what the server
 * returns by serializing both with Json.NET, so every serialized property must survive the round
 * trip.
 */
using evrilix.ReportServer.ClientApi;
using evrilix.ReportServer.ClientApi.Objects;
using Newtonsoft.Json;

namespace ClientApi.Tests;

public class ReportTaskTests(StubServerFixture server) : IClassFixture<StubServerFixture>
{
    /// <summary>
    /// Wraps a name and value in a ReportParameter, storing the value through SetValue, because
    /// SetReportParameters takes ReportParameter objects.
    /// </summary>
    private static ReportParameter Parameter(string name, object value)
    {
        var parameter = new ReportParameter { Name = name };
        parameter.SetValue(value);
        return parameter;
    }

    private async Task<(ReportServerClient Client, ReportTemplate Template, ReportTask Task)> CreateTaskAsync(string name)
    {
        var client = await server.ConnectAsync();
        var template = await client.CreateTemplateAsync(name + " template");
        await template.DeclareParametersAsync(ExportTests.Parameters);
        var profile = (await client.ExportProfiles.GetAllForExportAsync()).Single(p => p.Name == "Text");
        var task = client.ReportTasks.NewTask(template, profile);
        task.Name = name;
        task.SetReportParameters([Parameter("Customer", "Task customer"), Parameter("Since", new DateTime(2020, 5, 6))]);
        // The first save creates the task on the server and gives it an id. Later saves on the
        // same object update it under that id.
        await task.CreateOrUpdateAsync();
        return (client, template, task);
    }

    [Fact]
    public async Task Task_IsCreatedFoundChangedAndDeleted()
    {
        var (client, template, task) = await CreateTaskAsync("Nightly");
        string id = task.Id;

        task.Name = "Nightly, renamed";
        task.DisableReportCache = true;
        await task.CreateOrUpdateAsync();
        var reread = await client.ReportTasks.GetByIdAsync(id);
        var parameters = (await reread.GetParametersAsync()).ToDictionary(p => p.Name, p => p.Value);
        var second = (await CreateTaskAsync("Second")).Task;

        Assert.NotEqual(Globals.NULL_GUID, id);
        Assert.Equal(id, task.Id);
        Assert.Equal(StubServerFixture.Admin, reread.Owner);
        Assert.Equal(("Nightly, renamed", template.Id, true), (reread.Name, reread.ReportTemplateId, reread.DisableReportCache));
        Assert.True(reread.ModifiedOnUtc >= reread.CreatedOnUtc);
        Assert.Equal("Task customer", parameters["Customer"]);
        // Since comes back as a DateTime equal to the stored one, not as text.
        Assert.Equal(new DateTime(2020, 5, 6), parameters["Since"]);
        // Regions was never set on the task, yet it is listed with a null value because the
        // template declares it.
        Assert.Null(parameters["Regions"]);
        Assert.Contains(second.Id, (await client.ReportTasks.GetAllAsync()).Select(t => t.Id));

        // A task can be deleted through itself or through the service by id, and both are gone
        // afterwards.
        await reread.DeleteAsync();
        await client.ReportTasks.DeleteTaskAsync(second.Id);
        await Assert.ThrowsAsync<ReportServerNotFoundException>(() => client.ReportTasks.GetByIdAsync(id));
        Assert.DoesNotContain(await client.ReportTasks.GetAllAsync(), t => t.Id == id || t.Id == second.Id);
    }

    [Fact]
    public async Task Triggers_OfEveryKind_AreCreatedUpdatedReadBackAndDeleted()
    {
        var task = (await CreateTaskAsync("Triggered")).Task;
        // DateTimeKind.Utc matters here: Json.NET writes the kind into the text, so the reread
        // EndBoundary must also come back as UTC for the serialized forms to match.
        var triggers = new ReportTaskTrigger[]
        {
            new OneTimeTrigger(task) { Name = "once" },
            new MinuteByMinuteTrigger(task) { MinuteInterval = 5 },
            new HourlyTrigger(task) { HourInterval = 3 },
            new DailyTrigger(task) { DayInterval = 2, EndBoundary = new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc) },
            new WeeklyTrigger(task) { Name = "weekly" },
            new MonthlyDaysTrigger(task) { OnMarch = true },
            new MonthlyWeeksAndWeekDaysTrigger(task) { SecondWeek = true, OnMondays = true, OnDecember = true },
            new QuarterlyTrigger(task) { Name = "quarterly" }
        };

        foreach (var trigger in triggers)
            await trigger.CreateOrUpdateAsync();
        ((HourlyTrigger)triggers[2]).HourInterval = 4;
        // Saving again updates the same trigger. The reread list keeps creation order, which the
        // index-based checks below rely on.
        await triggers[2].CreateOrUpdateAsync();
        var reread = (await task.GetTriggersAsync()).ToList();

        Assert.Equal(triggers.Select(t => t.GetType()), reread.Select(t => t.GetType()));
        Assert.Equal(triggers.Select(JsonConvert.SerializeObject), reread.Select(JsonConvert.SerializeObject));
        Assert.Equal(4, ((HourlyTrigger)reread[2]).HourInterval);
        Assert.All(reread, t => Assert.NotEqual(Globals.NULL_GUID, t.Id));

        foreach (var trigger in reread)
            await trigger.DeleteAsync();
        Assert.Empty(await task.GetTriggersAsync());
    }

    [Fact]
    public async Task Actions_OfEveryKind_AreCreatedUpdatedReadBackAndDeleted()
    {
        var task = (await CreateTaskAsync("With actions")).Task;
        var webhook = new ReportTaskWebhookAction(task) { RequestUrl = "http://127.0.0.1:9/hook", Secret = "s", Timeout = 30 };
        // Headers live in a list on the action and must come back with their key.
        webhook.HTTPHeaders.Add(new CustomHTTPHeader("X-Key", "value"));
        var actions = new ReportTaskAction[]
        {
            new ReportTaskEmailAction(task) { Recipients = "a@example.com", Subject = "Report", RecipientGroups = ["Sales"] },
            new ReportTaskFileCopyAction(task) { Name = "copy" },
            new ReportTaskFtpUploadAction(task) { FtpUrl = "ftp://127.0.0.1", RelativePath = "in", UserName = "u" },
            new ReportTaskSharepointUploadAction(task) { ServerUrl = "http://127.0.0.1/sp", LibraryName = "Docs", IgnoreForEmptyReports = true },
            webhook
        };

        foreach (var action in actions)
            await action.CreateOrUpdateAsync();
        ((ReportTaskEmailAction)actions[0]).Subject = "Changed";
        await actions[0].CreateOrUpdateAsync();
        var reread = (await task.GetActionsAsync()).ToList();

        Assert.Equal(actions.Select(a => a.GetType()), reread.Select(a => a.GetType()));
        Assert.Equal(actions.Select(JsonConvert.SerializeObject), reread.Select(JsonConvert.SerializeObject));
        Assert.Equal("Changed", ((ReportTaskEmailAction)reread[0]).Subject);
        Assert.Equal("X-Key", ((ReportTaskWebhookAction)reread[4]).HTTPHeaders.Single().Key);

        foreach (var action in reread)
            await action.DeleteAsync();
        Assert.Empty(await task.GetActionsAsync());
    }

    [Fact]
    public async Task RunTaskAsync_CopiesFilesWithOverriddenValues_AndFailsOnceTheTemplateIsGone()
    {
        var (client, template, task) = await CreateTaskAsync("Run me");
        // The file copy action writes report.txt into the fixture's output folder. The email
        // action adds an information message naming its recipient.
        await new ReportTaskFileCopyAction(task).CreateOrUpdateAsync();
        await new ReportTaskEmailAction(task) { Recipients = "boss@example.com" }.CreateOrUpdateAsync();
        string file = Path.Combine(server.OutputFolder, "report.txt");

        // Overrides apply to one run only: the second run overrides just Regions and gets the
        // stored Task customer back.
        await client.ReportTasks.RunTaskAsync(task.Id, new Dictionary<string, object> { ["Customer"] = "Override" });
        string first = await File.ReadAllTextAsync(file);
        await client.ReportTasks.RunTaskAsync(task.Id, CancellationToken.None, new Dictionary<string, object> { ["Regions"] = new[] { "East" } });
        string second = await File.ReadAllTextAsync(file);
        var sent = await client.Management.GetMessages(MessageType.Information);
        await template.DeleteAsync();
        // Running a task whose template was deleted throws TaskFailedException carrying
        // ERR_TEMPLATE_NOT_FOUND and the template id. It also logs an error message naming the
        // task.
        var failure = await Assert.ThrowsAsync<TaskFailedException>(() => client.ReportTasks.RunTaskAsync(task.Id));

        // Since is the stored 2020-05-06, written as 2020-05-06T00:00:00. Regions was set by
        // neither the task nor the first run, so it prints empty.
        Assert.Equal("Report: Run me template\nCustomer = Override\nSince = 2020-05-06T00:00:00\nRegions = \n", first);
        Assert.Contains("Customer = Task customer\n", second);
        Assert.Contains("Regions = East\n", second);
        Assert.Contains(sent, m => m.Content.Contains("boss@example.com"));
        Assert.Equal("ERR_TEMPLATE_NOT_FOUND", failure.ErrorCode);
        Assert.Contains(template.Id, failure.Message);
        Assert.Contains(await client.Management.GetMessages(MessageType.Error), m => m.Content.Contains("Run me"));
    }

    [Fact]
    public async Task TaskNotYetCreated_RefusesTriggersActionsAndParameters()
    {
        var client = await server.ConnectAsync();
        var template = await client.CreateTemplateAsync("Unsaved task");
        var task = client.ReportTasks.NewTask(template, (await client.ExportProfiles.GetAllForExportAsync()).First());

        await Assert.ThrowsAsync<InvalidOperationException>(() => task.GetTriggersAsync());
        await Assert.ThrowsAsync<InvalidOperationException>(() => task.GetActionsAsync());
        await Assert.ThrowsAsync<InvalidOperationException>(() => task.GetParametersAsync());
        // The trigger constructor checks the task at once, so this throws synchronously rather
        // than on save.
        Assert.Throws<InvalidOperationException>(() => new DailyTrigger(task));
    }
}
