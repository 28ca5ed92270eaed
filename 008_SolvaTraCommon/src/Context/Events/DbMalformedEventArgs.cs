namespace SolvaTra.Common.Context.Events
{
    /// <summary>
    /// Sent with the database handler as sender when SQLite reports its file corrupt or not a
    /// database.
    /// </summary>
    public sealed class DbMalformedEventArgs : SolvaTraContextEventArgs
    {
    }
}
