/*
 * Models the schedule triggers of a saved report task, from a common base down to one class per
 * time interval. A trigger is built either for a task already created on the server or from an
 * existing timed trigger. The second path lets a caller change a trigger's kind while keeping its
 * Id, Name, parent task and time boundaries. Newtonsoft.Json serialization adds the private
 * TaskId, the TriggerType and, for timed triggers, the IntervalType chosen by each subclass
 * constructor. Saving and deleting go through the parent task's client.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace evrilix.ReportServer.ClientApi.Objects
{
    public abstract class ReportTaskTrigger
    {
        private readonly IReportServerClientInternal _client = null;

        private readonly ReportTask _parentTask = null;

        /// <summary>
        /// Evaluated from the parent task whenever the trigger is serialized, so it follows the
        /// parent's current Id.
        /// </summary>
        [JsonProperty]
        private string TaskId { get { return _parentTask.Id; } }

        [JsonProperty]
        protected abstract string TriggerType { get; }

        public string Id { get; set; }
        [JsonIgnore]
        public bool IsCreatedOnServer { get; internal set; } = false;

        public string Name { get; set; }

        /// <summary>
        /// Throws InvalidOperationException for a parent task not yet on the server; a new trigger
        /// starts with Id Globals.NULL_GUID and IsCreatedOnServer false.
        /// </summary>
        internal ReportTaskTrigger(ReportTask parentTask)
        {
            if (parentTask.IsCreatedOnServer == false)
            {
                throw new InvalidOperationException("The task needs to be created on the server first. Please call CreateOrUpdateAsync first.");
            }
            this._client = parentTask.Client;
            this._parentTask = parentTask;

            this.Id = Globals.NULL_GUID;
        }

        /// <summary>
        /// Copy constructor: takes client, parent task, Id and Name from the template. It skips the
        /// server check and leaves IsCreatedOnServer at its false default, so the converted trigger
        /// reports false even when it reuses a saved Id.
        /// </summary>
        internal ReportTaskTrigger(ReportTaskTrigger templateForTrigger)
        {
            this._client = templateForTrigger._client;
            this._parentTask = templateForTrigger._parentTask;

            this.Id = templateForTrigger.Id;
            this.Name = templateForTrigger.Name;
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
            // Deletion is addressed by the parent task's Id together with this trigger's Id.
            await _client.ReportTasks.DeleteTriggerOfTaskAsync(_parentTask.Id, this.Id);
        }

        public async Task CreateOrUpdateAsync()
        {
            await _client.ReportTasks.CreateOrUpdateTriggerOfTaskAsync(_parentTask, this);
        }

        #endregion
    }

    public abstract class ReportTaskTimedTrigger : ReportTaskTrigger
    {
        /// <summary>
        /// StartBoundary is set to the current UTC time at construction, and EndBoundary stays null
        /// until set.
        /// </summary>
        internal ReportTaskTimedTrigger(ReportTask parentTask, TimeIntervalType intervalType) : base(parentTask)
        {
            IntervalType = intervalType;
            StartBoundary = DateTime.UtcNow;
        }

        /// <summary>
        /// The interval type comes from the calling subclass, not from the template, while both
        /// boundaries are copied. Interval-specific settings are not carried over, because each
        /// subclass constructor applies its own defaults.
        /// </summary>
        internal ReportTaskTimedTrigger(ReportTaskTimedTrigger templateForTrigger, TimeIntervalType intervalType) : base(templateForTrigger)
        {
            IntervalType = intervalType;

            StartBoundary = templateForTrigger.StartBoundary;
            EndBoundary = templateForTrigger.EndBoundary;
        }

        /// <summary>
        /// Every timed trigger shares the TriggerType "TimeTrigger"; the schedule kinds differ only
        /// by IntervalType.
        /// </summary>
        protected override string TriggerType { get { return "TimeTrigger"; } }

        /// <summary>
        /// Private setter but JsonProperty, so the value is written to JSON although only the
        /// constructors can change it.
        /// </summary>
        [JsonProperty]
        internal TimeIntervalType IntervalType { get; private set; }

        public DateTime StartBoundary { get; set; }
        public DateTime? EndBoundary { get; set; }
    }

    public class OneTimeTrigger : ReportTaskTimedTrigger
    {
        public OneTimeTrigger(ReportTask parentTask) : base(parentTask, TimeIntervalType.Once)
        {
        }

        public OneTimeTrigger(ReportTaskTimedTrigger templateForTrigger) : base(templateForTrigger, TimeIntervalType.Once)
        {
        }
    }

    public class MinuteByMinuteTrigger : ReportTaskTimedTrigger
    {
        public MinuteByMinuteTrigger(ReportTask parentTask) : base(parentTask, TimeIntervalType.ByMinute)
        {
            this.MinuteInterval = 1;
        }

        /// <summary>
        /// Converting keeps Id, Name and boundaries but resets the interval: a DailyTrigger with
        /// DayInterval 3 passed here yields a MinuteByMinuteTrigger with MinuteInterval 1.
        /// </summary>
        public MinuteByMinuteTrigger(ReportTaskTimedTrigger templateForTrigger) : base(templateForTrigger, TimeIntervalType.ByMinute)
        {
            this.MinuteInterval = 1;
        }

        public int MinuteInterval { get; set; }
    }

    public class HourlyTrigger : ReportTaskTimedTrigger
    {
        public HourlyTrigger(ReportTask parentTask) : base(parentTask, TimeIntervalType.Hourly)
        {
            this.HourInterval = 1;

        }

        /// <summary>
        /// As with the other conversions, HourInterval starts at 1 whatever interval the template
        /// had.
        /// </summary>
        public HourlyTrigger(ReportTaskTimedTrigger templateForTrigger) : base(templateForTrigger, TimeIntervalType.Hourly)
        {
            this.HourInterval = 1;

        }

        public int HourInterval { get; set; }
    }

    public class DailyTrigger : ReportTaskTimedTrigger
    {
        public DailyTrigger(ReportTask parentTask) : base(parentTask, TimeIntervalType.Daily)
        {
            this.DayInterval = 1;
        }

        public DailyTrigger(ReportTaskTimedTrigger templateForTrigger) : base(templateForTrigger, TimeIntervalType.Daily)
        {
            this.DayInterval = 1;
        }

        public int DayInterval { get; set; }
    }

    public class WeeklyTrigger : ReportTaskTimedTrigger
    {
        public WeeklyTrigger(ReportTask parentTask) : base(parentTask, TimeIntervalType.Weekly)
        {
        }

        public WeeklyTrigger(ReportTaskTimedTrigger templateForTrigger) : base(templateForTrigger, TimeIntervalType.Weekly)
        {
        }
    }

    public abstract class MonthlyTriggerBase : ReportTaskTimedTrigger
    {
        internal MonthlyTriggerBase(ReportTask parentTask) : base(parentTask, TimeIntervalType.Monthly)
        {
        }

        internal MonthlyTriggerBase(ReportTaskTimedTrigger templateForTrigger) : base(templateForTrigger, TimeIntervalType.Monthly)
        {
        }

        /// <summary>
        /// Serialized, so the server can tell the two monthly kinds apart when it sends them back.
        /// </summary>
        [JsonProperty]
        internal abstract bool EnableMonthlyDoW { get; }

        /// <summary>
        /// Month selection flags; all twelve start as false, so a new monthly trigger has no month
        /// selected until the caller sets some.
        /// </summary>
        public bool OnJanuary { get; set; }
        public bool OnFebruary { get; set; }
        public bool OnMarch { get; set; }
        public bool OnApril { get; set; }
        public bool OnMay { get; set; }
        public bool OnJune { get; set; }
        public bool OnJuly { get; set; }
        public bool OnAugust { get; set; }
        public bool OnSeptember { get; set; }
        public bool OnOctober { get; set; }
        public bool OnNovember { get; set; }
        public bool OnDecember { get; set; }
    }

    public class MonthlyDaysTrigger : MonthlyTriggerBase
    {
        public MonthlyDaysTrigger(ReportTask parentTask) : base(parentTask)
        {
        }

        public MonthlyDaysTrigger(ReportTaskTimedTrigger templateForTrigger) : base(templateForTrigger)
        {
        }

        /// <summary>
        /// false marks the day-of-month variant.
        /// </summary>
        internal override bool EnableMonthlyDoW { get { return false; } }
    }

    public class MonthlyWeeksAndWeekDaysTrigger : MonthlyTriggerBase
    {
        public MonthlyWeeksAndWeekDaysTrigger(ReportTask parentTask) : base(parentTask)
        {
        }

        public MonthlyWeeksAndWeekDaysTrigger(ReportTaskTimedTrigger templateForTrigger) : base(templateForTrigger)
        {
        }

        /// <summary>
        /// true marks the week-and-weekday variant, whose weekday flags are written under
        /// MonthlyDoW_ names.
        /// </summary>
        internal override bool EnableMonthlyDoW { get { return true; } }

        /// <summary>
        /// Week-of-month flags, all false by default.
        /// </summary>
        public bool FirstWeek { get; set; }
        public bool SecondWeek { get; set; }
        public bool ThirdWeek { get; set; }
        public bool FourthWeek { get; set; }

        /// <summary>
        /// The attribute names replace the property names in JSON: OnMondays is written as
        /// MonthlyDoW_OnMonday and OnTuesday as MonthlyDoW_OnTuesday, so renaming a property does
        /// not change what the server receives.
        /// </summary>
        [JsonProperty("MonthlyDoW_OnMonday")]
        public bool OnMondays { get; set; }
        [JsonProperty("MonthlyDoW_OnTuesday")]
        public bool OnTuesday { get; set; }
        [JsonProperty("MonthlyDoW_OnWednesday")]
        public bool OnWednesdays { get; set; }
        [JsonProperty("MonthlyDoW_OnThursday")]
        public bool OnThursdays { get; set; }
        [JsonProperty("MonthlyDoW_OnFriday")]
        public bool OnFridays { get; set; }
        [JsonProperty("MonthlyDoW_OnSaturday")]
        public bool OnSaturdays { get; set; }
        [JsonProperty("MonthlyDoW_OnSunday")]
        public bool OnSundays { get; set; }
    }

    public class QuarterlyTrigger : ReportTaskTimedTrigger
    {
        public QuarterlyTrigger(ReportTask parentTask) : base(parentTask, TimeIntervalType.Quarterly)
        {
        }

        public QuarterlyTrigger(ReportTaskTimedTrigger templateForTrigger) : base(templateForTrigger, TimeIntervalType.Quarterly)
        {
        }
    }
}
