// Stand-in for the Twitter service: a local network file (see LocalSocialProvider).
using SolvaTra.Common.Config.Account;

namespace SolvaTra.Providers.Twitter
{
    public sealed class TwitterSocialProvider : LocalSocialProvider
    {
        public TwitterSocialProvider(AccountSettings account)
            : base("Twitter", account, true)
        {
        }
    }
}
