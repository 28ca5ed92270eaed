namespace SolvaTra.Common.Enums
{
    public enum StreamSource
    {
        Inbox,
        Custom
    }
}
