using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SolvaTra.Common;
using SolvaTra.Common.Config;
using SolvaTra.Common.Context;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions;
using SolvaTra.Outlook.Common.CustomRegions.Entities;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Providers.Minevio;
using SolvaTra.Providers.Producteev;
using EltaRel.Components.JView.Items;
using EltaRel.UI.JView;

namespace EltaRel.Components.JView
{
    /// <summary>
    /// Manages jview C# controls, and the functionality of show/hide based on selection.
    /// </summary>
    internal sealed class JViewComponent : ComponentBase
    {
        #region private fields

        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        // Holds items that are cached for jView content, Static caching, because one instance of this component at a time.
        private static JViewItemsCache _itemsCache;

        /// <summary>
        /// This is the list of the Minevio mail notifications (Content Type, 
        /// also know as ObjectType) that will not be shown in the preview pane.
        /// We use this because these notifications (as Status Update)
        /// doesn't provide any additional information other than the 
        /// one that we have in the notification itself so we don't need to show this preview.
        /// </summary>
        private static HashSet<int> _ignoredMailNotificationsContentTypes;

        #endregion

        /// <summary>
        /// Ctor
        /// </summary>
        public JViewComponent()
        {
            // Mark that we want to fetch the reply to recipients
            OutlookContext.Context.Capabilities.FetchReplyToRecipients = true;
        }

        /// <see cref="ComponentBase.Name"/>
        public override string Name
        {
            get { return "JViewComponent"; }
        }

        /// <see cref="ComponentBase.Initialize"/>
        public override void Initialize()
        {
            OutlookContext.Context.CustomRegionsManager.AddCustomRegion<JViewRegion>
                (CustomExplorerRegionLocation.ReadingPane, false);
            OutlookContext.Context.CustomRegionsManager.AddCustomRegion<JViewInspectorRegion>
                (CustomInspectorRegionLocation.InspectorContent, OnInjectInspectorRegionChecker);

            OutlookContext.Context.OutlookEvents.ExplorerInlineResponse += OnExplorerInlineResponse;
            OutlookContext.Context.GetEventHolder<ItemSelectedEventArgs>().Event += OnExplorerSelectionChanged;
            OutlookContext.Context.GetEventHolder<ExplorerReadingPaneVisibleChangedEventArgs>().Event += OnExplorerReadingPaneVisibleChanged;

            // The ignore list is read once at initialize; a settings change takes effect only
            // after the next initialize.
            ParseJViewContentTypeIgnoreList();
        }

        /// <see cref="ComponentBase.Dispose"/>
        public override void Dispose()
        {
            // Clear static items cache
            _itemsCache = null;
            // Clearing the static cache lets the next component instance start empty, since
            // ItemsCache recreates it on demand.
            base.Dispose();
        }

        internal static JViewItemsCache ItemsCache
        {
            get
            {
                // Created lazily, so it exists again after Dispose cleared it.
                return _itemsCache ?? (_itemsCache = new JViewItemsCache());
            }
        }

        /// <summary>
        /// Gets notification items
        /// </summary>
        internal static NotificationItem GetNotificationItem(string replyRecipientNames, string entryId)
        {
            NotificationItem notificationItem = null;

            if (!replyRecipientNames.IsNullOrEmpty() && IsMinevioReplyToSignature(replyRecipientNames))
            {
                notificationItem = MinevioUtils.DecodeNotificationItem(replyRecipientNames, entryId);

                // Check if jView object type supported
                if (notificationItem != null && !IsMinevioObjectTypeSupported(notificationItem))
                {
                    return null;
                }
            }

            return notificationItem;
        }

        /// <summary>
        /// Gets producteev notification items
        /// </summary>
        internal static ProducteevJViewItem GetProducteevNotificationItem(string replyRecipientNames, string entryId)
        {
            ProducteevJViewItem producteevJViewItem = null;

            if (!replyRecipientNames.IsNullOrEmpty() && IsProducteevReplyToSignature(replyRecipientNames))
            {
                producteevJViewItem = DecodeProducteevNotificationItem(replyRecipientNames, entryId);
            }

            return producteevJViewItem;
        }

