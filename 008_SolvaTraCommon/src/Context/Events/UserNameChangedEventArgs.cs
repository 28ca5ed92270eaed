namespace SolvaTra.Common.Context.Events
{
    /// <summary>
    /// The user's display name at a service provider changed.
    /// </summary>
    public class UserNameChangedEventArgs : SolvaTraContextEventArgs
    {
        public UserNameChangedEventArgs(string providerUniqueId)
        {
            ProviderUniqueId = providerUniqueId;
        }

        public string ProviderUniqueId { get; private set; }

        protected override string GetArgsString()
        {
            return "Provider: " + ProviderUniqueId;
        }
    }
}
