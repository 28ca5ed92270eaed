/*
 * Connects Outlook explorer and inspector events to the shared OutlookContext event system, and
 * keeps each window's ExplorerContext in step with the folder and item the user is viewing. A
 * folder switch records the folder's properties and raises ExplorerFolderChangedEventArgs. A
 * selection change gets a fresh guid, so only the latest selection in an explorer is processed; it
 * raises ItemSelectedEventArgs and can queue a background contact lookup that ends in
 * ContactSelectedEventArgs. The interceptors write the selected item and contact back into the
 * ExplorerContext, and every later async step rechecks the stored CurrentItemEntryId to drop work
 * for a selection that has moved on. The drag-drop flag, stopwatch and adaptive sleep are shared
 * by all windows and threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Office.Common.ContextEvents;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions.Entities;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Mapi;
using SolvaTra.Common.Logging;
using SolvatraRedLib;

namespace EltaRel.Components.Events
{
    /// <summary>
    /// One instance serves every explorer window; per-window state is looked up by window handle
    /// through GetExplorerContext, while the instance fields below are shared by all windows.
    /// </summary>
    public sealed class EventsComponent : ComponentBase
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Measures the time between consecutive ContactChangeDelay calls. It is not started until
        /// the first call, so that call reads 0 ms and counts as a quick event.
        /// </summary>
        private readonly Stopwatch _contactChangedStopwatch = new Stopwatch();
        /// <summary>
        /// Adaptive pause in milliseconds before a non-quick contact lookup. It starts at 50,
        /// AdjustSleepTime grows or shrinks it, and it is only applied while it is above 30.
        /// </summary>
        private int _contactPerformanceSleep = 50;

        /// <summary>
        /// Owned by this component: created in Initialize and released in Dispose.
        /// </summary>
        private PreventCloseHandler _preventCloseHandler;

        /// <summary>
        /// Set by the paste handler when an item lands in a folder other than the one shown. It is
        /// cleared on a folder switch and by the first selection change that uses it.
        /// </summary>
        bool _dragDropItem;

        /// <summary>
        /// In these folders a selection change does not read the current item. Events without item
        /// data are raised instead. The check uses the CurrentFolderIdentity stored by
        /// OnExplorerFolderSwitch.
        /// </summary>
        private static readonly HashSet<OutlookFolderIdentity> _selectionChangeIgnoreFolders = new HashSet<OutlookFolderIdentity>
        {
            OutlookFolderIdentity.Contacts,
            OutlookFolderIdentity.Drafts,
            OutlookFolderIdentity.SuggestedContacts,
            OutlookFolderIdentity.SentMail,
            OutlookFolderIdentity.Journal,
            OutlookFolderIdentity.Notes,
            OutlookFolderIdentity.Outbox,
            OutlookFolderIdentity.Tasks,
            OutlookFolderIdentity.Calendar
        };

        public override string Name
        {
            get { return "EventsComponent"; }
        }

        /// <summary>
        /// Subscribes the explorer handlers and the context event interceptors. Its last step
        /// defers RaiseSelectionChange until Outlook has finished initializing, so the window open
        /// at startup gets its folder and selection state.
        /// </summary>
        public override void Initialize()
        {
            _preventCloseHandler = new PreventCloseHandler();
            // The inspector hook is skipped when Is2003 reports true; its handler only invalidates
            // ribbons.
            if (!SolvaTraContext.Is2003())
            {
                OutlookContext.Context.OutlookEvents.NewInspector += OnNewInspector;
            }
            OutlookContext.Context.OutlookEvents.NewExplorer += OnNewExplorer;
            OutlookContext.Context.OutlookEvents.ExplorerClose += OnExplorerClose;
            OutlookContext.Context.OutlookEvents.ExplorerSelectionChange += OnExplorerSelectionChange;
            OutlookContext.Context.OutlookEvents.ExplorerFolderSwitch += OnExplorerFolderSwitch;

            // Office 2007 - We'd like to know if an item was pasted from another folder for handling purposes
            if (OutlookContext.Context.OfficeVersion == 12)
            {
                // Subscribed only for Office version 12, because the flag it sets is read only
                // under that same version check in OnExplorerSelectionChange.
                OutlookContext.Context.OutlookEvents.ExplorerBeforeItemPaste += OnExplorerBeforeItemPaste;
            }

            // Interceptors run with the event arguments and can change them; the contact
            // interceptor sets Cancel to suppress a repeated contact.
            OutlookContext.Context.GetEventHolder<ContactSelectedEventArgs>().Interceptor += OnBeforeContactSelectedEventIntercept;
            OutlookContext.Context.GetEventHolder<ItemSelectedEventArgs>().Interceptor += OnItemSelectedEventIntercept;
            OutlookContext.Context.GetEventHolder<ForceItemSelectedEventArgs>().Event += OnForceItemSelectedEvent;
            OutlookContext.Context.GetEventHolder<OutlookSearchTextboxActivatedEventArgs>().Event += OutlookSearchTextboxActivatedEvent;

            // initialize explorer state using dispatcher, so events that occured before (but after plug in loaded) will be handled as well
            OutlookInitializeExecuter.AddInitOnOutlookAction("RaiseSelectionChange", RaiseSelectionChange);
        }

        /// <summary>
        /// Releases the close handler, then detaches the ContactSelected interceptor and the
        /// explorer handlers. The paste handler is detached under the same version-12 condition
        /// used to attach it.
        /// </summary>
        public override void Dispose()
        {
            _preventCloseHandler.SafeDispose();
            _preventCloseHandler = null;
            OutlookContext.Context.GetEventHolder<ContactSelectedEventArgs>().Interceptor -= OnBeforeContactSelectedEventIntercept;
            if (OutlookContext.Context.OfficeVersion == 12)
            {
                OutlookContext.Context.OutlookEvents.ExplorerBeforeItemPaste -= OnExplorerBeforeItemPaste;
            }
            OutlookContext.Context.OutlookEvents.NewInspector -= OnNewInspector;
            OutlookContext.Context.OutlookEvents.ExplorerClose -= OnExplorerClose;
            OutlookContext.Context.OutlookEvents.ExplorerSelectionChange -= OnExplorerSelectionChange;
            OutlookContext.Context.OutlookEvents.ExplorerFolderSwitch -= OnExplorerFolderSwitch;
        }

        private static void OnNewInspector(IntPtr arg1, IInspector arg2)
        {
            OutlookContext.Context.BarsManager.InvalidateRibbons();
        }

        /// <summary>
        /// Clearing CurrentItemEntryId means the first selection in a new explorer never matches
        /// the same-item check in HandleExplorerSelectionChange.
        /// </summary>
        private static void OnNewExplorer(IntPtr explorerId, IExplorer explorer)
        {
            var explorerContext = OutlookContext.Context.GetExplorerContext(explorerId);
            explorerContext.CurrentItemEntryId = null;
        }

        /// <summary>
        /// InstanceCloseEventArgs is raised before the context is removed, so handlers run while
        /// the explorer's context still exists.
        /// </summary>
        private void OnExplorerClose(IntPtr explorerId, IExplorer explorer)
        {
            OutlookContext.Context.Invoke(this, new InstanceCloseEventArgs(explorerId));
            OutlookContext.Context.RemoveExplorerContext(explorerId);
        }

        /// <summary>
        /// Lets a contact event through only when it differs from the explorer's current contact or
        /// ForceReselect is set. When it passes, it stores the contact and the event's guid;
        /// otherwise it cancels the event. An empty ContactEmail maps to a null contact, so two
        /// empty-email events in a row leave the second cancelled unless it forces a reselect.
        /// </summary>
        private static void OnBeforeContactSelectedEventIntercept(object sender, ContactSelectedEventArgs e)
        {
            ExplorerContext explorerContext = OutlookContext.Context.GetExplorerContext(e.SenderExplorerId);
            Contact contact = e.ContactEmail.IsNullOrEmpty() ? null : e.Contact;
            // Make sure we are pointing to an item that is not being changed right now and is different from the last item
            // When in compact mode - the contact can be changed without changing selection
            // we should raise the event regardless
            if (contact != explorerContext.CurrentContact || e.ForceReselect)
            {
                explorerContext.ContactChangeGuid = e.Guid;
                explorerContext.CurrentContact = contact;
                return;
            }
            e.Cancel = true;
        }

        /// <summary>
        /// Stores the explorer's current folder data in its ExplorerContext and announces the
        /// switch. When the explorer has no current folder object, the context is left unchanged
        /// and no event is raised, yet the operation is still marked Successful.
        /// </summary>
        private void OnExplorerFolderSwitch(IntPtr explorerId, IExplorer explorer)
        {
            using (NDC.Push("ExpFolderSwitch"))
            using (var opp = new ODC("ExpFolderSwitch"))
            {
                Guid explorerSwitchGuid = Guid.NewGuid();

                // A folder switch discards any pending drag-drop delay, so a later selection in
                // the new folder is not delayed.
                _dragDropItem = false;
                // The explorer handle is recorded in hexadecimal.
                opp.AddOperationData(new string[] { explorerId.ToString("x") });
                using (ComReleaser<IMAPIFolder> currentFolder = OutlookHelper.GetCurrentFolder(explorer))
                {
                    if (currentFolder.HasComObject)
                    {
                        string entryId = currentFolder.ComObject.EntryID;
                        string folderName = currentFolder.ComObject.Name;
                        string folderPath = currentFolder.ComObject.FullFolderPath;
                        OlItemType defaultItemType = currentFolder.ComObject.DefaultItemType;
                        string storeId = currentFolder.ComObject.StoreID;
                        bool isWebViewOn = currentFolder.ComObject.WebViewOn;

                        // This identity is what HandleExplorerSelectionChange later checks against
                        // _selectionChangeIgnoreFolders.
                        var currentFolderIdentity = OutlookFolderIdentifier.Identify(folderPath, currentFolder.ComObject);
                        opp.SubOperation = currentFolderIdentity.ToString();
                        ExplorerContext explorerContext = OutlookContext.Context.GetExplorerContext(explorerId);
                        explorerContext.CurrentFolderEntryId = entryId;
                        explorerContext.CurrentFolderPath = folderPath;
                        explorerContext.CurrentFolderName = folderName;
                        explorerContext.CurrentFolderDefaultItemType = defaultItemType;
                        explorerContext.CurrentFolderIdentity = currentFolderIdentity;
                        explorerContext.CurrentFolderStoreId = storeId;
                        explorerContext.WebViewOn = isWebViewOn;

                        OutlookContext.Context.Invoke(this,
                            new ExplorerFolderChangedEventArgs(explorerSwitchGuid, explorerId, entryId,
                                                               defaultItemType,
                                                               currentFolderIdentity, folderName, folderPath,
                                                               isWebViewOn));
                    }
                }
                opp.Successful = true;
            }
        }

        /// <summary>
        /// Decides whether a paste was a drag and drop by comparing the target folder with the
        /// explorer's current folder. A null target folder counts as no drag and drop. If an
        /// exception is thrown before the flag is assigned, _dragDropItem keeps its previous value.
        /// </summary>
        private void OnExplorerBeforeItemPaste(IntPtr intPtr, IExplorer explorer, object content, IMAPIFolder folder)
        {
            using (var opp = new ODC("ItemPaste"))
            {
                try
                {

                    // We know where this item has been pasted
                    // Check if we are in the folder it was pasted to or not - if we are, and it's not the origin to the paste
                    // It must have been dragged and dropped
                    bool dragDrop = false;

                    string currentFolder = OutlookContext.Context.GetExplorerContext(explorer.GetWindowHandleId()).CurrentFolderEntryId;
                    if (folder != null)
                    {
                        // Example: while a mail folder is shown, an item dropped onto a different
                        // folder gives differing entry ids, so dragDrop becomes true.
                        dragDrop = folder.EntryID != currentFolder;
                    }

                    _log.DebugFormat("Item paste was done [Drag & Drop: {0}].", dragDrop);
                    _dragDropItem = dragDrop;
                    opp.AddOperationData(dragDrop);
                    opp.Successful = true;
                }
                catch (Exception e)
                {
                    _log.Error("Failed checking if a paste was drag & drop", e);
                }
            }
        }

        /// <summary>
        /// Re-runs selection handling synchronously and with no delay for every open explorer, so
        /// each one re-announces its current item even if it has not changed.
        /// </summary>
        private void OnForceItemSelectedEvent(object sender, ForceItemSelectedEventArgs e)
        {
            using (var explorers = OutlookContext.Context.HostApplication.Explorers.ToComReleaser())
            {
                // Outlook COM collections are indexed from 1, hence the loop from 1 up to and
                // including Count.
                for (int index = 1; index <= explorers.ComObject.Count; index++)
                {
                    using (var explorer = explorers.ComObject[index].ToComReleaser())
                    {
                        HandleExplorerSelectionChange(explorer.ComObject, false, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Outlook's selection callback always takes the asynchronous path. The delay is 0 unless a
        /// drag-drop paste came just before under version 12.
        /// </summary>
        private void OnExplorerSelectionChange(IntPtr explorerId, IExplorer explorer)
        {
            int delay = 0;

            // We need to delay Explorer selection event in Outlook 2007 when an item is pasted from another folder
            // since we can't get the item by PropEntryID, which makes us think its an item "lost lock" 
            // (since there is no item - we just don't have the proper means to get it Outlook 2007)
            if (OutlookContext.Context.OfficeVersion == 12 && _dragDropItem)
            {
                // The flag is consumed here, so only the first selection change after the paste is
                // delayed.
                _dragDropItem = false;
                _log.Info("First selection change after drag & drop, add 500 msec delay");
                delay = 500;
            }

            HandleExplorerSelectionChange(explorer, true, delay);
        }

        /// <summary>
        /// Stamps the explorer with a new selection guid, which overwrites the guid of any earlier
        /// change still waiting in the queue. Outside the ignored folders it either posts the work
        /// to the form thread after the delay or runs it inline. The inline path first clears
        /// CurrentItemEntryId so that the same item is processed again rather than skipped.
        /// </summary>
        private void HandleExplorerSelectionChange(IExplorer explorer, bool async, int delay = 0)
        {
            // Created before any hop and passed to the later step, which adds its data to this
            // same operation.
            var opp = new ODC("SelectionChange");

            ExplorerContext explorerContext = OutlookContext.Context.GetExplorerContext(explorer.GetWindowHandleId());

            // Example: two arrow-key presses give guids A then B. When the queued call for A runs,
            // the context already holds B, so it does nothing.
            Guid selectionChangeGuid = explorerContext.SelectionChangeGuid = Guid.NewGuid();

            if (!_selectionChangeIgnoreFolders.Contains(explorerContext.CurrentFolderIdentity))
            {
                _log.DebugFormat("Outlook context selection change... [0x{0}]", explorerContext.ExplorerHandle.ToString("x"));
                if (async)
                {
                    OutlookContext.Context.InvokeFormAsync(() => HandleExplorerSelectionChange(explorer, explorerContext, selectionChangeGuid, opp),
                        delay);
                }
                else
                {
                    explorerContext.CurrentItemEntryId = null;
                    HandleExplorerSelectionChange(explorer, explorerContext, selectionChangeGuid, opp);
                }
            }
            else
            {
                _log.DebugFormat("Selection change ignored by current folder [{0}]", explorerContext.CurrentFolderIdentity);

                // We need to update the UI so streams will be updated to false,meaning the user is now
                // not currently working with a mail item
                OutlookContext.Context.Invoke(this,
                new ItemSelectedEventArgs(explorerContext.ExplorerHandle, explorerContext.SelectionChangeGuid, explorerContext.ReadingPaneVisible));
                // Both events carry only the handle and the guid, with no item or contact data.
                OutlookContext.Context.Invoke(this, new ContactSelectedEventArgs(explorerContext.ExplorerHandle, explorerContext.SelectionChangeGuid));
            }
        }

        /// <summary>
        /// Runs only when its guid is still the explorer's latest; otherwise the change is stale
        /// and is dropped. It records the "O:" elapsed value, disposes the operation, and catches
        /// exceptions so that a failed selection does not escape to the dispatcher.
        /// </summary>
        private void HandleExplorerSelectionChange(IExplorer explorer, ExplorerContext explorerContext, Guid selectionChangeGuid, ODC opp)
        {
            if (explorerContext.SelectionChangeGuid == selectionChangeGuid)

            {

                opp.AddOperationData("O:" + opp.ElapsedMilliseconds);

                using (opp)
                {

                    using (NDC.Push("ExpSelectChange"))
                    {
                        try
                        {
                            HandleExplorerSelectionChange(explorer, explorerContext, opp);
                            opp.Successful = true;
                        }
                        catch (Exception e)
                        {
                            _log.Error("Exception in selection change", e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles only selections in the view list. When the entry id matches the stored one,
        /// nothing is raised. A missing entry id or a header-only item raises the empty events, or
        /// cancels the operation in MinevioApplicationFolder. Otherwise it raises a filled
        /// ItemSelected event and may queue the contact lookup.
        /// </summary>
        private void HandleExplorerSelectionChange(IExplorer explorer, ExplorerContext explorerContext, ODC opp)
        {
            OlSelectionLocation selectionLocation;

            // This method owns the item until it is handed to the queued work; every branch either
            // disposes it or passes it on.
            ComReleaser<object> item = OutlookHelper.GetCurrentExplorerItem(explorer, out selectionLocation);
            if (selectionLocation == OlSelectionLocation.olViewList)
            {
                _log.Debug("getting the entry id of the current item.");
                string entryId = OutlookHelper.GetOutlookItemEntryId(item.ComObject);

                OlDownloadState downloadState = OutlookHelper.GetOutlookItemDownloadState(item.ComObject);

                // Make sure we are pointing to an item that is not being changed right now and is different from the last item
                if (explorerContext.CurrentItemEntryId != entryId)
                {
                    _log.InfoFormat("selection change to [{0}] [{1}]", entryId, downloadState);

                    if (entryId == null || downloadState == OlDownloadState.olHeaderOnly)
                    {
                        item.Dispose();
                        if (explorerContext.CurrentFolderIdentity != OutlookFolderIdentity.MinevioApplicationFolder)
                        {
                            opp.SubOperation = "N";
                            // We need to update the UI so streams will be updated to false,meaning the user is now
                            // not currently working with a mail item
                            OutlookContext.Context.Invoke(this,
                                new ItemSelectedEventArgs(explorerContext.ExplorerHandle, explorerContext.SelectionChangeGuid, explorerContext.ReadingPaneVisible));
                            OutlookContext.Context.Invoke(this, new ContactSelectedEventArgs(explorerContext.ExplorerHandle, explorerContext.SelectionChangeGuid));
                        }
                        else
                        {
                            // Don't update the UI if we are in Search result mode
                            // This will leave the whole system state without changing 
                            opp.Cancel();
                        }
                        return;
                    }

                    // Invoke the regular explorer selection change event with some of the Mail Item information
                    // We might have to wait this thread for a few msec and cause a deadlock since we're doing it
                    // under an explorer wait synchronization
                    ItemSelectedEventArgs itemSelectedEvent = CollectSelectionChangeData(item.ComObject, entryId,
                                                                                         explorerContext);

                    // OnItemSelectedEventIntercept copies this event's entry id into the context;
                    // the contact stages below compare against that stored value.
                    OutlookContext.Context.Invoke(this, itemSelectedEvent);

                    if (OutlookContext.Context.Capabilities.GlobalSocialBarEnabled &&
                        explorerContext.SocialBarState != SocialBarState.Disabled)
                    {
                        // Ownership of the item passes to the work item, and HandleContactChange
                        // or a later stage disposes it. The store id is captured now, at queue
                        // time.
                        CommonUtils.QueueUserWorkItemSafe(_log, () => HandleContactChange(item, entryId, explorerContext.CurrentFolderStoreId, explorerContext));
                    }
                    else
                    {
                        // With the social bar off, or disabled for this explorer, no contact
                        // lookup happens, so the item is released here.
                        item.Dispose();
                    }
                }
                else
                {
                    _log.Debug("Same item, ignoring.");
                    item.Dispose();
                    opp.Cancel();
                }
            }
            else
            {
                // some mail client such as GmailOutlookConnector returns group header selection, which must be ignored.
                _log.InfoFormat("Ignoring selection changed because the selection location is '{0}'", selectionLocation);
                // Selections outside the view list are released without raising any event.
                item.SafeDispose(false);
            }
        }

        /// <summary>
        /// Reads the item data that listeners need. The message class is always read. Reply-to
        /// names and post billing info are read only when their capability is on, and billing info
        /// only for an IPostItem. The attachments flag is null when Is2003 is true or the
        /// capability is off, so listeners can tell unknown from false.
        /// </summary>
        private static ItemSelectedEventArgs CollectSelectionChangeData(object item, string entryId, ExplorerContext explorerContext)
        {
            string itemMessageClass = OutlookHelper.GetOutlookItemMessageClass(item);
            string replyRecipientNames = OutlookContext.Context.Capabilities.FetchReplyToRecipients
                ? OutlookHelper.GetOutlookItemNotificationData(item)
                : null;
            bool? itemHasAttachments;

            // In Outlook 2003, "HasAttachments" causes the Mapi object model to fail when trying to get transport message headers.
            // Since we need to check it in order to know if we should invoke Mapi or not. If we get the "HasAttachments" problem first - it overcome the Transport message problem :/
            if (!SolvaTraContext.Is2003() && OutlookContext.Context.Capabilities.FetchHasAttachments)
            {
                itemHasAttachments = OutlookHelper.IsOutlookItemHasAttachments(item);
            }
            else
            {
                itemHasAttachments = null;
            }

            string postItemBillingInfo = null;
            if (OutlookContext.Context.Capabilities.FetchBillingInfoForPost)
            {
                var postItem = item as IPostItem;
                if (postItem != null)
                {
                    postItemBillingInfo = postItem.BillingInformation;
                }
            }

            return new ItemSelectedEventArgs(explorerContext.ExplorerHandle, explorerContext.SelectionChangeGuid, entryId, itemMessageClass, replyRecipientNames, itemHasAttachments, postItemBillingInfo, explorerContext.ReadingPaneVisible);
        }

        /// <summary>
        /// Stores the selected item's data in the explorer context for every ItemSelected event,
        /// including the empty ones raised for ignored folders and missing items.
        /// </summary>
        private static void OnItemSelectedEventIntercept(object sender, ItemSelectedEventArgs e)
        {
            ExplorerContext explorerContext = OutlookContext.Context.GetExplorerContext(e.SenderExplorerId);
            explorerContext.CurrentItemEntryId = e.ItemEntryId;
            explorerContext.CurrentItemMessageClass = e.ItemMessageClass;
            explorerContext.CurrentItemReplyRecipientNames = e.ReplyRecipientNames;
            explorerContext.CurrentItemHasAttachments = e.ItemHasAttachments;
            explorerContext.CurrentPostItemBillingInfo = e.PostItemBillingInfo;
        }

        /// <summary>
        /// Runs on a thread-pool thread. It checks that the item is still selected, waits in
        /// ContactChangeDelay, then checks again, because the wait can span further selection
        /// changes. If the item is still current, it dispatches to the MAPI thread when Is2003 is
        /// true and to the form thread otherwise; if not, it releases the item.
        /// </summary>
        private void HandleContactChange(ComReleaser<object> item, string entryId, string storeId, ExplorerContext explorerContext)
        {
            if (explorerContext.CurrentItemEntryId == entryId)
            {
                ContactChangeDelay(entryId, explorerContext);

                if (explorerContext.CurrentItemEntryId == entryId)
                {
                    if (SolvaTraContext.Is2003())
                    {
                        // Do handling in MAPI thread
                        MapiHelper.InvokeOnMapiAsync("ContactChange", () => HandleContactChangeEnvelop(item, entryId, storeId, explorerContext));
                    }
                    else
                    {
                        OutlookContext.Context.InvokeFormAsync(() => HandleContactChangeEnvelop(item, entryId, storeId, explorerContext));
                    }


                }
                else
                {
                    item.Dispose();
                }
            }
            else
            {
                item.Dispose();
            }
        }

        /// <summary>
        /// Final stage on the target thread, which checks a third time. The using block disposes
        /// the item. It gets the sender and recipients by the route for the Outlook version, checks
        /// once more before raising, and feeds the elapsed time back into the adaptive sleep.
        /// </summary>
        private void HandleContactChangeEnvelop(ComReleaser<object> item, string entryId, string storeId, ExplorerContext explorerContext)
        {
            if (explorerContext.CurrentItemEntryId == entryId)
            {
                using (NDC.Push("ContactChange"))
                using (var opp = new ODC("ContactChange"))
                using (item)
                {
                    try
                    {
                        Contact senderContact;
                        List<Contact> additionalContacts;

                        if (!SolvaTraContext.Is2003())
                        {
                            GetContactChangeEventArgsByOutlookItem(item, out senderContact, out additionalContacts);
                        }
                        else
                        {
                            GetContactChangeEventArgsByRedemption(entryId, storeId, out senderContact, out additionalContacts, explorerContext);
                        }

                        // Check if after all the items we went over has been changed
                        if (explorerContext.CurrentItemEntryId == entryId)
                        {
                            string sender = senderContact != null ? senderContact.Email : null;
                            // The display name falls back to the email address; both stay null
                            // when no sender was found.
                            string senderDisplayName = senderContact != null ? senderContact.DisplayName ?? sender : null;

                            // Before sending the contact change - ensure that the sender contact is in the other recipients list (if we have list at all)
                            if (!sender.IsNullOrEmpty() &&
                                additionalContacts != null &&
                                additionalContacts.All(contact => !string.Equals(contact.Email, sender, StringComparison.InvariantCultureIgnoreCase)))
                            {
                                additionalContacts.Insert(0, senderContact);
                            }

                            _log.InfoFormat("Contact selected... [{0}] [{1}]", senderDisplayName, sender);
                            // Async since it might cause the Social Bar and Contact Page to change state - this should happen 
                            // without messing the selection change thread
                            OutlookContext.Context.InvokeAsync(this, new ContactSelectedEventArgs(senderDisplayName, sender, additionalContacts, explorerContext.SocialBarState != SocialBarState.Disabled, explorerContext.ExplorerHandle, explorerContext.SelectionChangeGuid));
                        }
                        // Runs whenever no exception occurred, even when the selection moved and
                        // no event was raised.
                        AdjustSleepTime(opp.ElapsedMilliseconds);
                        opp.Successful = true;
                    }
                    catch (Exception e)
                    {
                        _log.Error("Exception in contact change", e);
                    }
                }
            }
            else
            {
                item.Dispose();
            }
        }

        /// <summary>
        /// 	This function is called when AfterItemSelect has been called to begin the contact/item change event.
        ///
        /// 	For performance and to avoid some deadlocks - an artificial delay of 50 msec is introduced when two
        /// 	consecutive events are run in less than x msec. This should avoid some explorer deadlocks
        /// 	in cases the user is performing "down-hold" action in his arrow keyboard or something.
        /// </summary>
        /// <param name = "entryId">The entry id we wait to get changed on the explorer</param>
        private void ContactChangeDelay(string entryId, ExplorerContext explorerContext)
        {
            bool quickEvent = false;
            // Reads the time since the previous call and restarts the clock, so each call measures
            // from the one before it.
            long msFromLastEvent = _contactChangedStopwatch.ElapsedMilliseconds;
            _contactChangedStopwatch.Reset();
            _contactChangedStopwatch.Start();
           
            // Two events in less than 600 msec
            if (msFromLastEvent < 600)
            {
                // The loop polls every 50 ms, at most 20 times, and stops early once the selection
                // moves away from entryId. Example: a new selection 120 ms later ends the wait
                // after about three polls, and HandleContactChange's recheck then releases the
                // item. If the selection never changes, the full second passes and the lookup goes
                // ahead.
                quickEvent = true;
                // Wait a maximum of 1 second, or until the selection change changes
                // bugfix for 5.0.0.13-16 - when user changes quickly and more than 1 second - too many calls are created 
                for (int i = 0; (i < 20) && (entryId == explorerContext.CurrentItemEntryId); ++i)
                {
                    Thread.Sleep(50);
                }
            }

            // The adaptive pause applies only to events that were not quick, only while it is
            // above 30 ms, and never when Is2003 is true.
            if (!quickEvent && _contactPerformanceSleep > 30 && !SolvaTraContext.Is2003())
            {
                Thread.Sleep(_contactPerformanceSleep);
            }
        }

        /// <summary>
        /// Lookups slower than 100 ms double the pause; faster ones shrink it by 5 percent.
        /// </summary>
        private void AdjustSleepTime(long elapsedMilliseconds)
        {
            if (elapsedMilliseconds > 100)
            {
                // Example: from 50, lookups slower than 100 ms give 100, 200, 400, 800, then the
                // cap of 1000.
                _contactPerformanceSleep = Math.Min(1000, _contactPerformanceSleep * 2);
            }
            else
            {
                // The cast truncates, so fast lookups give 50, 47, 44, 41, 38, 36, 34, 32, 30; at
                // 30 the pause stops being applied, because it must be above 30.
                _contactPerformanceSleep = (int) (_contactPerformanceSleep * 0.95);
            }
        }

        /// <summary>
        /// Uses the Outlook item's property accessor to read the transport header, then extracts
        /// the sender from the item and that header. Recipients are read only when a sender was
        /// found; otherwise additionalContacts stays null and the event carries no recipient list.
        /// </summary>
        private static void GetContactChangeEventArgsByOutlookItem(ComReleaser<object> item, out Contact senderContact, out List<Contact> additionalContacts)
        {
            // Try to get sender info
            additionalContacts = null;
            using (ComReleaser<IPropertyAccessor> propertyAccessor = OutlookHelper.GetOutlookItemPropertyAccessor(item.ComObject))
            {
                string transportHeader = propertyAccessor.ComObject.GetTransportHeader();
                senderContact = OutlookHelper.AddressDataExtractor.ExtractSender(item.ComObject, transportHeader);

                if (senderContact != null)
                {
                    additionalContacts = OutlookHelper.AddressDataExtractor.ExtractRecipients(item.ComObject, transportHeader);
                }
                else
                {
                    _log.Warn("Sender is null. Not checking for other recepients.");
                }
            }
        }

        /// <summary>
        /// Opens the item by entry id and store id through MapiHelper.GetRdoItem, so it does not
        /// rely on the explorer's current item. Before reading the header and again before reading
        /// recipients, it checks that the selection is unchanged. It returns nulls when the item
        /// cannot be opened or the selection has moved.
        /// </summary>
        private static void GetContactChangeEventArgsByRedemption(string entryId, string storeId, out Contact senderContact, out List<Contact> additionalContacts, ExplorerContext explorerContext)
        {
            senderContact = null;
            additionalContacts = null;

            using (var rdoItemReleaser = MapiHelper.GetRdoItem(entryId, storeId))
            {

                // We can't trust the .CurrentItem provided by the explorer, since it is garbled by unix
                // encoded transport string.
                // but now we don't even trust Mapi - the interface is have been used by another thread with new items :(
                // don't go on using the instance if it has been dissociated with us
                if (rdoItemReleaser.HasComObject && explorerContext.CurrentItemEntryId == entryId)
                {
                    string transportHeader = rdoItemReleaser.ComObject.GetTransportHeader();
                    senderContact = OutlookHelper.AddressDataExtractor.ExtractSender(rdoItemReleaser.ComObject,
                                                                         transportHeader);

                    if (senderContact != null)
                    {
                        // Check if we're talking about the same item
                        if (explorerContext.CurrentItemEntryId == entryId)
                        {
                            additionalContacts = OutlookHelper.AddressDataExtractor.ExtractRecipients(rdoItemReleaser.ComObject, transportHeader);
                        }
                    }
                    else
                    {
                        _log.Warn("Sender is null. Not checking for other recepients.");
                    }
                }
                else
                {
                    _log.WarnFormat("Can't find item by entry id {0}", entryId);
                }
            }
        }

        /// <summary>
        /// Runs once after Outlook initializes. It replays a folder switch first, so
        /// CurrentFolderIdentity is set before the ignore-folder check, then a synchronous
        /// selection change for the active explorer.
        /// </summary>
        private void RaiseSelectionChange()
        {
            using (ComReleaser<IExplorer> explorer = OutlookHelper.GetActiveExplorer())
            {
                OnExplorerFolderSwitch(explorer.ComObject.GetWindowHandleId(), explorer.ComObject);
                HandleExplorerSelectionChange(explorer.ComObject, false, 0);
            }
        }

        /// <summary>
        /// When the search box is activated, it raises two events for the sender explorer: super
        /// search is set to inactive, and the OutlookSearch control is reported shown in the
        /// TableView region.
        /// </summary>
        private void OutlookSearchTextboxActivatedEvent(object sender, OutlookSearchTextboxActivatedEventArgs args)
        {
            OutlookContext.Context.Invoke(this, new SuperSearchActiveChangedEventArgs(false, args.SenderExplorerId));
            OutlookContext.Context.Invoke(this,
                                          new MultiRegionControlShownEventArgs(args.SenderExplorerId, CustomExplorerRegionLocation.TableView,
                                                                               MultiRegionControlShownEventArgs.
                                                                                   MultiRegionControl.OutlookSearch));
        }
    }
}
