// Stand-in for the LinkedIn service: a local network file (see LocalSocialProvider).
using SolvaTra.Common.Config.Account;

namespace SolvaTra.Providers.LinkedIn
{
    public sealed class LinkedInSocialProvider : LocalSocialProvider
    {
        public LinkedInSocialProvider(AccountSettings account)
            : base("LinkedIn", account, true)
        {
        }
    }
}
