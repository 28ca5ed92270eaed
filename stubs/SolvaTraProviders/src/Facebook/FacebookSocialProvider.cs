// Stand-in for the Facebook service: a local network file (see LocalSocialProvider).
using SolvaTra.Common.Config.Account;

namespace SolvaTra.Providers.Facebook
{
    public sealed class FacebookSocialProvider : LocalSocialProvider
    {
        public FacebookSocialProvider(AccountSettings account)
            : base("Facebook", account, true)
        {
        }
    }
}
