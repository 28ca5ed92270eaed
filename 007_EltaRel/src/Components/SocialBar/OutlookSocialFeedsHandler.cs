/*
 * Connects social bar events to the indexing database and to Outlook item display. The constructor
 * subscribes to the enable-changed and feed-search events. It subscribes the double-click handler
 * only when the first-init machine setting is not true and super search is enabled. Later enable
 * changes add or remove that handler. A feed search runs on a worker thread, queries the index for
 * mail, attachments and appointments linked to the current contact, and hands the combined list to
 * that explorer's data context. A double-click opens the matching mail, attachment or appointment
 * on the UI thread. Every handler is static, and the only shared state is a static stopwatch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Office.Common.ContextEvents;
using SolvatraRedLib;
using CommonUI;
using SolvaTra.Common;
using SolvaTra.Common.Config;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.SearchResults;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Mapi;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Outlook.Components.Indexing;
using SolvaTra.Outlook.Components.Indexing.Db;
using SolvaTra.Outlook.Components.Indexing.Entities;
using EltaRel.Components.Search;

namespace EltaRel.Components.SocialBar
{
    public sealed class OutlookSocialFeedsHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Static and shared by all instances. It runs from type initialisation and is restarted
        /// after each mail item is shown.
        /// </summary>
        private static readonly Stopwatch _lastFeedDoubleClick = Stopwatch.StartNew();

        public OutlookSocialFeedsHandler()
        {
            if (!ConfigManager.IsSettingTrue(MachineSetting.MinevioOutlook_FirstInit))
            {
                // A null capability counts as disabled.
                if (OutlookContext.Context.Capabilities.SuperSearchEnabled ?? false)
                {
                    OutlookContext.Context.GetEventHolder<FeedDoubleClickedEventArgs>().Event += OnFeedDoubleClickedEvent;
                }
            }

            OutlookContext.Context.GetEventHolder<SuperSearchEnableChangedEventArgs>().Event += OnSuperSearchEnableChangedEvent;
            OutlookContext.Context.GetEventHolder<SearchOutlookFeedsEventArgs>().Event += OnSearchOutlookFeedsEvent;
        }

        private static void OnSuperSearchEnableChangedEvent(object sender, SuperSearchEnableChangedEventArgs args)
        {
            if (args.Enabled)
            {
                OutlookContext.Context.GetEventHolder<FeedDoubleClickedEventArgs>().Event += OnFeedDoubleClickedEvent;
            }
            else
            {
                OutlookContext.Context.GetEventHolder<FeedDoubleClickedEventArgs>().Event -= OnFeedDoubleClickedEvent;
            }
        }

        private static void OnSearchOutlookFeedsEvent(object sender, SearchOutlookFeedsEventArgs args)
        {
            // Feeds are gathered only while the explorer shows the full social bar; in any other
            // state the request is dropped.
            var expCtx = OutlookContext.Context.GetExplorerContext(args.SenderExplorerId);
            // Feeds are gathered only while the explorer shows the full social bar; in any
            // other state the request is dropped.
            if (expCtx.SocialBarState == SocialBarState.Full)
            {
                var curContact = expCtx.CurrentContact;
                if (curContact != null)
                {
                    // The current contact is compared twice: before querying and again before
                    // publishing. If the user moves to another contact while the query runs, the
                    // gathered feeds are discarded instead of overwriting the new contact's bar.
                    CommonUtils.QueueUserWorkItemSafe(_log, () =>
                                                     {
                                                         if (expCtx.CurrentContact == curContact)
                                                         {
                                                             var feeds = new List<SearchResultItem>();
                                                             // The list receives mail first, then attachments,
                                                             // then appointments.
                                                             CollectFeedsForContact(curContact.DisplayName, IndexItemType.Mail, feeds);
                                                             CollectFeedsForContact(curContact.DisplayName, IndexItemType.Attachment, feeds);
                                                             CollectFeedsForContact(curContact.DisplayName, IndexItemType.Appointment, feeds);
                                                             if (expCtx.CurrentContact == curContact)
                                                             {
                                                                 OutlookContext.Context.SocialManager.GetDataContext(args.SenderExplorerId).SetEmailFeeds(feeds);
                                                             }
                                                         }
                                                     });
                }
            }
        }

        private static void CollectFeedsForContact(string contactName, IndexItemType type, List<SearchResultItem> feeds)
        {
            // Only the first cached store is queried. With no cached store or an empty contact
            // name, nothing is added.
            var cached = OutlookContext.Context.OutlookCache.StoresData.FirstOrDefault();
            if (!contactName.IsNullOrEmpty() && cached != null)
            {
                // The index is queried with the contact's display name, item type and store id.
                // The rows are filtered by type again below.
                var indexingMetadatas = IndexingDbQueryHelper.SearchByEmail(contactName, 40, type, cached.StoreId);
                IEnumerable<SearchResultItem> collected = null;
                switch (type)
                {
                    // Mail rows are converted as one batch, while attachments and appointments are
                    // converted one row at a time. Any other type leaves collected null and adds
                    // nothing.
                    case IndexItemType.Mail:
                        collected = FeedConverter.GetMailFeedItems(indexingMetadatas.Where(im => im.Type == IndexItemType.Mail));
                        break;
                    case IndexItemType.Attachment:
                        collected = indexingMetadatas.Where(im => im.Type == IndexItemType.Attachment).Select(FeedConverter.GetAttachmentFeedItem);
                        break;
                    case IndexItemType.Appointment:
                        collected = indexingMetadatas.Where(im => im.Type == IndexItemType.Appointment).Select(FeedConverter.GetAppointmentFeedItem);
                        break;
                }
                if (collected != null)
                {
                    feeds.AddRange(collected);
                }
            }
        }

        private static void OnFeedDoubleClickedEvent(object sender, FeedDoubleClickedEventArgs e)
        {
            // Only indexing results with a non-empty entry id are handled, and other feed types
            // are ignored.
            var searchItem = e.Feed as IndexingResultItem;

            if (searchItem != null && !searchItem.EntryId.IsNullOrEmpty())
            {
                SolvaTraContext.Context.InvokeFormAsync(() =>
                {
                    var entryId = searchItem.EntryId;
                    // Data types outside these three cases do nothing.
                    switch (searchItem.Type)
                    {
                        case SocialDataTypes.EmailFirstRecipient:
                            ShowEmailItem(entryId);
                            break;
                        case SocialDataTypes.Attachment:
                            ShowAttachment(entryId, searchItem.Data);
                            break;
                        case SocialDataTypes.EmailFirstRecipientAppoinment:
                            ShowAppointment(entryId);
                            break;
                    }
                });
            }
        }

        private static void ShowEmailItem(string entryId)
        {
            try
            {
                // A mail requested within 50 ms of the last one shown is ignored. The stopwatch is
                // restarted only after Display succeeds, so a failed open does not block the next
                // request.
                if (_lastFeedDoubleClick.ElapsedMilliseconds > 50)
                {
                    _log.DebugFormat("Show outlook mail item... [Id: {0}]", entryId);
                    using (var outlookItem = OutlookHelper.GetOutlookItemByEntryId<IMailItem>(entryId))
                    {
                        outlookItem.ComObject.Display(false);
                    }

                    _lastFeedDoubleClick.Reset();
                    _lastFeedDoubleClick.Start();
                }
            }
            catch (Exception ex)
            {
                _log.ErrorFormatEx("Failed to show mail item", ex, entryId);
                // Each Show method shows the same error box with a single OK button after logging,
                // and none rethrows.
                MessageBox.ShowError(OStrings.Social_ShowItemFailed, new Dictionary<int, string> { { 0, GStrings.G_Ok } });
            }
        }

        private static void ShowAttachment(string entryId, string data)
        {
            try
            {
                _log.DebugFormat("Show attachment of outlook mail item... [{0}] [Idx: {1}]", entryId, data);
                using (var outlookItem = OutlookHelper.GetOutlookItemByEntryId<IMailItem>(entryId))
                {
                    using (var rdoItem = MapiHelper.GetRdoItemFromOutlookItem<RDOMail>(outlookItem.ComObject))
                    {
                        using (var attachments = ComReleaser.Create(rdoItem.ComObject.Attachments))
                        {
                            // Data holds a zero-based attachment index as text, while the
                            // Attachments collection is one-based, so "0" opens item 1. Text that
                            // is not a number makes int.Parse throw, and the catch below handles
                            // it.
                            using (var attach = ComReleaser.Create(attachments.ComObject.Item[int.Parse(data) + 1]))
                            {
                                // The attachment is saved under its own file name in a temporary
                                // path and opened with Process.Start, which uses the default shell
                                // handler for that file type.
                                var filePath = TempFileHandler.GetTempFilePathWithFileName(attach.ComObject.FileName);
                                attach.ComObject.SaveAsFile(filePath);
                                Process.Start(filePath);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.ErrorFormatEx("Failed to show attachment item [{0}]", ex, entryId);
                MessageBox.ShowError(OStrings.Social_ShowItemFailed, new Dictionary<int, string> { { 0, GStrings.G_Ok } });
            }
        }

        private static void ShowAppointment(string entryId)
        {
            try
            {
                _log.DebugFormat("Show outlook appointment item... [{0}]", entryId);
                using (var outlookItem = OutlookHelper.GetOutlookItemByEntryId<IAppointmentItem>(entryId))
                {
                    outlookItem.ComObject.Display(false);
                }
            }
            catch (Exception ex)
            {
                _log.ErrorFormatEx("Failed to show appointment item [{0}]", ex, entryId);
                MessageBox.ShowError(OStrings.Social_ShowItemFailed, new Dictionary<int, string> { { 0, GStrings.G_Ok } });
            }
        }
    }
}
