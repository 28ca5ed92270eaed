namespace SolvaTra.Common.Objects.Producteev
{
    /// <summary>
    /// A task's status as the task service sends it: 1 open, 0 done.
    /// </summary>
    public enum ProducteevStatus
    {
        Completed = 0,
        New = 1
    }
}
