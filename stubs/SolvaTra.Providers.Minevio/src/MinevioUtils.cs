// Stand-in for the collaboration client's helpers: notification addresses, account state texts and icons.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text.RegularExpressions;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Objects;

namespace SolvaTra.Providers.Minevio
{
    public static class MinevioUtils
    {
        private static readonly Regex _notificationPattern = new Regex(@"(?<prefix>[^\s<+""]+)\+(?<type>-?\d+)\.(?<id>\d+)\.(?<user>\d+)\.(?<token>\d+)@(?<provider>[^\s>""]+)",
                                                                       RegexOptions.IgnoreCase);

        private static readonly Random _random = new Random();
        private static readonly Dictionary<ConnectionState, Bitmap> _accountsIcons = new Dictionary<ConnectionState, Bitmap>();

        /// <summary>
        /// The reply address of an item's notification: prefix+type.id.user.token@provider.
        /// </summary>
        public static string EncodeNotificationItem(string prefix, MinevioObjectId objectId, string providerUniqueId)
        {
            int token;
            lock (_random)
            {
                token = _random.Next(1, int.MaxValue);
            }

            return string.Format("{0}+{1}.{2}.0.{3}@{4}", prefix, objectId.Type, objectId.Id, token, providerUniqueId);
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

            return new NotificationItem(match.Groups["provider"].Value, long.Parse(match.Groups["id"].Value), mailItemEntryId)
            {
                Prefix = match.Groups["prefix"].Value,
                ItemType = int.Parse(match.Groups["type"].Value),
                UserId = long.Parse(match.Groups["user"].Value),
                RandomToken = long.Parse(match.Groups["token"].Value)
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
    
        /// <summary>
        /// The accounts button's 32x32 icon for the state: a figure in green when connected, amber while connecting or
        /// when it needs attention, grey when offline.
        /// </summary>
        public static Bitmap GetAccountsIconType(ConnectionState connectionState)
        {
            lock (_accountsIcons)
            {
                Bitmap icon;
                if (!_accountsIcons.TryGetValue(connectionState, out icon))
                {
                    icon = DrawAccountsIcon(AccountsColor(connectionState));
                    _accountsIcons[connectionState] = icon;
                }

                return icon;
            }
        }

        private static Color AccountsColor(ConnectionState connectionState)
        {
            switch (connectionState)
            {
                case ConnectionState.ValidSession:
                    return Color.FromArgb(46, 139, 87);
                case ConnectionState.Connecting:
                case ConnectionState.Authenticating:
                case ConnectionState.NeedsAttention:
                    return Color.FromArgb(230, 160, 20);
                default:
                    return Color.Gray;
            }
        }

        private static Bitmap DrawAccountsIcon(Color color)
        {
            var bitmap = new Bitmap(32, 32);
            using (var graphics = Graphics.FromImage(bitmap))
            using (var brush = new SolidBrush(color))
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.Clear(Color.Transparent);
                graphics.FillEllipse(brush, 10, 2, 12, 12);
                graphics.FillPie(brush, 4, 16, 24, 28, 180, 180);
            }

            return bitmap;
        }
    }
}
