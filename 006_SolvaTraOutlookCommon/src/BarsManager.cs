/*
 * Builds the add-in's command surface in one of two forms, chosen in the constructor by host
 * version. Before 2010 it uses a command-bar manager with an explorer bar. From 2010 on it uses
 * ribbon items under the explorer root: the mail and calendar tabs and a group on the mail tab.
 * Other ribbon items are created lazily on the first read of their property and kept in fields, so
 * each is added to the ribbon tree once. The button and popup methods forward to the command-bar
 * manager, which exists only on the pre-2010 path; FinalizeBarsCreation and Dispose check it for
 * null. BarsUtils supplies the visibility callback used by the inspector actions group.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Office.Common;
using Office.Common.CommandBarUtils;
using Office.Common.Interop;
using SolvaTra.Common.Config;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using CommonUI.Properties;
using Office.Common.Ribbon;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.CommandBars;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Strings;

namespace SolvaTra.Outlook.Common
{
    /// <summary>
    /// Owns the command-bar manager when one is created, so disposing this instance disposes that
    /// manager.
    /// </summary>
    public sealed class BarsManager : IDisposable
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The constructor creates the explorer bar under this name, and explorer buttons and
        /// popups use it as their parent, so both must stay the same.
        /// </summary>
        public string ExplorerCommandBarName {[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return "Minevio for Outlook";
            }
        }

        public string CreateMenuCommandBarTag {[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return "CreateMenuTag";
            }
        }

        /// <summary>
        /// Set only on the ribbon path; null on versions before 2010.
        /// </summary>
        private Office.Common.Ribbon.IRibbonControlItem _tabMail;
        public Office.Common.Ribbon.IRibbonControlItem ExplorerRibbonMailTab {[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return _tabMail; }
        }

        private Office.Common.Ribbon.IRibbonControlItem _tabCalendar;
        /// <summary>
        /// Set only on 2013 or later, so ExplorerRibbonContextualComposeTab is null on 2010 and on
        /// command-bar versions.
        /// </summary>
        private Office.Common.Ribbon.IRibbonControlItem _tabCompose;
        public Office.Common.Ribbon.IRibbonControlItem ExplorerRibbonContextualComposeTab {[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return _tabCompose; }
        }

        /// <summary>
        /// Assigned once in the constructor on the ribbon path; the calendar group and the create
        /// gallery are added on demand instead.
        /// </summary>
        public Office.Common.Ribbon.IRibbonControlItem ExplorerRibbonMailMinevioGroup { get; private set; }
        private Office.Common.Ribbon.IRibbonControlItem _calendarMinevioGroup;
        public Office.Common.Ribbon.IRibbonControlItem ExplorerRibbonCalendarMinevioGroup {[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Needs the ribbon path, because _tabCalendar is set only there.
                if (_calendarMinevioGroup == null)
                {
                    _calendarMinevioGroup = _tabCalendar.AddGroupChild(
                                                                "Minevio",
                                                                CachedResources.Minevio,
                                                                null);
                }
                return _calendarMinevioGroup;
            }
        }

        private Office.Common.Ribbon.IRibbonControlItem _createGallery;

        public Office.Common.Ribbon.IRibbonControlItem ExplorerRibbonCreateGallery {[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                if (_createGallery == null)
                {
                    // The gallery is added to the mail group of
                    // OutlookContext.Context.BarsManager, which need not be this instance, and
                    // uses the image given to this instance's constructor.
                    _createGallery = OutlookContext.Context.BarsManager.ExplorerRibbonMailMinevioGroup.AddGalleryChild(OStrings.Post_CreateCaption, OStrings.Post_CreateTooltip, true, _createImage, null);
                }
                return _createGallery;
            }
        }

        private Office.Common.Ribbon.IRibbonControlItem _tabInspectorRead;
        public Office.Common.Ribbon.IRibbonControlItem InspectorRibbonReadTab {[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                if (_tabInspectorRead == null)
                {
                    // On first read this adds a ribbon root for the read-mail inspector and its
                    // app-menu container, then references the built-in read-message tab so groups
                    // can attach to it.
                    IRibbonControlItem inspectorReadRoot = _ribbonManager.AddRibbonRoot("Microsoft.Outlook.Mail.Read");
                    IRibbonControlItem inspectorReadRootContainer = inspectorReadRoot.AddChild(RibbonControlType.AppMenu);
                    _tabInspectorRead = inspectorReadRootContainer.AddBuiltInChild(RibbonControlType.Tab, "TabReadMessage");
                }
                return _tabInspectorRead;
            }
        }
        private Office.Common.Ribbon.IRibbonControlItem _tabInspectorCompose;
        public Office.Common.Ribbon.IRibbonControlItem InspectorRibbonCompose {[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                if (_tabInspectorCompose == null)
                {
                    // Same pattern for the compose inspector: a ribbon root, an app-menu
                    // container, then the built-in new-message tab.
                    IRibbonControlItem inspectorComposeRoot = _ribbonManager.AddRibbonRoot("Microsoft.Outlook.Mail.Compose");
                    IRibbonControlItem inspectorComposeRootContainer = inspectorComposeRoot.AddChild(RibbonControlType.AppMenu);
                    _tabInspectorCompose = inspectorComposeRootContainer.AddBuiltInChild(RibbonControlType.Tab, "TabNewMailMessage");
                }
                return _tabInspectorCompose;
            }
        }

        private IRibbonControlItem _actionsRead;

        /// <summary>
        /// The group is placed after the built-in GroupRespond and its visibility is asked for
        /// through a callback, so DisableMinevioFeatures is read each time the ribbon is refreshed
        /// rather than fixed at creation.
        /// </summary>
        public IRibbonControlItem InspectorActionsReadGroup {[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                if (_actionsRead == null)
                {
                    // Reading InspectorRibbonReadTab here builds the read inspector root as well,
                    // if nothing has built it yet.
                    _actionsRead = InspectorRibbonReadTab.AddGroupChild("Minevio Actions", CachedResources.Minevio, null, BarsUtils.CheckMinevioFeaturesVisibility);
                    _actionsRead.SetProperty(RibbonProperties.InsertAfterMso, "GroupRespond");
                    _actionsRead.AddPropertyCallback(RibbonPropertiesCallback.IsVisible);
                }
                return _actionsRead;
            }
        }

        private IRibbonControlItem _contextMenus;
        public IRibbonControlItem ContextMenus {[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                if (_contextMenus == null)
                {
                    // A second root for the explorer ribbon id, typed as a context menu, separate
                    // from the tab root added in the constructor.
                    _contextMenus = _ribbonManager.AddRibbonRoot("Microsoft.Outlook.Explorer", RibbonControlType.ContextMenu);
                }
                return _contextMenus;
            }
        }
        private IRibbonControlItem _contextMenuItemMailItem;
        public IRibbonControlItem MailItemContextMenu {[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                if (_contextMenuItemMailItem == null)
                {
                    // Reading MailItemContextMenu also creates the ContextMenus root if needed;
                    // the tag marks this entry as the mail-item menu.
                    _contextMenuItemMailItem = ContextMenus.AddChild(RibbonControlType.ContextMenuItem);
                    _contextMenuItemMailItem.SetProperty(RibbonProperties.Tag, "ContextMenuMailItem");
                }
                return _contextMenuItemMailItem;
            }
        }

        private readonly RibbonManager _ribbonManager;
        private readonly CommandBarsManager _commandBarsManager;
        /// <summary>
        /// Used only as the image of the create gallery.
        /// </summary>
        private readonly Image _createImage;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public BarsManager(
            RibbonManager ribbonManager, IApplication application, SolvaTra.Outlook.Common.OutlookEvents.OutlookEventsHandler outlookEvents, Image createImage)
        {
            // Only ribbonManager is checked; the other arguments are passed on as given.
            _createImage = createImage;
            ArgChecker.AssertArgNotNull(ribbonManager, "ribbonManager");

            // Successful is set only after every step has finished, so an exception during
            // construction leaves it false.
            using (var logPerf = new ODC("BarsManagerCtor", 0))
            {
                _ribbonManager = ribbonManager;
                // Versions before 2010 get command bars only and later versions get ribbon items
                // only, so either _commandBarsManager or the ribbon tab fields stay null.
                if (SolvaTraContext.IsBefore2010())
                {
                    LOGGER.Info("Init command bars manager...");
                    _commandBarsManager = new CommandBarsManager(application, outlookEvents);
                    _commandBarsManager.AddExplorerCommandBar(ExplorerCommandBarName);
                }
                else
                {
                    // Adds the explorer ribbon root and its app-menu container, then references
                    // the built-in mail and calendar tabs by id so groups can be added to them.
                    IRibbonControlItem exRoot = ribbonManager.AddRibbonRoot("Microsoft.Outlook.Explorer");
                    IRibbonControlItem tabsRoot = exRoot.AddChild(RibbonControlType.AppMenu);
                    _tabMail = tabsRoot.AddBuiltInChild(RibbonControlType.Tab, "TabMail");
                    _tabCalendar = tabsRoot.AddBuiltInChild(RibbonControlType.Tab, "TabCalendar");
                    ExplorerRibbonMailMinevioGroup = _tabMail.AddGroupChild(
                                                                "Minevio",
                                                                CachedResources.Minevio,
                                                                null);
                    // Unless the user chose the right-hand position in the options, the group is
                    // placed before the built-in delete group; otherwise it falls to the end of the tab.
                    if (!ConfigManager.IsSettingTrue(SettingName.MinevioRibbonGroupPositionRight))
                    {
                        ExplorerRibbonMailMinevioGroup.SetProperty(RibbonProperties.InsertBeforeMso, "GroupMailDelete");
                    }

                    // Adds the compose-tools contextual tab set, under which the built-in message
                    // tab is referenced; this happens only on 2013 and later.
                    if (SolvaTraContext.Is2013OrAbove())
                    {
                        IRibbonControlItem composeRootContainer = exRoot.AddChild(RibbonControlType.ContextualTab).AddBuiltInChild(RibbonControlType.TabSet, "TabComposeTools");
                        _tabCompose = composeRootContainer.AddBuiltInChild(RibbonControlType.Tab, "TabMessage");
                    }
                }
                logPerf.Successful = true;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int RibbonCreateButtonCount()
        {
            // Counts the ribbon create entries from machine settings: one for each of five buttons
            // unless disabled, plus two unless the search setting is disabled. Example: with
            // nothing disabled the count is 5 + 2 = 7; disabling the like and follow buttons gives
            // 3 + 2 = 5.
            int count = 0;
            if (!ConfigManager.IsSettingTrue(MachineSetting.DisableReadNextPostButton)) count += 1;
            if (!ConfigManager.IsSettingTrue(MachineSetting.DisableCommentInPostButton)) count += 1;
            if (!ConfigManager.IsSettingTrue(MachineSetting.DisableReplyFromMailButton)) count += 1;
            if (!ConfigManager.IsSettingTrue(MachineSetting.DisableFollowPostButton)) count += 1;
            if (!ConfigManager.IsSettingTrue(MachineSetting.DisableLikePostButton)) count += 1;
            if (!ConfigManager.IsSettingTrue(MachineSetting.DisableMinevioSuperSearch))
            {
                count += 2;
            }
            return count;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int CommandBarCreateButtonCount()
        {
            // Command bars count only three of those buttons and give the search entry one slot:
            // with nothing disabled the count is 3 + 1 = 4; with DisableMinevioSuperSearch set it
            // is 3.
            int count = 0;
            if (!ConfigManager.IsSettingTrue(MachineSetting.DisableReplyFromMailButton)) count += 1;
            if (!ConfigManager.IsSettingTrue(MachineSetting.DisableFollowPostButton)) count += 1;
            if (!ConfigManager.IsSettingTrue(MachineSetting.DisableLikePostButton)) count += 1;
            if (!ConfigManager.IsSettingTrue(MachineSetting.DisableMinevioSuperSearch))
            {
                count += 1;
            }
            return count;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void InvalidateRibbons()
        {
            // Forwards to the ribbon manager, which handles the callback-driven properties such as
            // the visibility of the actions group.
            _ribbonManager.InvalidateRibbons();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IRibbonControlItem AddRibbonRoot(string ribbonId, RibbonControlType type)
        {
            return _ribbonManager.AddRibbonRoot(ribbonId, type);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ICommandBarControl GetCommandBarControl(string tag, IntPtr windowHandle)
        {
            // Relies on _commandBarsManager, which is set only on the pre-2010 path; the same
            // applies to the other command-bar methods below.
            return _commandBarsManager.GetCommandBarControl(tag, windowHandle);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddCommandBarButton(
            string parentNameTag, string tag, string caption, string tooltip, CommandBarClick onClick, CommandBarCreated onCreated = null, MsoButtonStyle style = MsoButtonStyle.msoButtonIconAndCaption, Image icon = null, bool beginGroup = false)
        {
            // Converts the icon into the picture and mask pair that command-bar buttons take:
            // Item1 is the picture, Item2 the mask.
            Tuple<IPictureDisp, IPictureDisp> pictureAndMask = PictureDispUtils.GetPictureAndMask(icon);
            _commandBarsManager.AddCommandBarButton(
                parentNameTag, tag, caption, tooltip, onClick, onCreated, style, pictureAndMask.Item1, pictureAndMask.Item2, beginGroup);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddCommandBarButtonToExplorer(
            string tag, string caption, string tooltip, CommandBarClick onClick, CommandBarCreated onCreated = null, MsoButtonStyle style = MsoButtonStyle.msoButtonIconAndCaption, Image icon = null, bool beginGroup = false)
        {
            AddCommandBarButton(ExplorerCommandBarName, tag, caption, tooltip, onClick, onCreated, style, icon, beginGroup);
        }

        private bool _alreadyInspectorCommandBarAdded;

        /// <summary>
        /// On 2003 the inspector bar is created once, on the first button added. On later pre-2010
        /// versions the bar named "Minevio for Outlook Mail" is expected to exist already.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddCommandBarButtonToInspector(
            string tag, string caption, string tooltip, CommandBarClick onClick, CommandBarCreated onCreated = null, MsoButtonStyle style = MsoButtonStyle.msoButtonIconAndCaption, Image icon = null)
        {
            if (!_alreadyInspectorCommandBarAdded && SolvaTraContext.Is2003())
            {
                _alreadyInspectorCommandBarAdded = true;
                _commandBarsManager.AddInspectorCommandBar("Minevio for Outlook Mail");
            }
            // beginGroup is not passed on, so inspector buttons always get its default of false.
            AddCommandBarButton("Minevio for Outlook Mail", tag, caption, tooltip, onClick, onCreated, style, icon);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddCommandBarPopupToExplorer(
            string tag, string caption, string tooltip, CommandBarCreated onCreated = null, bool beginGroup = false)
        {
            // Popups carry no icon or click handler; their contents come through onCreated.
            _commandBarsManager.AddCommandBarPopup(ExplorerCommandBarName, tag, caption, tooltip, onCreated, beginGroup);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void FinalizeBarsCreation()
        {
            // The ribbon path has no command bars to finalize, so there the call does nothing.
            if (_commandBarsManager != null)
            {
                _commandBarsManager.FinalizeCommandBarsCreation();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            LOGGER.Info("Dispose...");
            // Only the command-bar manager is released; the ribbon manager was passed in and is
            // not disposed here.
            if (_commandBarsManager != null)
            {
                _commandBarsManager.SafeDispose();
            }
        }
    }

    public static class BarsUtils
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static object CheckMinevioFeaturesVisibility(RibbonCallbackArgs args)
        {
            // Answers only IsVisible, returning true unless the machine setting disables the
            // features; any other property gets null.
            if (args.Property == RibbonPropertiesCallback.IsVisible)
            {
                bool disabled = ConfigManager.IsSettingTrue(MachineSetting.DisableMinevioFeatures);
                return !disabled;
            }
            return null;
        }
    }
}
