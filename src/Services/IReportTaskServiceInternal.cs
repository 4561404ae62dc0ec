using System.Collections.Generic;
using System.Threading.Tasks;
using evrilix.ReportServer.ClientApi.Objects;

namespace evrilix.ReportServer.ClientApi.Services
{
    /// <summary>
    /// The IReportTaskServiceInternal interface.
    /// </summary>
    internal interface IReportTaskServiceInternal : IReportTaskService
    {
        /// <summary>
        /// Creates or updates a task asynchronous.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <returns>Task.</returns>
        Task CreateOrUpdateTaskAsync(ReportTask task);

        /// <summary>
        /// Gets the triggers of task asynchronous.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <returns>Task.</returns>
        Task<IEnumerable<ReportTaskTrigger>> GetTriggersOfTaskAsync(ReportTask task);

        /// <summary>
        /// Deletes the trigger of task asynchronous.
        /// </summary>
        /// <param name="taskId">The task identifier.</param>
        /// <param name="triggerId">The trigger identifier.</param>
        /// <returns>Task.</returns>
        Task DeleteTriggerOfTaskAsync(string taskId, string triggerId);

        /// <summary>
        /// Creates the or update trigger of task asynchronous.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="trigger">The trigger.</param>
        /// <returns>Task.</returns>
        Task CreateOrUpdateTriggerOfTaskAsync(ReportTask task, ReportTaskTrigger trigger);

        /// <summary>
        /// Gets the actions of task asynchronous.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <returns>Task.</returns>
        Task<IEnumerable<ReportTaskAction>> GetActionsOfTaskAsync(ReportTask task);

        /// <summary>
        /// Deletes the action of task asynchronous.
        /// </summary>
        /// <param name="taskId">The task identifier.</param>
        /// <param name="actionId">The action identifier.</param>
        /// <returns>Task.</returns>
        Task DeleteActionOfTaskAsync(string taskId, string actionId);

        /// <summary>
        /// Creates the or update action of task asynchronous.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="action">The action.</param>
        /// <returns>Task.</returns>
        Task CreateOrUpdateActionOfTaskAsync(ReportTask task, ReportTaskAction action);

        /// <summary>
        /// Gets the parameters of task asynchronous.
        /// </summary>
        /// <param name="reportTask">The report task.</param>
        /// <returns>Task.</returns>
        Task<IEnumerable<ReportDataParameter>> GetParametersOfTaskAsync(ReportTask reportTask);
    }
}
