/*
 * Wraps the task endpoints under api/v1/tasks: every method builds a request through the shared
 * client, lets ApiErrorHelper turn error statuses into exceptions, and maps the JSON reply back
 * onto client-side objects. Tasks travel as TaskEntry objects, while triggers and actions are read
 * as raw JSON because their concrete class depends on a type field. The class is picked first and
 * then filled by Json.NET's Populate with the client's default serializer settings. The
 * IsCreatedOnServer flag links the calls: reads and successful saves set it to true, and the save
 * methods use it to choose between POST and PUT.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using evrilix.ReportServer.ClientApi.Objects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace evrilix.ReportServer.ClientApi.Services
{
    /// <summary>
    /// Holds no state but the client, and passes that client into every ReportTask, trigger and
    /// action it creates.
    /// </summary>
    internal class ReportTaskService : IReportTaskServiceInternal, IReportTaskService
    {
        private readonly IReportServerClientInternal _client;

        internal ReportTaskService(IReportServerClientInternal client)
        {
            _client = client;
        }

        /// <summary>
        /// Builds a task locally and sends nothing; only the two ids are copied, and
        /// IsCreatedOnServer false marks it as not yet saved. A null template or profile fails here
        /// with a NullReferenceException.
        /// </summary>
        public ReportTask NewTask(ReportTemplate reportTemplate, ExportProfileBase exportOrPrinterProfile)
        {
            return new ReportTask(_client)
            {
                ReportTemplateId = reportTemplate.Id,
                ExportProfileId = exportOrPrinterProfile.Id,
                IsCreatedOnServer = false
            };
        }

        public async Task<ReportTask> GetByIdAsync(string taskId)
        {
            // The id is escaped with EscapeDataString, so an id containing '/' or '?' stays a
            // single path segment.
            using (var response = await _client
                .CreateRequest(System.Net.Http.HttpMethod.Get, $"api/v1/tasks/{System.Uri.EscapeDataString(taskId)}")
                .RequireJsonResponse()
                .SendAsync().ConfigureAwait(false))
            {
                // Runs before deserializing, so an error body is never parsed as a TaskEntry.
                await ApiErrorHelper.ThrowForHttpErrorAsync(response);
                var newTask = new ReportTask(_client);
                TaskEntry entry = await response.DeserializeTo<TaskEntry>();
                return newTask.InitPropertiesFromDto(entry);
            }
        }

        /// <summary>
        /// Both creating and updating use a PUT to the task's own id. The request body is a
        /// TaskEntry without timestamps, ModifiedBy or Owner, so those values come only from the
        /// reply that is applied back onto the same instance.
        /// </summary>
        public async Task CreateOrUpdateTaskAsync(ReportTask task)
        {
            using (var response = await _client
                .CreateRequest(System.Net.Http.HttpMethod.Put, $"api/v1/tasks/{System.Uri.EscapeDataString(task.Id)}")
                .SetJsonContent(new TaskEntry(task))
                .RequireJsonResponse()
                .SendAsync().ConfigureAwait(false))
            {
                await ApiErrorHelper.ThrowForHttpErrorAsync(response);
                TaskEntry entry = await response.DeserializeTo<TaskEntry>();
                task.InitPropertiesFromDto(entry);
            }
        }

        /// <summary>
        /// No JSON is required on the reply because its body is never read; only the status is
        /// checked.
        /// </summary>
        public async Task DeleteTaskAsync(string taskId)
        {
            using (var response = await _client
                .CreateRequest(System.Net.Http.HttpMethod.Delete, $"api/v1/tasks/{System.Uri.EscapeDataString(taskId)}")
                .SendAsync().ConfigureAwait(false))
            {
                await ApiErrorHelper.ThrowForHttpErrorAsync(response);
            }
        }

        public async Task<IEnumerable<ReportTask>> GetAllAsync()
        {
            using (var response = await _client
                .CreateRequest(System.Net.Http.HttpMethod.Get, $"api/v1/tasks")
                .RequireJsonResponse()
                .SendAsync().ConfigureAwait(false))
            {
                await ApiErrorHelper.ThrowForHttpErrorAsync(response);

                List<TaskEntry> fetchedTasks = await response.DeserializeTo<List<TaskEntry>>();
                // Select is lazy, but the entries are already deserialized before the response is
                // disposed. Enumerating the result twice builds two separate sets of ReportTask
                // objects.
                return fetchedTasks.Select((entry) => new ReportTask(_client).InitPropertiesFromDto(entry));
            }
        }

        public async Task RunTaskAsync(string taskId, IDictionary<string, object> parameters = null)
        {
            // Same as the overload below, with a token that never cancels.
            await RunTaskAsync(taskId, CancellationToken.None, parameters);
        }

        public async Task RunTaskAsync(string taskId, CancellationToken cancellationToken, IDictionary<string, object> parameters = null)
        {
            // The query string is added only when parameters has entries; for null or an empty
            // dictionary the URL ends in "/run".
            string paramString = string.Empty;
            if (parameters != null && parameters.Count > 0)
            {
                paramString = "?" + Parameters.GetUrlParamsForReportParameters(parameters);
            }

            using (var response = await _client
                 .CreateRequest(System.Net.Http.HttpMethod.Post, $"api/v1/tasks/{System.Uri.EscapeDataString(taskId)}/run{paramString}")
                .SetCancellationToken(cancellationToken)
                .SendAsync().ConfigureAwait(false))
            {
                // A failed task run is signalled by status 520 with reason ERR_TASK_FAILED. It is
                // handled before the general error check so that it surfaces as a
                // TaskFailedException. The body is split at its first newline only: "A\nB\nC"
                // gives ["A", "B\nC"]. The text after the newline is passed as the first
                // constructor argument, and the first line as the second.
                if ((int)response.StatusCode == 520 && response.ReasonPhrase == "ERR_TASK_FAILED")
                {
                    string[] errorResultStrings = (await response.Content.ReadAsStringAsync()).Split(new char[] { '\n' }, 2);
                    throw new TaskFailedException(errorResultStrings[1], errorResultStrings[0]);
                }

                await ApiErrorHelper.ThrowForHttpErrorAsync(response);
            }
        }

        public async Task<IEnumerable<ReportDataParameter>> GetParametersOfTaskAsync(ReportTask reportTask)
        {
            using (var response = await _client.CreateRequest(System.Net.Http.HttpMethod.Get, $"api/v1/tasks/{System.Uri.EscapeDataString(reportTask.Id)}/parameters")
                .RequireJsonResponse()
                .SendAsync().ConfigureAwait(false))
            {
                await ApiErrorHelper.ThrowForHttpErrorAsync(response);
                // Parameters have a single type, so they deserialize directly without a type
                // switch.
                return await response.DeserializeTo<IEnumerable<ReportDataParameter>>();
            }
        }

        public async Task<IEnumerable<ReportTaskTrigger>> GetTriggersOfTaskAsync(ReportTask task)
        {
            using (var response = await _client
                .CreateRequest(System.Net.Http.HttpMethod.Get, $"api/v1/tasks/{System.Uri.EscapeDataString(task.Id)}/triggers")
                .RequireJsonResponse()
                .SendAsync().ConfigureAwait(false))
            {
                await ApiErrorHelper.ThrowForHttpErrorAsync(response);

                var result = new List<ReportTaskTrigger>();
                // Parsed by hand because each element's TriggerType decides its class. The match
                // ignores case, so "TimeTrigger" and "timetrigger" both qualify. Any other type
                // aborts the whole call with NotImplementedException, and no partial list is
                // returned.
                var jsonTriggerModels = JArray.Parse(await response.Content.ReadAsStringAsync());
                for (int i = 0; i < jsonTriggerModels.Count; i++)
                {
                    JObject jsonTriggerModel = (JObject)jsonTriggerModels[i];
                    string triggerType = jsonTriggerModel.GetValue("TriggerType").ToString();

                    if (triggerType.ToLowerInvariant() == "timetrigger")
                    {
                        result.Add(GetTimeTriggerFromJObject(jsonTriggerModel, task));
                    }
                    else
                    {
                        throw new System.NotImplementedException("Tried to deserialize a task trigger of an unexpected type: " + triggerType);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Chooses the concrete trigger from the IntervalType integer and then fills it from the
        /// same JSON object.
        /// </summary>
        private ReportTaskTimedTrigger GetTimeTriggerFromJObject(JObject jsonTriggerModel, ReportTask parentTask)
        {
            // The JSON value is read as an int and cast to the enum, so a number outside the
            // listed cases reaches the default branch, which throws with that number.
            TimeIntervalType triggerIntervalType = (TimeIntervalType)(int)jsonTriggerModel.GetValue("IntervalType");
            ReportTaskTimedTrigger newTrigger;

            switch (triggerIntervalType)
            {
                case TimeIntervalType.Once:
                    newTrigger = new OneTimeTrigger(parentTask);
                    break;
                case TimeIntervalType.ByMinute:
                    newTrigger = new MinuteByMinuteTrigger(parentTask);
                    break;
                case TimeIntervalType.Hourly:
                    newTrigger = new HourlyTrigger(parentTask);
                    break;
                case TimeIntervalType.Daily:
                    newTrigger = new DailyTrigger(parentTask);
                    break;
                case TimeIntervalType.Weekly:
                    newTrigger = new WeeklyTrigger(parentTask);
                    break;
                case TimeIntervalType.Monthly:
                    // Monthly is the only interval that needs a second field: EnableMonthlyDoW
                    // true selects the weeks-and-weekdays variant, and false selects the
                    // day-of-month variant.
                    bool isDayOfWeek = (bool)jsonTriggerModel.GetValue("EnableMonthlyDoW");
                    if (isDayOfWeek)
                    {
                        newTrigger = new MonthlyWeeksAndWeekDaysTrigger(parentTask);
                    }
                    else
                    {
                        newTrigger = new MonthlyDaysTrigger(parentTask);
                    }
                    break;
                case TimeIntervalType.Quarterly:
                    newTrigger = new QuarterlyTrigger(parentTask);
                    break;
                default:
                    throw new System.NotImplementedException("Tried to deserialize a time trigger of an unexpected interval type: " + ((int)triggerIntervalType).ToString());
            }

            // Populate writes onto the instance already constructed above, so the class chosen by
            // the switch is kept and only its properties come from the JSON.
            using (JsonReader reader = jsonTriggerModel.CreateReader())
            {
                var jsonSerializer = JsonSerializer.Create(_client.DefaultJsonSerializerSettings);
                jsonSerializer.Populate(reader, newTrigger);
            }

            // Marks the trigger as existing, so a later CreateOrUpdateTriggerOfTaskAsync sends a
            // PUT to its id instead of a POST.
            newTrigger.IsCreatedOnServer = true;
            return newTrigger;
        }

        /// <summary>
        /// A new trigger is POSTed to the task's trigger collection; one that already exists is PUT
        /// to its own id.
        /// </summary>
        public async Task CreateOrUpdateTriggerOfTaskAsync(ReportTask task, ReportTaskTrigger trigger)
        {
            System.Net.Http.HttpMethod httpMethod = trigger.IsCreatedOnServer ? System.Net.Http.HttpMethod.Put : System.Net.Http.HttpMethod.Post;
            string path = trigger.IsCreatedOnServer ? $"api/v1/tasks/{System.Uri.EscapeDataString(task.Id)}/triggers/{System.Uri.EscapeDataString(trigger.Id)}" : $"api/v1/tasks/{System.Uri.EscapeDataString(task.Id)}/triggers";

            using (var response = await _client
                .CreateRequest(httpMethod, path)
                .SetJsonContent(trigger)
                .RequireJsonResponse()
                .SendAsync().ConfigureAwait(false))
            {
                await ApiErrorHelper.ThrowForHttpErrorAsync(response);

                // Set after the error check, so a rejected request leaves the flag false. It is
                // set before the body is parsed, so a parse failure still leaves it true.
                trigger.IsCreatedOnServer = true;

                // Values in the returned JSON overwrite the trigger's current ones, for example
                // its Id after a POST.
                var jsonTriggerReturned = JObject.Parse(await response.Content.ReadAsStringAsync());

                using (JsonReader reader = jsonTriggerReturned.CreateReader())
                {
                    var jsonSerializer = JsonSerializer.Create(_client.DefaultJsonSerializerSettings);
                    jsonSerializer.Populate(reader, trigger);
                }
            }
        }

        /// <summary>
        /// Takes plain ids instead of objects, so it can delete a trigger without loading it first.
        /// </summary>
        public async Task DeleteTriggerOfTaskAsync(string taskId, string triggerId)
        {
            using (var response = await _client
                .CreateRequest(System.Net.Http.HttpMethod.Delete, $"api/v1/tasks/{System.Uri.EscapeDataString(taskId)}/triggers/{System.Uri.EscapeDataString(triggerId)}")
                .SendAsync().ConfigureAwait(false))
            {
                await ApiErrorHelper.ThrowForHttpErrorAsync(response);
            }
        }

        public async Task<IEnumerable<ReportTaskAction>> GetActionsOfTaskAsync(ReportTask task)
        {
            using (var response = await _client
                .CreateRequest(System.Net.Http.HttpMethod.Get, $"api/v1/tasks/{System.Uri.EscapeDataString(task.Id)}/actions")
                .RequireJsonResponse()
                .SendAsync().ConfigureAwait(false))
            {
                await ApiErrorHelper.ThrowForHttpErrorAsync(response);

                // Follows the same pattern as triggers: the class is chosen from ActionType,
                // compared case-insensitively against five names. An unknown name throws and
                // discards any actions already built.
                var result = new List<ReportTaskAction>();
                var jsonActionModels = JArray.Parse(await response.Content.ReadAsStringAsync());
                for (int i = 0; i < jsonActionModels.Count; i++)
                {
                    JObject jsonActionModel = (JObject)jsonActionModels[i];
                    string actionType = jsonActionModel.GetValue("ActionType").ToString();
                    ReportTaskAction newAction;

                    switch (actionType.ToLowerInvariant())
                    {
                        case "email":
                            {
                                newAction = new ReportTaskEmailAction(task);
                            }
                            break;
                        case "filecopy":
                            {
                                newAction = new ReportTaskFileCopyAction(task);
                            }
                            break;
                        case "ftpupload":
                            {
                                newAction = new ReportTaskFtpUploadAction(task);
                            }
                            break;
                        case "sharepoint":
                            {
                                newAction = new ReportTaskSharepointUploadAction(task);
                            }
                            break;
                        case "webhook":
                            {
                                newAction = new ReportTaskWebhookAction(task);
                            }
                            break;
                        default:
                            throw new System.NotImplementedException("Tried to deserialize a task action of an unexpected type: " + actionType);
                    }

                    using (JsonReader reader = jsonActionModel.CreateReader())
                    {
                        var jsonSerializer = JsonSerializer.Create(_client.DefaultJsonSerializerSettings);
                        jsonSerializer.Populate(reader, newAction);
                    }

                    // Actions read from the server are marked as existing, so a later save uses
                    // PUT.
                    newAction.IsCreatedOnServer = true;
                    result.Add(newAction);
                }

                return result;
            }
        }

        /// <summary>
        /// Like the trigger delete, this checks only the status and reads no body.
        /// </summary>
        public async Task DeleteActionOfTaskAsync(string taskId, string actionId)
        {
            using (var response = await _client
                .CreateRequest(System.Net.Http.HttpMethod.Delete, $"api/v1/tasks/{System.Uri.EscapeDataString(taskId)}/actions/{System.Uri.EscapeDataString(actionId)}")
                .SendAsync().ConfigureAwait(false))
            {
                await ApiErrorHelper.ThrowForHttpErrorAsync(response);
            }
        }

        /// <summary>
        /// Mirrors CreateOrUpdateTriggerOfTaskAsync: the flag chooses POST to the collection or PUT
        /// to the action's id, and the reply is written back onto the same action.
        /// </summary>
        public async Task CreateOrUpdateActionOfTaskAsync(ReportTask task, ReportTaskAction action)
        {
            System.Net.Http.HttpMethod httpMethod = action.IsCreatedOnServer ? System.Net.Http.HttpMethod.Put : System.Net.Http.HttpMethod.Post;
            string path = action.IsCreatedOnServer ? $"api/v1/tasks/{System.Uri.EscapeDataString(task.Id)}/actions/{System.Uri.EscapeDataString(action.Id)}" : $"api/v1/tasks/{System.Uri.EscapeDataString(task.Id)}/actions";

            using (var response = await _client
                .CreateRequest(httpMethod, path)
                .SetJsonContent(action)
                .RequireJsonResponse()
                .SendAsync().ConfigureAwait(false))
            {
                await ApiErrorHelper.ThrowForHttpErrorAsync(response);

                // Set only after the error check; a parse failure below still leaves it true.
                action.IsCreatedOnServer = true;

                var jsonActionReturned = JObject.Parse(await response.Content.ReadAsStringAsync());

                using (JsonReader reader = jsonActionReturned.CreateReader())
                {
                    var jsonSerializer = JsonSerializer.Create(_client.DefaultJsonSerializerSettings);
                    jsonSerializer.Populate(reader, action);
                }
            }
        }

        /// <summary>
        /// The task's shape on the wire. The constructor that takes a model fills only the fields a
        /// client may set, so ModifiedOnUtc, ModifiedBy, CreatedOnUtc and Owner are null in
        /// requests and filled only from replies.
        /// </summary>
        internal class TaskEntry
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string ReportTemplateId { get; set; }
            public string ExportProfileId { get; set; }
            public string ModifiedOnUtc { get; set; }
            public string ModifiedBy { get; set; }
            public string CreatedOnUtc { get; set; }
            public string Owner { get; set; }
            public List<ReportParameter> ReportParameters { get; set; }
            public bool DisableReportCache { get; set; }
            public bool SkipPrintOnServerWhenReportIsEmpty { get; set; }

            /// <summary>
            /// Allows the type to be created empty and filled property by property from JSON.
            /// </summary>
            public TaskEntry() { }

            public TaskEntry(ReportTask model)
            {
                Id = model.Id;
                Name = model.Name;
                ReportTemplateId = model.ReportTemplateId;
                ExportProfileId = model.ExportProfileId;
                DisableReportCache = model.DisableReportCache;
                SkipPrintOnServerWhenReportIsEmpty = model.SkipPrintOnServerWhenReportIsEmpty;

                // Assigns the task's own list reference, so the entry and the task share one list.
                ReportParameters = model.ReportParametersOverride;
            }
        }
    }
}
