namespace SolvaTra.Common.Config.Account
{
    /// <summary>
    /// An account at a service provider; Priority orders its profiles (lowest first).
    /// </summary>
    public class MinevioAccountSettings : AccountSettings
    {
        public MinevioAccountSettings(string uniqueId, int priority)
            : base(AccountType.Minevio, uniqueId)
        {
            Priority = (Priority)priority;
            Enabled = true;
        }

        public Priority Priority { get; private set; }

        public string ServerAddress { get; set; }

        public bool Enabled { get; set; }
    }
}
