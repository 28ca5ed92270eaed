/*
 * Builds Contact objects for a message's sender and recipients. Transport headers come first. Only
 * when they give no address does it read the item's properties late-bound through
 * FailSafeGetPropertyValue and InvokeMethod. Recipients that match one of the own addresses
 * collected at construction, ignoring case, are then dropped and duplicates removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Text.RegularExpressions;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvatraRedLib;

namespace SolvaTra.Outlook.Common
{
    /// <summary>
    /// Finds the sender and the recipients of a message: from its internet headers (From, To, Cc)
    /// when it has them, otherwise from the item's own sender and recipients. Made from the
    /// session's stores, it leaves the user's own addresses (the stores' accounts) out of the
    /// recipients.
    /// </summary>
    public class AddressDataExtractor
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly HashSet<string> _ownAddresses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// With no stores no own addresses are known, so ExtractRecipients drops none.
        /// </summary>
        public AddressDataExtractor()
        {
        }

        public AddressDataExtractor(RDOStores stores)
        {
            for (int i = 1; i <= stores.Count; i++)
            {
                using (var store = ComReleaser.Create(stores[i]))
                using (var account = ComReleaser.Create(store.ComObject.StoreAccount))
                {
                    if (account.HasComObject && !account.ComObject.Name.IsNullOrEmpty() && account.ComObject.Name.Contains("@"))
                    {
                        _ownAddresses.Add(account.ComObject.Name);
                    }
                }
            }
        }

        public Contact ExtractSender(object item, string transportHeader)
        {
            // Only the first From address is used; a missing or unparsable header falls through to
            // the item's sender properties.
            var fromHeader = ParseAddresses(GetHeader(transportHeader, "From")).FirstOrDefault();
            if (fromHeader != null)
            {
                return fromHeader;
            }

            string email = item.FailSafeGetPropertyValue<string>("SenderEmailAddress");
            if (email.IsNullOrEmpty())
            {
                return null;
            }

            // The display name falls back to the address itself.
            return new Contact(email, item.FailSafeGetPropertyValue<string>("SenderName") ?? email);
        }

        public List<Contact> ExtractRecipients(object item, string transportHeader)
        {
            var recipients = ParseAddresses(GetHeader(transportHeader, "To"))
                .Concat(ParseAddresses(GetHeader(transportHeader, "Cc")))
                .ToList();
            // The item's recipients are read only when To and Cc together give no address, whether
            // they are missing, empty or unparsable.
            if (recipients.Count == 0)
            {
                recipients = GetItemRecipients(item);
            }

            // Distinct uses Contact's own equality.
            return recipients.Where(c => !_ownAddresses.Contains(c.Email)).Distinct().ToList();
        }

        private static List<Contact> GetItemRecipients(object item)
        {
            var contacts = new List<Contact>();
            using (var recipients = ComReleaser.Create(item.FailSafeGetPropertyValue("Recipients")))
            {
                if (!recipients.HasComObject)
                {
                    return contacts;
                }

                int count = recipients.ComObject.FailSafeGetPropertyValue<int>("Count");
                for (int i = 1; i <= count; i++)
                {
                    using (var recipient = ComReleaser.Create(recipients.ComObject.InvokeMethod("Item", i)))
                    {
                        // Recipients with an empty Address are skipped; each one is released
                        // before the next is read.
                        string email = recipient.ComObject.FailSafeGetPropertyValue<string>("Address");
                        if (!email.IsNullOrEmpty())
                        {
                            contacts.Add(new Contact(email, recipient.ComObject.FailSafeGetPropertyValue<string>("Name") ?? email));
                        }
                    }
                }
            }

            return contacts;
        }

        /// <summary>
        /// The value of the header, its folded lines joined, or null.
        /// </summary>
        private static string GetHeader(string transportHeader, string name)
        {
            if (transportHeader.IsNullOrEmpty())
            {
                return null;
            }

            var match = Regex.Match(transportHeader, "^" + name + @":[ \t]*(.*(?:\r?\n[ \t].*)*)", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            return match.Success ? Regex.Replace(match.Groups[1].Value, @"\r?\n[ \t]+", " ").Trim() : null;
        }

        private static IEnumerable<Contact> ParseAddresses(string headerValue)
        {
            var contacts = new List<Contact>();
            if (headerValue.IsNullOrEmpty())
            {
                return contacts;
            }

            try
            {
                var addresses = new MailAddressCollection();
                addresses.Add(headerValue);
                contacts.AddRange(addresses.Select(a => new Contact(a.Address, a.DisplayName.IsNullOrEmpty() ? a.Address : a.DisplayName)));
            }
            catch (FormatException e)
            {
                _log.WarnFormatEx("Could not read the addresses [{0}]", e, headerValue);
            }

            return contacts;
        }
    }
}
