namespace SolvaTra.Common.Enums
{
    public enum ConnectionState
    {
        Disconnected,
        Connected,
        NeedsAttention,
        NotInstalled
    }
}
