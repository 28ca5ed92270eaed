/*
 * Turns a batch of mail items into index entries split over four scopes: mail, attachments,
 * appointments and contacts. IndexItems creates one IndexingScope per type for the given key path
 * and passes every item through the four Index methods in turn, catching errors item by item. The
 * message class decides which of the mail, attachment and appointment scopes an item reaches.
 * Contacts are de-duplicated across calls: the instance keeps, for each key path, a map from email
 * address to the display names already indexed, so reusing the same ItemIndexer skips pairs seen
 * in earlier batches.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Components.Indexing.Entities;
using IndexingHelpers;
using IndexingModels;
using IndexingScopeGroups;
using MailItems;

namespace OutlookIndexing
{
    internal sealed class ItemIndexer
    {
        private static readonly ILog Log;

        /// <summary>
        /// Maps each key path to its email addresses, and each address to the display names already
        /// indexed. It lives as long as the instance and is never cleared, so it grows with every
        /// new address or name.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, HashSet<string>>> knownContactsByPath;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ItemIndexer()
        {
            Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ItemIndexer()
        {
            knownContactsByPath = new Dictionary<string, Dictionary<string, HashSet<string>>>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IndexingScopeSet IndexItems(string keyPath, ICollection<MailItemInfo> source)
        {
            // The scopes are new on each call, so the returned set holds only this batch's
            // entries, while contact de-duplication still uses state from earlier calls.
            var mailDb = new IndexingScope(keyPath, IndexItemType.Mail, false);
            var attachmentDb = new IndexingScope(keyPath, IndexItemType.Attachment, false);
            var meetingDb = new IndexingScope(keyPath, IndexItemType.Appointment, false);
            var peopleDb = new IndexingScope(keyPath, IndexItemType.Contact, false);

            // The dictionary for a key path is created on first use and then shared by every later
            // call with that path.
            if (!knownContactsByPath.ContainsKey(keyPath))
            {
                knownContactsByPath[keyPath] = new Dictionary<string, HashSet<string>>();
            }
            
            var emails = knownContactsByPath[keyPath];

            foreach (var outlookItem in source)
            {
                // The four steps run in order; an exception in one skips the later steps for that
                // item, while entries already added stay in their scopes.
                try
                {
                    IndexMail(outlookItem, mailDb);
                    IndexAttachments(outlookItem, attachmentDb);
                    IndexAppointment(outlookItem, meetingDb);
                    IndexContacts(outlookItem, peopleDb, emails);
                }
                catch (Exception ex)
                {
                    // The logged "EntryId" value is whatever GetEntryId returns, matching the
                    // ItemId used for that item's index entries.
                    Log.ErrorFormatEx("Error indexing item. [EntryId: {0}]", ex, outlookItem.GetEntryId());
                }
            }

            return new IndexingScopeSet(mailDb, attachmentDb, meetingDb, peopleDb);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void IndexMail(MailItemInfo item, IndexingScope db)
        {
            // Only items whose GetMessageClass value starts with "IPM.Note" (any case) become mail
            // entries; other kinds produce nothing here.
            if (item.GetMessageClass().StartsWith("IPM.Note", StringComparison.InvariantCultureIgnoreCase))
            {
                // From is "Name (address)", or empty when there is no sender; attachment names are
                // joined with single spaces.
                var data = new IndexingData
                {
                    Body = item.GetBody(),
                    From = item.GetSender() == null ? string.Empty : string.Format("{0} ({1})", item.GetSender().DisplayName, item.GetSender().Email),
                    Subject = item.GetSubject(),
                    Attachments = CommonUtils.JoinStrings(item.GetAttachments(), " "),
                    To = item.GetRecipientsText()
                };

                // Both the truncated conversation id and the full conversation index are stored
                // with the entry.
                var metadata = new IndexingMetadata
                {
                    ItemId = item.GetEntryId(),
                    LastModified = item.GetUpdateTime(),
                    ConversationId = IndexingHelper.TruncateConversationId(item.GetConversationIndex()),
                    ConversationIndex = item.GetConversationIndex(),
                    Type = IndexItemType.Mail,
                    DisplayTime = item.DisplayTime
                };

                db.GetMetadataByData().Add(data, metadata);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void IndexAttachments(MailItemInfo item, IndexingScope db)
        {
            // A null attachment list means no attachment entries. Null or empty entries inside the list
            // are skipped, but their position still counts in the index.
            if (item.GetAttachments() != null)
            {
                // Attachment entries come from both mail and appointment classes, matched by
                // case-insensitive prefix, so "IPM.Appointment.Occurrence" also counts here.
                if (item.GetMessageClass().StartsWith("IPM.Note", StringComparison.InvariantCultureIgnoreCase) ||
                    item.GetMessageClass().StartsWith("IPM.Appointment", StringComparison.InvariantCultureIgnoreCase))
                {
                    for (int i = 0; i < item.GetAttachments().Count; i++)
                    {
                        var attachment = item.GetAttachments()[i];
                        if (!attachment.IsNullOrEmpty())
                        {
                            // Each attachment entry carries the parent item's sender and
                            // recipients, but only the attachment name as subject, and no body.
                            var data = new IndexingData
                            {
                                From = item.GetSender() == null ? string.Empty : string.Format("{0} ({1})", item.GetSender().DisplayName, item.GetSender().Email),
                                To = item.GetRecipientsText(),
                                Subject = attachment
                            };
                            // The secondary id is the position in the attachment list, so with attachments ["a",
                            // "", "b"] the entries get "0" and "2".
                            var metadata = new IndexingMetadata
                            {
                                ItemId = item.GetEntryId(),
                                SeconderyItemId = i.ToString(),
                                LastModified = item.GetUpdateTime(),
                                Title = attachment,
                                Type = IndexItemType.Attachment,
                                DisplayTime = item.DisplayTime
                            };

                            db.GetMetadataByData().Add(data, metadata);
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void IndexContacts(MailItemInfo item, IndexingScope db, Dictionary<string, HashSet<string>> emails)
        {
            // The sender needs a non-empty email, while recipients need a non-empty display name;
            // a recipient with an empty email is logged as a warning in AddContact.
            if (item.GetSender() != null && !string.IsNullOrEmpty(item.GetSender().Email))
            {
                AddContact(item.GetSender().DisplayName, item.GetSender().Email, db, emails);
            }

            if (item.GetRecipients() != null)
            {
                foreach (var dl in item.GetRecipients())
                {
                    if (!string.IsNullOrEmpty(dl.DisplayName))
                    {
                        AddContact(dl.DisplayName, dl.Email, db, emails);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void IndexAppointment(MailItemInfo item, IndexingScope db)
        {
            // This is an exact, case-sensitive match, so "IPM.Appointment.Occurrence" or a
            // different casing gives no appointment entry here, though its attachments are still
            // indexed.
            if (item.GetMessageClass() == "IPM.Appointment")
            {
                var data = new IndexingData
                {
                    Body = item.GetBody(),
                    Subject = item.GetSubject(),
                    From = item.GetSender() == null ? string.Empty : string.Format("{0} ({1})", item.GetSender().DisplayName, item.GetSender().Email),
                    Attachments = CommonUtils.JoinStrings(item.GetAttachments(), " "),
                    To = item.GetRecipientsText()
                };

                var metadata = new IndexingMetadata
                {
                    ItemId = item.GetEntryId(),
                    LastModified = item.GetUpdateTime(),
                    CustomData = item.GetSender() == null ? string.Empty : item.GetSender().DisplayName,
                    ConversationId = IndexingHelper.TruncateConversationId(item.GetConversationIndex()),
                    ConversationIndex = item.GetConversationIndex(),
                    Type = IndexItemType.Appointment,
                    DisplayTime = item.DisplayTime
                };

                db.GetMetadataByData().Add(data, metadata);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddContact(string displayName, string email, IndexingScope db, Dictionary<string, HashSet<string>> knownContacts)
        {
            IndexingScope indicesDb = db;
            try
            {
                // De-duplication uses the raw email and display name, before normalization. For
                // example, a first (Ann, a@x) is indexed, a repeat of (Ann, a@x) returns early,
                // (Ann L., a@x) adds a second entry, and (null, a@x) returns once a@x is known.
                if (!email.IsNullOrEmpty())
                {
                    if (knownContacts.ContainsKey(email))
                    {
                        if (displayName == null)
                        {
                            return;
                        }

                        if (knownContacts[email].Contains(displayName))
                        {
                            return;
                        }

                        knownContacts[email].Add(displayName);
                    }
                    else
                    {
                        // A new address is indexed even with a null name; since the null is not
                        // stored, a later call with a real name is still indexed.
                        knownContacts[email] = new HashSet<string>();
                        if (displayName != null)
                        {
                            knownContacts[email].Add(displayName);
                        }
                    }

                    // Normalization changes only the values used for this entry; knownContacts
                    // already holds the raw name.
                    NormalizeDisplayName(ref displayName, ref email);

                    string from = string.Format("{0} ( {1} )", displayName, email);
                    var indexingData = new IndexingData
                    {
                        From = from,
                    };

                    // ItemId is the email and SeconderyItemId the display name, so each indexed
                    // pair gets its own id; both times are set to the current UTC time.
                    var indexingMetadata = new IndexingMetadata
                    {
                        ItemId = email,
                        SeconderyItemId = displayName,
                        LastModified = DateTime.UtcNow,
                        Type = IndexItemType.Contact,
                        IsReady = true,
                        DisplayTime = DateTime.UtcNow,
                    };

                    indicesDb.GetMetadataByData().Add(indexingData, indexingMetadata);
                }
                else
                {
                    // Reached for a recipient whose email is null or empty.
                    Log.WarnFormat("Unable to find email address [{0}]", displayName);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorFormatEx("Error [{0}] [{1}]", ex, displayName, email);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void NormalizeDisplayName(ref string name, ref string email)
        {
            // Falls back to the email when the name is empty, contains '?', or already contains
            // the email in any case. Otherwise it trims spaces, then quotes, then collapses runs
            // of whitespace, so "  'Ann   Lee' " becomes "Ann Lee".
            if (name.IsNullOrEmpty())
            {
                name = email;
                return;
            }

            if (name.Contains("?"))
            {
                name = email;
                return;
            }

            if (name.IndexOf(email, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                name = email;
                return;
            }

            name = name.Trim();
            name = name.Trim('\'', '"');
            name = Regex.Replace(name, @"\s+", " ", RegexOptions.Multiline);
        }
    }
}
