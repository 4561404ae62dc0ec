using System;

namespace evrilix.ReportServer.ClientApi
{
    /// <summary>
    /// Thrown when the server answers 404: the requested object does not exist.
    /// </summary>
    public class ReportServerNotFoundException : Exception
    {
        /// <summary>
        /// Creates the exception.
        /// </summary>
        public ReportServerNotFoundException() : base("The requested object was not found on the server.") { }
    }

    /// <summary>
    /// Thrown when the server answers 403: the user lacks the right for the operation.
    /// </summary>
    public class ReportServerUnauthorizedException : Exception
    {
        /// <summary>
        /// Creates the exception.
        /// </summary>
        public ReportServerUnauthorizedException() : base("The user is not permitted to invoke this operation.") { }
    }

    /// <summary>
    /// Thrown when the server answers 410: the session is unknown, closed or expired.
    /// </summary>
    public class SessionExpiredException : Exception
    {
        /// <summary>
        /// Creates the exception.
        /// </summary>
        public SessionExpiredException() : base("The session has expired.") { }
    }

    /// <summary>
    /// Thrown when a repository session has expired on the server.
    /// </summary>
    public class RepositorySessionExpiredException : Exception
    {
        /// <summary>
        /// Creates the exception.
        /// </summary>
        /// <param name="inner">The session expiry reported by the server.</param>
        public RepositorySessionExpiredException(Exception inner) : base("The repository session has expired.", inner) { }
    }

    /// <summary>
    /// Thrown when the existence of a data source cannot be determined.
    /// </summary>
    public class DataSourceUnavailableException : Exception
    {
        /// <summary>
        /// Creates the exception.
        /// </summary>
        public DataSourceUnavailableException() : base("The data source service is unavailable.") { }
    }

    /// <summary>
    /// Thrown when the server reports that a task run failed.
    /// </summary>
    public class TaskFailedException : Exception
    {
        /// <summary>
        /// The error code reported by the server.
        /// </summary>
        public string ErrorCode { get; }

        /// <summary>
        /// Creates the exception.
        /// </summary>
        /// <param name="message">The server's error message.</param>
        /// <param name="errorCode">The server's error code.</param>
        public TaskFailedException(string message, string errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}
