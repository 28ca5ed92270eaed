/*
 * Shows item previews in one explorer window's region, chosen by preview events from that window,
 * by direct calls and by automation events. Each item is shown at once from
 * JViewComponent.ItemsCache when a copy exists, then fetched from its provider after a debounce
 * delay; a result is dropped unless _currentItem is still the same object. The IJViewActions
 * members answer clicks in the view (links, replies, sharing, likes, outcomes) by calling the
 * current item's provider and posting each result to the form thread. A StopwatchNotifier times
 * every fetch, warns at 2.5 s and counts fetches over 7 s; after two counts the handler waits
 * longer before fetching and, when nothing cached is on screen, shows the notification mail's
 * HTML. ClearJView and Dispose tear the state down, and LoadNotificationItemAsync and ClearJView
 * assert they run on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CommonUI;
using CommonUI.JView;
using CommonUI.Misc;
using CommonUI.Outcomes;
using SolvaTra.Common;
using SolvaTra.Common.Config;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Exceptions;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Strings;
using EltaRel.Components.JView.Items;
using EltaRel.Components.JView.JsonWrap;
using EltaRel.UI.JView;
using SolvaTra.Providers.Minevio;
using SolvaTra.Providers.Producteev;
using EltaRel.Components.Automation.Events;

namespace EltaRel.Components.JView
{
    internal sealed class JViewHandler : IJViewActions, IDisposable
    {
        /// <summary>
        /// Milliseconds a fetch may take before EnterSlowConnectionMode fires. CheckSlowConnection
        /// uses the same limit to leave slow mode: in slow mode a fetch that finishes in 6900 ms
        /// resets the count, while one that takes 7100 ms does not.
        /// </summary>
        private const int SlowConnectionTimeout = 7000;

        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The region this handler drives. Its WindowHandle filters the preview events, and Dispose
        /// sets this field to null.
        /// </summary>
        private IJViewRegion _jViewRegion;
        /// <summary>
        /// Tracks the people of the shown item. Each show feeds it the data and the selected id,
        /// each new show or clear empties it, and its Participants go out with contact selection.
        /// </summary>
        private readonly JViewParticipantsHandler _participantsHandler;
        /// <summary>
        /// Timer for one fetch. LoadNotificationItemAsync starts it, and ClearBeforeShow and
        /// CheckSlowConnection stop it. Its two actions fire at 2500 ms and at
        /// SlowConnectionTimeout.
        /// </summary>
        private readonly StopwatchNotifier _slowConnectionNotifier;
        /// <summary>
        /// Counts fetches that reached SlowConnectionTimeout since the last reset, and any value
        /// above 1 means slow mode. Slow mode skips the timer, waits 2000 ms before fetching and
        /// shows the mail HTML first. Two slow fetches reach 2 even with a fast fetch between them,
        /// because a fast fetch resets the count to 0 only when it is already above 1.
        /// </summary>
        private int _slowConnection;

        /// <summary>
        /// The item being shown or loaded. Callbacks compare it with their own item by reference
        /// through IsItemNotChanged, so replacing it makes every pending callback for the old item
        /// drop its result.
        /// </summary>
        private IJViewItem _currentItem;
        /// <summary>
        /// The data last given to the control. Reload, reply matching and the automation comment
        /// read it, and it stays null until something has been displayed.
        /// </summary>
        private IJViewJson _currentJViewData;
        /// <summary>
        /// Data already on screen when a fetch starts: the cached copy, or the current data on
        /// reload. A fetch result equal to it is not redrawn. While it is set, a failed load or a
        /// slow connection leaves the view in place instead of hiding it.
        /// </summary>
        private IJViewJson _loadedFromCache;
        /// <summary>
        /// Task actions for ProducteevJViewItem. SetTaskItem gives it the task on each show of such
        /// an item and null on every clear.
        /// </summary>
        private readonly ProducteevInlineActions _producteevHandler;
        /// <summary>
        /// Cancellation handle of the pending fetch, used by CancelLastJViewLoad. A new one is made
        /// for each load, and it is set to null once a load completes.
        /// </summary>
        private OperationHandle _currentOperation;
        /// <summary>
        /// The item the user left to view a shared item. ShowJViewItem writes its ids into the
        /// shown JSON as shareItemId and shareItemTypeId so NavigateShareItem can lead back, and a
        /// failed shared load returns to it.
        /// </summary>
        private MinevioJViewItem _prevShareItem;
        /// <summary>
        /// Both stopwatches run from construction and restart on each show or load request, so
        /// ElapsedMilliseconds is the gap since the previous request. The first request measures
        /// the time since construction.
        /// </summary>
        private readonly Stopwatch _lastShowStopwatch = Stopwatch.StartNew();
        private readonly Stopwatch _lastLoadStopwatch = Stopwatch.StartNew();
        /// <summary>
        /// Timing record of the running fetch, created in LoadNotificationItemAsync. The
        /// slow-connection methods read its ElapsedMilliseconds as the fetch time.
        /// LoadNotificationItemComplete completes it, or ClearJView disposes it.
        /// </summary>
        private ODC _loadJViewItemOdc;

        public JViewHandler(IJViewRegion jViewRegion)
        {
            // Both helpers built below share this region, and the inline actions also get this
            // handler so they can call back into it.
            ArgChecker.AssertArgNotNull(jViewRegion, "jViewRegion");

            _jViewRegion = jViewRegion;
            _producteevHandler = new ProducteevInlineActions(jViewRegion, this);
            _participantsHandler = new JViewParticipantsHandler(jViewRegion);

            _slowConnectionNotifier = new StopwatchNotifier();
            // At 2.5 s a fetch only warns, and at SlowConnectionTimeout it counts toward slow
            // mode. Neither fires unless LoadNotificationItemAsync started the notifier.
            _slowConnectionNotifier.AddAction(TimeSpan.FromMilliseconds(2500), ShowSlowConnectionNotification);
            _slowConnectionNotifier.AddAction(TimeSpan.FromMilliseconds(SlowConnectionTimeout), EnterSlowConnectionMode);

            // Nine context events are subscribed here, and Dispose removes the same nine, so a
            // handler added here needs a matching removal there. The two preview handlers filter
            // on the sender's window handle.
            OutlookContext.Context.GetEventHolder<ShowMinevioPreviewEventArgs>().Event += OnShowMinevioPreviewEvent;
            OutlookContext.Context.GetEventHolder<ShowProducteevPreviewEventArgs>().Event += OnShowProducteevPreviewEvent;
            OutlookContext.Context.GetEventHolder<ItemRepliedSuccessfullyEventArgs>().Event += OnItemRepliedSuccessfully;
            OutlookContext.Context.GetEventHolder<ProducteevNotePostedSuccessfullyEventArgs>().Event += OnProducteevNotePostedSuccessfully;
            OutlookContext.Context.GetEventHolder<DisableNotificationMailBrowserSettingChangedEventArgs>().Event += OnDisableWebBrowserChanged;
            OutlookContext.Context.GetEventHolder<MinevioProvidersChangedEventArgs>().Event += OnProviderManagerChangedEvent;
            OutlookContext.Context.GetEventHolder<ProducteevProvidersChangedEventArgs>().Event += OnProducteevProviderChangedEvent;
            OutlookContext.Context.GetEventHolder<AutomationCloseJViewEventArgs>().Event += OnAutomationCloseJView;
            OutlookContext.Context.GetEventHolder<AutomationAddCommentEventArgs>().Event += OnAutomationAddComment;
        }

        public void Dispose()
        {
            // The handlers are removed first, and then ClearJView(true) cancels any pending fetch
            // and hides the region. The region reference is dropped last because ClearJView still
            // uses it.
            OutlookContext.Context.GetEventHolder<ShowMinevioPreviewEventArgs>().Event -= OnShowMinevioPreviewEvent;
            OutlookContext.Context.GetEventHolder<ShowProducteevPreviewEventArgs>().Event -= OnShowProducteevPreviewEvent;
            OutlookContext.Context.GetEventHolder<ItemRepliedSuccessfullyEventArgs>().Event -= OnItemRepliedSuccessfully;
            OutlookContext.Context.GetEventHolder<ProducteevNotePostedSuccessfullyEventArgs>().Event -= OnProducteevNotePostedSuccessfully;
            OutlookContext.Context.GetEventHolder<DisableNotificationMailBrowserSettingChangedEventArgs>().Event -= OnDisableWebBrowserChanged;
            OutlookContext.Context.GetEventHolder<MinevioProvidersChangedEventArgs>().Event -= OnProviderManagerChangedEvent;
            OutlookContext.Context.GetEventHolder<ProducteevProvidersChangedEventArgs>().Event -= OnProducteevProviderChangedEvent;
            OutlookContext.Context.GetEventHolder<AutomationCloseJViewEventArgs>().Event -= OnAutomationCloseJView;
            OutlookContext.Context.GetEventHolder<AutomationAddCommentEventArgs>().Event -= OnAutomationAddComment;
    
            ClearJView(true);
            _slowConnectionNotifier.SafeDispose();
            _producteevHandler.SafeDispose();
            _participantsHandler.SafeDispose();
            _jViewRegion = null;
        }

        /// <summary>
        /// Gives the view the task actions, reachable only through the interface.
        /// </summary>
        IProducteevInlineActions IJViewActions.ProducteevHandler
        {
            get { return _producteevHandler; }
        }

        #region external notifications

        /// <summary>
        /// Shows the given task at once, without UpdateJViewItem's equality check and without the
        /// 600 ms debounce of ShowJViewItemDelay. ShowJViewItem still puts any cached copy up first
        /// and decides whether to fetch.
        /// </summary>
        public void ShowNotificationItem(ProducteevJViewItem producteevItem)
        {
            using (NDC.Push("ShowNotifItem"))
            {
                ShowJViewItem(producteevItem, null, false);
            }
        }

        /// <summary>
        /// Same path for a notification, which is first converted to a MinevioJViewItem.
        /// </summary>
        public void ShowNotificationItem(NotificationItem item)
        {
            using (NDC.Push("ShowNotifItem"))
            {
                ShowJViewItem(ConvertToJViewItem(item), null, false);
            }
        }

        #endregion

        #region actions from jView

        void IJViewActions.ViewAsEmail()
        {
            using (var odc = new ODC("JViewViewAsEmail"))
            {
                // A full clear hides the region and drops the item and its data even when a cached
                // copy is on screen.
                ClearJView(true);
                odc.Successful = true;
            }
        }

        void IJViewActions.ReloadData()
        {
            using (var odc = new ODC("JViewReloadData"))
            {
                // Header items are switched on before the check and switched off again if the
                // provider fails its connectivity check.
                _jViewRegion.JViewControl.ShowHeaderItems(true, _currentItem.MailItemEntryId != null);
                if (CheckProviderAvailable(_currentItem, true))
                {
                    _log.InfoFormat("Re-Load notification item... [{0}]", _currentItem);
                    // Treating the shown data as the cached copy makes the fetch result be
                    // compared with what is on screen. An unchanged response then only switches
                    // the header items off in LoadNotificationItemComplete. The fetch starts at
                    // once, without LoadNotificationItemDelay, and with highlight off.
                    _loadedFromCache = _currentJViewData;
                    LoadNotificationItemAsync(_currentItem, false);  
                    odc.Successful = true;
                }
                else
                {
                    _jViewRegion.JViewControl.ShowHeaderItems(false, _currentItem.MailItemEntryId != null);
                }
            }        
        }

        void IJViewActions.OpenItemLink(IJViewJson jViewItem, bool external)
        {
            using (var odc = new ODC("OpenItemLink"))
            {
                // The operation data records "External" for the external link and null otherwise.
                odc.AddOperationData(new[] { external ? "External" : null });
                string url = jViewItem.Url;
                if (external)
                {
                    // The external link replaces the item Url with the JSON's
                    // externalObjectItemUrl. When that key is empty, nothing opens and the record
                    // is marked unsuccessful.
                    url = jViewItem.Json.TryGetString("externalObjectItemUrl");
                }

                if (!url.IsNullOrEmpty())
                {
                    CommonUtils.OpenUrlSafe(url);
                    odc.Successful = true;
                }
                else
                {
                    odc.Successful = false;
                }
            }
        }

        void IJViewActions.OpenCommentLink(IJViewJson jViewItem, ICommentJson jViewComment)
        {
            // For ProducteevJViewJson the comment is ignored and the item link opens. Other items
            // open referenceUrl, and nothing opens when that key is empty.
            if ((object) jViewItem is ProducteevJViewJson)
            {
                ((IJViewActions) this).OpenItemLink(jViewItem, false);
            }
            else
            {
                string url = jViewItem.Json.TryGetString("referenceUrl");
                if (!url.IsNullOrEmpty())
                {
                    // The comment id is added as a fragment: ".../thread/12" with id 345 gives
                    // ".../thread/12#345".
                    url = url + '#' + jViewComment.Json.TryGetLong("id");
                    CommonUtils.OpenUrlSafe(url);
                }
            }
        }

        void IJViewActions.AddComment(IJViewJson jViewItem, ICommentJson jViewComment)
        {
            try
            {
                // The route is chosen by the type of _currentItem, not of jViewItem. Any exception
                // in either route is logged and swallowed.
                if (_currentItem is MinevioJViewItem)
                {
                    var currentMinevioItem = (MinevioJViewItem) _currentItem;
                    using (var odc = new ODC("JViewAddComment", jViewItem.Json.TryGetInteger("typeId")))
                    {
                        // A null jViewComment replies to the item itself, and any other value
                        // replies to that comment, which is recorded as "Reply".
                        odc.AddOperationData(new[] { jViewComment != null ? "Reply" : null });
                        // typeId and id are read from the given JSON and fall back to the current
                        // item's own type and id when absent, so JSON for another object targets
                        // that object.
                        var itemType = jViewItem.Json.TryGetInteger("typeId", currentMinevioItem.ItemType);
                        var itemId = jViewItem.Json.TryGetLong("id", currentMinevioItem.ItemId);
                        ReplyFromJViewHelper.HandleRelpy(currentMinevioItem.ProviderUniqueId, itemType, itemId, jViewItem.Json, jViewComment != null ? jViewComment.Json : null);
                        odc.Successful = true;
                    }
                }
                else if (_currentItem is ProducteevJViewItem)
                {
                    // Nothing happens unless the task grants AddComment, as ValidatePermissions
                    // decides.
                    if (_producteevHandler.ValidatePermissions(ProducteevTaskPermissions.AddComment))
                    {
                        var currentMinevioItem = (ProducteevJViewItem) _currentItem;
                        using (var odc = new ODC("JViewAddComment", "Producteev"))
                        {
                            ReplyFromJViewHelper.HandleProducteevReply(currentMinevioItem.NetworkId, (ProducteevJViewJson) jViewItem);
                            odc.Successful = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.ErrorFormatEx("Failed to add comment [Reply: {0}]", ex, jViewComment != null);
            }
        }

        void IJViewActions.SelectContact(IContactJson userData)
        {
            try
            {
                using (var odc = new ODC("JViewSelectContact"))
                {
                    // With social support, the contact is raised as ContactSelectedEventArgs
                    // together with the shown item's participants.
                    if (_jViewRegion.SupportSocial)
                    {
                        var displayName = userData.DisplayName;
                        var contact = new Contact(userData.Email, displayName);
                        // Participants are resolved only when the window's social bar is Full.
                        var resolveParticipants = OutlookContext.Context.GetExplorerContext(_jViewRegion.WindowHandle).SocialBarState == SocialBarState.Full;
                        OutlookContext.Context.Invoke(null, new ContactSelectedEventArgs(contact.DisplayName, contact.Email, _participantsHandler.Participants, resolveParticipants, _jViewRegion.WindowHandle));
                        odc.Successful = true;
                    }
                    else if (userData is MinevioContactJson)
                    {
                        CommonUtils.OpenUrlSafe(userData.ProfileUrl);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to select contact from jView", ex);
            }
        }

        void IJViewActions.ShareItem(MinevioJViewJson jViewItem)
        {
            try
            {
                // Works only for MinevioJViewItem and opens the modal share form after the
                // provider passes CheckProvider(false). Any exception is logged and swallowed.
                var currentMinevioItem = _currentItem as MinevioJViewItem;
                if (currentMinevioItem != null)
                {
                    var provider = SolvaTraContext.Context.ProvidersManager.GetProviderById(currentMinevioItem.ProviderUniqueId);
                    if (provider != null)
                    {
                        using (var odc = new ODC("JViewShareItem", jViewItem.Json.TryGetInteger("typeId")))
                        {
                            var title = jViewItem.Json.TryGetString("title");
                            if (!title.IsNullOrEmpty())
                            {
                                // HTML is stripped from the title before it reaches the form.
                                title = title.StripHtml(true);
                            }

                            var itemId = jViewItem.Json.TryGetString("id");
                            var type = jViewItem.Json.TryGetInteger("typeId");
                            var browseId = jViewItem.Json.TryGetString("browseId");

                            // For typeId 2 with a referenceUrl that contains '/', the share is
                            // redirected. The id becomes the text after the last slash, the browse
                            // id becomes threadBrowseId, and the type becomes 1: ".../threads/987"
                            // gives itemId "987".
                            if (type == 2)
                            {
                                var refUrl = jViewItem.Json.TryGetString("referenceUrl");
                                if (!refUrl.IsNullOrEmpty())
                                {
                                    var lastSlash = refUrl.LastIndexOf('/');
                                    if (lastSlash > -1)
                                    {
                                        browseId = jViewItem.Json.TryGetString("threadBrowseId");
                                        itemId = refUrl.Substring(lastSlash + 1);
                                        type = 1;
                                    }
                                }
                            }

                            // If the check fails, no form opens and the record stays unsuccessful.
                            if (provider.CheckProvider(false))
                            {
                                _log.InfoFormat("Open share item form... [{0},{1}]", itemId, type);

                                using (var fm = new ShareForm(provider, title, type, itemId, browseId))
                                {
                                    fm.ShowDialog();
                                    odc.Successful = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        _log.WarnFormat("Didn't find service provider '{0}' Ignoring share from jView.", currentMinevioItem.ProviderUniqueId);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed open Share from jView", ex);
            }
        }

        void IJViewActions.NavigateShareItem(MinevioJViewJson jViewItem)
        {
            // The target is chosen by which keys the JSON holds, with -1 as the missing value:
            // shareItemId returns to the sharing item, sharedItemType with sharedItemId opens the
            // shared object, and otherwise referenceUrl opens in the browser. Nothing happens
            // unless the current item is a MinevioJViewItem.
            var currentMinevioItem = _currentItem as MinevioJViewItem;
            if (currentMinevioItem != null)
            {
                long shareItemId = jViewItem.Json.TryGetLong("shareItemId", -1);
                int shareTypeId = jViewItem.Json.TryGetInteger("shareItemTypeId", -1);
                int sharedItemType = jViewItem.Json.TryGetInteger("sharedItemType", -1);
                long sharedItemId = jViewItem.Json.TryGetLong("sharedItemId", -1);

                // shareItemId is present only when ShowJViewItem wrote a link back into this data.
                if (shareItemId > -1)
                {
                    // update share content
                    var item = new MinevioJViewItem();
                    item.ItemType = shareTypeId;
                    item.ItemId = shareItemId;
                    item.MailItemEntryId = currentMinevioItem.MailItemEntryId;
                    item.ProviderUniqueId = currentMinevioItem.ProviderUniqueId;
                    // With no previous item passed, the item shown on return gets no back link of
                    // its own.
                    ShowJViewItem(item, null, false);
                }
                else if (sharedItemType > -1 && sharedItemId > -1)
                {
                    // These listed type ids open sharedReferenceUrl in the browser, and every
                    // other shared type is shown in the region.
                    if (sharedItemType == 700 || sharedItemType == 4 || sharedItemType == 43
                        || sharedItemType == 2020 || sharedItemType == 302
                        || sharedItemType == 1501 || sharedItemType == 600 || sharedItemType == 14)
                    {
                        // open in web
                        CommonUtils.OpenUrlSafe(jViewItem.Json.GetString("sharedReferenceUrl"));
                    }
                    else
                    {
                        // check if need to open in jView or web
                        var item = new MinevioJViewItem();
                        item.ItemType = sharedItemType;
                        item.ItemId = sharedItemId;
                        item.MailItemEntryId = currentMinevioItem.MailItemEntryId;
                        item.ProviderUniqueId = currentMinevioItem.ProviderUniqueId;
                        // The current item becomes the previous share item, so the shared view
                        // carries a back link and a failed load returns to this item.
                        ShowJViewItem(item, currentMinevioItem, false);
                    }
                }
                else
                {
                    CommonUtils.OpenUrlSafe(jViewItem.Json.GetString("referenceUrl"));
                }
            }
        }

        void IJViewActions.DownloadBinaryFile(MinevioJViewJson jViewItem)
        {
            using (var odc = new ODC("JViewDownloadBinaryFile"))
            {
                // Opens fileUrl through OpenUrlSafe, and the record is marked successful without
                // checking the url.
                string url = jViewItem.Json.TryGetString("fileUrl");
                CommonUtils.OpenUrlSafe(url);
                odc.Successful = true;
            }
        }

        void IJViewActions.StopFutureActivity(MinevioJViewJson jViewItem, Action<bool> callback)
        {
            // Sends a stop-activity request for the JSON's typeId and id. A missing provider gives
            // callback(false) on the form thread.
            var currentMinevioItem = _currentItem as MinevioJViewItem;
            if (currentMinevioItem != null)
            {
                var provider = SolvaTraContext.Context.ProvidersManager.GetProviderById(currentMinevioItem.ProviderUniqueId) as MinevioServiceProvider;
                if (provider != null)
                {
                    if (provider.CheckProvider(false))
                    {
                        int typeId = jViewItem.Json.TryGetInteger("typeId");
                        long itemId = jViewItem.Json.TryGetLong("id");

                        // The record is created outside a using block because it must stay open
                        // until the asynchronous callback. That callback sets the result, disposes
                        // the record, logs any error and posts callback(success) to the form
                        // thread.
                        var odc = new ODC("JViewStopFutureActivity", typeId);
                        provider.ContentService.StopActivity(typeId, itemId, exception =>
                            {
                                odc.Successful = exception == null;
                                odc.Dispose();
                                if (exception != null)
                                {
                                    _log.ErrorFormatEx("Failed to stop future activity on jView item [{0}-{1}]", exception, typeId, itemId);
                                }
                                SolvaTraContext.Context.InvokeFormAsync(() => callback(exception == null));
                            });
                    }
                }
                else
                {
                    _log.WarnFormat("Didn't find service provider, ignoring stop future activity from jView [{0}]", currentMinevioItem.ProviderUniqueId);
                    SolvaTraContext.Context.InvokeFormAsync(() => callback(false));
                }
            }
        }

        void IJViewActions.MarkAnswer(MinevioCommentJson jViewComment, bool type, bool mark, Action<bool> callback)
        {
            // type true sends "correct" and false sends "helpful". mark sets or clears that mark
            // on the comment's id. The record and callback follow the same asynchronous pattern as
            // StopFutureActivity.
            var currentMinevioItem = _currentItem as MinevioJViewItem;
            if (currentMinevioItem != null)
            {
                var provider = SolvaTraContext.Context.ProvidersManager.GetProviderById(currentMinevioItem.ProviderUniqueId) as MinevioServiceProvider;
                if (provider != null)
                {
                    if (provider.CheckProvider(false))
                    {
                        long itemId = jViewComment.Json.TryGetLong("id");
                        string typeStr = type ? "correct" : "helpful";

                        var odc = new ODC("JViewMarkAnswer", typeStr);
                        odc.AddOperationData(mark);
                        provider.ContentService.MarkAnswer(itemId, typeStr, mark, exception =>
                            {
                                odc.Successful = exception == null;
                                odc.Dispose();
                                if (exception != null)
                                {
                                    _log.ErrorFormatEx("Failed to mark answer on jView item [{0}] [{1}]", exception, itemId, typeStr);
                                }
                                SolvaTraContext.Context.InvokeFormAsync(() => callback(exception == null));
                            });
                    }
                }
                else
                {
                    _log.WarnFormat("Didn't find service provider, ignoring mark answer from jView [{0}]", currentMinevioItem.ProviderUniqueId);
                    SolvaTraContext.Context.InvokeFormAsync(() => callback(false));
                }
            }
        }

        void IJViewActions.LikeItem(JsonObject jViewItem, bool like, Action<bool?> callback)
        {
            // The callback gets one of three results. true means success, false means a failed
            // request or a missing provider, and null means CheckProvider(false) failed and no
            // request was sent.
            var currentMinevioItem = _currentItem as MinevioJViewItem;
            if (currentMinevioItem != null)
            {
                var provider = SolvaTraContext.Context.ProvidersManager.GetProviderById(currentMinevioItem.ProviderUniqueId) as MinevioServiceProvider;
                if (provider != null)
                {
                    if (provider.CheckProvider(false))
                    {
                        int typeId = jViewItem.TryGetInteger("typeId");
                        long itemId = jViewItem.TryGetLong("id");

                        var odc = new ODC("JviewLike", typeId);
                        odc.AddOperationData(like);
                        provider.ContentService.LikeObject(typeId, itemId, like, exception =>
                            {
                                odc.Successful = exception == null;
                                odc.Dispose();
                                if (exception != null)
                                {
                                    _log.ErrorFormatEx("Failed to like jView item [Like: {0}] [{1}-{2}]", exception, like, typeId, itemId);
                                }
                                SolvaTraContext.Context.InvokeFormAsync(() => callback(exception == null));
                            });
                    }
                    else
                    {
                        SolvaTraContext.Context.InvokeFormAsync(() => callback(null));
                    }
                }
                else
                {
                    _log.WarnFormat("Didn't find service provider, ignoring like from jView [{0}]", currentMinevioItem.ProviderUniqueId);
                    SolvaTraContext.Context.InvokeFormAsync(() => callback(false));
                }
            }
        }

        void IJViewActions.GetLikeContacts(JsonObject jViewItem, Action<ICollection<JsonObject>> callback)
        {
            // The callback gets the array of users who liked the item only when the request
            // succeeds with data. It gets null on an error, on a failed provider check and when
            // the provider is missing.
            var currentMinevioItem = _currentItem as MinevioJViewItem;
            if (currentMinevioItem != null)
            {
                var provider = SolvaTraContext.Context.ProvidersManager.GetProviderById(currentMinevioItem.ProviderUniqueId) as MinevioServiceProvider;
                if (provider != null)
                {
                    if (provider.CheckProvider(false))
                    {
                        int typeId = jViewItem.TryGetInteger("typeId");
                        long itemId = jViewItem.TryGetLong("id");

                        var odc = new ODC("JViewGetLikeContacts", typeId);
                        provider.ContentService.GetUsersLiked(typeId, itemId, (data, exception) =>
                        {
                            odc.Successful = exception == null;
                            odc.Dispose();
                            if (exception != null)
                            {
                                _log.ErrorFormatEx("Failed to get users liked jView item [{0}-{1}]", exception, typeId, itemId);
                            }
                            SolvaTraContext.Context.InvokeFormAsync(() => callback(exception == null && data != null ? data.Array : null));
                        });
                    }
                    else
                    {
                        SolvaTraContext.Context.InvokeFormAsync(() => callback(null));
                    }
                }
                else
                {
                    _log.WarnFormat("Didn't find service provider, ignoring like from jView [{0}]", currentMinevioItem.ProviderUniqueId);
                    SolvaTraContext.Context.InvokeFormAsync(() => callback(null));
                }
            }
        }

        void IJViewActions.SetOutcome(SolvaTra.Common.Utilities.JsonObject jViewItem, SolvaTra.Common.Utilities.JsonObject jViewComment, SolvaTra.Common.Enums.OutcomeTypes outcomeType, Action<bool> callback)
        {
            using (NDC.Push("JViewSetOutcome"))
            {
                // Creates an outcome on the comment when one is given, and otherwise on the item.
                // The result is posted to the form thread as callback(success), and a missing
                // provider gives false.
                var currentMinevioItem = _currentItem as MinevioJViewItem;
                if (currentMinevioItem != null)
                {
                    var provider = SolvaTraContext.Context.ProvidersManager.GetProviderById(currentMinevioItem.ProviderUniqueId) as MinevioServiceProvider;
                    if (provider != null)
                    {
                        if (provider.CheckProvider(false))
                        {
                            bool isComment = jViewComment != null;
                            var json = isComment ? jViewComment : jViewItem;
                            int typeId = json.TryGetInteger("typeId");
                            long itemId = json.TryGetLong("id");
                            // The browse id comes from threadBrowseId only for an item (not a
                            // comment) of typeId 2. A comment of typeId 2, or an item of any other
                            // type, uses browseId.
                            long browseId = !isComment && typeId == 2 ? json.TryGetLong("threadBrowseId") : json.TryGetLong("browseId");

                            var objectId = new MinevioObjectId(itemId, typeId, browseId);
                            string title = CommonJViewUtils.GetItemTitle(jViewItem, isComment);

                            OutcomeData data;
                            // PrepareSetOutcome fills the note, user ids, share message and
                            // updated url. When it returns false, no request is sent.
                            if (OutcomeHelper.PrepareSetOutcome(outcomeType, provider, objectId, title, false, out data))
                            {
                                provider.ContentService.CreateOutcome(objectId, isComment, outcomeType, data.Note, data.UserIds, data.ShareMessage, data.UpdatedUrl,
                                    exception =>
                                        {
                                            if (exception != null)
                                            {
                                                _log.ErrorFormatEx("Failed to set outcome for item [{0}-{1}] [{2}]", exception, typeId, itemId, outcomeType);
                                            }
                                            SolvaTraContext.Context.InvokeFormAsync(() => callback(exception == null));
                                        });
                            }
                        }
                    }
                    else
                    {
                        _log.WarnFormat("Didn't find service provider, ignoring set outcome from jView [{0}]", currentMinevioItem.ProviderUniqueId);
                        SolvaTraContext.Context.InvokeFormAsync(() => callback(false));
                    }
                }
            }
        }

        void IJViewActions.SetOutcomeSuccessor(long outcomeId, SolvaTra.Common.Utilities.JsonObject jViewItem, bool isComment, SolvaTra.Common.Enums.OutcomeTypes outcomeType, Action<bool> callback)
        {
            using (NDC.Push("JViewSetOutcomeSuccessor"))
            {
                // Adds a successor to an existing outcome by its id. Unlike SetOutcome,
                // preparation gets no object id and true as its fifth argument, and the title
                // comes from the item JSON with isComment.
                var currentMinevioItem = _currentItem as MinevioJViewItem;
                if (currentMinevioItem != null)
                {
                    var provider = SolvaTraContext.Context.ProvidersManager.GetProviderById(currentMinevioItem.ProviderUniqueId) as MinevioServiceProvider;
                    if (provider != null)
                    {
                        if (provider.CheckProvider(false))
                        {
                            string title = CommonJViewUtils.GetItemTitle(jViewItem, isComment);

                            OutcomeData data;
                            if (OutcomeHelper.PrepareSetOutcome(outcomeType, provider, null, title, true, out data))
                            {
                                provider.ContentService.CreateOutcomeSuccessor(outcomeId, outcomeType, data.Note, data.UserIds, data.ShareMessage,
                                    exception =>
                                    {
                                        if (exception != null)
                                        {
                                            _log.ErrorFormatEx("Failed to set outcome successor for item [OutcomeItem: {0}] [SuccessorType: {1}]", exception, outcomeId, outcomeType);
                                        }
                                        SolvaTraContext.Context.InvokeFormAsync(() => callback(exception == null));
                                    });
                            }
                        }
                    }
                    else
                    {
                        _log.WarnFormat("Didn't find service provider, ignoring set outcome successor from jView [{0}]", currentMinevioItem.ProviderUniqueId);
                        SolvaTraContext.Context.InvokeFormAsync(() => callback(false));
                    }
                }
            }
        }

        void IJViewActions.RemoveOutcome(long outcomeId, Action<bool> callback)
        {
            using (NDC.Push("JViewRemoveOutcome"))
            {
                // Removes an outcome by id through the current item's provider and posts
                // callback(success) to the form thread. A missing provider gives false.
                var currentMinevioItem = _currentItem as MinevioJViewItem;
                if (currentMinevioItem != null)
                {
                    var provider = SolvaTraContext.Context.ProvidersManager.GetProviderById(currentMinevioItem.ProviderUniqueId) as MinevioServiceProvider;
                    if (provider != null)
                    {
                        if (provider.CheckProvider(false))
                        {
                            provider.ContentService.RemoveOutcome(outcomeId, exception =>
                            {
                                if (exception != null)
                                {
                                    _log.ErrorFormatEx("Failed to remove outcome for item [OutcomeId: {0}]", exception, outcomeId);
                                }
                                SolvaTraContext.Context.InvokeFormAsync(() => callback(exception == null));
                            });
                        }
                    }
                    else
                    {
                        _log.WarnFormat("Didn't find service provider, ignoring remove outcome from jView [{0}]", currentMinevioItem.ProviderUniqueId);
                        SolvaTraContext.Context.InvokeFormAsync(() => callback(false));
                    }
                }
            }
        }

        #endregion

        #region event handlers

        private void OnShowProducteevPreviewEvent(object sender, ShowProducteevPreviewEventArgs args)
        {
            // Only preview requests from this region's window are handled. A null TaskId builds no
            // item, which UpdateJViewItem treats as a request to clear.
            if (_jViewRegion.WindowHandle == args.SenderExplorerId)
            {
                try
                {
                    IJViewItem item = null;
                    if (args.TaskId != null)
                    {
                        item = new ProducteevJViewItem { TaskId = args.TaskId, NetworkId = args.NetworkId, SelectedItemId = args.SelectedNoteId, MailItemEntryId = args.MailItemEntryId };
                    }
                    UpdateJViewItem(item);
                }
                catch (Exception ex)
                {
                    // An exception clears without a full clear, so a region already showing a
                    // cached copy keeps it.
                    _log.ErrorFormatEx("Exception in show producteev preview event [{0}]", ex, args);
                    ClearJView(false);
                }
            }
        }

        private void OnShowMinevioPreviewEvent(object sender, ShowMinevioPreviewEventArgs args)
        {
            // Also skipped while the DisableNotificationMailsBrowser setting is true. A null
            // notification converts to null and clears the region.
            if (_jViewRegion.WindowHandle == args.SenderExplorerId && !ConfigManager.IsSettingTrue(SettingName.DisableNotificationMailsBrowser))
            {
                try
                {
                    var item = ConvertToJViewItem(args.Item);
                    UpdateJViewItem(item);
                }
                catch (Exception ex)
                {
                    _log.ErrorFormatEx("Exception in show minevio preview event [{0}]", ex, args);
                    ClearJView(false);
                }
            }
        }

        private void OnProducteevNotePostedSuccessfully(object sender, ProducteevNotePostedSuccessfullyEventArgs e)
        {
            // When a note is posted to the task on screen, matched by the "task" id in the current
            // JSON, the new note becomes the selected item. The task is then fetched again with
            // highlight, at once and without debounce.
            var producteevItem = _currentItem as ProducteevJViewItem;
            if (producteevItem != null && e != null && _currentItem != null
                && _currentJViewData != null && _currentJViewData is ProducteevJViewJson && e.TaskId == _currentJViewData.Json["task"].GetString("id"))
            {
                using (NDC.Push("ShowNotifItemReply"))
                {
                    producteevItem.SelectedItemId = e.NoteId;
                    LoadNotificationItemAsync(_currentItem, true);
                }
            }
        }

        private void OnItemRepliedSuccessfully(object sender, ItemRepliedSuccessfullyEventArgs e)
        {
            // When a reply lands under the item on screen, the root type and id are matched
            // against the current JSON, with the item's own values as fallback.
            var minevioItem = _currentItem as MinevioJViewItem;
            if (minevioItem != null && e != null && _currentItem != null
                && _currentJViewData != null && _currentJViewData is MinevioJViewJson
                && e.RootItemType == _currentJViewData.Json.TryGetInteger("typeId", minevioItem.ItemType) && e.RootItemId == _currentJViewData.Json.TryGetLong("id", minevioItem.ItemId))
            {
                using (NDC.Push("ShowNotifItemReply"))
                {
                    // The current item object is changed in place to point at the new reply, so it
                    // stays the same reference and IsItemNotChanged still accepts the fetch
                    // started below.
                    minevioItem.ItemId = e.ItemId;
                    minevioItem.ItemType = e.ItemType;
                    LoadNotificationItemAsync(_currentItem, true);
                }
            }
        }

        private void OnAutomationCloseJView(object sender, AutomationCloseJViewEventArgs e)
        {
            // An automation close does a full clear.
            ClearJView(true);
        }

        /// <summary>
        /// Opens the reply to the item shown here, as its comment box does; a region showing nothing is left alone.
        /// </summary>
        private void OnAutomationAddComment(object sender, AutomationAddCommentEventArgs e)
        {
            if (_currentJViewData != null)
            {
                ((IJViewActions)this).AddComment(_currentJViewData, null);
            }
        }

        private void OnDisableWebBrowserChanged(object sender, DisableNotificationMailBrowserSettingChangedEventArgs e)
        {
            // Only switching the setting on clears the region. Switching it off has no effect
            // until the next preview event.
            if (e.DisableNotificationMailBrowser)
            {
                ClearJView(true);
            }
        }

        private void OnProviderManagerChangedEvent(object sender, MinevioProvidersChangedEventArgs e)
        {
            var minevioItem = _currentItem as MinevioJViewItem;
            // Clears only when the shown item's provider is no longer registered, and any other
            // provider change leaves the view as it is.
            if (minevioItem != null && SolvaTraContext.Context.ProvidersManager.GetProviderById(minevioItem.ProviderUniqueId) == null)
            {
                ClearJView(true);
            }
        }

        private void OnProducteevProviderChangedEvent(object sender, ProducteevProvidersChangedEventArgs e)
        {
            var producteevItem = _currentItem as ProducteevJViewItem;
            // Same rule for a task item, looked up by its network id.
            if (producteevItem != null && OutlookContext.Context.ProducteevManager.GetProviderById(producteevItem.NetworkId) == null)
            {
                ClearJView(true);
            }
        }

        #endregion

        #region main load
        /// <summary>
        /// Entry point for preview events. A null item clears only when something is current. An
        /// item equal to the current one (by Equals, not by reference) is not reloaded, and only
        /// the participants are refreshed with no selected id. Any other item sets the analytics
        /// flag and goes through the debounce.
        /// </summary>
        private void UpdateJViewItem(IJViewItem jViewItem)
        {
            if (jViewItem == null)
            {
                if (_currentItem != null)
                {
                    _currentItem = null;
                    _producteevHandler.SetTaskItem(null, null);
                    _currentJViewData = null;
                    ClearJView(true);
                }
            }
            else if (jViewItem.Equals(_currentItem)) 
            {
                _log.InfoFormat("trying to show the current item, ignoring...");
                _participantsHandler.Update(_currentJViewData, null);
            } 
            else
            {
                _log.InfoFormat("Show notification item... [{0}]", jViewItem);
                AnalyticsUtils.SetFlag(AnalyticsState.DashboardItemOpened);
                ShowJViewItemDelay(jViewItem);
            }
        }

        /// <summary>
        /// This function serve 2 functionality. In case where 2 show events comming one after the other we dont want to
        /// load all items but only the last one.
        /// </summary>
        private void ShowJViewItemDelay(IJViewItem item)
        {
            // The item is stored before the delay, so a newer request replaces it and makes this
            // call's delayed show drop. The stopwatch restarts on every call, so the gap is
            // measured to the previous request. With three requests 200 ms apart, the second and
            // third each wait 500 ms, and only the third still matches when its timer fires.
            _currentItem = item;
            var timeFromLastShow = _lastShowStopwatch.ElapsedMilliseconds;
            _lastShowStopwatch.Reset();
            _lastShowStopwatch.Start();
            if (timeFromLastShow < 600)
            {
                // its another request within 600 msec, wait a little until the user select the right item
                using (NDC.Push("ShowNotifItemDelay"))
                {
                    // Clearing now cancels the previous fetch and empties the region while the
                    // wait runs.
                    ClearBeforeShow(item);
                    DelayHandler.InvokeInDelay(_log, 500, () => 
                        SolvaTraContext.Context.InvokeFormAsync(() =>
                        {
                            if (IsItemNotChanged(item))
                            {
                                ShowJViewItem(item, null, false);
                            }
                        }));
                }
            }
            else
            {
                using (NDC.Push("ShowNotifItem"))
                {
                    ShowJViewItem(item, null, false);
                }
            }
        }

        /// <summary>
        /// Resets the state for the new item, shows any cached copy at once with highlight, and
        /// fetches when forced or when the cache reports an age over one minute. A copy cached 30 s
        /// ago is shown with no fetch, and one cached 5 minutes ago is shown in its loading state
        /// and then fetched again.
        /// </summary>
        private void ShowJViewItem(IJViewItem item, MinevioJViewItem prevShareItem, bool forceLoad)
        {
            _currentItem = item;
            _currentJViewData = null;
            // Every show replaces the previous share item, so only the shared-item path of
            // NavigateShareItem sets a back link.
            _prevShareItem = prevShareItem;

            ClearBeforeShow(item);

            // try get from cache first
            TimeSpan age;
            var cachedItem = JViewComponent.ItemsCache.GetJViewItem(item.CacheId, out age);
            var loadData = forceLoad || age > TimeSpan.FromMinutes(1);

            if (cachedItem != null)
            {
                _log.InfoFormat("Load jView item from cache... [{0}]", age);
                _loadedFromCache = cachedItem;
                // showLoading is true exactly when a fetch will follow.
                ShowJViewItem(cachedItem, item, true, loadData, item.MailItemEntryId != null);
            }

            if (loadData)
            {
                // Runs before the fetch so that, with no cached copy and a slow or invalid
                // session, the mail HTML appears without waiting for the timer.
                VerifySlowConnection();
                LoadNotificationItemDelay(item, age);
            }
        }

        private void VerifySlowConnection()
        {
            if (_currentItem is MinevioJViewItem)
            {
                var minevioItem = (MinevioJViewItem)_currentItem;
                var provider = SolvaTraContext.Context.ProvidersManager.GetProviderById(minevioItem.ProviderUniqueId);

                // Slow mode is shown only when nothing cached is on screen and either two slow
                // fetches have been counted or the provider's session is not ValidSession. For a
                // task item, the manager's own state is used.
                if (_loadedFromCache == null && (_slowConnection > 1 || (provider != null && provider.ConnectionState != ConnectionState.ValidSession)))
                {
                    ShowSlowConnectionMode();
                }
            }
            else if (_currentItem is ProducteevJViewItem)
            {
                var provider = OutlookContext.Context.ProducteevManager;
                if (_loadedFromCache == null && (_slowConnection > 1 || (provider != null && provider.ConnectionState != ConnectionState.ValidSession)))
                {
                    ShowSlowConnectionMode();
                }
            }
        }

        private void ClearBeforeShow(IJViewItem item)
        {
            // Stopping the notifier keeps the old fetch's timers from warning about the new item.
            CancelLastJViewLoad();
            _slowConnectionNotifier.Stop();

            _loadedFromCache = null;
            _participantsHandler.Clear();
            _jViewRegion.ShowJViewRegion();
            // The region is shown and emptied, and the control is told whether the item has a mail
            // entry id.
            _jViewRegion.JViewControl.ClearJViewItem(item.MailItemEntryId != null);
        }

        /// <summary>
        /// Debounces the fetch. It waits when the previous load started under 600 ms ago, in slow
        /// mode, or when the cache age is under 10 minutes: 2000 ms in the last two cases and 750
        /// ms otherwise. A copy cached 3 minutes ago is fetched after 2000 ms, while a 20-minute
        /// copy with a load 300 ms earlier waits 750 ms.
        /// </summary>
        private void LoadNotificationItemDelay(IJViewItem item, TimeSpan cacheAge)
        {
            // LoadNotificationItemAsync reads the handle from this field when the fetch starts, so
            // the handle is not captured here.
            _currentOperation = new OperationHandle();
            var timeFromLastLoad = _lastLoadStopwatch.ElapsedMilliseconds;
            _lastLoadStopwatch.Reset();
            _lastLoadStopwatch.Start();
            if (timeFromLastLoad < 600 || _slowConnection > 1 || cacheAge < TimeSpan.FromMinutes(10))
            {
                // its another request within 600 msec, wait a little until the user select the right item
                var delay = _slowConnection > 1 || cacheAge < TimeSpan.FromMinutes(10) ? 2000 : 750;
                DelayHandler.InvokeInDelay(_log, delay, () =>
                    SolvaTraContext.Context.InvokeFormAsync(
                        () =>
                        {
                            if (IsItemNotChanged(item))
                            {
                                _log.InfoFormat("Load notification item after delay... [delay: {0}] [{1}]", delay, item);
                                // Highlight is used only when nothing cached is on screen, and
                                // _loadedFromCache is read after the delay rather than before it.
                                LoadNotificationItemAsync(item, _loadedFromCache == null);
                            }
                        }));

            }
            else
            {
                _log.InfoFormat("Load notification item... [{0}]", item);
                LoadNotificationItemAsync(item, _loadedFromCache == null);
            }
        }

        private void LoadNotificationItemAsync(IJViewItem item, bool highlight)
        {
            // Fields are read and written here without locks, so the caller must be on the main
            // thread.
            SolvaTraContext.Context.ValidateMainThread();

            var minevioItem = item as MinevioJViewItem;
            var producteevItem = item as ProducteevJViewItem;

            if (minevioItem != null)
            {
                var provider = SolvaTraContext.Context.ProvidersManager.GetProviderById(minevioItem.ProviderUniqueId);
                if (provider != null)
                {
                    // A new record is made for each fetch with a fresh Guid, tagged
                    // "SlowConnection" while in slow mode.
                    _loadJViewItemOdc = new ODC("LoadJViewItem", _slowConnection > 1 ? "SlowConnection" : null, Guid.NewGuid(), false);
                    // The timer starts only outside slow mode and with a valid session, so fetches
                    // on an invalid session never add to the slow count.
                    if (_slowConnection < 2 && provider.ConnectionState == ConnectionState.ValidSession)
                    {
                        _slowConnectionNotifier.Start();
                    }
                    provider.ContentService.GetItemPreviewData(minevioItem.ItemType, minevioItem.ItemId, true, true, (data, exception) =>
                        {
                            // A response for a replaced item is dropped. Otherwise it is wrapped
                            // and compared with the cached copy of this moment, then posted to
                            // LoadNotificationItemComplete on the form thread.
                            if (IsItemNotChanged(item))
                            {
                                var jViewData = data != null ? new MinevioJViewJson(data) : null;
                                var dataUpdated = IsJViewDataUpdated(jViewData, _loadedFromCache);
                                SolvaTraContext.Context.InvokeFormAsync(() => LoadNotificationItemComplete(jViewData, item, dataUpdated, highlight, exception));
                            }
                        }, _currentOperation);
                }
                else
                {
                    _log.ErrorFormat("Didn't find provider by id, Hide jView [{0}]", minevioItem.ProviderUniqueId);
                    // A missing provider clears the region without a full clear and shows the
                    // NoProvider message at level 2.
                    ClearJView(false, OStrings.O_JView_LoadItemDataFailed_NoProvider, 2);
                }
            }
            else if (producteevItem != null)
            {
                var providerId = producteevItem.NetworkId;
                var provider = OutlookContext.Context.ProducteevManager.GetProviderById(providerId);
                if (provider != null)
                {
                    _loadJViewItemOdc = new ODC("LoadJViewItem", _slowConnection > 1 ? "SlowConnection" : null, Guid.NewGuid(), false);
                    if (_slowConnection < 2 && OutlookContext.Context.ProducteevManager.ConnectionState == ConnectionState.ValidSession)
                    {
                        _slowConnectionNotifier.Start();
                    }
                   
                    provider.TaskService.GetTask(producteevItem.TaskId, true, _currentOperation, (data, exception) =>
                        {
                            if (IsItemNotChanged(item))
                            {
                                // Same path for a task, whose data is wrapped as
                                // ProducteevJViewJson. Item types other than the two shown here
                                // start no fetch.
                                var jViewData = data != null ? new ProducteevJViewJson(data) : null;
                                var dataUpdated = IsJViewDataUpdated(jViewData, _loadedFromCache);
                                SolvaTraContext.Context.InvokeFormAsync(() => LoadNotificationItemComplete(jViewData, item, dataUpdated, highlight, exception));
                            }
                        });
                }
                else
                {
                    _log.ErrorFormat("Didn't find provider by id, Hide jView [{0}]", producteevItem.NetworkId);
                    ClearJView(false, OStrings.O_JView_LoadItemDataFailed_NoProvider, 2);
                }
            }
        }
        
        #endregion

        #region load complete

        private void LoadNotificationItemComplete(IJViewJson jViewData, IJViewItem item, bool dataUpdated, bool highlight, Exception exception)
        {
            try
            {
                // The item is checked again because it can change between the callback and this
                // posted call.
                if (IsItemNotChanged(item))
                {
                    _log.InfoFormat("Load notification item complete [HasData: {0}] [DataUpdated: {1}] [HasException: {2}]", jViewData != null, dataUpdated, exception != null);

                    // Stops the timers for this fetch and, in slow mode, may reset the count based
                    // on how long the fetch took.
                    CheckSlowConnection();

                    if (dataUpdated)
                    {
                        // Unchanged data is not redrawn, and only the header items are switched
                        // off. Changed data is drawn with showLoading false.
                        ShowJViewItem(jViewData, item, highlight, false, item.MailItemEntryId != null, exception);
                    }
                    else
                    {
                        _jViewRegion.JViewControl.ShowHeaderItems(false, item.MailItemEntryId != null);
                    }

                    if (_loadJViewItemOdc != null)
                    {
                        _loadJViewItemOdc.Successful = true;
                        _loadJViewItemOdc.SafeDispose();
                        _loadJViewItemOdc = null;
                    }

                    // With the handle cleared, a later CancelLastJViewLoad has nothing to cancel.
                    _currentOperation = null;
                }

                // cache the item
                if (jViewData != null)
                {
                    // Data is cached under the item's CacheId even when the item changed after the
                    // callback.
                    JViewComponent.ItemsCache.AddJViewItem(jViewData, item.CacheId);
                }
            }
            catch (Exception ex)
            {
                int errLevel;
                // The message is built from the fetch's exception, not from ex, so it reflects the
                // fetch outcome and ex goes only to the log.
                var errorMessage = GetErrorMessage(item, exception, out errLevel);
                _log.ErrorFormatEx("Failed to set jView item [{0}]", ex, errorMessage);
                ClearJView(false, errorMessage, errLevel);
            }
        }

        private void ShowJViewItem(IJViewJson jViewData, IJViewItem item, bool highlightItem, bool showLoading, bool showViewAsEmail, Exception exception = null)
        {
            // The provider must exist, but connectivity is not checked here.
            if (CheckProviderAvailable(item, false))
            {
                if (jViewData != null)
                {
                    _currentJViewData = jViewData;

                    // SelectedItemId chooses the highlighted entry for both the participants and
                    // the control.
                    _participantsHandler.Update(_currentJViewData, item.SelectedItemId);

                    if (item is MinevioJViewItem)
                    {
                        if (_prevShareItem != null)
                        {
                            // The back link is written into the data. The else branch removes both
                            // keys, so the link is present only while _prevShareItem is set.
                            jViewData.Json["shareItemId"] = JsonObject.Create(_prevShareItem.ItemId);
                            jViewData.Json["shareItemTypeId"] = JsonObject.Create(_prevShareItem.ItemType);
                            
                        }
                        else
                        {
                            jViewData.Json.Dictionary.Remove("shareItemId");
                            jViewData.Json.Dictionary.Remove("shareItemTypeId");
                        }
                    }
                    else if (item is ProducteevJViewItem)
                    {
                        // The task actions get the item and its data before the control draws it.
                        _producteevHandler.SetTaskItem(((ProducteevJViewItem) item), ((ProducteevJViewJson) _currentJViewData));
                    }
  
                    _jViewRegion.JViewControl.ShowJViewItem(_currentJViewData, item.SelectedItemId, highlightItem, showLoading, showViewAsEmail);
                }
                else
                {
                    int errLevel;
                    var errorMessage = GetErrorMessage(item, exception, out errLevel);
                    // A failed shared-item load with nothing cached shows a 15 s popup and returns
                    // to the previous item, which ShowJViewItem then records with no previous item
                    // of its own.
                    if (_prevShareItem != null && _loadedFromCache == null)
                    {
                        _jViewRegion.JViewControl.ShowMessagePopup(errorMessage, 15000, errLevel);
                        ShowJViewItem(_prevShareItem, null, false);
                    }
                    else
                    {
                        // Otherwise the region is cleared with the message and keeps any cached
                        // copy. With a valid session and no exception the message is null, so no
                        // popup appears.
                        _log.WarnFormatEx("Failed to load jView data from server [{0}] [{1}]", exception, item, errorMessage);
                        ClearJView(false, errorMessage, errLevel);
                    }
                }
            }
            else
            {
                _log.WarnFormat("No provider exists for the requested item [{0}]", item);
                ClearJView(false, OStrings.O_JView_LoadItemDataFailed_NoProvider, 2);
            }
        }

        /// <summary>
        /// For MinevioJViewItem the provider must exist and, when checkConnectivity is set, also
        /// pass CheckProvider(false). For ProducteevJViewItem only existence is checked, whatever
        /// the flag. Any other type, and null, gives false.
        /// </summary>
        private static bool CheckProviderAvailable(IJViewItem item, bool checkConnectivity)
        {
            var result = false;

            if (item is MinevioJViewItem)
            {
                var itemId = ((MinevioJViewItem) item).ProviderUniqueId;
                var provider = SolvaTraContext.Context.ProvidersManager.GetProviderById(itemId);
                result = provider != null && (!checkConnectivity || provider.CheckProvider(false));
            }
            else if (item is ProducteevJViewItem)
            {
                var networkid = ((ProducteevJViewItem)item).NetworkId;
                result = OutlookContext.Context.ProducteevManager.GetProviderById(networkid) != null;
            }

            return result;
        }

        /// <summary>
        /// Uses the first rule that applies: missing provider gives NoProvider, Offline or None
        /// gives Disconnected, Authenticating gives NotAuthenticated at level 1, and no exception
        /// gives null (no message). After that a mapped server error code gives NotFound or
        /// Restricted, and anything else keeps GeneralError. The level is 2 in every other case,
        /// and a null item gives null.
        /// </summary>
        private static string GetErrorMessage(IJViewItem item, Exception exception, out int level)
        {
            string result = null;
            level = 2;
            var providerExist = true;

            if (item != null)
            {
                // For item types other than the two handled here the state stays ValidSession, so
                // only the exception decides the message.
                ConnectionState connectionState = ConnectionState.ValidSession;

                if (item is MinevioJViewItem)
                {
                    var minevioItem = (MinevioJViewItem)item;
                    var provider = SolvaTraContext.Context.ProvidersManager.GetProviderById(minevioItem.ProviderUniqueId);
                    providerExist = provider != null;
                    if (providerExist)
                    {
                        connectionState = provider.ConnectionState;
                    }
                }
                else if (item is ProducteevJViewItem)
                {
                    var producteevitem = (ProducteevJViewItem)item;
                    var provider = OutlookContext.Context.ProducteevManager.GetProviderById(producteevitem.NetworkId);
                    providerExist = provider != null;
                    if (providerExist)
                    {
                        connectionState = provider.ConnectionState;
                    }
                }

                result = OStrings.O_JView_LoadItemDataFailed_GeneralError;

                if (!providerExist)
                {
                    result = OStrings.O_JView_LoadItemDataFailed_NoProvider;
                }
                else if (connectionState == ConnectionState.Offline || connectionState == ConnectionState.None)
                {
                    result = OStrings.O_JView_LoadItemDataFailed_Disconnected;
                }
                else if (connectionState == ConnectionState.Authenticating)
                {
                    level = 1;
                    result = OStrings.O_JView_LoadItemDataFailed_NotAuthenticated;
                }
                else if (exception == null)
                {
                    result = null;
                }
                else
                {
                    var minevioEx = exception as MinevioServerException;
                    if (minevioEx != null)
                    {
                        // With a valid session, MinevioServerException 4035 gives NotFound and
                        // 4005 gives Restricted. Any other code keeps GeneralError.
                        if (minevioEx.ErrorCode == 4035)
                        {
                            result = OStrings.O_JView_LoadItemDataFailed_NotFound;
                        }
                        else if (minevioEx.ErrorCode == 4005)
                        {
                            result = OStrings.O_JView_LoadItemDataFailed_Restricted;
                        }
                    }
                    else
                    {
                        var pEx = exception as ProducteevServerException;
                        if (pEx != null)
                        {
                            // ProducteevServerException codes 404 and 403 map the same way.
                            if (pEx.ErrorCode == 404)
                            {
                                result = OStrings.O_JView_LoadItemDataFailed_NotFound;
                            }
                            else if (pEx.ErrorCode == 403)
                            {
                                result = OStrings.O_JView_LoadItemDataFailed_Restricted;
                            }
                        }
                    }
                }
            }
           return result;
        }
      
        #endregion

        #region slow connection

        /// <summary>
        /// Relies on _loadJViewItemOdc having been set by the fetch that just finished.
        /// </summary>
        private void CheckSlowConnection()
        {
            _slowConnectionNotifier.Stop();

            // In slow mode, a fetch that finished under SlowConnectionTimeout resets the count to
            // 0. Outside slow mode the count is left unchanged.
            if (_slowConnection > 1 && _loadJViewItemOdc.ElapsedMilliseconds < SlowConnectionTimeout)
            {
                ExitSlowConnectionMode();
            }
        }

        private void ShowSlowConnectionNotification()
        {
            // Fires at 2500 ms and warns only when nothing cached is on screen, posting the info
            // message on the form thread.
            if (_loadedFromCache == null)
            {
                _log.InfoFormat("Show slow connection warning... [{0}]", _loadJViewItemOdc.ElapsedMilliseconds);
                SolvaTraContext.Context.InvokeFormAsync(() => _jViewRegion.JViewControl.ShowMessage(OStrings.O_JView_SlowConnection_Info, false));
            }
        }

        private void EnterSlowConnectionMode()
        {
            // Fires at SlowConnectionTimeout and counts one slow fetch, and a count above 1 is
            // slow mode. The mail fallback appears only when nothing cached is on screen.
            _slowConnection++;
            _log.InfoFormat("Enter slow connection mode... [Count: {0}] [Time: {1}]", _slowConnection, _loadJViewItemOdc.ElapsedMilliseconds);

            if (_loadedFromCache == null)
            {
                ShowSlowConnectionMode();
            }
        }

        private void ExitSlowConnectionMode()
        {
            _log.InfoFormat("Exit slow connection mode... [{0}]", _loadJViewItemOdc.ElapsedMilliseconds);
            _slowConnection = 0;
        }

        private void ShowSlowConnectionMode()
        {
            // The item is captured now so the posted action skips it if the user has moved on.
            var item = _currentItem;
            SolvaTraContext.Context.InvokeFormAsync(() =>
                {
                    if (IsItemNotChanged(item))
                    {
                        // The info text is used when there is no mail entry id, and the error text
                        // when there is, followed by the mail's HTML.
                        var message = item.MailItemEntryId.IsNullOrEmpty() ? OStrings.O_JView_SlowConnection_Info : OStrings.O_JView_SlowConnection_Error;
                        _jViewRegion.JViewControl.ShowMessage(message, true);
                        ShowCurrentMailItem();
                    }
               });
        }

        private void ShowCurrentMailItem()
        {
            try
            {
                if (_currentItem != null)
                {
                    using (var odc = new ODC("ShowCurrentMailJView"))
                    {
                        // Loads the notification mail by entry id and puts its HTMLBody in the
                        // region, and the using block disposes the wrapper. With no entry id
                        // nothing is shown, yet the record is still marked successful. Errors are
                        // only logged.
                        var mailItemEntryId = _currentItem.MailItemEntryId;
                        if (!mailItemEntryId.IsNullOrEmpty())
                        {
                            using (var mailItem = OutlookHelper.GetOutlookItemByEntryId<IMailItem>(mailItemEntryId))
                            {
                                if (mailItem.HasComObject)
                                {
                                    var htmlBody = mailItem.ComObject.HTMLBody;
                                    _jViewRegion.JViewControl.ShowRawHtml(htmlBody);
                                }
                            }
                        }
                        odc.Successful = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error loading the HTMLBody of the notification email", ex);
            }
        }

        #endregion

        #region helpers
        private bool IsItemNotChanged(IJViewItem item)
        {
            // Compares by reference, not Equals, so an equal but new item object counts as changed
            // and callbacks issued for the old object are ignored. Returns false when nothing is
            // current.
            return _currentItem != null && _currentItem == item;
        }

        private static bool IsJViewDataUpdated(IJViewJson newData, IJViewJson oldData)
        {
            try
            {
                // Either side null counts as updated.
                if (newData == null || oldData == null)
                {
                    return true;
                }

                if (newData is ProducteevJViewJson)
                {
                    // Task data uses ProducteevInlineActions' own comparison.
                    return ProducteevInlineActions.IsJViewDataUpdated(newData as ProducteevJViewJson, oldData as ProducteevJViewJson);
                }

                // Only keys of the new data are checked, and keys found only in the old data are
                // ignored. Old {title:'A', n:1} against new {title:'A', n:2} is updated, while new
                // {title:'A'} alone is not.
                foreach (var keyValue in newData.Json.Dictionary)
                {
                    var oldValue = oldData.Json.TryGetValue(keyValue.Key);
                    if (oldValue == null || !keyValue.Value.EqualsFast(oldValue))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                _log.Warn("Exception in jView data compare", ex);
                // A comparison error counts as updated, so the view redraws.
                return true;
            }
        }

        private void ClearJView(bool fullClear, string errorPopupMessage = null, int level = 0)
        {
            SolvaTraContext.Context.ValidateMainThread();

            // Always cancels the pending fetch and disposes its record, whatever the other
            // arguments are.
            CancelLastJViewLoad();
            _loadJViewItemOdc.SafeDispose();
            if (errorPopupMessage != null)
            {
                // A message switches the header items off and adds a 15 s popup at the given
                // level.
                _jViewRegion.JViewControl.ShowHeaderItems(false, _currentItem.MailItemEntryId != null);
                _jViewRegion.JViewControl.ShowMessagePopup(errorPopupMessage, 15000, level);
            }

            // The state is reset and the region hidden on fullClear or when nothing cached is on
            // screen. Otherwise the cached view stays under the popup, as after a failed refresh
            // of cached data.
            if (fullClear || _loadedFromCache == null)
            {
                _currentItem = null;
                _producteevHandler.SetTaskItem(null, null);
                _currentJViewData = null;
                _participantsHandler.Clear();
                _jViewRegion.HideJViewRegion();
                if (_jViewRegion.JViewControl != null)
                {
                    _jViewRegion.JViewControl.ClearJViewItem(false);
                }
            }
        }

        private void CancelLastJViewLoad()
        {
            // Cancels the handle of the pending fetch and then forgets it, and with no pending
            // fetch it does nothing.
            if (_currentOperation != null)
            {
                _currentOperation.Cancel();
            }
            _currentOperation = null;
        }

        /// <summary>
        /// Copies the notification's identity fields into a new MinevioJViewItem, and a null
        /// notification gives null.
        /// </summary>
        private static IJViewItem ConvertToJViewItem(NotificationItem item)
        {
            MinevioJViewItem result = null;
            
            if (item != null)
            {
                result = new MinevioJViewItem()
                {
                    ItemId = item.ItemId,
                    ItemType = item.ItemType,
                    MailItemEntryId = item.MailItemEntryId,
                    Prefix = item.Prefix,
                    ProviderUniqueId = item.ProviderUniqueId,
                    RandomToken = item.RandomToken,
                    UserId = item.UserId
                };
            }

            return result;
        }

        #endregion

        #region xmlread

        public void UpdateOutCome(Outcome outcome, Action<bool> callback)
        {
            using (NDC.Push("DashBoardUpdateOutcome"))
            {
                // Sends the outcome's participants to the current item's provider and posts
                // callback(success) to the form thread. A failed provider check sends nothing, and
                // a missing provider gives false.
                var currentMinevioItem = _currentItem as MinevioJViewItem;
                if (currentMinevioItem != null)
                {
                    var provider = SolvaTraContext.Context.ProvidersManager.GetProviderById(currentMinevioItem.ProviderUniqueId);
                    if (provider != null)
                    {
                        if (provider.CheckProvider(false))
                        {
                            var itemId = outcome.OutcomeId;
                            // Each participant contributes its Id.Id.
                            var userIds = outcome.Participants.Select(p => p.Id.Id).ToList().ToArray();
                            
                            provider.ContentService.UpdateOutcomeParticipants(itemId, userIds,
                            
                                 exception =>
                                {
                                    if (exception != null)
                                    {
                                        _log.ErrorFormatEx("Failed to update outcome for item [OutcomeId: {0}]", exception, itemId);
                                    }
                                    SolvaTraContext.Context.InvokeFormAsync(
                                        () =>
                                            {
                                                if (exception != null)
                                                {
                                                    _log.ErrorFormatEx("Failed to   set outcome for item [{0}]", exception);
                                                }
                                                SolvaTraContext.Context.InvokeFormAsync(() => callback(exception == null));
                                            });
                                });
                        }
                    }
                    else
                    {
                        _log.WarnFormat("Didn't find service provider, ignoring remove outcome from dashboard [{0}]", currentMinevioItem.ProviderUniqueId);
                        SolvaTraContext.Context.InvokeFormAsync(() => callback(false));
                    }
                }
            }
        }

        public IMinevioServiceProvider GetServiceProvider()
        {
            // Looks up the provider of the current MinevioJViewItem by its ProviderUniqueId.
            var item = _currentItem as MinevioJViewItem;
            return SolvaTraContext.Context.ProvidersManager.GetProviderById(item.ProviderUniqueId);
        }
         

        #endregion
    }
}
