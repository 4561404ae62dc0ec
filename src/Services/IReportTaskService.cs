using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using evrilix.ReportServer.ClientApi.Objects;

namespace evrilix.ReportServer.ClientApi.Services
{
    /// <summary>
    /// The IReportTaskService interface.
    /// </summary>
    public interface IReportTaskService
    {
        /// <summary>
        /// News this instance.
        /// </summary>
        /// <returns>The new task</returns>
        ReportTask NewTask(ReportTemplate reportTemplate, ExportProfileBase exportOrPrinterProfile);

        /// <summary>
        /// Gets the by identifier asynchronous.
        /// </summary>
        /// <param name="taskId">The task's identifier.</param>
        /// <returns>The reportTask.</returns>
        Task<ReportTask> GetByIdAsync(string taskId);

        /// <summary>
        /// Gets all asynchronous.
        /// </summary>
        /// <returns>The list of reportTasks.</returns>
        Task<IEnumerable<ReportTask>> GetAllAsync();

        /// <summary>
        /// Deletes the task asynchronous.
        /// </summary>
        /// <param name="taskId">The task identifier.</param>
        /// <returns>Task.</returns>
        Task DeleteTaskAsync(string taskId);

        /// <summary>
        /// Runs the task asynchronous.
        /// </summary>
        /// <param name="taskId">The task identifier.</param>
        /// <param name="parameters">Override report parameters</param>
        /// <returns>Task.</returns>
        Task RunTaskAsync(string taskId, IDictionary<string, object> parameters = null);
        /// <summary>
        /// Runs the task asynchronous.
        /// </summary>
        /// <param name="taskId">The task identifier.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="parameters">Override report parameters</param>
        /// <returns>Task.</returns>
        Task RunTaskAsync(string taskId, CancellationToken cancellationToken, IDictionary<string, object> parameters = null);

    }
}
