namespace evrilix.ReportServer.ClientApi.Services
{
    /// <summary>
    /// Custom operations that a caller hands to a service through its AddCustomOperations method.
    /// </summary>
    public interface ICustomOperationService
    {
    }
}
