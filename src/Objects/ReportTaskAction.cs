/*
 * Models the delivery actions attached to a saved report task. Each concrete class fixes an
 * ActionType string and adds its own settings. When Newtonsoft.Json serializes an action, it
 * writes the private TaskId and the protected ActionType alongside the public properties and
 * leaves IsCreatedOnServer out. An action can only be built for a task already created on the
 * server, and it borrows that task's client for its own create, update and delete calls.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace evrilix.ReportServer.ClientApi.Objects
{
    public abstract class ReportTaskAction
    {
        private readonly IReportServerClientInternal _client = null;

        private readonly ReportTask _parentTask = null;

        /// <summary>
        /// Read from the parent task each time the action is serialized, so it follows the parent's
        /// current Id rather than a value captured at construction.
        /// </summary>
        [JsonProperty]
        private string TaskId { get { return _parentTask.Id; } }

        /// <summary>
        /// Type discriminator sent with the action; each subclass returns its ACTION_TYPE constant,
        /// for example "email" for ReportTaskEmailAction.
        /// </summary>
        [JsonProperty]
        protected abstract string ActionType { get; }

        public string Id { get; set; }
        [JsonIgnore]
        public bool IsCreatedOnServer { get; internal set; } = false;

        public string Name { get; set; }
        public bool IgnoreForEmptyReports { get; set; }

        /// <summary>
        /// Throws InvalidOperationException for a parent task not yet on the server. The new action
        /// takes the parent's client, starts unsaved and has Id Globals.NULL_GUID until the server
        /// assigns one.
        /// </summary>
        internal ReportTaskAction(ReportTask parentTask)
        {
            if (parentTask.IsCreatedOnServer == false)
            {
                throw new InvalidOperationException("The task needs to be created on the server first. Please call CreateOrUpdateAsync first.");
            }
            this._client = parentTask.Client;
            this._parentTask = parentTask;

            this.IsCreatedOnServer = false;

            this.Id = Globals.NULL_GUID;
        }

        #region Internal Properties

        internal ReportTask ParentTask
        {
            get
            {
                return _parentTask;
            }
        }

        internal IReportServerClientInternal Client
        {
            get
            {
                return _client;
            }
        }

        #endregion

        #region Async wrappers

        public async Task DeleteAsync()
        {
            // Deletion is addressed by the pair of parent task Id and action Id, not by the action
            // Id alone.
            await _client.ReportTasks.DeleteActionOfTaskAsync(_parentTask.Id, this.Id);
        }

        public async Task CreateOrUpdateAsync()
        {
            // The parent task is passed along with the action, so the service has both the task
            // and the action data for the save.
            await _client.ReportTasks.CreateOrUpdateActionOfTaskAsync(_parentTask, this);
        }

        #endregion
    }

    public class ReportTaskEmailAction : ReportTaskAction
    {
        internal const string ACTION_TYPE = "email";

        public ReportTaskEmailAction(ReportTask parentTask) : base(parentTask)
        {
        }


        protected override string ActionType { get { return ACTION_TYPE; } }

        public string Recipients { get; set; }
        public string Subject { get; set; }
        public string MessageText { get; set; }

        public bool ForceZipArchive { get; set; }

        public string[] RecipientGroups { get; set; }
        public string AttachmentFileName { get; set; }
    }

    public class ReportTaskFileCopyAction : ReportTaskAction
    {
        internal const string ACTION_TYPE = "filecopy";

        public ReportTaskFileCopyAction(ReportTask parentTask) : base(parentTask)
        {
        }


        protected override string ActionType { get { return ACTION_TYPE; } }
    }

    public class ReportTaskFtpUploadAction : ReportTaskAction
    {
        internal const string ACTION_TYPE = "ftpupload";

        public ReportTaskFtpUploadAction(ReportTask parentTask) : base(parentTask)
        {
        }


        protected override string ActionType { get { return ACTION_TYPE; } }

        public string FtpUrl { get; set; }
        public string RelativePath { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class ReportTaskSharepointUploadAction : ReportTaskAction
    {
        internal const string ACTION_TYPE = "sharepoint";

        public ReportTaskSharepointUploadAction(ReportTask parentTask) : base(parentTask)
        {
        }

        protected override string ActionType { get { return ACTION_TYPE; } }
        public string ServerUrl { get; set; }
        public string LibraryName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string FolderInLibrary { get; set; }
    }


    public class ReportTaskWebhookAction : ReportTaskAction
    {
        internal const string ACTION_TYPE = "webhook";

        public ReportTaskWebhookAction(ReportTask parentTask) : base(parentTask)
        {
        }


        protected override string ActionType { get { return ACTION_TYPE; } }

        public string RequestUrl { get; set; }
        public string Secret { get; set; }
        /// <summary>
        /// Defaults: Timeout 100, no forced zip archive, certificate validation on, and an empty
        /// header list so headers can be added without a null check.
        /// </summary>
        public int Timeout { get; set; } = 100;
        public bool ForceZipArchive { get; set; } = false;
        public bool ValidateCertificates { get; set; } = true;
        public System.Collections.Generic.List<CustomHTTPHeader> HTTPHeaders { get; set; } = new System.Collections.Generic.List<CustomHTTPHeader>();
        public string CustomFields { get; set; }
    }

    public class CustomHTTPHeader
    {
        public CustomHTTPHeader(string key, string value)
        {
            Key = key;
            Value = value;
        }

        /// <summary>
        /// Parameterless constructor lets a serializer such as Newtonsoft.Json create the object
        /// first and set Key and Value afterwards.
        /// </summary>
        public CustomHTTPHeader()
        {
        }

        public string Key { get; set; }
        public string Value { get; set; }
    }

}
