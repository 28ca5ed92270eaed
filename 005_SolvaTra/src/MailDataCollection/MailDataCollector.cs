/*
 * Builds an IndexingDataItem from one Outlook mail item for the indexer. The constructor fixes the
 * MAPI property schema names that are read from each item, and it creates an address extractor
 * from the session's store collection. GetIndexingDataItem reads those properties and resolves the
 * sender, falling back to the mail's own sender fields. In full mode it also adds the body, the
 * recipients and, through CollectAttachmentNames, the attachment display names. A failure while
 * reading attachments is logged and does not reach the caller.
 */
using System;
using System.Collections.Generic;
using SolvaTra.Outlook.Components.Indexing.Entities;
using SolvaTra.Common;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Mapi;
using SolvatraRedLib;

namespace SolvaTra.Outlook.Components.Indexing
{
    internal sealed class IndexingDataExtractor
    {
        /// <summary>
        /// Single-column schema for the attachment table: only the display name is requested, so
        /// each row returned to CollectAttachmentNames is a one-element array.
        /// </summary>
        private static readonly string[] AttachmentColumns = new[] { OutlookHelper.GetSchema(MAPIPropertyTag.DISPLAY_NAME_W) };

        private static readonly ILog Log;
        /// <summary>
        /// Used for both sender and recipient extraction, and built once per instance from the
        /// session's stores.
        /// </summary>
        private readonly SolvaTra.Outlook.Common.AddressDataExtractor m_addressDataExtractor;

        /// <summary>
        /// Schema names that GetIndexingDataItem reads by position, so reordering this array
        /// changes which property each slot reads.
        /// </summary>
        private readonly string[] m_itemColumns;

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IndexingDataExtractor(RDOSession session)
        {
            m_itemColumns = new[]
                         {
                             OutlookHelper.GetSchema(MAPIPropertyTag.TRANSPORT_MESSAGE_HEADERS_W),
                             OutlookHelper.GetSchema(MAPIPropertyTag.MESSAGE_CLASS_W),
                             OutlookHelper.GetSchema(MAPIPropertyTag.ENTRYID),
                             OutlookHelper.GetSchema(MAPIPropertyTag.SUBJECT_W),
                             OutlookHelper.GetSchema(MAPIPropertyTag.CONVERSATION_INDEX),
                             OutlookHelper.GetSchema(MAPIPropertyTag.LAST_MODIFICATION_TIME),
                             OutlookHelper.GetSchema(MAPIPropertyTag.MESSAGE_DELIVERY_TIME)
                         };

            ArgChecker.AssertArgNotNull(session, "session");

            // The Stores collection is released when this block ends, right after the extractor
            // has been constructed from it.
            using (var storesReleaser = ComReleaser.Create(session.Stores))
            {
                m_addressDataExtractor = new AddressDataExtractor(storesReleaser.ComObject);
            }
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void CollectAttachmentNames(IRDOMail mail, IndexingDataItem itemInfo)
        {
            try
            {
                using (var attachmentsReleaser = ComReleaser.Create(mail.Attachments))
                {
                    // HasComObject covers the case where the Attachments property yields no
                    // object; an empty collection skips the table read.
                    if (attachmentsReleaser.HasComObject && attachmentsReleaser.ComObject.Count > 0)
                    {
                        using (var tableReleaser = ComReleaser.Create(attachmentsReleaser.ComObject.MAPITable))
                        {
                            tableReleaser.ComObject.Columns = AttachmentColumns;

                            // A single GetRows call fetches up to 1000 rows.
                            object[] rows = (object[])tableReleaser.ComObject.GetRows(1000);

                            if (rows != null)
                            {
                                foreach (object row in rows)
                                {
                                    // Values that are not strings, or are empty, are ignored.
                                    string attachmentName = ((object[])row)[0] as string;
                                    if (!string.IsNullOrEmpty(attachmentName))
                                    {
                                        // The list is created lazily, so Attachments stays null
                                        // when the item has no named attachment.
                                        if (itemInfo.Attachments == null)
                                        {
                                            itemInfo.Attachments = new List<string>();
                                        }

                                        itemInfo.Attachments.Add(attachmentName);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, and names added before it stay on the item.
                Log.Error("Exception in collecting attachments data", ex);
            }
        }

        /// <summary>
        /// Reads one item; the body, recipients and attachment names only when full is set.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IndexingDataItem GetIndexingDataItem(RDOMail mail, bool full)
        {
            ArgChecker.AssertArgNotNull(mail, "mail");

            // Columns, in m_itemColumns order: headers, class, entry id, subject, conversation
            // index, last modification and delivery time.
            string headers = mail.Fields[m_itemColumns[0]] as string;
            // Raw field values are kept as objects and are used below only when they are DateTime.
            var deliveryTime = mail.Fields[m_itemColumns[6]];
            var lastModificationTime = mail.Fields[m_itemColumns[5]];

            var itemInfo = new IndexingDataItem
            {
                EntryId = mail.EntryID,
                MessageClass = mail.Fields[m_itemColumns[1]] as string,
                Subject = mail.Fields[m_itemColumns[3]] as string,
                ConverationIndex = CommonUtils.BytesToHexString(mail.Fields[m_itemColumns[4]]),
                UpdateTime = lastModificationTime is DateTime ? (DateTime)lastModificationTime : DateTime.MinValue,
                Sender = m_addressDataExtractor.ExtractSender(mail, headers) ?? new SolvaTra.Common.Objects.Contact(mail.SenderEmailAddress, mail.SenderName)
            };
            // Display time is the delivery time, else the update time, which itself falls back to
            // DateTime.MinValue; an item with no delivery time therefore shows its last
            // modification time.
            itemInfo.DisplayTime = deliveryTime is DateTime ? (DateTime)deliveryTime : itemInfo.UpdateTime;

            if (full)
            {
                itemInfo.Body = mail.Body;
                // Recipient parsing reuses the transport headers that were read above.
                itemInfo.Recipients = m_addressDataExtractor.ExtractRecipients(mail, headers);
                CollectAttachmentNames(mail, itemInfo);
            }

            return itemInfo;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static IndexingDataExtractor()
        {
            // The declaring type of the current method is this class, so the logger is named after
            // IndexingDataExtractor.
            Log = LogManager.GetLogger(global::System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        }
    }
}