        /// <summary>
        /// Check if we should inject jView inspector region.
        /// </summary>
        private static bool OnInjectInspectorRegionChecker(IInspector inspector, object item)
        {
            // With the preview disabled in settings no region is injected, whatever the message.
            if (!ConfigManager.IsSettingTrue(SettingName.DisableJViewPreview))
            {
                // Getting the item reply to recipients
                var replyRecipientNames = OutlookHelper.GetOutlookItemNotificationData(item);

                // Get the item's entry id
                var entryId = OutlookHelper.GetOutlookItemEntryId(item);

                var minevioPreviewItem = GetNotificationItem(replyRecipientNames, entryId);
                if (minevioPreviewItem != null)
                {
                    _log.InfoFormat("Loading jView in inspector... [{0}]", minevioPreviewItem);
                    return true;
                }

                var producteevPreviewItem = GetProducteevNotificationItem(replyRecipientNames, entryId);
                if (producteevPreviewItem != null)
                {
                    _log.InfoFormat("Loading jView in inspector... [{0}]", producteevPreviewItem);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Occurred when reading pane visible changed
        /// </summary>
        private void OnExplorerReadingPaneVisibleChanged(object sender, ExplorerReadingPaneVisibleChangedEventArgs eventArgs)
        {
            // Get the explorer from context
            var explorer = OutlookContext.Context.GetExplorerContext(eventArgs.SenderExplorerId);

            // Getting the item reply to recipients
            var replyRecipientNames = explorer.CurrentItemReplyRecipientNames;

            ShowMinevioPreview(eventArgs.ReadingPaneVisible, replyRecipientNames, explorer.CurrentItemEntryId,
                eventArgs.Guid, eventArgs.SenderExplorerId);
        }

        /// <summary>
        /// On explorer inline response, close jview due to a focus problem.
        /// </summary>
        private void OnExplorerInlineResponse(IntPtr explorerId, IExplorer explorer, dynamic item)
        {
            _log.InfoFormat("Inline response opened, close jview... [{0}]", explorerId);
            // A null preview item tells the explorer region to hide, since the inline response
            // would take focus from the preview.
            OutlookContext.Context.Invoke(this, new ShowMinevioPreviewEventArgs(explorerId, Guid.NewGuid(), null, null));
        }

        /// <summary>
        /// Occurred when explorer selection changed
        /// </summary>
        private void OnExplorerSelectionChanged(object sender, ItemSelectedEventArgs eventArgs)
        {
            ShowMinevioPreview(eventArgs.ReadingPaneVisible, eventArgs.ReplyRecipientNames, eventArgs.ItemEntryId,
                eventArgs.Guid, eventArgs.SenderExplorerId);
        }

        /// <summary>
        /// Show minevio preview
        /// </summary>
        private void ShowMinevioPreview(bool readingPaneVisible, string replyRecipientNames, string itemEntryId, Guid guid, IntPtr senderExplorerId)
        {
            // With the reading pane hidden or the preview disabled, a null item is sent so the
            // region hides.
            if (readingPaneVisible && !ConfigManager.IsSettingTrue(SettingName.DisableJViewPreview))
            {
                // Here Producteev is checked before Minevio, the reverse of the inspector order.
                var producteevPreviewItem = GetProducteevNotificationItem(replyRecipientNames, itemEntryId);

                if (producteevPreviewItem != null)
                {
                    // Notify to show producteev preview on an explorer
                    SolvaTraContext.Context.Invoke(this,
                        new ShowProducteevPreviewEventArgs(senderExplorerId, guid, producteevPreviewItem.NetworkId, producteevPreviewItem.TaskId,
                        producteevPreviewItem.SelectedItemId, itemEntryId));
                }
                else
                {
                    var previewItem = GetNotificationItem(replyRecipientNames, itemEntryId);

                    // Convert blog/wiki type to default type
                    if (previewItem != null && previewItem.ItemType == (int)SonarType.Object)
                    {
                        // Items of the Object type are sent as null, so no preview is shown for
                        // them.
                        previewItem = null;
                    }

                    // Notify to show minevio preview on an explorer
                    OutlookContext.Context.Invoke(this,
                        new ShowMinevioPreviewEventArgs(senderExplorerId, guid, previewItem, replyRecipientNames));
                }
            }
            else
            {
                // Notify to show minevio preview on an explorer
                OutlookContext.Context.Invoke(this,
                    new ShowMinevioPreviewEventArgs(senderExplorerId, guid, null, replyRecipientNames));
            }
        }

        /// <summary>
        /// Gets a value indicating if a specified In-Reply-To header is a Minevio signature.
        /// </summary>
        /// <param name="inReplyTo">In-Reply-To header</param>
        /// <returns><c>true</c> if In-Reply-To is a Minevio signature; <c>false</c> otherwise</returns>
        private static bool IsMinevioReplyToSignature(string inReplyTo)
        {
            // Without at least one Minevio provider no address is treated as a Minevio notification.
            if (!string.IsNullOrEmpty(inReplyTo) && // Check if we got a non-empty in-reply-to
                inReplyTo.Contains("@") && // Check that the address is valid
                !SolvaTraContext.Context.ProvidersManager.IsEmpty) // Check that we got at least one service provider 
            {
                // Check that the server name matches
                if (inReplyTo.StartsWith("minevio", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                // Check that the network-email-part matches
                foreach (var minevioProvider in SolvaTraContext.Context.ProvidersManager.GetProviders(false).OfType<MinevioServiceProvider>())
                {
                    var notificationPrefix = minevioProvider.GetNotificationEmailPrefix();
                    // Otherwise the address must start with the notification prefix of one of the
                    // configured Minevio providers.
                    if (inReplyTo.StartsWith(notificationPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Checks if a previewItem is of object type which supported by jView
        /// </summary>
        /// <param name="previewItem">preview item</param>
        /// <returns><c>true</c> indicates if a jView object type is supported; <c>false</c> otherwise</returns>
        private static bool IsMinevioObjectTypeSupported(NotificationItem previewItem)
        {
            ArgChecker.AssertArgNotNull(previewItem, "previewItem");

            // If item should not be shown (status update / Content type not supported in the additional setting)
            if ((previewItem.ItemType == (int)SonarType.Status)
                || (previewItem.ItemType == (int)SonarType.PollQuestion)
                || (_ignoredMailNotificationsContentTypes != null
                    && _ignoredMailNotificationsContentTypes.Contains(previewItem.ItemType)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets a value indicating if a specified In-Reply-To header is a Producteev signature.
        /// </summary>
        /// <param name="inReplyTo">In-Reply-To header</param>
        /// <returns><c>true</c> if In-Reply-To is a Producteev signature; <c>false</c> otherwise</returns>
        private static bool IsProducteevReplyToSignature(string inReplyTo)
        {
            if (!inReplyTo.IsNullOrEmpty() && // Check if we got a non-empty in-reply-to
                inReplyTo.Contains("@") && // Check that the address is valid
                OutlookContext.Context.ProducteevManager.Providers.Any()) // Check that we got at least one service provider
            {
                // Check that the server name matches
                if (inReplyTo.StartsWith("no-reply+t-", StringComparison.OrdinalIgnoreCase) &&
                    inReplyTo.EndsWith("producteev.com", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Decodes the network and item id from a notification email data.
        /// </summary>
        /// <param name="dataStr">The data string encoded into the email address.</param>
        /// <param name="entryId">The EntryID of the email message to search in case of duplicates.</param>
        /// <returns>A Producteev specific object containing all the required data.</returns>
        private static ProducteevJViewItem DecodeProducteevNotificationItem(string dataStr, string entryId = null)
        {
            ProducteevJViewItem notificationItem = null;

            try
            {
                if (!dataStr.IsNullOrEmpty())
                {
                    //[NETWORK-ID]-[GENERAL-MODE]-[TASK-ID]-[ACTION-TYPE]-[OBJECT-ID]@[SERVER]
                    var addressParts = dataStr.Split('@');

                    // Ensure that we have more the one part, and that the email contains the data.
                    if (addressParts.Length == 2)
                    {
                        var dataParts = addressParts.First().Split('-');

                        // The task id is the third dash-separated field and must be exactly 24
                        // characters. Example: "n-g-<24 chars>-a-<24 chars>@server" yields both
                        // task id and selected item id.
                        if (dataParts.Length >= 3 && dataParts[2].Length == 24)
                        {
                            notificationItem = new ProducteevJViewItem();
                            notificationItem.TaskId = dataParts[2];
                            notificationItem.NetworkId = OutlookContext.Context.ProducteevManager.Providers
                                .Where(p => HoldsTask(p, notificationItem.TaskId)).Select(p => p.ProviderId).FirstOrDefault();
                            notificationItem.MailItemEntryId = entryId;

                            // The selected item id is optional; it is set only when a fifth field
                            // of 24 characters is present.
                            if (dataParts.Length >= 5 && dataParts[4].Length == 24)
                            {
                                notificationItem.SelectedItemId = dataParts[4];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse errors are logged and give null, so a bad address only means no preview.
                _log.Error("Failed parsing notification email address", ex);
            }

            return notificationItem;
        }

        /// <summary>
        /// Asks the provider for the task and waits for its answer: the address names no network.
        /// </summary>
        private static bool HoldsTask(ProducteevProvider provider, string taskId)
        {
            bool found = false;
            using (var answered = new ManualResetEvent(false))
            {
                provider.TaskService.GetTask(taskId, false, null, (json, exception) =>
                    {
                        found = json != null;
                        answered.Set();
                    });
                answered.WaitOne();
            }

            return found;
        }

        /// <summary>
        /// Parse jView content type ignore list.
        /// The jView content type allows the user to determine which message content type from Minevio will be shown in the JView preview.
        /// </summary>
        private static void ParseJViewContentTypeIgnoreList()
        {
            var jViewMsgTypesString = ConfigManager.GetSetting(SettingName.JViewContentTypeIgnoreList);

            if (jViewMsgTypesString != null)
            {
                // Parse message types
                foreach (var objTypeStr in jViewMsgTypesString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int intObjType;
                    if (int.TryParse(objTypeStr, out intObjType))
                    {
                        // Init hash set
                        if (_ignoredMailNotificationsContentTypes == null)
                        {
                            _ignoredMailNotificationsContentTypes = new HashSet<int>();
                        }

                        _ignoredMailNotificationsContentTypes.Add(intObjType);
                    }
                    else
                    {
                        _log.WarnFormat("Failed to parse {0} from JViewContentTypeIgnoreList", objTypeStr);
                    }
                }
            }
        }
    }
}
