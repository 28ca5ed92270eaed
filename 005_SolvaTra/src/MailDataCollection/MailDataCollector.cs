using System;
using System.Collections.Generic;
using MailItems;
using SolvaTra.Common;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Mapi;
using SolvatraRedLib;

namespace MailDataCollection
{
    /// <summary>
    /// Gathers per-item mail data over MAPI tables; holds the property column list for items and an
    /// address extractor built from the session's stores.
    /// </summary>
    internal sealed class MailDataCollector
    {
        /// <summary>
        /// The attachment table is narrowed to the display name column only, so each row holds
        /// exactly one value at index 0.
        /// </summary>
        private static readonly string[] AttachmentColumns = new[] { OutlookHelper.GetSchema(MAPIPropertyTag.PR_DISPLAY_NAME) };

        private static readonly ILog Log;
        private readonly SolvaTra.Outlook.Common.AddressDataExtractor m_addressDataExtractor;

        private readonly string[] m_itemColumns;

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MailDataCollector(RDOSession session)
        {
            // Column list for item tables, filled before the session check; order matters to
            // anything reading rows by position.
            m_itemColumns = new[]
                         {
                             OutlookHelper.GetSchema(MAPIPropertyTag.PR_TRANSPORT_MESSAGE_HEADERS),
                             OutlookHelper.GetSchema(MAPIPropertyTag.PR_MESSAGE_CLASS),
                             OutlookHelper.GetSchema(MAPIPropertyTag.PR_ENTRYID),
                             OutlookHelper.GetSchema(MAPIPropertyTag.PR_SUBJECT),
                             OutlookHelper.GetSchema(MAPIPropertyTag.PR_CONVERSATION_INDEX),
                             OutlookHelper.GetSchema(MAPIPropertyTag.PR_LAST_MODIFICATION_TIME),
                             OutlookHelper.GetSchema(MAPIPropertyTag.PR_MESSAGE_DELIVERY_TIME)
                         };

            ArgChecker.AssertArgNotNull(session, "session");

            // The extractor is built while the Stores collection is alive; the collection itself
            // is released right after.
            using (var storesReleaser = ComReleaser.Create(session.Stores))
            {
                m_addressDataExtractor = new AddressDataExtractor(storesReleaser.ComObject);
            }
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void CollectAttachmentNames(IRDOMail mail, MailItemInfo itemInfo)
        {
            // Any failure is logged and swallowed, so a bad attachment table never stops the item
            // from being indexed.
            try
            {
                using (var attachmentsReleaser = ComReleaser.Create(mail.Attachments))
                {
                    if (attachmentsReleaser.HasComObject && attachmentsReleaser.ComObject.Count > 0)
                    {
                        using (var tableReleaser = ComReleaser.Create(attachmentsReleaser.ComObject.MAPITable))
                        {
                            tableReleaser.ComObject.Columns = AttachmentColumns;

                            // Reads one call of up to 1000 rows; attachments past the first 1000
                            // are not read here.
                            object[] rows = (object[])tableReleaser.ComObject.GetRows(1000);

                            // GetRows may return null when no rows remain, so null is treated as
                            // no attachments.
                            if (rows != null)
                            {
                                foreach (object row in rows)
                                {
                                    string attachmentName = ((object[])row)[0] as string;
                                    if (!string.IsNullOrEmpty(attachmentName))
                                    {
                                        if (itemInfo.GetTags() == null)
                                        {
                                            itemInfo.SetTags(new List<string>());
                                        }

                                        itemInfo.GetTags().Add(attachmentName);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception in collecting attachments data", ex);
            }
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static MailDataCollector()
        {
            Log = LogManager.GetLogger(global::System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        }
    }
}
