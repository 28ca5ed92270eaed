namespace SolvaTra.Common.Config.Account
{
    /// <summary>
    /// The rank of a service account; the Low one (0) is the user's main account.
    /// </summary>
    public enum Priority
    {
        Low = 0,
        Normal = 1,
        High = 2
    }
}
