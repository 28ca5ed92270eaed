namespace SolvaTra.Common.Context.Events
{
    /// <summary>
    /// Asks to export the mail client's tasks to the task service.
    /// </summary>
    public class OpenExportTasksToProducteevEventArgs : SolvaTraContextEventArgs
    {
    }
}
