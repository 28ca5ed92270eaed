namespace SolvaTra.Common.Config.Account
{
    /// <summary>
    /// An account at a service provider; Priority orders its profiles (lowest first).
    /// </summary>
    public class MinevioAccountSettings : AccountSettings
    {
        public MinevioAccountSettings(string uniqueId, int priority)
            : base(AccountType.NotSet, uniqueId)
        {
            Priority = priority;
        }

        public int Priority { get; private set; }
    }
}
