/*
 * Adds post and discussion features to the Outlook explorer and inspector. It registers
 * command-bar or ribbon buttons depending on the Office version, a context-menu entry, a custom
 * inspector region and handlers for selection, provider and automation events. New discussions are
 * post items created in Drafts and stamped with MinevioPostBillingInfo in BillingInformation; that
 * prefix later decides where the region appears and which built-in ribbon parts are hidden.
 * Converting an email copies its subject, addresses, body and attachments into a new post item.
 * The attachments go to a cache folder named by a per-conversion GUID, which is held in a static
 * lock list. PostDiscussion validates and cleans the saved item, creates it through the provider
 * behind a cancelable wait form, then closes the inspector, raises events and moves the item to
 * Sent Mail.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Office.Common;
using Office.Common.CommandBarUtils;
using Office.Common.Interop;
using Office.Common.Ribbon;
using CommonUI;
using SolvaTra.Common;
using SolvaTra.Common.Config;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Exceptions;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions.Entities;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Mapi;
using SolvaTra.Outlook.Common.Strings;
using EltaRel.Components.Automation;
using EltaRel.Components.Post.Testing;
using EltaRel.Properties;
using EltaRel.UI;
using SolvaTra.Providers.Minevio;
using SolvatraRedLib;
using IMAPIFolder = SolvaTra.Outlook.Common.Interop.IMAPIFolder;
using MAPIPropertyTag = SolvaTra.Outlook.Common.Mapi.MAPIPropertyTag;
using FormWindowState = System.Windows.Forms.FormWindowState;

namespace EltaRel.Components.Post
{
    /// <summary>
    /// PostComponent is part of the postfeature
    /// </summary>
    internal sealed class PostComponent : ComponentBase
    {
        #region constans

        /// <summary>
        /// BillingInformation prefix that marks post items created by CreateNewPostItem.
        /// InjectRegionCheck, OnExplorerGetCallback and OnInspectorGetCallback test for it with
        /// StartsWith. After a successful post, PostSuccededHandleItem passes it to
        /// EncodeNotificationItem to build the item's new billing value.
        /// </summary>
        public const string MinevioPostBillingInfo = "MinevioPost";
        /// <summary>
        /// Prefix expected in the title attribute of an at-mention anchor, for example
        /// title="AtMention:&lt;guid&gt;". ReplaceAtMentions builds its pattern from it.
        /// </summary>
        public const string AtMentionScreenTipPrefix = "AtMention";

        /// <summary>
        /// Tags identifying the explorer command-bar controls. They are listed in
        /// _minevioButtonsTags so that OnMinevioProvidersChanged can find each control again in
        /// every explorer by tag.
        /// </summary>
        private const string DiscussionTag = "DiscussionTag";
        private const string PostActivityTag = "PostActivityTag";
        private const string DirectMessageTag = "DirectMessageTag";
        /// <summary>
        /// Tag of the explorer convert button. OnItemSelected also uses it through
        /// SetButtonEnableState to enable or disable that button in one explorer window.
        /// </summary>
        private const string ConvertToDiscussionTag = "35DAD06A-E19E-424C-8219-3E6671DDF038";

        #endregion constans

        #region Members

        /// <summary>
        /// The one open status update form, or null when none is open. OpenStatusUpdate reuses it
        /// instead of opening a second one, and OnStatusUpdateClose sets it back to null.
        /// </summary>
        private StatusUpdateForm _statusUpdateForm;
        /// <summary>
        /// Shared by the static PostDiscussion, both to read the post properties and to run
        /// CleanHtml. It is created in InitializeAsync and disposed and nulled in Dispose, so
        /// posting depends on InitializeAsync having run and Dispose not having run yet.
        /// </summary>
        private static HtmlParserHandler _htmlParser;
        /// <summary>
        /// Built on first use by ReplaceAtMentions and kept for all later calls.
        /// </summary>
        private static Regex _atMentionsRegex;

        #endregion

        #region Props

        public PostComponent()
        {
            // Sets a flag on the shared Outlook context when the component is constructed, so it
            // is already set before Initialize registers any UI.
            OutlookContext.Context.Capabilities.FetchBillingInfoForPost = true;
        }

        public override string Name
        {
            get { return "PostComponent"; }
        }

        /// <summary>
        /// Parent folder of the per-conversion attachment caches. HandleAttachments writes into a
        /// subfolder named by the conversion GUID, and ClearPostTempData deletes that subfolder
        /// once the post has been created.
        /// </summary>
        public static string AttachmentsCacheFolderPath
        {
            get { return Path.Combine(CommonUtils.BigAppDataPath, "AttachCache"); }
        }

        #endregion

        #region Methods

        public override void Initialize()
        {
            // The discussion region is attached only to inspectors for which InjectRegionCheck
            // returns true, that is, post items whose billing information starts with MinevioPost.
            OutlookContext.Context.CustomRegionsManager.AddCustomRegion<DiscussionInspectorRegion>(CustomInspectorRegionLocation.NewMessageInspectorTop, InjectRegionCheck);
            // Chooses the UI by Office version. Version 11 gets command-bar buttons only, in both
            // explorer and inspector. Version 12 keeps explorer command bars but adds inspector
            // ribbon buttons and hides built-in post ribbon groups. Any other version uses ribbons
            // throughout.
            switch (SolvaTraContext.Context.OfficeVersion)
            {
                case 11:
                    GenerateExplorerCommandBarButtons();
                    GenerateInspectorCommandBarsButtons();
                    break;

                case 12:
                    GenerateExplorerCommandBarButtons();
                    GenerateInspectorRibbonButtons();
                    HandleBuildinRibbonsForPost();
                    break;

                default:
                    GenerateExplorerRibbons();
                    GenerateInspectorRibbonButtons();
                    HandleBuildinRibbonsForPost();
                    break;
            }

            // Runs for every version; GenerateContextMenu checks its own settings and version.
            GenerateContextMenu();

            // These handlers are static or bound to this instance and stay subscribed until
            // Dispose removes them.
            OutlookContext.Context.GetEventHolder<ItemSelectedEventArgs>().Event += OnItemSelected;
            OutlookContext.Context.GetEventHolder<OpenDiscussionEventArgs>().Event += OnOpenDiscussionEvent;
            OutlookContext.Context.GetEventHolder<MinevioProvidersChangedEventArgs>().Event += OnMinevioProvidersChanged;

            OutlookContext.Context.GetEventHolder<AutomationCreateDiscussionEventArgs>().Event += OnAutomationCreateDiscussion;
            OutlookContext.Context.GetEventHolder<AutomationCreatePrivateDiscussionEventArgs>().Event += OnAutomationCreatePrivateDiscussion;
            OutlookContext.Context.GetEventHolder<AutomationCreateStatusUpdateEventArgs>().Event += OnAutomationStatusUpdate;
            OutlookContext.Context.GetEventHolder<AutomationCreateDirectMessageEventArgs>().Event += OnAutomationDirectMessage;
            OutlookContext.Context.GetEventHolder<AutomationConvertToDiscussionEventArgs>().Event += OnAutomationConvertToDiscussion;

            // The test button is added only when DisplayConvertTestMenu is set, since the setting
            // defaults to false. On 2010 and later it goes into the explorer ribbon group;
            // otherwise it becomes an explorer command-bar button.
            if (ConfigManager.IsSettingTrue(SettingName.DisplayConvertTestMenu, false))
            {
                if (SolvaTraContext.Is2010OrAbove())
                {
                    OutlookContext.Context.BarsManager.ExplorerRibbonMailMinevioGroup.AddButtonChild("Test Conversion", "Convert To Discussion Tester", true, CachedResources.Bars_ConvertEmail_16, unused => OnConvertToDiscussionTesterClick(), null, 98);
                }
                else
                {
                    OutlookContext.Context.BarsManager.AddCommandBarButtonToExplorer(null, "Test Conversion", "Convert To Discussion Tester",
                                                            unused => OnConvertToDiscussionTesterClick(),
                                                            null, MsoButtonStyle.msoButtonIconAndCaption, CachedResources.Bars_ConvertEmail_16);
                }
            }
        }

        /// <summary>
        /// Runs after Initialize. It creates the HTML parser that PostDiscussion needs. Old
        /// template cleanup is queued on the MAPI thread only while DeleteOldDiscussionsTemplates
        /// is below 1 (default 0); DeleteOldDiscussionsTemplate stores "1" after a full pass, so
        /// later starts skip it.
        /// </summary>
        public override void InitializeAsync()
        {
            _htmlParser = new HtmlParserHandler();
            if (ConfigManager.GetInt(SettingName.DeleteOldDiscussionsTemplates, 0) < 1)
            {
                MapiHelper.InvokeOnMapiAsync("DeleteOldDiscussionsTemplate", DeleteOldDiscussionsTemplate);
            }
        }

        /// <summary>
        /// Returns true only when the provider created the item. It returns false when the user
        /// declines an attachment limit or cancels the wait form. It throws PostDiscussionException
        /// for a validation message and SolvaTraException when the stored provider id is unknown,
        /// and rethrows any exception raised during the background create.
        /// </summary>
        public static bool PostDiscussion(IPostItem postItem, Dictionary<Guid, AtMention> guid2Mentions = null)
        {
            bool result = false;

            using (NDC.Push("PostDiscussion"))
            using (ODC odc = new ODC("PostDiscussion"))
            {
                // The properties below are read from the RDO object rather than from the Outlook
                // item, so the item is saved first.
                postItem.Save();

                using (var rdoPostItem = MapiHelper.GetRdoItemFromOutlookItem<RDOPostItem>(postItem))
                {
                    // The runtime type of the result (CreateItemProperties, ReplyItemProperties or
                    // ConvertedDiscussionProperties) drives the branches in ValidatePostItem,
                    // ValidateAttachmentsLimits, UpdateCategories, ClearPostTempData and
                    // PostSucceded.
                    var discussionProperties = PostUtils.GetPropertiesForPostDiscussion(rdoPostItem.ComObject, _htmlParser);

                    // A null or empty result means every check in ValidatePostItem passed.
                    var validationMessage = ValidatePostItem(discussionProperties);
                    if (!validationMessage.IsNullOrEmpty())
                    {
                        throw new PostDiscussionException(validationMessage);
                    }

                    // Mentions are replaced only when there is a body and at least one mention
                    // entry; otherwise the body keeps its anchors unchanged.
                    if (!string.IsNullOrEmpty(discussionProperties.HtmlBody) && guid2Mentions != null && guid2Mentions.Any())
                    {
                        discussionProperties.HtmlBody = ReplaceAtMentions(discussionProperties.HtmlBody, guid2Mentions);
                    }

                    // The provider comes from the id stored on the item. A null result means that
                    // instance is no longer registered, so the message asks the user to pick
                    // another one.
                    var serviceProvider = SolvaTraContext.Context.ProvidersManager.GetProviderById(discussionProperties.ServiceProviderId);
                    if (serviceProvider == null)
                    {
                        throw new SolvaTraException(OStrings.Post_SelectDifferentInstanceMessage);
                    }

                    
                    // This may show dialogs and may strip attachments from discussionProperties
                    // when the user chooses to post without them. False means the user cancelled
                    // or a hard limit was hit.
                    if (!ValidateAttachmentsLimits(discussionProperties, serviceProvider))
                    {
                        _log.Info("Post canceled because attachment limit verification");
                        return result;
                    }

                    // Cleaning runs after mention replacement, so the mention HTML inserted above
                    // also passes through CleanHtml.
                    discussionProperties.HtmlBody = _htmlParser.CleanHtml(discussionProperties.HtmlBody);

                    // The same handle is given to the wait form and to the service calls, and its
                    // IsCanceled flag is read after the form closes.
                    var operationHandle = new OperationHandle();
                    MinevioObjectId discussionObjectId = null;
                    // Captured before the request is sent. PostSucceded passes it on so that a
                    // stream refresh starts from this moment.
                    DateTime postCreationTime = DateTime.UtcNow;
                    // The wait form returns the exception thrown inside the work instead of
                    // throwing it. The steps must stay in this order: UpdateCategories needs the
                    // id returned by CreateItem, and the cache folder is deleted only after both
                    // steps succeed.
                    var exception = WaitFormHandler.RunWithCancelableWaitForm(OStrings.Post_WaitWhilePosting, () =>
                    {
                        discussionObjectId = serviceProvider.ContentService.CreateItem(discussionProperties, operationHandle);
                        UpdateCategories(discussionProperties, serviceProvider, discussionObjectId, operationHandle);
                        ClearPostTempData(discussionProperties);
                    }, operationHandle);

                    // Cancellation is tested before the exception, so a cancelled run returns
                    // false even if the work also failed.
                    if (operationHandle.IsCanceled)
                    {
                        _log.Info("Post canceled");
                        return result;
                    }

                    if (exception != null)
                    {
                        throw exception;
                    }

                    odc.Successful = true;

                    result = true;

                    // The inspector is closed asynchronously, while the events and the move to
                    // Sent Mail below run straight away on this thread.
                    CloseItemInspectorAsync(postItem);

                    PostSucceded(discussionProperties, discussionObjectId, postCreationTime);
                    PostSuccededHandleItem(rdoPostItem.ComObject, discussionObjectId, serviceProvider);
                }
            }

            return result;
        }

        /// <summary>
        /// Removes a conversion GUID from the lock list, checking again under the lock. A GUID that
        /// is not in the list leaves the list unchanged.
        /// </summary>
        public static void UnlockConvertedEmailGuid(string guid)
        {
            if (_lockedEmailsGuid.Contains(guid))
            {
                lock (_lockedEmailsGuid)
                {
                    if (_lockedEmailsGuid.Contains(guid))
                    {
                        _lockedEmailsGuid.Remove(guid);
                    }
                }
            }
        }

        public override void Dispose()
        {
            // After this, _htmlParser is null, so a later PostDiscussion call cannot parse or
            // clean HTML.
            _htmlParser.SafeDispose();
            _htmlParser = null;
            OutlookContext.Context.GetEventHolder<OpenDiscussionEventArgs>().Event -= OnOpenDiscussionEvent;
            OutlookContext.Context.GetEventHolder<ItemSelectedEventArgs>().Event -= OnItemSelected;
            
            OutlookContext.Context.GetEventHolder<AutomationCreateDiscussionEventArgs>().Event -= OnAutomationCreateDiscussion;
            OutlookContext.Context.GetEventHolder<AutomationCreatePrivateDiscussionEventArgs>().Event -= OnAutomationCreatePrivateDiscussion;
            OutlookContext.Context.GetEventHolder<AutomationCreateStatusUpdateEventArgs>().Event -= OnAutomationStatusUpdate;
            OutlookContext.Context.GetEventHolder<AutomationCreateDirectMessageEventArgs>().Event -= OnAutomationDirectMessage;
            OutlookContext.Context.GetEventHolder<AutomationConvertToDiscussionEventArgs>().Event -= OnAutomationConvertToDiscussion;
        }

        #region private methods

        #region GenerateBars

        /// <summary>
        /// Places the create buttons by the count that BarsManager reports. With more than one, a
        /// popup menu is added under CreateMenuCommandBarTag and the buttons go into it. With
        /// exactly one, they go straight onto the explorer bar with the single-button captions.
        /// With zero, barName stays null. The convert button is always added straight to the
        /// explorer.
        /// </summary>
        private void GenerateExplorerCommandBarButtons()
        {
            string barName = null;
            var isSingleButton = false;
            int creatButtonsCount = OutlookContext.Context.BarsManager.CommandBarCreateButtonCount();
            if (creatButtonsCount > 1)
            {
                barName = OutlookContext.Context.BarsManager.CreateMenuCommandBarTag;
                OutlookContext.Context.BarsManager.AddCommandBarPopupToExplorer(OutlookContext.Context.BarsManager.CreateMenuCommandBarTag,
                                                                      OStrings.Post_CreateCaption, OStrings.Post_CreateTooltip,
                                                                      OnCommandBarCreated);
            }
            else if (creatButtonsCount == 1)
            {
                isSingleButton = true;
                barName = OutlookContext.Context.BarsManager.ExplorerCommandBarName;
            }

            // Each Disable* property reads its machine setting again every time it is accessed.
            if (!DisablePublicDiscussion)
            {
                string buttonTitle = isSingleButton ? OStrings.O_Post_PublicDiscussion_SingleBarButton : OStrings.O_Post_PublicDiscussion_BarButton;
                OutlookContext.Context.BarsManager.AddCommandBarButton(barName
                                                         , DiscussionTag
                                                         , buttonTitle, OStrings.O_Post_PublicDiscussion_BarToolTip,
                                                         unused => OpenNewDiscussion(DiscussionType.Public), OnCommandBarCreated,
                                                         MsoButtonStyle.msoButtonIconAndCaption, CachedResources.Bars_Discussion_16);
            }
            
            if (!DisableStatusUpdate)
            {
                string buttonTitle = isSingleButton ? OStrings.O_Post_StatusUpdate_SingleBarButton : OStrings.O_Post_StatusUpdate_BarButton;
                OutlookContext.Context.BarsManager.AddCommandBarButton(barName
                                                         , PostActivityTag
                                                         , buttonTitle, OStrings.O_Post_StatusUpdate_BarToolTip,
                                                         args => OpenStatusUpdate(), OnCommandBarCreated,
                                                         MsoButtonStyle.msoButtonIconAndCaption, CachedResources.Bars_StatusUpdate_16);
            }

            if (!DisableDirectMessage)
            {
                string buttonTitle = isSingleButton ? OStrings.O_Post_DirectMessage_SingleBarButton : OStrings.O_Post_DirectMessage_BarButton;
                OutlookContext.Context.BarsManager.AddCommandBarButton(barName
                                                         , DirectMessageTag
                                                         , buttonTitle, OStrings.O_Post_DirectMessage_BarToolTip,
                                                         args => OpenDirectMessage(), OnCommandBarCreated,
                                                         MsoButtonStyle.msoButtonIconAndCaption, CachedResources.Bars_DirectMessage_16);
            }
            
            // Created disabled by OnConvertToDiscussionCreated. OnItemSelected enables it once a
            // mail item is selected in that explorer.
            if (!DisableConvertToDiscussion)
            {
                OutlookContext.Context.BarsManager.AddCommandBarButtonToExplorer(ConvertToDiscussionTag
                                                           , OStrings.O_Post_ConvertDiscussion_BarButton, OStrings.O_Post_ConvertDiscussion_BarToolTip,
                                                           args => ConvertToDiscussionClicked(false), OnConvertToDiscussionCreated,
                                                           MsoButtonStyle.msoButtonIconAndCaption, CachedResources.Bars_ConvertEmail_16);
            }
        }

        /// <summary>
        /// Creation callback for the create buttons; they start enabled whatever is selected.
        /// </summary>
        private static void OnCommandBarCreated(CommandBarCreatedArgs args)
        {
            args.Control.Enabled = true;
        }

        /// <summary>
        /// The convert button starts disabled until OnItemSelected sees a mail item.
        /// </summary>
        private static void OnConvertToDiscussionCreated(CommandBarCreatedArgs args)
        {
            args.Control.Enabled = false;
        }

        private void GenerateInspectorCommandBarsButtons()
        {
            if (!DisableConvertToDiscussion)
            {
                OutlookContext.Context.BarsManager.AddCommandBarButtonToInspector(null
                                                           , OStrings.O_Post_ConvertDiscussion_BarButton, OStrings.O_Post_ConvertDiscussion_BarToolTip,
                                                          args => ConvertToDiscussionClicked(true), OnConvertToDiscussionInspectorCreated,
                                                           MsoButtonStyle.msoButtonIconAndCaption, CachedResources.Bars_ConvertEmail_16);
            }
        }

        /// <summary>
        /// For this inspector button, args.Window holds a tuple of inspector, mail item and flag,
        /// and the button is shown only when the third item is true. Any other window type makes
        /// the cast throw.
        /// </summary>
        private static void OnConvertToDiscussionInspectorCreated(CommandBarCreatedArgs args)
        {
            args.Control.Visible = ((Tuple<IInspector, IMailItem, bool>)args.Window).Item3;
        }

        /// <summary>
        /// Ribbon version of the inspector convert button. Visibility comes from
        /// BarsUtils.CheckMinevioFeaturesVisibility, and the control is kept in
        /// _minevioFeaturesButtons so a provider change can invalidate it.
        /// </summary>
        private void GenerateInspectorRibbonButtons()
        {
            if (!DisableConvertToDiscussion)
            {
                var ribbonInspectorConvertToDiscussion = OutlookContext.Context.BarsManager.InspectorActionsReadGroup.AddButtonChild(OStrings.O_Post_ConvertDiscussion_BarButton,
                                                        OStrings.O_Post_ConvertDiscussion_BarToolTip, true, CachedResources.Bars_ConvertEmail_32,
                                                        args => ConvertToDiscussionClicked(true), BarsUtils.CheckMinevioFeaturesVisibility);
                ribbonInspectorConvertToDiscussion.AddPropertyCallback(RibbonPropertiesCallback.Visible);

                _minevioFeaturesButtons.Add(ribbonInspectorConvertToDiscussion);
            }
        }

        /// <summary>
        /// The ribbon create-button count decides placement and captions. For example, with a count
        /// of 3 isSingleButton is true, so the buttons go into ExplorerRibbonCreateGallery with the
        /// _BarButton captions. With a count of 1 it is false, so they go into
        /// ExplorerRibbonMailMinevioGroup with the _SingleBarButton captions. With 0, no buttons
        /// are added.
        /// </summary>
        private void GenerateExplorerRibbons()
        {
            int creatButtonsCount = OutlookContext.Context.BarsManager.RibbonCreateButtonCount();
            var isSingleButton = creatButtonsCount > 1;
            var ribbonCreate = isSingleButton ? OutlookContext.Context.BarsManager.ExplorerRibbonCreateGallery : OutlookContext.Context.BarsManager.ExplorerRibbonMailMinevioGroup;
            if (creatButtonsCount > 0)
            {
                if (!DisablePublicDiscussion)
                {
                    var buttonTitle = isSingleButton ? OStrings.O_Post_PublicDiscussion_BarButton : OStrings.O_Post_PublicDiscussion_SingleBarButton;
                    var publicDisscussionButton = ribbonCreate.AddButtonChild(buttonTitle,
                                                              OStrings.O_Post_PublicDiscussion_BarToolTip, false, CachedResources.Bars_Discussion_16,
                                                              unused => OpenNewDiscussion(DiscussionType.Public), BarsUtils.CheckMinevioFeaturesVisibility,
                                                              1);
                    publicDisscussionButton.AddPropertyCallback(RibbonPropertiesCallback.Visible);
                    _minevioFeaturesButtons.Add(publicDisscussionButton);
                }

                // Unlike the other buttons, this one registers both Enabled and Visible callbacks,
                // and OnConvertToDiscussionGetEnableCallback answers both.
                if (!DisableConvertToDiscussion)
                {
                    var buttonTitle = OStrings.O_Post_ConvertDiscussion_BarButton;
                    var convertButton = ribbonCreate.AddButtonChild(   buttonTitle,
                                                   OStrings.O_Post_ConvertDiscussion_BarToolTip, false, CachedResources.Bars_ConvertEmail_16,
                                                   unused => ConvertToDiscussionClicked(false), OnConvertToDiscussionGetEnableCallback,
                                                   3);
                    convertButton.AddPropertyCallback(RibbonPropertiesCallback.Enabled);
                    convertButton.AddPropertyCallback(RibbonPropertiesCallback.Visible);
                    _minevioFeaturesButtons.Add(convertButton);
                }

                if (!DisableStatusUpdate)
                {
                    var buttonTitle = isSingleButton ? OStrings.O_Post_StatusUpdate_BarButton : OStrings.O_Post_StatusUpdate_SingleBarButton;
                    var statusUpdateButton = ribbonCreate.AddButtonChild(buttonTitle,
                                                               OStrings.O_Post_StatusUpdate_BarToolTip, false, CachedResources.Bars_StatusUpdate_16,
                                                               unused => OpenStatusUpdate(), BarsUtils.CheckMinevioFeaturesVisibility,
                                                               20);
                    statusUpdateButton.AddPropertyCallback(RibbonPropertiesCallback.Visible);
                    _minevioFeaturesButtons.Add(statusUpdateButton);
                }

                if (!DisableDirectMessage)
                {
                    var buttonTitle = isSingleButton ? OStrings.O_Post_DirectMessage_BarButton : OStrings.O_Post_DirectMessage_SingleBarButton;
                    var directMessage = ribbonCreate.AddButtonChild(buttonTitle,
                                                               OStrings.O_Post_DirectMessage_BarToolTip, false, CachedResources.Bars_DirectMessage_16,
                                                               unused => OpenDirectMessage(), BarsUtils.CheckMinevioFeaturesVisibility,
                                                               21);
                    directMessage.AddPropertyCallback(RibbonPropertiesCallback.Visible);
                    _minevioFeaturesButtons.Add(directMessage);
                }
            }
        }

        /// <summary>
        /// For Enabled, it returns whether the current explorer item's message class is a mail
        /// class. For every other property, including Visible, it defers to the shared visibility
        /// check.
        /// </summary>
        private static object OnConvertToDiscussionGetEnableCallback(RibbonCallbackArgs args)
        {
            if (args.Property == RibbonPropertiesCallback.Enabled)
            {
                var explorerContext = OutlookHelper.GetExplorerContext(args.Control);
                return OutlookHelper.IsMailItem(explorerContext.CurrentItemMessageClass);
            }

            return BarsUtils.CheckMinevioFeaturesVisibility(args);
        }

        /// <summary>
        /// Registers built-in post read and compose ribbon groups and tabs with callbacks that
        /// return false (hidden) for post items carrying the MinevioPostBillingInfo prefix, so
        /// those standard controls disappear only for items created here. On 2010 and later the
        /// explorer's GroupMailRespond group is handled the same way.
        /// </summary>
        private static void HandleBuildinRibbonsForPost()
        {
            if (SolvaTraContext.Is2010OrAbove())
            {
                OutlookContext.Context.BarsManager.ExplorerRibbonMailTab.AddBuiltInChild(RibbonControlType.Group, "GroupMailRespond", null, OnExplorerGetCallback).AddPropertyCallback(RibbonPropertiesCallback.Visible);
            }

            // read
            var readPostRoot = OutlookContext.Context.BarsManager.AddRibbonRoot("Microsoft.Outlook.Post.Read", RibbonControlType.Ribbon);
            var readPostMenu = readPostRoot.AddChild(RibbonControlType.AppMenu);
            var readPostTab = readPostMenu.AddBuiltInChild(RibbonControlType.Tab, "TabReadMessage");
            
            readPostTab.AddBuiltInChild(RibbonControlType.Group, "GroupRespond", null, OnInspectorGetCallback).AddPropertyCallback(RibbonPropertiesCallback.Visible);
            readPostMenu.AddBuiltInChild(RibbonControlType.Tab, "TabOptions", null, OnInspectorGetCallback).AddPropertyCallback(RibbonPropertiesCallback.Visible);

            // compose
            var composePostRoot = OutlookContext.Context.BarsManager.AddRibbonRoot("Microsoft.Outlook.Post.Compose", RibbonControlType.Ribbon);
            var composePostMenu = composePostRoot.AddChild(RibbonControlType.AppMenu);
            
            var composePostTab = composePostMenu.AddBuiltInChild(RibbonControlType.Tab, "TabNewMailMessage");
            composePostTab.AddBuiltInChild(RibbonControlType.Group, "GroupMessageOptions", null, OnInspectorGetCallback).AddPropertyCallback(RibbonPropertiesCallback.Visible);
            composePostTab.AddBuiltInChild(RibbonControlType.Group, "GroupSend", null, OnInspectorGetCallback).AddPropertyCallback(RibbonPropertiesCallback.Visible);
            composePostTab.AddBuiltInChild(RibbonControlType.Group, "GroupFields", null, OnInspectorGetCallback).AddPropertyCallback(RibbonPropertiesCallback.Visible);
            
            composePostMenu.AddBuiltInChild(RibbonControlType.Tab, "TabOptions", null, OnInspectorGetCallback).AddPropertyCallback(RibbonPropertiesCallback.Visible);
        }

        /// <summary>
        /// Shown unless the selected post's billing info starts with the prefix. A null or empty
        /// value keeps the group visible.
        /// </summary>
        private static object OnExplorerGetCallback(RibbonCallbackArgs args)
        {
            var billingInfo = OutlookHelper.GetExplorerContext(args.Control).CurrentPostItemBillingInfo;
            return billingInfo.IsNullOrEmpty() || !billingInfo.StartsWith(PostComponent.MinevioPostBillingInfo);
        }

        /// <summary>
        /// The answer is cached per inspector in the nullable IsMinevioPostItem, so the COM item is
        /// read only on the first callback for that inspector and later callbacks return the cached
        /// value.
        /// </summary>
        private static object OnInspectorGetCallback(RibbonCallbackArgs args)
        {
            var inspectorContext = OutlookHelper.GetInspectorContext(args.Control);
            if (inspectorContext.IsMinevioPostItem != null) return !inspectorContext.IsMinevioPostItem.Value;

            // Both COM objects are wrapped so they are released once the flag has been computed.
            using (var inspector = ComReleaser.Create((IInspector)args.Control.Context))
            using (var item = ComReleaser.Create(inspector.ComObject.CurrentItem))
            {
                inspectorContext.IsMinevioPostItem = (item.ComObject is IPostItem) && (((IPostItem) item.ComObject).BillingInformation).StartsWith(PostComponent.MinevioPostBillingInfo);
            }
            return !inspectorContext.IsMinevioPostItem.Value;
        }

        /// <summary>
        /// Nothing is added when conversion or context menus are disabled. On 2010 and later the
        /// entry goes into the ribbon mail-item context menu; otherwise it goes through
        /// ContextMenuManager, except on 2003, where no entry is added.
        /// </summary>
        private void GenerateContextMenu()
        {
            if (DisableConvertToDiscussion || ConfigManager.IsSettingTrue(MachineSetting.DisableContextMenus)) return;

            if (SolvaTraContext.Is2010OrAbove())
            {
                IRibbonControlItem itemOptions = OutlookContext.Context.BarsManager.MailItemContextMenu.AddButtonChild(OStrings.O_Post_ConvertDiscussion_BarButton,
                                                                              OStrings.O_Post_ConvertDiscussion_BarToolTip, false,
                                                                              CachedResources.Bars_ConvertEmail_16, ConvertItemToDiscussionRibbon,
                                                                              ConvertItemToDiscussionRibbonGetProperty, 0);
                itemOptions.AddPropertyCallback(RibbonPropertiesCallback.Visible);
            }
            else
            {
                if (!SolvaTraContext.Is2003())
                {
                    OutlookContext.Context.ContextMenuManager.AddContextMenuButton(OStrings.O_Post_ConvertDiscussion_BarButton,
                                                             ConvertItemToDiscussion, ContextMenuButtonPredicate, CachedResources.Bars_ConvertEmail_16);
                }
            }
        }

        /// <summary>
        /// Only the first selected item is converted; COM selection indexes start at 1.
        /// </summary>
        private void ConvertItemToDiscussionRibbon(RibbonActionArgs args)
        {
            using (var selection = ComReleaser.Create((ISelection)args.Control.Context))
            using (var item = ComReleaser.Create(selection.ComObject[1]))
            {
                ConvertItemToDiscussion(item.ComObject);
            }
        }

        /// <summary>
        /// Legacy context-menu predicate: the entry is hidden when HideMenuItems is set and
        /// otherwise shown only for mail items.
        /// </summary>
        private static bool ContextMenuButtonPredicate(object item)
        {
            if (ConfigManager.IsSettingTrue(MachineSetting.HideMenuItems, false))
            {
                return false;
            }
            return OutlookHelper.IsMailItem(item);
        }

        /// <summary>
        /// The explorer is reached through the selection's Parent. The entry is visible only when
        /// HideMenuItems is off, that explorer's current folder is not the application folder, and
        /// the first selected item is a mail item.
        /// </summary>
        private static object ConvertItemToDiscussionRibbonGetProperty(RibbonCallbackArgs args)
        {
            if (ConfigManager.IsSettingTrue(MachineSetting.HideMenuItems, false))
            {
                return false;
            }

            using (var selection = ComReleaser.Create((ISelection)args.Control.Context))
            using (var explorer = ComReleaser.Create((IExplorer)selection.ComObject.Parent))
            using (var item = ComReleaser.Create(selection.ComObject[1]))
            {
                return OutlookContext.Context.GetExplorerContext(explorer.ComObject.GetWindowHandleId()).CurrentFolderIdentity != OutlookFolderIdentity.MinevioApplicationFolder
                    && OutlookHelper.IsMailItem(item.ComObject);
            }
        }

        #endregion

        #region event handlers
        /// <summary>
        /// Invalidating each stored ribbon control makes its Visible callback run again. Before
        /// 2010, every explorer's command-bar controls are looked up by tag instead and shown or
        /// hidden from HideMenuItems; tags missing in a window are skipped.
        /// </summary>
        private void OnMinevioProvidersChanged(object sender, MinevioProvidersChangedEventArgs e)
        {
            foreach (var button in _minevioFeaturesButtons)
            {
                button.Invalidate();
            }

            if (SolvaTraContext.IsBefore2010())
            {
                foreach (var explorerContext in OutlookContext.Context.ExplorerContexts)
                {
                    foreach (var tag in _minevioButtonsTags)
                    {
                        var button = OutlookContext.Context.BarsManager.GetCommandBarControl(tag, explorerContext.ExplorerHandle);
                        if (button != null)
                        {
                            button.Visible = !ConfigManager.IsSettingTrue(MachineSetting.HideMenuItems, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ignores null or empty GUIDs. The second Contains check under the lock keeps a GUID from
        /// being added twice.
        /// </summary>
        private static void LockConvertedEmailGuid(string guid)
        {
            if (string.IsNullOrEmpty(guid)) return;
            if (!_lockedEmailsGuid.Contains(guid))
            {
                lock (_lockedEmailsGuid)
                {
                    if (!_lockedEmailsGuid.Contains(guid))
                    {
                        _lockedEmailsGuid.Add(guid);
                    }
                }
            }
        }

        /// <summary>
        /// Converted emails have two sets of attachments, CommentAttachments and Attachments, and
        /// both are checked against PostAttachmentLimit. Too many comment attachments always
        /// cancels. Too many email attachments lets the user drop all of them. For example, with a
        /// limit of 10 and 12 email attachments, choosing button 1 empties Attachments and the size
        /// loop below then has nothing to check. Oversized email attachments can be dropped one by
        /// one; any other failure returns false.
        /// </summary>
        private static bool ValidateAttachmentsLimits(BaseItemProperties discussionProperties, IMinevioServiceProvider serviceProvider)
        {
            var convertedDiscussionProperties = discussionProperties as ConvertedDiscussionProperties;
            if (convertedDiscussionProperties != null)
            {
                var commentAttachmentLimit = serviceProvider.SbsServerInfo.PostAttachmentLimit;
                if (convertedDiscussionProperties.CommentAttachments.Length > commentAttachmentLimit)
                {
                    MessageBox.ShowError(OStrings.Post_MaxAttachmentsMessage,
                                         new Dictionary<int, string> { 
                                                { 0, OStrings.Post_CancelPost } 
                                                },
                                         commentAttachmentLimit, convertedDiscussionProperties.CommentAttachments.Length);
                    return false;
                }

                // The email's own attachments are checked against the same PostAttachmentLimit as
                // the comment attachments.
                if (convertedDiscussionProperties.Attachments.Length > commentAttachmentLimit)
                {
                    int buttonResult = MessageBox.ShowError(OStrings.Post_ConvertMaxAttachMessage,
                                         new Dictionary<int, string> { 
                                                { 1, OStrings.Post_PostWithoutAttachmentsButton },
                                                { 0, OStrings.Post_CancelPost } 
                                                },
                                         commentAttachmentLimit, convertedDiscussionProperties.Attachments.Length);

                    if (buttonResult == 1)
                    {
                        convertedDiscussionProperties.Attachments = new SolvaTraAttachment[0];
                    }
                    else
                    {
                        return false;
                    }
                }

                foreach (var commentAttachment in convertedDiscussionProperties.CommentAttachments)
                {
                    if (commentAttachment.FileSize > serviceProvider.SbsServerInfo.MaxFileSize)
                    {
                        MessageBox.ShowError(OStrings.Post_AttachMaxSizeMessage,
                           new Dictionary<int, string> { { 0, OStrings.Post_CancelPost } },
                           commentAttachment.FileName);
                        return false;
                    }

                    if (!DisplayErrorWhenImageIsNotAllowedInComments(commentAttachment, serviceProvider)) return false;
                }

                // Files the user agrees to drop are collected first and removed in one pass after
                // the loop. Except returns distinct elements, so a repeated attachment reference
                // ends up only once.
                var attachmentToRemove = new List<SolvaTraAttachment>();
                foreach (var attachment in convertedDiscussionProperties.Attachments)
                {
                    if (attachment.FileSize > serviceProvider.SbsServerInfo.MaxFileSize)
                    {
                        var buttonResult = MessageBox.ShowError(OStrings.Post_ConvertAttachMaxSizeMessage,
                           new Dictionary<int, string> { 
                                { 1, OStrings.Post_PostWithout }, 
                                { 0, OStrings.Post_CancelPost } 
                           },
                           attachment.FileName);
                        if (buttonResult == 1)
                        {
                            attachmentToRemove.Add(attachment);
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                if (!attachmentToRemove.IsNullOrEmpty())
                {
                    convertedDiscussionProperties.Attachments = convertedDiscussionProperties.Attachments
                        .Except(attachmentToRemove).ToArray();
                }
            }
            else
            {
                // Posts that are not conversions have a single attachment list. The count limit,
                // the size limit and the image rule each cancel the post on failure.
                if (serviceProvider.SbsServerInfo.PostAttachmentLimit < discussionProperties.Attachments.Length)
                {
                    MessageBox.ShowError(
                        OStrings.Post_MaxAttachmentCountMessage,
                        new Dictionary<int, string> {{0, OStrings.Post_CancelPost}},
                        serviceProvider.SbsServerInfo.PostAttachmentLimit,
                        discussionProperties.Attachments.Length);
                    return false;
                }

                foreach (var attachment in discussionProperties.Attachments)
                {
                    if (attachment.FileSize > serviceProvider.SbsServerInfo.MaxFileSize)
                    {
                        MessageBox.ShowError(OStrings.Post_AttachMaxSizeMessage,
                           new Dictionary<int, string> { 
                                { 1, OStrings.Post_PostWithoutAttachmentsButton },
                                { 0, OStrings.Post_CancelPost } 
                                },
                           attachment.FileName);
                        return false;
                    }

                    if (!DisplayErrorWhenImageIsNotAllowedInComments(attachment, serviceProvider)) return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false after showing an error when the attachment's perceived type is Image and
        /// the server reports that images are not allowed in comments; otherwise it returns true.
        /// </summary>
        private static bool DisplayErrorWhenImageIsNotAllowedInComments(SolvaTraAttachment attachment, IMinevioServiceProvider minevioServiceProvider)
        {
            if (attachment.PerceivedType == PerceivedType.Image && !minevioServiceProvider.SbsServerInfo.CanInsertImageInComment)
            {
                MessageBox.ShowError(OStrings.Post_AttachmentCommentImagesNotAllowed,
                   new Dictionary<int, string> { 
                        { 0, OStrings.Post_CancelPost } 
                        },
                   attachment.FileName);
                return false;
            }
            return true;
        }

        private static void OnOpenDiscussionEvent(object sender, OpenDiscussionEventArgs e)
        {
            // Forwards the type, subject and extra user properties carried by the event.
            OpenNewDiscussion(e.DiscussionType, e.Subject, e.ExtraParams);
        }

        /// <summary>
        /// The default-provider check is skipped only for ReplyFromPreview. The type and each extra
        /// parameter are written as user properties before the item is displayed, and a missing
        /// subject is replaced by GetDefaultSubject. Exceptions are logged and not rethrown, so
        /// callers get no failure signal.
        /// </summary>
        private static void OpenNewDiscussion(DiscussionType type, string subject = null, Dictionary<PostPropertyNames, string> extraParams = null)
        {
            if (type != DiscussionType.ReplyFromPreview && !ConnectivityHelper.CheckDefaultProvider())
            {
                _log.Info("No provider available. Can't open new discussion");
                return;
            }

            using (NDC.Push("OpenNewDiscussion"))
            using (ODC odc = new ODC("OpenNewDiscussion", type.ToString()))
            {
                try
                {
                    _log.Info("Create new post item for new discussion...");

                    using (var newPostItemComReleaser = CreateNewPostItem())
                    {
                        var newPostItem = newPostItemComReleaser.ComObject;

                        _log.Debug("Set item user properties...");
                        UserPropertiesHelper.SetUserPropertyValue(newPostItem, PostPropertyNames.DiscussionType, type.ToString());
                        if (extraParams != null)
                        {
                            foreach (var param in extraParams)
                            {
                                UserPropertiesHelper.SetUserPropertyValue(newPostItem, param.Key, param.Value);
                            }
                        }

                        if (subject.IsNullOrEmpty())
                        {
                            subject = GetDefaultSubject(type);
                        }
                        _log.Debug("Set post item data and display inspector...");
                        newPostItem.Subject = subject;
                        newPostItem.HTMLBody = string.Empty;
                        newPostItem.SetBodyFormat((int)OlBodyFormat.olFormatHTML);
                        newPostItem.Display();

                        odc.Successful = true;
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Error", ex);
                }
            }
        }

        /// <summary>
        /// On 2003 the post is created from the embedded MinevioTemplate.oft, written to a
        /// temporary file; otherwise it is added to the Drafts items as IPM.Post. Stamping
        /// MinevioPostBillingInfo is what later lets InjectRegionCheck attach the discussion
        /// region. The caller owns the returned releaser and must dispose it.
        /// </summary>
        private static ComReleaser<IPostItem> CreateNewPostItem()
        {
            IPostItem newPostItem;
            using (var draftsFolder = GetDraftsFolder())
            {
                if (SolvaTraContext.Is2003())
                {
                    using (var file = TempFileHandler.GetByFileName("MinevioTemplate.oft"))
                    {
                        File.WriteAllBytes(file.FilePath, Resources.MinevioTemplate);
                        newPostItem = (IPostItem)OutlookContext.Context.HostApplication.CreateItemFromTemplate(file.FilePath, draftsFolder.ComObject);
                    }
                }
                else
                {
                    using (var drafsFolderItems = ComReleaser.Create(draftsFolder.ComObject.Items))
                    {
                        newPostItem = (IPostItem)drafsFolderItems.ComObject.Add("IPM.Post");
                    }
                }
            }

            if (newPostItem != null)
            {
                UserPropertiesHelper.InitializeUserProperties(newPostItem);
                newPostItem.BillingInformation = MinevioPostBillingInfo;
            }

            return ComReleaser.Create(newPostItem);
        }

        /// <summary>
        /// Returns true only after the copy has been saved and displayed, and false when no item
        /// could be created or an exception occurred. Only user properties with a non-empty value
        /// are copied.
        /// </summary>
        public static bool OpenCopyOfItem(IPostItem originalPostItem)
        {
            try
            {
                using (ODC odc = new ODC("OpenCopyOfItem"))
                using (var newPostItemComReleaser = CreateNewPostItem())
                {
                    if (newPostItemComReleaser.HasComObject)
                    {
                        var newPostItem = newPostItemComReleaser.ComObject;

                        foreach (PostPropertyNames propertyName in Enum.GetValues(typeof(PostPropertyNames)))
                        {
                            string propertyValue = UserPropertiesHelper.GetUserPropertyValue(originalPostItem, propertyName);
                            if (!propertyValue.IsNullOrEmpty())
                            {
                                UserPropertiesHelper.SetUserPropertyValue(newPostItem, propertyName, propertyValue);
                            }
                        }

                        // Written after the copy loop, so it overrides any IsCopyItem value copied
                        // from the original.
                        UserPropertiesHelper.SetUserPropertyValue(newPostItem, PostPropertyNames.IsCopyItem, bool.FalseString);

                        newPostItem.Subject = originalPostItem.Subject;
                        newPostItem.HTMLBody = originalPostItem.HTMLBody;
                        newPostItem.SetBodyFormat((int)OlBodyFormat.olFormatHTML);

                        //Open copy of post item as a new discussion item
                        newPostItem.Save();
                        newPostItem.Display();

                        odc.Successful = true;
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("Failed creating a copy of item", e);
            }
            return false;
        }

        /// <summary>
        /// Only ConvertEmail gets its own title; every other type, Private included, gets the
        /// public discussion title.
        /// </summary>
        private static string GetDefaultSubject(DiscussionType discussionType)
        {
            switch (discussionType)
            {
                case DiscussionType.ConvertEmail:
                    return OStrings.O_Post_ConvertDiscussion_New_Title;
                default:
                    return OStrings.O_Post_PublicDiscussion_New_Title;
            }
        }

        /// <summary>
        /// One new GUID per conversion links the attachment cache folder, the ConvertedMailGuid
        /// user property and the lock list entry. The post item's HTMLBody stays empty; the email
        /// body is kept in the ConvertedMailBody user property instead.
        /// </summary>
        private static void ConvertItemToDiscussion(IMailItem mailItem)
        {
            var entryId = mailItem.EntryID;
            var guid = Guid.NewGuid().ToString();

            try
            {
                _log.Info("Converting item to discussion...");
                using (var newPostItemComReleaser = CreateNewPostItem())
                {
                    var newPostItem = newPostItemComReleaser.ComObject;


                    var subject = mailItem.Subject;
                    if (!string.IsNullOrEmpty(subject))
                    {
                        // One RE: is removed, then one FW:, and then the subject is trimmed. For
                        // example, "RE:FW: Plan" becomes "FW: Plan", then " Plan", then "Plan".
                        if (subject.StartsWith("RE:", StringComparison.OrdinalIgnoreCase))
                        {
                            subject = subject.Substring(3);
                        }
                        if (subject.StartsWith("FW:", StringComparison.OrdinalIgnoreCase))
                        {
                            subject = subject.Substring(3);
                        }
                        subject = subject.Trim();
                    }
                    else
                    {
                        subject = OStrings.O_Post_ConvertDiscussion_New_EmptyTitle;
                    }

                    newPostItem.Subject = subject;
                    newPostItem.HTMLBody = string.Empty;
                    newPostItem.SetBodyFormat((int)OlBodyFormat.olFormatHTML);

                    // The transport headers are read through the RDO object. When the conversion
                    // gives no object, sender and recipients are not set.
                    using (var rdoMail = ComReleaser.Create(MapiHelper.MapiSession.GetRDOObjectFromOutlookObject(mailItem) as RDOMail))
                    {
                        if (rdoMail.HasComObject)
                        {
                            var sourceMailFromProp = (string)rdoMail.ComObject.Fields[OutlookHelper.GetSchema(MAPIPropertyTag.TRANSPORT_MESSAGE_HEADERS_W)];

                            var sender = OutlookHelper.AddressDataExtractor.ExtractSender(rdoMail.ComObject, sourceMailFromProp);
                            UserPropertiesHelper.SetUserPropertyValue(newPostItem, PostPropertyNames.Sender, PostUtils.ToXml(sender));

                            var recipients = OutlookHelper.AddressDataExtractor.ExtractRecipients(rdoMail.ComObject, sourceMailFromProp);
                            // The original sender is added to the recipient list, so the stored
                            // recipients include the sender as well.
                            recipients.Add(sender);
                            UserPropertiesHelper.SetUserPropertyValue(newPostItem, PostPropertyNames.Recipients, PostUtils.MultiToXml(recipients.ToArray()));
                        }
                    }

                    UserPropertiesHelper.SetUserPropertyValue(newPostItem, PostPropertyNames.ConvertedMailGuid, guid);
                    UserPropertiesHelper.SetUserPropertyValue(newPostItem, PostPropertyNames.ConvertedMailEntryId, entryId);
                    UserPropertiesHelper.SetUserPropertyValue(newPostItem, PostPropertyNames.DiscussionType, DiscussionType.ConvertEmail.ToString());

                    // The Internet message id is stored only when the property is present.
                    var messageId = MapiHelper.GetProperty(mailItem, (int)MAPIPropertyTag.INTERNET_MESSAGE_ID_W);
                    if (messageId != null)
                    {
                        UserPropertiesHelper.SetUserPropertyValue(newPostItem, PostPropertyNames.MessageId, messageId.ToString());
                    }

                    var htmlBody = mailItem.HTMLBody;
                    // This may rewrite cid image references in htmlBody, so the body is saved to
                    // the user property only after this call.
                    HandleAttachments(guid, mailItem.Attachments, ref htmlBody);

                    newPostItem.ClearConversationIndex();

                    _log.Debug("Displaying newly created postitem...");
                    UserPropertiesHelper.SetUserPropertyValue(newPostItem, PostPropertyNames.ConvertedMailBody, htmlBody);
                    // Locked only after every property has been set. If an exception occurs
                    // earlier, the catch block calls UnlockConvertedEmailGuid, which leaves the
                    // list unchanged when the GUID was never added.
                    LockConvertedEmailGuid(guid);

                    _log.Info("Done loading converted item. Displaying the generated PostItem.");
                    newPostItem.Display();
                    return;
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error", ex);
                UnlockConvertedEmailGuid(guid);
            }
        }

        /// <summary>
        /// Each attachment is saved as &lt;index&gt;.bin, using its 1-based position, in
        /// AttachmentsCacheFolderPath\&lt;guid&gt;. Data.txt gets one line "inline^mime^name" per
        /// attachment. For example, a second attachment image001.png whose cid appears in the body
        /// produces 2.bin and the line "1^image/png^image001.png". An attachment that throws is
        /// logged and skipped, but later files keep their own indexes.
        /// </summary>
        private static void HandleAttachments(string mailGuid, IAttachments attachments, ref string htmlBody)
        {
            try
            {
                if ((attachments != null) && (attachments.Count > 0))
                {
                    var path = Path.Combine(AttachmentsCacheFolderPath, mailGuid);
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    var sb = new StringBuilder();

                    // adding attachments
                    using (ComReleaser.Create(attachments))
                    {
                        _log.DebugFormat("Adding draged mailitem's attachments to the new post item... [{0}]",
                                         attachments.Count);
                        for (int i = 1; i <= attachments.Count; i++)
                        {
                            using (var attachment = ComReleaser.Create(attachments[i]))
                            {
                                string fileName = null;
                                try
                                {
                                    // get the cid of the inline image if exists
                                    var cid = attachment.ComObject.GetCid();

                                    // determining attachments mime type
                                    var attachMime = MapiHelper.MapiUtils.HrGetOneProp(attachment.ComObject.MAPIOBJECT,
                                                                                       (int)MAPIPropertyTag.ATTACH_MIME_TAG_W);

                                    fileName = attachment.ComObject.FileName;
                                    // The MIME type comes from the attachment property; when that
                                    // is empty it falls back to a content type looked up from the
                                    // file name.
                                    if (attachMime.IsNullOrEmpty())
                                    {
                                        attachMime = CommonUtils.GetContentType(fileName);
                                        _log.InfoFormat("Didn't find mimetype in attachment {1}. Content type from registry {0}", attachMime,
                                                        fileName);
                                    }
                                    else
                                    {
                                        _log.InfoFormat("Got mime tag {0} for attachment {1}", attachMime, fileName);
                                    }

                                    // check if the cid exists in the body
                                    var isInlineImage = 0;
                                    // The inline flag is set whenever the cid appears anywhere in
                                    // the body, but Replace rewrites only the exact src="cid:X"
                                    // form to point at the plain file name.
                                    if (!string.IsNullOrEmpty(htmlBody) && !string.IsNullOrEmpty(cid) && htmlBody.Contains(cid))
                                    {
                                        htmlBody = htmlBody.Replace(string.Format("src=\"cid:{0}\"", cid), string.Format("src=\"{0}\"", fileName));
                                        isInlineImage = 1;
                                    }

                                    sb.AppendLine(string.Format("{0}{1}{2}{1}{3}", isInlineImage, '^', attachMime, fileName));
                                    attachment.ComObject.SaveAsFile(Path.Combine(path, i + ".bin"));
                                }
                                catch (Exception e)
                                {
                                    _log.ErrorFormatEx("Failed to add attachment [{0}]", e, fileName);
                                }
                            }
                        }
                    }

                    // Written even when every attachment failed, in which case Data.txt is empty.
                    File.WriteAllText(Path.Combine(path, "Data.txt"), sb.ToString());
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed adding attachments", ex);
            }
        }

        #endregion

        /// <summary>
        /// Returns the first failing message, or null when the item passes. Private discussions
        /// need recipients and public ones need a folder. Anything that is not a reply needs a
        /// subject, and anything that is not a conversion needs a body. A body containing "&lt;img"
        /// passes without a text check; otherwise the stripped text must have a non-whitespace
        /// character.
        /// </summary>
        private static string ValidatePostItem(BaseItemProperties discussionProperties)
        {
            if (discussionProperties is CreateItemProperties &&
                ((CreateItemProperties)discussionProperties).VisibilityType == DiscussionVisibilityTypes.Private)
            {
                if (((CreateItemProperties)discussionProperties).RecipientIds.IsNullOrEmpty())
                {
                    return OStrings.Post_ChoosePeopleMessage;
                }
            }
            else if (discussionProperties is CreateItemProperties &&
                     ((CreateItemProperties)discussionProperties).VisibilityType == DiscussionVisibilityTypes.Public
                     && ((CreateItemProperties)discussionProperties).FolderId.IsNullOrEmpty())
            {
                return OStrings.Post_ChooseContainerMessage;
            }

            if (!(discussionProperties is ReplyItemProperties) && discussionProperties.Subject.IsNullOrEmpty()) return OStrings.Post_EnterTitleMessage;

            if (!(discussionProperties is ConvertedDiscussionProperties))
            {
                var htmlBody = discussionProperties.HtmlBody;
                if (htmlBody.IsNullOrEmpty())
                {
                    return OStrings.Post_MissingBodyMessage;
                }

                if (!htmlBody.Contains("<img"))
                {
                    string bodyString = CommonUtils.StripHtml(htmlBody);
                    if (bodyString.IsNullOrEmpty() || bodyString.Trim().Length == 0)
                    {
                        return OStrings.Post_MissingBodyMessage;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Runs on the form thread. It first closes the item's inspector, discarding changes. If
        /// getting or closing the inspector throws, it closes the item itself, and a failure there
        /// is only logged. When the item has no inspector, nothing is closed.
        /// </summary>
        private static void CloseItemInspectorAsync(IPostItem postItem)
        {
            SolvaTraContext.Context.InvokeFormAsync(
                () =>
                {
                    try
                    {
                        try
                        {
                            using (var inspector = ComReleaser.Create(postItem.GetInspector))
                            {
                                if (inspector.HasComObject)
                                {
                                    inspector.ComObject.Close(OlInspectorClose.olDiscard);
                                    return;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _log.Warn("Failed to close post item after successfull sending using inspector. try item.", ex);
                            postItem.Close(OlInspectorClose.olDiscard);
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Warn("Failed to close post item after successfull sending. Ignoring.", ex);
                    }
                }
                , 200
            );
        }

        /// <summary>
        /// Only replies raise events: the replied event is sent synchronously with the root id and
        /// type converted to numbers, and a stream refresh from the creation time is queued
        /// asynchronously. New discussions and conversions raise nothing here.
        /// </summary>
        private static void PostSucceded(BaseItemProperties properties, MinevioObjectId data, DateTime postCreationTime)
        {
            var replyProperties = properties as ReplyItemProperties;
            if (replyProperties != null)
            {
                var eventArgs = new ItemRepliedSuccessfullyEventArgs(data.Id, data.Type, Convert.ToInt64(replyProperties.RootItemId), Convert.ToInt32(replyProperties.RootItemType));
                OutlookContext.Context.Invoke(typeof(PostComponent), eventArgs);

                OutlookContext.Context.InvokeAsync(typeof(PostComponent), new RefreshCurrentStreamEventArgs(postCreationTime));
            }
        }

        /// <summary>
        /// The item is restamped with the encoded billing value, saved and moved to Sent Mail. If
        /// any of that throws, the item is deleted to Deleted Items instead, and a failure there is
        /// only logged.
        /// </summary>
        private static void PostSuccededHandleItem(RDOPostItem rdoPostItem, MinevioObjectId objectId, IMinevioServiceProvider serviceProvider)
        {
            try
            {
                try
                {
                    _log.Debug("Move post item to sent mail folder...");
                    using (var sentMail = ComReleaser.Create(MapiHelper.MapiSession.GetDefaultFolder(rdoDefaultFolders.olFolderSentMail)))
                    {
                        rdoPostItem.BillingInformation = MinevioUtils.EncodeNotificationItem(PostComponent.MinevioPostBillingInfo, objectId, serviceProvider.UniqueId);
                        rdoPostItem.Save();
                        rdoPostItem.Move(sentMail.ComObject);
                    }
                }
                catch (Exception ex)
                {
                    _log.Warn("Failed to move post item to sent mail after successfull sending. try delete.", ex);
                    rdoPostItem.Delete(redDeleteFlags.dfMoveToDeletedItems);
                }
            }
            catch (Exception ex)
            {
                _log.Warn("Failed to delete post item after successfull sending. Ignoring.", ex);
            }
        }

        /// <summary>
        /// Deletes every hidden Drafts item matched by Find, one at a time through FindNext. A
        /// failed delete is logged and the loop moves on, with each item released in finally. The
        /// setting is written only after the loop ends without an exception, so an interrupted run
        /// is tried again on the next start.
        /// </summary>
        private static void DeleteOldDiscussionsTemplate()
        {
            using (ODC odc = new ODC("DeleteOldDiscussionsTemplate"))
            {
                try
                {
                    RDOFolder folder = MapiHelper.MapiSession.GetDefaultFolder(rdoDefaultFolders.olFolderDrafts);
                    using (ComReleaser.Create(folder))
                    {
                        RDOItems items = folder.HiddenItems;
                        using (ComReleaser.Create(items))
                        {
                            // This finds hidden items in Drafts whose message class is
                            // IPM.Post.MinevioPost and deletes them one by one with FindNext.
                            RDOMail item = items.Find(String.Format(@"""{0}"" = 'IPM.Post.MinevioPost'", OutlookHelper.GetSchema(MAPIPropertyTag.MESSAGE_CLASS_W)));
                            try
                            {
                                while (item != null)
                                {
                                    _log.Info("Deleting old post template item...");

                                    try
                                    {
                                        item.Delete();
                                    }
                                    catch (Exception ex)
                                    {
                                        _log.Error("Failed to delete an item", ex);
                                    }
                                    finally
                                    {
                                        ComReleaser.Release(item, false);
                                    }

                                    item = items.FindNext();
                                }

                                ConfigManager.SetSetting(SettingName.DeleteOldDiscussionsTemplates, "1");
                            }
                            catch (Exception ex)
                            {
                                _log.Error("Exception in delete old post template item", ex);
                            }
                        }
                    }
                    odc.Successful = true;
                }
                catch (Exception e)
                {
                    _log.ErrorFormatEx("Error Initialize Discussions Template", e);
                }
            }
        }

        /// <summary>
        /// Opens a new form on every call, unlike status updates. The form opens only when at least
        /// one provider's service version reaches DirectMessageVersionSupported; otherwise a
        /// warning names that version.
        /// </summary>
        private static void OpenDirectMessage()
        {
            if (ConnectivityHelper.CheckDefaultProvider())
            {
                if (SolvaTraContext.Context.ProvidersManager.GetProviders().Any(p => p.SbsServerInfo.ServiceVersion >= SendDirectMessageForm.DirectMessageVersionSupported))
                {
                    var directMessage = new SendDirectMessageForm();
                    directMessage.Closed += OnDirectMessageClose;
                    directMessage.CenterFormByWindow(OutlookHelper.GetActiveWindowHandle());
                    directMessage.Show();
                }
                else
                {
                    MessageBox.ShowWarningOk(OStrings.Post_DMNotSupportedMessage, SendDirectMessageForm.DirectMessageVersionSupported.ToString(3));
                }
            }
            else
            {
                _log.Info("No provider available, Can't open direct message.");
            }
        }

        /// <summary>
        /// Detaches the handler and disposes the form that raised Closed.
        /// </summary>
        private static void OnDirectMessageClose(object sender, EventArgs e)
        {
            var form = (SendDirectMessageForm)sender;
            form.Closed -= OnDirectMessageClose;
            form.Dispose();
        }

        private static bool InjectRegionCheck(IInspector inspector, object item)
        {
            var postItem = item as IPostItem;
            // The MinevioPost prefix in the billing information is how post items created here are
            // recognised. It is set in CreateNewPostItem.
            if (postItem != null && postItem.BillingInformation.StartsWith(MinevioPostBillingInfo))
            {
                _log.Debug("Handle minevio discussion post item...");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing when the control with that tag does not exist in the given window.
        /// </summary>
        private static void SetButtonEnableState(IntPtr windowHandle, string tag, bool enable)
        {
            var button = OutlookContext.Context.BarsManager.GetCommandBarControl(tag, windowHandle);
            if (button != null)
            {
                button.Enabled = enable;
            }
        }

        private static void OnItemSelected(object sender, ItemSelectedEventArgs e)
        {
            // Refresh the convert button state for the entire explorer. only if the value changed
            var explorerContext = OutlookContext.Context.GetExplorerContext(e.SenderExplorerId);
            var enableButtons = OutlookHelper.IsMailItem(e.ItemMessageClass);
            if (explorerContext.PostBarsEnabled != enableButtons)
            {
                explorerContext.PostBarsEnabled = enableButtons;
                if (SolvaTraContext.Is2010OrAbove())
                {
                    OutlookContext.Context.BarsManager.InvalidateRibbons();
                }
                else
                {
                    SetButtonEnableState(e.SenderExplorerId, ConvertToDiscussionTag, enableButtons);
                }
            }
        }

        /// <summary>
        /// Takes the current item from the active inspector or explorer, converts it and releases
        /// it afterwards. Errors are logged and not rethrown.
        /// </summary>
        private void ConvertToDiscussionClicked(bool isFromInspector)
        {
            try
            {
                // Get the selected item (email)
                var item = isFromInspector ? (ComReleaser<object>)OutlookHelper.GetCurrentInspectorItem() : (ComReleaser<object>)OutlookHelper.GetCurrentExplorerItem();
                using (item)
                {
                    ConvertItemToDiscussion(item.ComObject);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error", ex);
            }
        }

        /// <summary>
        /// Only one status update form exists at a time. A second request restores the open form if
        /// it is minimized and brings it to the front, and it does not check the provider again.
        /// </summary>
        private void OpenStatusUpdate()
        {
            if (_statusUpdateForm == null)
            {
                if (ConnectivityHelper.CheckDefaultProvider())
                {
                    _statusUpdateForm = new StatusUpdateForm();
                    _statusUpdateForm.Closed += OnStatusUpdateClose;
                    _statusUpdateForm.CenterFormByWindow(OutlookHelper.GetActiveWindowHandle());
                    _statusUpdateForm.Show();
                }
                else
                {
                    _log.Info("No provider available. Can't open status update window.");
                }
            }
            else
            {
                if (_statusUpdateForm.WindowState == FormWindowState.Minimized)
                {
                    _statusUpdateForm.WindowState = FormWindowState.Normal;
                }

                _statusUpdateForm.BringToFront();
                _statusUpdateForm.Focus();
            }
        }

        private void OnStatusUpdateClose(object sender, EventArgs e)
        {
            // Clearing the field lets the next OpenStatusUpdate create a fresh form.
            _statusUpdateForm.Closed -= OnStatusUpdateClose;
            _statusUpdateForm.Dispose();
            _statusUpdateForm = null;
        }

        /// <summary>
        /// Checks for a default provider, then accepts mail items only; anything else is logged and
        /// ignored.
        /// </summary>
        private void ConvertItemToDiscussion(object item)
        {
            try
            {
                if (!ConnectivityHelper.CheckDefaultProvider())
                {
                    _log.Info("No provider available. Can't convert to discussion.");
                    return;
                }

                var mailItem = item as IMailItem;
                if (mailItem != null)
                {
                    // The class name plus an IMailItem argument selects the static overload, not
                    // this method.
                    PostComponent.ConvertItemToDiscussion(mailItem);
                }
                else
                {
                    _log.Warn("The converted item is not a mail item.");
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error", ex);
            }
        }

        /// <summary>
        /// Runs inside the wait-form work right after CreateItem. Non-create properties are logged
        /// and skipped, as are items with neither categories nor tags. A null id or a BrowseId of 0
        /// throws ArgumentException, which reaches PostDiscussion as the returned exception after
        /// the item already exists.
        /// </summary>
        private static void UpdateCategories(BaseItemProperties propeties, IMinevioServiceProvider serviceProvider, MinevioObjectId data, OperationHandle operationHandle)
        {
            var itemProperties = propeties as CreateItemProperties;
            if (itemProperties == null)
            {
                _log.Info(string.Format("Can not set categories for discussion. Failed to create Item properties for disussion: {0}", propeties?.Subject));
                return;
            }

            if (!itemProperties.HasCategories && !itemProperties.HasTags) return;

            if (data == null)
            {
                throw new ArgumentException($"Can not set categories/tags for discussion. Missing MinevioObjectID  for disussion: {propeties?.Subject}");
            }

            if (data.BrowseId == 0)
            {
                throw new ArgumentException(
                    $"Can not set categories/tags for discussion. Missing Minevio ID  for disussion: {propeties?.Subject} Given Minevio object: [{data}]");
            }

            serviceProvider.ContentService.UpdateDiscussionCategoriesTags(
                data,
                itemProperties.Categories,
                itemProperties.Tags,
                operationHandle);
        }

        /// <summary>
        /// Only conversions have a cache folder; it is deleted recursively together with every
        /// saved .bin file and Data.txt.
        /// </summary>
        private static void ClearPostTempData(BaseItemProperties discussionProperties)
        {
            var convertedDiscussionProperties = discussionProperties as ConvertedDiscussionProperties;
            if (convertedDiscussionProperties != null)
            {
                // delete temp data
                var attachmentsPath = Path.Combine(AttachmentsCacheFolderPath,
                                                   convertedDiscussionProperties.ConvertedMailGuid);

                if (Directory.Exists(attachmentsPath))
                {
                    Directory.Delete(attachmentsPath, true);
                }
            }
        }

        private static ComReleaser<IMAPIFolder> GetDraftsFolder()
        {
            // The "as" cast yields null when the Drafts folder is not an IMAPIFolder, and the
            // releaser then holds no object.
            return ComReleaser.Create(OutlookContext.Context.HostApplication.Session.GetDefaultFolder(OlDefaultFolders.olFolderDrafts) as IMAPIFolder);
        }

        /// <summary>
        /// Matches an anchor whose title is AtMention:&lt;guid&gt;, with or without quotes, and
        /// replaces the whole anchor with that mention's Html when the GUID is a key in the
        /// dictionary; otherwise the anchor is left as it is. The captured text is parsed with new
        /// Guid, which throws FormatException when it is not in a GUID format.
        /// </summary>
        private static string ReplaceAtMentions(string htmlBody, Dictionary<Guid, AtMention> guid2Mentions)
        {
            if (_atMentionsRegex == null)
            {
                _atMentionsRegex = new Regex(String.Format("<a\\s+[^>]*?title=(\")?{0}:(?<Guid>[\\w\\d\\-]+)(\")?.*?>(?<Caption>.*?)</a>", AtMentionScreenTipPrefix), RegexOptions.Singleline | RegexOptions.IgnoreCase);
            }
            return _atMentionsRegex.Replace(htmlBody, delegate(Match match)
                                                           {
                                                               var mention = new Guid(match.Groups["Guid"].Value);
                                                               return guid2Mentions.ContainsKey(mention) ? guid2Mentions[mention].Html : match.Value;
                                                           });
        }

        /// <summary>
        /// Opens the conversion test form for the current explorer item. Any error is shown as a
        /// plain message box instead of being logged.
        /// </summary>
        private void OnConvertToDiscussionTesterClick()
        {
            try
            {
                using (var item = OutlookHelper.GetCurrentExplorerItem())
                {
                    if (item.HasComObject)
                    {
                        var form = new ConvertToDiscussionTest(item.ComObject);
                        form.Show();
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }
        }

        #endregion

        #endregion Methods

        #region Properties

        /// <summary>
        /// Machine settings, read again on every access and false when unset.
        /// </summary>
        private static bool DisableConvertToDiscussion
        {
            get { return ConfigManager.IsSettingTrue(MachineSetting.DisableConvertToDiscussion, false); }
        }

        private static bool DisablePrivateDiscussion
        {
            get { return ConfigManager.IsSettingTrue(MachineSetting.DisablePrivateDiscussion, false); }
        }

        private static bool DisablePublicDiscussion
        {
            get { return ConfigManager.IsSettingTrue(MachineSetting.DisablePublicDiscussion, false); }
        }

        private static bool DisableStatusUpdate
        {
            get { return ConfigManager.IsSettingTrue(MachineSetting.DisableStatusUpdate, false); }
        }

        private static bool DisableDirectMessage
        {
            get { return ConfigManager.IsSettingTrue(MachineSetting.DisableDirectMessage, false); }
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the five switches are combined first and the
        /// DisablePostComponent setting alone is enough to make this true.
        /// </summary>
        public static bool DisablePostComponent 
        {
            // True when every one of the five feature switches is on, or when the
            // DisablePostComponent machine setting is true.
            get { return DisableConvertToDiscussion && DisablePrivateDiscussion && DisablePublicDiscussion && DisableStatusUpdate && DisableDirectMessage || ConfigManager.IsSettingTrue(MachineSetting.DisablePostComponent, false); }
        }

        #endregion Properties

        #region automation

        /// <summary>
        /// Automation requests take the same paths as the buttons; the explorer's current item is
        /// converted.
        /// </summary>
        private void OnAutomationConvertToDiscussion(object sender, AutomationConvertToDiscussionEventArgs e)
        {
            ConvertToDiscussionClicked(false);
        }

        private void OnAutomationDirectMessage(object sender, AutomationCreateDirectMessageEventArgs e)
        {
            OpenDirectMessage();
        }

        private void OnAutomationStatusUpdate(object sender, AutomationCreateStatusUpdateEventArgs e)
        {
            OpenStatusUpdate();
        }

        /// <summary>
        /// This handler is the only caller that opens a Private discussion; no button does.
        /// </summary>
        private static void OnAutomationCreatePrivateDiscussion(object sender, AutomationCreatePrivateDiscussionEventArgs e)
        {
            OpenNewDiscussion(DiscussionType.Private);
        }

        private static void OnAutomationCreateDiscussion(object sender, AutomationCreateDiscussionEventArgs e)
        {
            OpenNewDiscussion(DiscussionType.Public);
        }

        #endregion automation

        #region Private Memebers

        /// <summary>
        /// One logger for the type, shared by all static and instance methods.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Every explorer command-bar tag that OnMinevioProvidersChanged shows or hides.
        /// </summary>
        private static readonly string[] _minevioButtonsTags =
            {
                ConvertToDiscussionTag,
                DirectMessageTag,
                PostActivityTag,
                DiscussionTag
            };
        /// <summary>
        /// GUIDs of conversions whose post item has been displayed. Changes happen under a lock on
        /// the list itself, and entries are removed through UnlockConvertedEmailGuid.
        /// </summary>
        private static readonly List<string> _lockedEmailsGuid = new List<string>();
        /// <summary>
        /// Ribbon controls whose callbacks must run again when providers change; filled while the
        /// ribbons and the inspector button are generated.
        /// </summary>
        private static readonly List<IRibbonControlItem> _minevioFeaturesButtons = new List<IRibbonControlItem>();

        #endregion Private memebers
    }
}
