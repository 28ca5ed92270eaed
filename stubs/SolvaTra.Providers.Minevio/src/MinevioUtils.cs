// Stand-in for the collaboration client's helpers: notification addresses and account state texts.
using System;
using System.Text.RegularExpressions;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Objects;

namespace SolvaTra.Providers.Minevio
{
    public static class MinevioUtils
    {
        private static readonly Regex _notificationPattern = new Regex(@"(?<prefix>[^\s<+""]+)\+(?<type>-?\d+)\.(?<id>\d+)\.(?<user>\d+)\.(?<token>[0-9a-f]+)@(?<provider>[^\s>""]+)",
                                                                       RegexOptions.IgnoreCase);

        /// <summary>
        /// The reply address of an item's notification: prefix+type.id.user.token@provider.
        /// </summary>
        public static string EncodeNotificationItem(string prefix, MinevioObjectId objectId, string providerUniqueId)
        {
            return string.Format("{0}+{1}.{2}.0.{3}@{4}", prefix, objectId.Type, objectId.Id, Guid.NewGuid().ToString("N").Substring(0, 8), providerUniqueId);
        }

        /// <summary>
        /// The item a notification mail is about, read from its reply address; null when it holds none.
        /// </summary>
        public static NotificationItem DecodeNotificationItem(string replyRecipientNames, string mailItemEntryId)
        {
            var match = _notificationPattern.Match(replyRecipientNames ?? string.Empty);
            if (!match.Success)
            {
                return null;
            }

            return new NotificationItem(match.Groups["provider"].Value, match.Groups["id"].Value, mailItemEntryId)
            {
                Prefix = match.Groups["prefix"].Value,
                ItemType = int.Parse(match.Groups["type"].Value),
                UserId = long.Parse(match.Groups["user"].Value),
                RandomToken = match.Groups["token"].Value
            };
        }

        public static string GetAccountsLabel(ConnectionState connectionState)
        {
            switch (connectionState)
            {
                case ConnectionState.ValidSession:
                    return "Accounts";
                case ConnectionState.Connecting:
                case ConnectionState.Authenticating:
                    return "Connecting...";
                case ConnectionState.NeedsAttention:
                    return "Accounts (needs attention)";
                default:
                    return "Accounts (offline)";
            }
        }
    }
}
