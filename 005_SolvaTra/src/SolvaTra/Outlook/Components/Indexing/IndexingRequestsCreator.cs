/*
 * Turns one batch of extracted items from a single store scope into four database requests, one
 * each for mail, attachments, appointments and contacts. It also remembers across calls which
 * contacts it has already produced for each scope. CreateIndexingRequest passes every item to all
 * four builders, and each builder decides from the message class, the sender and the recipients
 * whether to add an entry. Contacts go through AddContact, which skips email and name pairs
 * already recorded for the scope and cleans the display name with FixDisplayName before building
 * the entry.
 */
using System;
using System.Collections.Generic;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Components.Indexing.Entities;
using System.Text.RegularExpressions;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Outlook.Components.Indexing
{
    internal sealed class IndexingRequestsCreator
    {
        #region Consts
        static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion

        #region Fields
        /// <summary>
        /// Maps store scope to email address to the raw display names already emitted as contacts.
        /// Email keys use the default case-sensitive comparison, so differently cased addresses are
        /// tracked separately.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, HashSet<string>>> _storesEmailsContactsAdded = new Dictionary<string, Dictionary<string, HashSet<string>>>();
        #endregion


        #region Public Methods
        public IndexingDbRequests CreateIndexingRequest(
            string pstScope,
            ICollection<IndexingDataItem> indexingDataItems)
        {
            // The four requests are built fresh on each call; only the contact memory carries over
            // between calls.
            IndexingDbRequest msgRequest = new IndexingDbRequest(
                pstScope,
                IndexItemType.Mail,
                false);

            IndexingDbRequest attachmentRequest = new IndexingDbRequest(
                pstScope,
                IndexItemType.Attachment,
                false);

            IndexingDbRequest appointmentRequest = new IndexingDbRequest(
                pstScope,
                IndexItemType.Appointment,
                false);

            IndexingDbRequest contactRequest = new IndexingDbRequest(
                pstScope,
                IndexItemType.Contact,
                false);

            // The first batch seen for a scope creates that scope's empty contact map.
            if (!_storesEmailsContactsAdded.ContainsKey(pstScope))
            {
                _storesEmailsContactsAdded[pstScope] = new Dictionary<string, HashSet<string>>();
            }

            var emailsContactsAdded = _storesEmailsContactsAdded[pstScope];

            // A failing item is logged and the loop moves on. Builders that ran before the failure
            // keep what they already added, so an item can appear in the mail request without its
            // attachments.
            foreach (var dataItem in indexingDataItems)
            {
                try
                {
                    CreateStandardMsgRequest(dataItem, msgRequest);
                    CreateAttachmentRequest(dataItem, attachmentRequest);
                    CreateAppointmentRequest(dataItem, appointmentRequest);
                    CreateContactRequest(dataItem, contactRequest, emailsContactsAdded);
                }
                catch (Exception exc)
                {
                    log.ErrorFormatEx("Error indexing item. [EntryId: {0}]", exc, dataItem.EntryId);
                }
            }

            // All four requests are returned even when some of them hold no entries.
            return new IndexingDbRequests(
                msgRequest,
                attachmentRequest,
                appointmentRequest,
                contactRequest);

        }

        #endregion

        #region Private Methods
        /// <summary>
        /// The message class must match exactly and with case, so a class such as IPM.Appointment.X
        /// gets attachment entries but no appointment entry. The sender's display name goes into
        /// CustomData.
        /// </summary>
        private static void CreateAppointmentRequest(IndexingDataItem dataItem, IndexingDbRequest appointmentRequest)
        {
            if (dataItem.MessageClass == "IPM.Appointment")
            {
                // Adding meeting data...
                IndexingData indexingData = new IndexingData
                {
                    Body = dataItem.Body,
                    Subject = dataItem.Subject,
                    From = string.Format("{0} ({1})", dataItem.Sender.DisplayName, dataItem.Sender.Email),
                    Attachments = dataItem.Attachments.JoinStrings(" "),
                    To = dataItem.RecipientsString
                };

                IndexingMetadata metadata = new IndexingMetadata
                {
                    ItemId = dataItem.EntryId,
                    LastModified = dataItem.UpdateTime,
                    CustomData = dataItem.Sender.DisplayName,
                    ConversationId = IndexingUtils.GetConversationRootId(dataItem.ConverationIndex),
                    ConversationIndex = dataItem.ConverationIndex,
                    Type = IndexItemType.Appointment,
                    DisplayTime = dataItem.DisplayTime
                };

                appointmentRequest.IndexingInfo.Add(indexingData, metadata);
            }
        }

        /// <summary>
        /// The sender is added only when it has an email. Recipients are added only when they have
        /// a display name, so a recipient without an email still reaches AddContact and is logged
        /// there as a warning.
        /// </summary>
        private static void CreateContactRequest(
            IndexingDataItem dataItem,
            IndexingDbRequest contactRequest,
            Dictionary<string, HashSet<string>> emailsContactsAdded)
        {
            if (dataItem.Sender != null && !string.IsNullOrEmpty(dataItem.Sender.Email))
            {
                AddContact(dataItem.Sender.DisplayName, dataItem.Sender.Email, contactRequest, emailsContactsAdded);
            }

            if (dataItem.Recipients != null)
            {
                foreach (Contact recipient in dataItem.Recipients)
                {
                    if (!string.IsNullOrEmpty(recipient.DisplayName))
                    {
                        AddContact(recipient.DisplayName, recipient.Email, contactRequest, emailsContactsAdded);
                    }
                }
            }
        }

        private static void CreateAttachmentRequest(IndexingDataItem dataItem, IndexingDbRequest attachmentRequest)
        {
            if (dataItem.Attachments != null)
            {
                // Both prefixes are compared ignoring case, so IPM.Note.SMIME or ipm.appointment
                // items are covered; other classes contribute no attachments.
                if (dataItem.MessageClass.StartsWith("IPM.Note", StringComparison.InvariantCultureIgnoreCase) ||
                    dataItem.MessageClass.StartsWith("IPM.Appointment", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The attachment's position becomes its secondary id, and empty titles are
                    // skipped without renumbering: for a.pdf, an empty name and b.doc the ids are
                    // 0 and 2.
                    for (int i = 0; i < dataItem.Attachments.Count; ++i)
                    {
                        string attachmentTitle = dataItem.Attachments[i];

                        if (!attachmentTitle.IsNullOrEmpty())
                        {
                            IndexingData indexingData = new IndexingData
                            {
                                From = string.Format("{0} ({1})", dataItem.Sender.DisplayName, dataItem.Sender.Email),
                                To = dataItem.RecipientsString,
                                Subject = attachmentTitle
                            };

                            IndexingMetadata metadata = new IndexingMetadata
                            {
                                ItemId = dataItem.EntryId,
                                SeconderyItemId = i.ToString(),
                                LastModified = dataItem.UpdateTime,
                                Title = attachmentTitle,
                                Type = IndexItemType.Attachment,
                                DisplayTime = dataItem.DisplayTime
                            };

                            attachmentRequest.IndexingInfo.Add(indexingData, metadata);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any class starting with IPM.Note, in any case, gets one mail entry carrying the body,
        /// subject, sender, recipients and space-joined attachment names.
        /// </summary>
        private static void CreateStandardMsgRequest(IndexingDataItem dataItem, IndexingDbRequest msgRequest)
        {
            if (dataItem.MessageClass.StartsWith("IPM.Note", StringComparison.InvariantCultureIgnoreCase))
            {
                IndexingData indexingData = new IndexingData
                {
                    Body = dataItem.Body,
                    From = string.Format("{0} ({1})", dataItem.Sender.DisplayName, dataItem.Sender.Email),
                    Subject = dataItem.Subject,
                    Attachments = dataItem.Attachments.JoinStrings(" "),
                    To = dataItem.RecipientsString
                };

                IndexingMetadata metadata = new IndexingMetadata
                {
                    ItemId = dataItem.EntryId,
                    LastModified = dataItem.UpdateTime,
                    ConversationId = IndexingUtils.GetConversationRootId(dataItem.ConverationIndex),
                    ConversationIndex = dataItem.ConverationIndex,
                    Type = IndexItemType.Mail,
                    DisplayTime = dataItem.DisplayTime
                };

                msgRequest.IndexingInfo.Add(indexingData, metadata);
            }
        }

        private static void AddContact(string displayName, string email, IndexingDbRequest contactRequest, Dictionary<string, HashSet<string>> added)
        {
            try
            {
                if (!email.IsNullOrEmpty())
                {
                    // Contacts already added...
                    if (added.ContainsKey(email))
                    {
                        if (displayName == null)
                            return;

                        if (added[email].Contains(displayName))
                            return;
                        else
                            added[email].Add(displayName);
                    }
                    else
                    {
                        // A new email is always emitted, even with a null name; the set then stays
                        // empty, so a later null name for that email is skipped.
                        added[email] = new HashSet<string>();
                        if (displayName != null)
                            added[email].Add(displayName);
                    }
                    // Deduplication uses the name as received, so 'Ann' and Ann are both emitted
                    // even though both clean to Ann.
                    FixDisplayName(ref displayName, ref email);
                    string displayGraph = string.Format("{0} ( {1} )", displayName, email);
                    IndexingData indexingData = new IndexingData
                    {
                        From = displayGraph,
                    };

                    // The email is the item id and the cleaned name the secondary id; both
                    // timestamps are the UTC time at which the entry is built.
                    IndexingMetadata metadata = new IndexingMetadata
                    {
                        ItemId = email,
                        SeconderyItemId = displayName,
                        LastModified = DateTime.UtcNow,
                        Type = IndexItemType.Contact,
                        IsReady = true,
                        DisplayTime = DateTime.UtcNow
                    };

                    contactRequest.IndexingInfo.Add(indexingData, metadata);
                }
                else
                {
                    log.WarnFormat("Unable to find email address [{0}]", displayName);
                }
            }
            catch (Exception exc)
            {
                log.ErrorFormatEx("Error [{0}] [{1}]", exc, displayName, email);
            }
        }

        /// <summary>
        /// Only the name is changed. It falls back to the email when the name is empty, contains a
        /// question mark or already contains the email ignoring case. Otherwise it trims
        /// whitespace, then surrounding quotes, then collapses whitespace runs, so "  'Ann   Lee' "
        /// becomes Ann Lee.
        /// </summary>
        private static void FixDisplayName(ref string displayName, ref string email)
        {
            if (displayName.IsNullOrEmpty())
            {
                displayName = email;
                return;
            }
            if (displayName.Contains(@"?"))
            {
                displayName = email;
                return;
            }
            if (displayName.IndexOf(email, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                displayName = email;
                return;
            }
            displayName = displayName.Trim();
            displayName = displayName.Trim(new char[] { '\'', '\"' });
            displayName = Regex.Replace(displayName, @"\s+", " ", RegexOptions.Multiline);
        }
        #endregion
    }
}
