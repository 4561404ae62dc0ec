/*
 * Client-side model of a report task and its parameter values. ReportTask is either filled from a
 * server TaskEntry or set up by the caller. It forwards create, update, delete and lookup calls to
 * the client's ReportTasks service. IsCreatedOnServer gates the lookups, so a new task must pass
 * through CreateOrUpdateAsync before its triggers, actions or parameters can be read.
 * ReportParameter holds one parameter value as text for the parameter override list.
 */
using static evrilix.ReportServer.ClientApi.Services.ReportTaskService;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace evrilix.ReportServer.ClientApi.Objects
{
    public class ReportTask
    {
        private readonly IReportServerClientInternal _client = null;

        public string Id { get; private set; }

        public bool IsCreatedOnServer { get; internal set; } = false;
        public string Name { get; set; }

        public string ReportTemplateId { get; set; }
        public string ExportProfileId { get; set; }

        public DateTime ModifiedOnUtc { get; private set; }
        public string ModifiedBy { get; private set; }

        public DateTime CreatedOnUtc { get; private set; }
        public string Owner { get; private set; }

        public bool DisableReportCache { get; set; }
        public bool SkipPrintOnServerWhenReportIsEmpty { get; set; }

        /// <summary>
        /// Stays null until SetReportParameters runs, which replaces it with a new list built from
        /// the given sequence, so adding to or removing from the caller's collection later does not
        /// change it; a null sequence makes the List constructor throw ArgumentNullException.
        /// </summary>
        internal List<ReportParameter> ReportParametersOverride { get; set; } = null;

        public void SetReportParameters(IEnumerable<ReportParameter> parameterList)
        {
            ReportParametersOverride = new List<ReportParameter>(parameterList);
        }

        internal IReportServerClientInternal Client
        {
            get
            {
                return _client;
            }
        }

        /// <summary>
        /// A new task has Id Globals.NULL_GUID and IsCreatedOnServer false until
        /// InitPropertiesFromDto fills it from a server entry.
        /// </summary>
        internal ReportTask(IReportServerClientInternal client)
        {
            _client = client;
            Id = Globals.NULL_GUID;
        }

        /// <summary>
        /// Copies every field of the server entry and marks the task as created on the server. Both
        /// timestamps must be in the sortable "s" pattern (yyyy-MM-ddTHH:mm:ss) or ParseExact
        /// throws FormatException. Returns this so construction and filling fit in one expression.
        /// </summary>
        internal ReportTask InitPropertiesFromDto(TaskEntry dto)
        {
            this.Id = dto.Id;
            this.IsCreatedOnServer = true;

            this.Name = dto.Name;
            this.ReportTemplateId = dto.ReportTemplateId;
            this.ExportProfileId = dto.ExportProfileId;

            this.ModifiedOnUtc = DateTime.ParseExact(dto.ModifiedOnUtc, "s", CultureInfo.InvariantCulture);
            this.ModifiedBy = dto.ModifiedBy;

            this.CreatedOnUtc = DateTime.ParseExact(dto.CreatedOnUtc, "s", CultureInfo.InvariantCulture);
            this.Owner = dto.Owner;
            this.DisableReportCache = dto.DisableReportCache;
            this.SkipPrintOnServerWhenReportIsEmpty = dto.SkipPrintOnServerWhenReportIsEmpty;

            return this;
        }

        #region async Wrapper methods

        public async Task DeleteAsync()
        {
            await _client.ReportTasks.DeleteTaskAsync(this.Id);
        }

        public async Task CreateOrUpdateAsync()
        {
            await _client.ReportTasks.CreateOrUpdateTaskAsync(this);
        }

        public async Task<IEnumerable<ReportTaskTrigger>> GetTriggersAsync()
        {
            // Triggers, actions and parameters are looked up by the task's server Id, so the call
            // is refused while the task exists only locally.
            if (IsCreatedOnServer == false)
            {
                throw new InvalidOperationException("The task needs to be created on the server first. Please call CreateOrUpdateAsync first.");
            }
            return await _client.ReportTasks.GetTriggersOfTaskAsync(this);
        }

        public async Task<IEnumerable<ReportTaskAction>> GetActionsAsync()
        {
            if (IsCreatedOnServer == false)
            {
                throw new InvalidOperationException("The task needs to be created on the server first. Please call CreateOrUpdateAsync first.");
            }
            return await _client.ReportTasks.GetActionsOfTaskAsync(this);
        }

        public async Task<IEnumerable<ReportDataParameter>> GetParametersAsync()
        {
            if (IsCreatedOnServer == false)
            {
                throw new InvalidOperationException("The task needs to be created on the server first. Please call CreateOrUpdateAsync first.");
            }
            return await _client.ReportTasks.GetParametersOfTaskAsync(this);
        }

        #endregion
    }

    public class ReportParameter
    {
        public string Name { get; set; }
        public string Value { get; private set; }

        public bool UseDefault { get; set; }

        /// <summary>
        /// Stores the value as text: null clears it, a DateTime becomes its invariant sortable form
        /// yyyy-MM-ddTHH:mm:ss, and anything else uses its own ToString(), so the integer 42
        /// becomes "42".
        /// </summary>
        public void SetValue(object value)
        {
            if (value == null)
            {
                Value = null;
                return;
            }
            if (value is DateTime date)
            {
                Value = date.ToString("s", CultureInfo.InvariantCulture);
            }
            else
            {
                Value = value.ToString();
            }
        }
    }
}
