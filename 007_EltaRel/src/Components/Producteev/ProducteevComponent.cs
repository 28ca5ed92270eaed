/*
 * Adds a task-provider integration to the Outlook UI. On Outlook 2010 and later it adds ribbon
 * buttons and galleries, and on earlier versions it adds command bar buttons and popups; it also
 * adds a convert-to-task context entry and an inline-task group for compose windows. Initialize
 * builds the controls on the UI thread. InitializeAsync then subscribes to context events,
 * initializes ProducteevManager and creates the search and inline task handlers on a background
 * thread, and Dispose unsubscribes those same events. The provider count decides what is shown:
 * with none or one provider a single button appears, and with two or more a gallery or popup
 * appears with one entry per provider. A provider change invalidates the ribbon controls or
 * rebuilds each explorer's command bars. Clicks end in a connectivity check, followed by either an
 * asynchronously raised show-view event or a modeless create-task form.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CommonUI;
using Office.Common;
using Office.Common.CommandBarUtils;
using Office.Common.Interop;
using Office.Common.Ribbon;
using SolvaTra.Common;
using SolvaTra.Common.Config;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions.Entities;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Providers.Producteev;
using EltaRel.Components.JView.Items;
using EltaRel.Components.JView.JsonWrap;
using EltaRel.Components.Producteev.Export;
using EltaRel.Properties;
using EltaRel.UI.JView;
using EltaRel.UI.Producteev;

#endregion

namespace EltaRel.Components.Producteev
{
    /// <summary>
    /// Enables basic operations with producteev (e.g. get tasks, add comments, etc)
    /// </summary>
    internal sealed class ProducteevComponent : ComponentBase
    {
        #region Fields

        /// <summary>
        /// Tags for the task-view button and popup on the explorer command bar. GenerateCommandBars
        /// creates the controls under these tags, and InvalidateExplorerCommandBars finds them
        /// again per explorer handle by the same tags, so both places must use the same values.
        /// </summary>
        private const string CommandBarButtonTag = "jproducteevviewbutton";
        private const string CommandBarPopupTag = "jproducteevviewcb";
        /// <summary>
        /// Calendar counterparts of the tags above. They are looked up the same way, but only the
        /// calendar folder shows them.
        /// </summary>
        private const string CalendarCommandBarButtonTag = "jproducteevcalviewbutton";
        private const string CalendarCommandBarPopupTag = "jproducteevcalviewcb";

        /// <summary>
        /// Per-provider popup buttons created by UpdatePopupButtons. The task popup and the
        /// calendar popup of every explorer share this list. A button is added when it is created
        /// and removed just before it is deleted.
        /// </summary>
        private readonly List<ICommandBarButton> _commandBarsPopupButtons = new List<ICommandBarButton>();

        /// <summary>
        /// Both handlers are assigned only in InitializeAsync, so they stay null until that
        /// background initialization runs. Dispose calls SafeDispose on both.
        /// </summary>
        private ProducteevSearchHandler _searchHandler;
        private ProducteevInlineTaskHandler _inlineTaskHandler;
        /// <summary>
        /// Unlike the handlers above, this one is created together with the component, so
        /// OnOpenExportTasks can use it at any time.
        /// </summary>
        private readonly TasksExportHandler _exportHandler = new TasksExportHandler();
        /// <summary>
        /// These ribbon controls are assigned only in GenerateRibbons, and that method sets all
        /// four together. A null _button therefore means the command bar path is in use, and
        /// OnProducteevProvidersChangedEvent relies on this.
        /// </summary>
        private IRibbonControlItem _button;
        private IRibbonControlItem _gallery;
        private IRibbonControlItem _calendarButton;
        private IRibbonControlItem _calendarGallery;

        /// <summary>
        /// Shared provider picture built lazily by GetItemImage. The first call decides whether it
        /// is padded, and every later call returns the same cached picture.
        /// </summary>
        private static IPictureDisp _providerItemIcon;

        /// <summary>
        /// Becomes true once the calendar view region has been registered, so
        /// InitCalendarViewRegion adds it at most once. It stays false after a failed attempt, so
        /// the next calendar open tries again.
        /// </summary>
        private bool _calendarViewInit;

        /// <summary>
        /// Logger shared by the instance and static members, keyed by the declaring type.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion

        #region Implementation of ComponentBase

        /// <summary>
        /// Gets the component name.
        /// </summary>
        /// <value>The component name.</value>
        public override string Name
        {
            get { return "ProducteevComponent"; }
        }

        /// <summary>
        /// Initializes the component (on the UI thread).
        /// </summary>
        public override void Initialize()
        {
            // The task view region goes into the explorer table view. The appointment region goes
            // into the new-message inspector header, but only for items for which
            // OnInjectInspectorRegionChecker returns true.
            OutlookContext.Context.CustomRegionsManager.AddCustomRegion<ProducteevViewRegion>(
				CustomExplorerRegionLocation.TableView, true);
            OutlookContext.Context.CustomRegionsManager.AddCustomRegion<ProducteevAppointmentInspectorRegion>(
                CustomInspectorRegionLocation.NewMessageInspectorEditorHeader, OnInjectInspectorRegionChecker);
            
            // The controls are created here, possibly before InitializeAsync has set up
            // ProducteevManager. That is why the visibility callbacks treat a null manager like
            // having fewer than two providers.
            GenerateBars();
            GenerateContextMenu();
            GenerateInspectorControls();
        }

        /// <summary>
        /// Initializes the component (on async thread, runs in parallel with application).
        /// </summary>
        public override void InitializeAsync()
        {
            // Runs on a background thread, so ProducteevManager can still be null when a UI
            // callback fires; the visibility callbacks below check for null for this reason.
            // Invalidate command bars; subscribed first, as Initialize raises the change.
            SolvaTraContext.Context.GetEventHolder<ProducteevProvidersChangedEventArgs>().Event +=
                OnProducteevProvidersChangedEvent;

            OutlookContext.Context.ProducteevManager.Initialize();

            // Init search handler.
            _searchHandler = new ProducteevSearchHandler();
            // These two handlers exist only from this point on. OnInlineTaskClick relies on
            // _inlineTaskHandler having been set here, and Dispose disposes both.
            _inlineTaskHandler = new ProducteevInlineTaskHandler();

            // Open task preview catch event.
            SolvaTraContext.Context.GetEventHolder<OpenProducteevTaskPreviewEventArgs>().Event += OnOpenProducteevTaskPreviewEvent;

            // Open export tasks catch event.
            SolvaTraContext.Context.GetEventHolder<OpenExportTasksToProducteevEventArgs>().Event += OnOpenExportTasks;

            // Register to start tour click.
            SolvaTraContext.Context.GetEventHolder<OpenProducteevTourEventsArgs>().Event += OnOpenTour;

            // Ribbon controls ask for their visibility through callbacks, but command bars must
            // have Visible set directly. On the command bar path they are therefore refreshed on
            // every explorer folder change, and once at startup through InvokeFormAsync, which
            // runs InvalidateCommandBars on the UI thread.
            if (SolvaTraContext.IsBefore2010())
            {
                // Update producteev command bars
                SolvaTraContext.Context.GetEventHolder<ExplorerFolderChangedEventArgs>().Event += OnExplorerFolderChangedEvent;

                // Initialize command bars
                SolvaTraContext.Context.InvokeFormAsync(InvalidateCommandBars);
            }

            // Show tour on first start
            if (ConfigManager.IsSettingTrue(MachineSetting.ProducteevShowTourOnFirstRun))
            {
                // The tour appears here only when the machine setting asks for it on first run.
                // When that setting is off, OnProducteevProvidersChangedEvent offers the tour
                // instead whenever providers change.
                ProducteevTour.ShowTour(false, true);
            }
        }

        /// <summary>
        /// Disposes the component.
        /// </summary>
        public override void Dispose()
        {
            // Detaches every handler attached in InitializeAsync. The folder-changed handler is
            // removed regardless of Outlook version, even though it is only attached before 2010.
            SolvaTraContext.Context.GetEventHolder<ProducteevProvidersChangedEventArgs>().Event -=
                OnProducteevProvidersChangedEvent;

            // Open task preview catch event.
            SolvaTraContext.Context.GetEventHolder<OpenProducteevTaskPreviewEventArgs>().Event -= OnOpenProducteevTaskPreviewEvent;

            SolvaTraContext.Context.GetEventHolder<OpenExportTasksToProducteevEventArgs>().Event -= OnOpenExportTasks;

            SolvaTraContext.Context.GetEventHolder<ExplorerFolderChangedEventArgs>().Event -= OnExplorerFolderChangedEvent;

            // Register to start tour click.
            SolvaTraContext.Context.GetEventHolder<OpenProducteevTourEventsArgs>().Event -= OnOpenTour;

            _searchHandler.SafeDispose();
            _inlineTaskHandler.SafeDispose();
        }
        #endregion

        #region Generating Bars

        /// <summary>
        /// Generate the components bars for the components UI.
        /// </summary>
        private void GenerateBars()
        {
            // The two paths exclude each other: 2010 and above get ribbons, older versions get
            // command bars. That exclusivity is what lets a non-null _button mark ribbon mode
            // later.
            if (SolvaTraContext.Is2010OrAbove())
            {
                GenerateRibbons();
            }
            else
            {
                GenerateCommandBars();
            }
        }

        /// <summary>
        /// Generate ribbons (outlook 2010 and above).
        /// </summary>
        private void GenerateRibbons()
        {
            // Generate producteev view bar.
            _button = OutlookContext.Context.BarsManager.ExplorerRibbonMailMinevioGroup.AddButtonChild(
                OStrings.O_ProducteevView_OpenButton, OStrings.O_ProducteevView_OpenButtonToolTip,
                true, CachedResources.Bars_Producteev_32, OnRibbonButtonClick, OnRibbonButtonCallback);
            // Visible for the single button is routed to OnRibbonButtonCallback, which shows it
            // only while there are fewer than two providers.
            _button.AddPropertyCallback(RibbonPropertiesCallback.Visible);
            // The gallery reuses the button's caption and icon and takes its place once there are
            // two or more providers, listing one item per provider. All of its property callbacks
            // go to OnRibbonGalleryCallback, and a click goes to OnRibbonGalleryAction.
            _gallery = OutlookContext.Context.BarsManager.ExplorerRibbonMailMinevioGroup.AddGalleryChild(
                OStrings.O_ProducteevView_OpenButton, OStrings.O_ProducteevView_OpenButtonToolTip,
                true, CachedResources.Bars_Producteev_32, OnRibbonGalleryCallback, OnRibbonGalleryAction);
            _gallery.AddPropertyCallback(RibbonPropertiesCallback.Visible);
            // ItemsCount, ItemsLabels, ItemsImages and ItemsIds are all routed to
            // OnRibbonGalleryCallback.
            _gallery.AddPropertyCallback(RibbonPropertiesCallback.ItemsCount);
            _gallery.AddPropertyCallback(RibbonPropertiesCallback.ItemsLabels);
            _gallery.AddPropertyCallback(RibbonPropertiesCallback.ItemsImages);
            _gallery.AddPropertyCallback(RibbonPropertiesCallback.ItemsIds);

            // Calendar-group counterparts of the button and gallery above. They share the same
            // visibility and item callbacks, but their click handlers open the calendar view
            // instead of the task view.
            _calendarButton = OutlookContext.Context.BarsManager.ExplorerRibbonCalendarMinevioGroup.AddButtonChild(
                OStrings.O_ProducteevView_CalendarOpenButton, OStrings.O_ProducteevView_CalendarOpenButtonToolTip,
                true, CachedResources.Bars_Producteev_32, OnRibbonCallendarButtonClick, OnRibbonButtonCallback);
            _calendarButton.AddPropertyCallback(RibbonPropertiesCallback.Visible);
            _calendarGallery = OutlookContext.Context.BarsManager.ExplorerRibbonCalendarMinevioGroup.AddGalleryChild(
                OStrings.O_ProducteevView_CalendarOpenButton, OStrings.O_ProducteevView_CalendarOpenButtonToolTip,
                true, CachedResources.Bars_Producteev_32, OnRibbonGalleryCallback, OnRibbonCalendarGalleryAction);
            _calendarGallery.AddPropertyCallback(RibbonPropertiesCallback.Visible);
            _calendarGallery.AddPropertyCallback(RibbonPropertiesCallback.ItemsCount);
            _calendarGallery.AddPropertyCallback(RibbonPropertiesCallback.ItemsLabels);
            _calendarGallery.AddPropertyCallback(RibbonPropertiesCallback.ItemsImages);
            _calendarGallery.AddPropertyCallback(RibbonPropertiesCallback.ItemsIds);

            // Create new item.
            OutlookContext.Context.BarsManager.ExplorerRibbonCreateGallery.AddButtonChild(
               OStrings.O_Producteev_CreateTask_BarButton, OStrings.O_Producteev_CreateTask_BarToolTip,
               false, CachedResources.Bars_ProducteevTask, OpenCreateTask, index: 30);
            
            // Convert-to-task entry in the create gallery. Its Enabled callback,
            // OnConvertToTaskGetEnableCallback, turns it on only when the explorer's current item
            // is a mail item. The lambda drops the click args because the parameterless
            // OnConvertToTask finds the current explorer item itself.
            OutlookContext.Context.BarsManager.ExplorerRibbonCreateGallery.AddButtonChild(
                OStrings.Producteev_ConvertToTask_Caption, OStrings.Producteev_ConvertToTask_Tooltip,
                false, CachedResources.Bars_ProducteevConvert, (args) => OnConvertToTask(),
                OnConvertToTaskGetEnableCallback, 31).AddPropertyCallback(RibbonPropertiesCallback.Enabled);

            // From Outlook 2013 on, the explorer's contextual compose tab also gets the
            // inline-task group. It has the same tag and click handler as the inspector group
            // built in GenerateInspectorControls.
            if (SolvaTraContext.Is2013OrAbove())
            {
                // Create inspector ribbon bars.
                IRibbonControlItem inspectorGroup = OutlookContext.Context.BarsManager.ExplorerRibbonContextualComposeTab.AddGroupChild(
                    OStrings.O_Producteev_Inspector_GroupTitle, CachedResources.Bars_Producteev_32);
                inspectorGroup.SetProperty(RibbonProperties.Tag, "GroupNames");
                inspectorGroup.AddButtonChild(OStrings.O_Producteev_InlineTask_Inspector_BarButton,
                    OStrings.O_Producteev_InlineTask_Inspector_BarToolTip, true, CachedResources.Bars_Producteev_32,
                    OnInlineTaskClick);
            }
        }

        /// <summary>
        /// Gets the convert to task ribbon control enable parameter.
        /// (Enables it only on mail item)
        /// </summary>
        /// <param name="args">The callback args.</param>
        /// <returns>The parameter value, boolean.</returns>
        private static object OnConvertToTaskGetEnableCallback(RibbonCallbackArgs args)
        {
            // Looks at the message class of the explorer's current item. Any class that
            // OutlookHelper.IsMailItem rejects leaves the button disabled.
            ExplorerContext explorerContext = OutlookHelper.GetExplorerContext(args.Control);
            bool result = OutlookHelper.IsMailItem(explorerContext.CurrentItemMessageClass);
            return result;
        }

        #region Ribbon Button

        /// <summary>
        /// Visible callback shared by the task and calendar single buttons. It returns true while
        /// there is no manager or fewer than two providers, which is exactly the opposite of the
        /// gallery's Visible result. Example: with 1 provider this returns true and the gallery
        /// returns false; with 3 providers this returns false and the gallery returns true.
        /// </summary>
        private static object OnRibbonButtonCallback(RibbonCallbackArgs args)
        {
            bool singleProviderCount = OutlookContext.Context.ProducteevManager == null ||
                                       OutlookContext.Context.ProducteevManager.Providers.Count < 2;
            return singleProviderCount;
        }

        /// <summary>
        /// Raised When the user clicks on the view producteev single button (if there is 1 provider).
        /// </summary>
        /// <param name="args">The button click args.</param>
        private void OnRibbonButtonClick(RibbonActionArgs args)
        {
            ExplorerContext explorer = OutlookHelper.GetExplorerContext(args.Control);
            // With one provider, FirstOrDefault returns it. With none it returns null, and
            // OpenProducteevView then replaces null with Providers.First after its connectivity
            // check.
            OpenProducteevView(explorer.ExplorerHandle, OutlookContext.Context.ProducteevManager.Providers.FirstOrDefault());
        }

        #endregion

        #region Calendar Ribbon Button

        private void OnRibbonCallendarButtonClick(RibbonActionArgs args)
        {
            ExplorerContext explorer = OutlookHelper.GetExplorerContext(args.Control);
            // Same as the task button, but it opens the calendar view, which also registers the
            // calendar region on first use.
            OpenProducteevCalendarView(explorer.ExplorerHandle, OutlookContext.Context.ProducteevManager.Providers.FirstOrDefault());
        }

        #endregion

        #region Ribbon Gallery

        private static object OnRibbonGalleryCallback(RibbonCallbackArgs args)
        {
            // Serves every property callback of both galleries. For labels and ids, args.Data is
            // the item index into Providers. Example: with providers A and B, ItemsCount returns
            // 2, and ItemsLabels with Data 1 returns B's ProviderName. Visible checks for a null
            // manager; the item properties assume the manager exists, since the gallery is only
            // visible when it does.
            switch (args.Property)
            {
                case RibbonPropertiesCallback.Visible:
                    return OutlookContext.Context.ProducteevManager != null &&
                           OutlookContext.Context.ProducteevManager.Providers.Count > 1;
                case RibbonPropertiesCallback.ItemsCount:
                    return OutlookContext.Context.ProducteevManager.Providers.Count;
                case RibbonPropertiesCallback.ItemsLabels:
                    return OutlookContext.Context.ProducteevManager.Providers.ElementAt((int)args.Data).ProviderName;
                case RibbonPropertiesCallback.ItemsIds:
                    return OutlookContext.Context.ProducteevManager.Providers.ElementAt((int)args.Data).ProviderId;
                // Every item gets the same picture: the padded provider icon, built on the first
                // call.
                case RibbonPropertiesCallback.ItemsImages:
                    return GetItemImage(true);
                // Screentips are not served, so they break out and reach the exception below, just
                // like any property not listed here.
                case RibbonPropertiesCallback.ItemScreentip:
                    break;
            }
            throw new ArgumentOutOfRangeException(args.Property.ToString());
        }

        private void OnRibbonGalleryAction(RibbonActionArgs args)
        {
            ExplorerContext explorer = OutlookHelper.GetExplorerContext(args.Control);

            // The action data is a tuple whose second element is the selected item's index. That
            // index goes back into the same Providers collection that ItemsLabels and ItemsIds
            // enumerated.
            OpenProducteevView(
                explorer.ExplorerHandle,
                OutlookContext.Context.ProducteevManager.Providers.ElementAt(((Tuple<string, int>)args.Data).Item2));
        }

        private void OnRibbonCalendarGalleryAction(RibbonActionArgs args)
        {
            ExplorerContext explorer = OutlookHelper.GetExplorerContext(args.Control);

            OpenProducteevCalendarView(
                explorer.ExplorerHandle,
                OutlookContext.Context.ProducteevManager.Providers.ElementAt(((Tuple<string, int>)args.Data).Item2));
        }
        #endregion

        /// <summary>
        /// Generate command bars (before outlook 2010).
        /// </summary>
        private void GenerateCommandBars()
        {
            // Generate producteev view bar.
            OutlookContext.Context.BarsManager.AddCommandBarButtonToExplorer(
                CommandBarButtonTag, OStrings.O_ProducteevView_OpenButton, OStrings.O_ProducteevView_OpenButtonToolTip,
                OnCommandBarButtonClick, OnCommandBarButtonCreated, MsoButtonStyle.msoButtonIconAndCaption,
                CachedResources.Bars_Producteev_16);

            // Generate produteev view popup.
            OutlookContext.Context.BarsManager.AddCommandBarPopupToExplorer(
                CommandBarPopupTag, OStrings.O_ProducteevView_OpenButton, OStrings.O_ProducteevView_OpenButtonToolTip,
                OnCommandBarPopupCreated);

            // Generate calendar command bar.
            OutlookContext.Context.BarsManager.AddCommandBarButtonToExplorer(
                CalendarCommandBarButtonTag, OStrings.O_ProducteevView_CalendarOpenButton, OStrings.O_ProducteevView_CalendarOpenButtonToolTip,
                OnCommandBarCalendarButtonClick, OnCommandBarButtonCreated, MsoButtonStyle.msoButtonIconAndCaption,
                CachedResources.Bars_Producteev_16);

            // Generate calendar popup.
            OutlookContext.Context.BarsManager.AddCommandBarPopupToExplorer(
                CalendarCommandBarPopupTag, OStrings.O_ProducteevView_CalendarOpenButton, OStrings.O_ProducteevView_CalendarOpenButtonToolTip,
                OnCommandBarPopupCreated);

            // Add create new task.
            OutlookContext.Context.BarsManager.AddCommandBarButton(
                OutlookContext.Context.BarsManager.CreateMenuCommandBarTag, "ProducteevCreateTaskTag",
                OStrings.O_Producteev_CreateTask_BarButton, OStrings.O_Producteev_CreateTask_BarToolTip, OpenCreateTask,
                icon: CachedResources.Bars_ProducteevTask, beginGroup: false);
            
            // Command bar version of the convert-to-task entry in the create menu. It has no
            // enable callback, so the lambda runs OnConvertToTask for whatever the current
            // explorer item is, and non-mail items are then ignored.
            OutlookContext.Context.BarsManager.AddCommandBarButton(
                OutlookContext.Context.BarsManager.CreateMenuCommandBarTag, "ProducteevConvertToTaskTag",
                OStrings.Producteev_ConvertToTask_Caption, OStrings.Producteev_ConvertToTask_Caption, 
                (args) => OnConvertToTask(), icon: CachedResources.Bars_ProducteevConvert, beginGroup: false);
        }
        #region Command Bars

        /// <summary>
        /// Raised when command bar button is created, does all the visibility logic of command bar control.
        /// </summary>
        /// <param name="args">The command bar args.</param>
        private static void OnCommandBarButtonCreated(CommandBarCreatedArgs args)
        {
            // Sets the initial visibility when the button is built: shown while there is no
            // manager or fewer than two providers. InvalidateExplorerCommandBars later also takes
            // the current folder into account.
            args.Control.Visible = OutlookContext.Context.ProducteevManager == null ||
                                   OutlookContext.Context.ProducteevManager.Providers.Count < 2;
        }

        /// <summary>
        /// Raised When the user clicks on the view producteev single button (if there is 1 provider).
        /// </summary>
        /// <param name="args">The button click args.</param>
        private void OnCommandBarButtonClick(CommandBarClickArgs args)
        {
            // args.WindowHanlde identifies the explorer in which the view should open, and it is
            // passed on unchanged with the event.
            OpenProducteevView(args.WindowHanlde, OutlookContext.Context.ProducteevManager.Providers.FirstOrDefault());
        }

        private void OnCommandBarCalendarButtonClick(CommandBarClickArgs args)
        {
            OpenProducteevCalendarView(args.WindowHanlde, OutlookContext.Context.ProducteevManager.Providers.FirstOrDefault());
        }

        /// <summary>
        /// Raised from the "view producteev" command bar popup created.
        /// </summary>
        /// <param name="args">The creation args.</param>
        private void OnCommandBarPopupCreated(CommandBarCreatedArgs args)
        {
            // The popup is shown only with two or more providers. Its per-provider buttons are not
            // added here; instead, InvalidateCommandBars is queued on the UI thread to fill every
            // explorer's popups.
            args.Control.Visible = OutlookContext.Context.ProducteevManager != null &&
                                   OutlookContext.Context.ProducteevManager.Providers.Count > 1;
            // Invalidate command bars to add the producteev children command bars
            SolvaTraContext.Context.InvokeFormAsync(InvalidateCommandBars);
        }

        #endregion
        #endregion

        #region Context Menu
        /// <summary>
        /// Adds the producteev task option to the mail item context menu (outlook 2007 and above).
        /// </summary>
        private static void GenerateContextMenu()
        {
            // Generate producteev context menu.    
            if (!ConfigManager.IsSettingTrue(MachineSetting.DisableProducteevIntegration))
            {
                // Add 2010 context menu
                if (SolvaTraContext.Is2010OrAbove())
                {
                    // Ribbon context-menu entry for mail items. Its Visible callback,
                    // ConvertItemToTaskRibbonGetProperty, shows it only when the first selected
                    // item is a mail item. The whole block is skipped when the integration is
                    // disabled by machine setting.
                    OutlookContext.Context.BarsManager.MailItemContextMenu.AddButtonChild(
                        OStrings.Producteev_ConvertToTask_Caption,
                        OStrings.Producteev_ConvertToTask_Tooltip,
                        false,
                        CachedResources.Bars_Producteev_16, OnConvertToTask,
                        ConvertItemToTaskRibbonGetProperty).AddPropertyCallback(RibbonPropertiesCallback.Visible);
                }
                else if (!SolvaTraContext.Is2003())
                {
                    // Versions before 2010, except 2003, use the context menu manager, with
                    // OutlookHelper.IsMailItem as the filter that decides when the button appears.
                    // Outlook 2003 gets no context entry at all.
                    OutlookContext.Context.ContextMenuManager.AddContextMenuButton(
                        OStrings.Producteev_ConvertToTask_Caption, OnConvertToTask, OutlookHelper.IsMailItem,
                        CachedResources.Bars_Producteev_16);
                }
            }
        }

        private static object ConvertItemToTaskRibbonGetProperty(RibbonCallbackArgs args)
        {
            // Wraps the selection, its parent explorer and the first selected item in ComReleaser,
            // so each COM reference is released when the using blocks end, including on the early
            // return. Outlook selection indexes start at 1.
            using (var selection = ComReleaser.Create((ISelection)args.Control.Context))
            using (var explorer = ComReleaser.Create((IExplorer)selection.ComObject.Parent))
            using (var item = ComReleaser.Create(selection.ComObject[1]))
            {
                ExplorerContext explorerContext = OutlookContext.Context.GetExplorerContext(
                    explorer.ComObject.GetWindowHandleId());
                if (OutlookHelper.IsMailItem(item.ComObject))
                {
                    return true;
                }
            }
            // Reached when the first selected item is not a mail item, which keeps the menu entry
            // hidden.
            return false;
        }

        #endregion
        #region Provider Change Event

        /// <summary>
        /// Raised when producteev provider changes (add/delete).
        /// </summary>
        private void OnProducteevProvidersChangedEvent(object sender, ProducteevProvidersChangedEventArgs args)
        {
            // _button is non-null only in ribbon mode, where GenerateRibbons has set all four
            // controls. Invalidating them makes their Visible and item callbacks run again with
            // the new provider count.
            if (_button != null)
            {
                _button.Invalidate();
                _gallery.Invalidate();

                _calendarButton.Invalidate();
                _calendarGallery.Invalidate();
            }
            else
            {
                // Command bars have no callbacks, so they are recomputed on the UI thread for
                // every open explorer.
                SolvaTraContext.Context.InvokeFormAsync(InvalidateCommandBars);
            }
            // When the first-run setting is off, a provider change calls ShowTour with showAnyway
            // false rather than forcing it.
            if (!ConfigManager.IsSettingTrue(MachineSetting.ProducteevShowTourOnFirstRun))
            {
                ProducteevTour.ShowTour(showAnyway: false);
            }
        }

        /// <summary>
        /// Invalidate command bars.
        /// </summary>
        private void InvalidateCommandBars()
        {
            // Returns early while the manager is not yet set, because command bar creation can
            // queue this before InitializeAsync has run.
            if (OutlookContext.Context.ProducteevManager == null) return;
            // NDC.Push scopes the logging context, and the ODC instance tracks the operation.
            // Successful is set only after every explorer has been processed, so an exception
            // part-way through leaves it false.
            using (NDC.Push("InvalidateCommandBars"))
            using (var odc = new ODC("InvalidateProducteevCommandBars"))
            {
                ICollection<ProducteevProvider> providers = OutlookContext.Context.ProducteevManager.Providers;
                // Command bars
                foreach (ExplorerContext explorerContext in OutlookContext.Context.ExplorerContexts)
                {
                    InvalidateExplorerCommandBars(explorerContext, providers);
                }
                odc.Successful = true;
            }
        }

        /// <summary>
        /// Sets the four command bar controls of one explorer from its current folder and the
        /// provider count. Calendar controls show only in the calendar folder, and task controls
        /// only where ShowTasksButton allows. Within each pair, the button is shown with at most
        /// one provider and the popup with more. Example: in the calendar folder with 2 providers,
        /// only the calendar popup is visible and its buttons are rebuilt; the task button and task
        /// popup are both hidden.
        /// </summary>
        private void InvalidateExplorerCommandBars(ExplorerContext explorerContext, ICollection<ProducteevProvider> providers)
        {
            bool showCalendar = explorerContext.CurrentFolderIdentity == OutlookFolderIdentity.Calendar;
            // calendar
            var cb = OutlookContext.Context.BarsManager.GetCommandBarControl(CalendarCommandBarButtonTag, explorerContext.ExplorerHandle) as ICommandBarButton;
            if (cb != null)
            {
                cb.Visible = showCalendar && providers.Count <= 1;
            }

            _log.DebugFormat("Update producteev view command bar popup... [calendar: {0}]", true);
            ICommandBarControl pvCb = OutlookContext.Context.BarsManager.GetCommandBarControl(CalendarCommandBarPopupTag, explorerContext.ExplorerHandle);
            if (pvCb != null)
            {
                pvCb.Visible = showCalendar && providers.Count > 1;
                // Buttons are rebuilt only for a visible popup; a hidden popup keeps whatever
                // buttons it already has until it is shown again.
                if (pvCb.Visible)
                {
                    UpdatePopupButtons(pvCb, providers, _commandBarsPopupButtons, explorerContext.ExplorerHandle, true);
                }
            }

            // producteev
            bool showTasks = ShowTasksButton(explorerContext);
            ICommandBarControl tasksCb = OutlookContext.Context.BarsManager.GetCommandBarControl(CommandBarButtonTag, explorerContext.ExplorerHandle);
            if (tasksCb != null)
            {
                tasksCb.Visible = showTasks && providers.Count <= 1;
            }

            _log.DebugFormat("Update producteev view command bar popup... [calendar: {0}]", false);
            pvCb = OutlookContext.Context.BarsManager.GetCommandBarControl(CommandBarPopupTag, explorerContext.ExplorerHandle);
            if (pvCb != null)
            {
                pvCb.Visible = showTasks && providers.Count > 1;
                if (pvCb.Visible)
                {
                    // Both popups feed the shared _commandBarsPopupButtons list. Their buttons
                    // differ by the 'c' or 'i' character at the end of each tag.
                    UpdatePopupButtons(pvCb, providers, _commandBarsPopupButtons, explorerContext.ExplorerHandle, false);
                }
            }
        }

        /// <summary>
        /// Task controls are hidden in web view and in the calendar, tasks, application, search,
        /// notes and deleted-items folders. Every other folder, such as the inbox, shows them.
        /// </summary>
        private static bool ShowTasksButton(ExplorerContext explorerContext)
        {
            return !explorerContext.WebViewOn &&
                   explorerContext.CurrentFolderIdentity != OutlookFolderIdentity.Calendar &&
                   explorerContext.CurrentFolderIdentity != OutlookFolderIdentity.Tasks &&
                   explorerContext.CurrentFolderIdentity != OutlookFolderIdentity.MinevioApplicationFolder &&
                   explorerContext.CurrentFolderIdentity != OutlookFolderIdentity.SearchFolders &&
                   explorerContext.CurrentFolderIdentity != OutlookFolderIdentity.Notes &&
                   explorerContext.CurrentFolderIdentity != OutlookFolderIdentity.DeletedItems;
        }

        /// <summary>
        /// Updates the popup buttons.
        /// </summary>
        /// <param name="popup">The command bar popup.</param>
        /// <param name="providerData">The provider data.</param>
        /// <param name="commandBars">The command bars collection.</param>
        /// <param name="explorerId">The explorer id.</param>
        /// <param name="showCalendar">Whether to show the calendar view command bar instead.</param>
        private void UpdatePopupButtons(ICommandBarControl popup, ICollection<ProducteevProvider> providerData, List<ICommandBarButton> commandBars, IntPtr explorerId, bool showCalendar)
        {
            // Matches the popup's buttons to providerData by position. The control in slot i + 1,
            // since controls are 1-based, is kept if its tag starts with provider i's id;
            // otherwise it is deleted, the following control moves into that slot, and it is
            // tested in turn. If no matching control remains, a new one is appended. Any exception
            // is logged, and the popup is left as it was at that moment.
            try
            {
                using (ComReleaser<ICommandBarControls> controls = ComReleaser.Create(((ICommandBarPopup)popup).Controls))
                {
                    // Iterate over preview providers
                    for (int i = 0; i < providerData.Count; i++)
                    {
                        ProducteevProvider provider = providerData.ElementAt(i);

                        ICommandBarButton commandBarButton = null;

                        // Iterate over already created buttons
                        while (commandBarButton == null && i < controls.ComObject.Count)
                        {
                            // Find one with the same tag
                            commandBarButton = (ICommandBarButton)controls.ComObject[i + 1];

                            // Only the provider id prefix is compared, so an existing button with
                            // the right prefix is kept as it is, without changing its caption or
                            // click target.
                            if (!commandBarButton.Tag.StartsWith(provider.ProviderId))
                            {
                                _log.DebugFormat("Delete invalid producteev view button... [{0}]", commandBarButton.Tag);
                                commandBars.Remove(commandBarButton);
                                commandBarButton.Delete();
                                commandBarButton.Release(false);
                                commandBarButton = null;
                            }
                        }

                        if (commandBarButton == null)
                        {
                            // Create new producteev view button
                            _log.DebugFormat("Create new producteev view button for provider... [{0}]", provider.ProviderId);
                            // Type.Missing for Before appends the control at the end. Because the
                            // while loop only stops searching once slots 1 through i are taken,
                            // the new button lands in slot i + 1. Temporary is true, so Office
                            // does not save the control with the command bar.
                            commandBarButton =
                                (ICommandBarButton)
                                controls.ComObject.Add(MsoControlType.msoControlButton, 1, Type.Missing, Type.Missing, true);
                            commandBarButton.Style = MsoButtonStyle.msoButtonIconAndCaption;
                            // Tag example: provider id "p1", explorer handle 1234, index 0 and the
                            // calendar popup give "p11234_0c". The provider id comes first so the
                            // prefix check above can match it.
                            commandBarButton.Tag = provider.ProviderId + explorerId.ToString() + "_" + i + (showCalendar ? 'c' : 'i');
                            commandBarButton.Caption = provider.ProviderName;
                            commandBarButton.Picture = GetItemImage();

                            if (showCalendar)
                            {
                                // The lambda captures this iteration's explorer handle and
                                // provider, so the button keeps opening that provider until it is
                                // deleted.
                                commandBarButton.Click += (ICommandBarButton ctrl, ref bool @default) =>
                                    OpenProducteevCalendarView(explorerId, provider);
                            }
                            else
                            {
                                commandBarButton.Click += (ICommandBarButton ctrl, ref bool @default) =>
                                    OpenProducteevView(explorerId, provider);
                            }

                            commandBars.Add(commandBarButton);
                        }
                    }

                    // Remove trailing buttons
                    for (int i = controls.ComObject.Count; i > providerData.Count; i--)
                    {
                        // Walks from the last control down to slot providerData.Count + 1,
                        // deleting buttons left over after providers were removed. Example: 3
                        // controls and 1 provider delete slot 3, then slot 2. Going backwards
                        // keeps the lower indexes valid while deleting.
                        var commandBarButton = (ICommandBarButton)controls.ComObject[i];
                        _log.DebugFormat("Delete invalid trailing producteev view button... [{0}]", commandBarButton.Tag);
                        commandBars.Remove(commandBarButton);
                        commandBarButton.Delete();
                        commandBarButton.Release(false);
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("Failed to update streams command bar popup", e);
            }
        }

        #endregion

        #region Inspector Controls
        /// <summary>
        /// Generates producteev inspector commandbars/ribbons.
        /// </summary>
        private void GenerateInspectorControls()
        {
            // Inspector compose group with the inline-task button. It is added without any version
            // check, unlike the explorer compose group, which is limited to 2013 and above.
            IRibbonControlItem group = OutlookContext.Context.BarsManager.InspectorRibbonCompose.AddGroupChild(
                OStrings.O_Producteev_Inspector_GroupTitle, CachedResources.Bars_Producteev_16);
            group.SetProperty(RibbonProperties.Tag, "GroupNames");
            group.AddButtonChild(OStrings.O_Producteev_InlineTask_Inspector_BarButton,
                OStrings.O_Producteev_InlineTask_Inspector_BarToolTip, true, CachedResources.Bars_Producteev_32,
                OnInlineTaskClick);
        }

        /// <summary>
        /// Raised from the "create task" button in the inspector.
        /// </summary>
        /// <param name="args">The click args.</param>
        private void OnInlineTaskClick(RibbonActionArgs args)
        {
            // The control context is the inspector's item. Its Outlook window handle is what
            // ShowInlineTaskPopup receives, and the ComReleaser releases the item once the popup
            // call returns.
            using (ComReleaser<object> item = ComReleaser.Create(args.Control.Context))
            {
                _inlineTaskHandler.ShowInlineTaskPopup(item.ComObject.GetOutlookWindowHandle());
            }
        }
        #endregion

        #region Explorer Folder Changed Event
        /// <summary>
        /// Executed when the explorer folder is changed, used to invalidate command bars.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event args.</param>
        private void OnExplorerFolderChangedEvent(object sender, ExplorerFolderChangedEventArgs e)
        {
            // Only the explorer whose folder changed is recomputed, using the current provider
            // list; other explorers are left as they are.
            InvalidateExplorerCommandBars(OutlookContext.Context.GetExplorerContext(e.SenderExplorerId),
                OutlookContext.Context.ProducteevManager.Providers);
        }

        #endregion

        private void OnOpenTour(object sender, OpenProducteevTourEventsArgs e)
        {
            // Passes the event's ShowAnyway flag to ShowTour, with false for the second argument,
            // unlike the first-run call in InitializeAsync.
            ProducteevTour.ShowTour(e.ShowAnyway, false);
        }

        #region Exporting Tasks
        /// <summary>
        /// Raised when the exporting all tasks event is raised.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event args.</param>
        private void OnOpenExportTasks(object sender, OpenExportTasksToProducteevEventArgs e)
        {
            // The export runs through the handler created with the component, so it does not
            // depend on InitializeAsync's handlers.
            _exportHandler.ExportTasks();
        }
        #endregion

        /// <summary>
        /// Opens the producteev view.
        /// </summary>
        /// <param name="explorerHandle">Handle for the explorer.</param>
        /// <param name="provider">The provider.</param>
        private void OpenProducteevView(IntPtr explorerHandle, ProducteevProvider provider)
        {
            // Without connectivity, the view is not opened and only an info message is logged.
            if (OutlookContext.Context.ProducteevManager.CheckConnectivity())
            {
                // A null provider, which the single-button path produces through FirstOrDefault,
                // falls back to the first provider. The view is not opened here; a
                // ShowProducteevViewEventArgs carrying the explorer handle and provider id is
                // raised asynchronously instead.
                provider = provider ?? OutlookContext.Context.ProducteevManager.Providers.First();
                SolvaTraContext.Context.InvokeAsync(this, new ShowProducteevViewEventArgs(explorerHandle, provider.ProviderId));
            }
            else
            {
                _log.Info("No provider available, can't open producteev view");
            }
        }

        private void OpenProducteevCalendarView(IntPtr explorerHandle, ProducteevProvider provider)
        {
            if (OutlookContext.Context.ProducteevManager.CheckConnectivity())
            {
                // Runs before the show event is raised, so the calendar region is registered by
                // the time that event is handled.
                InitCalendarViewRegion();

                provider = provider ?? OutlookContext.Context.ProducteevManager.Providers.First();
                SolvaTraContext.Context.InvokeAsync(this, new ShowProducteevCalendarViewEventArgs(explorerHandle, provider.ProviderId));
            }
            else
            {
                _log.Info("No provider available, can't open producteev view");
            }
        }

        /// <summary>
        /// Inits the calendar view region.
        /// We do this on the first calendarview open and not at startup to avoid lack of FullCalendar httpd server capacity.
        /// Having explorers dormant at startup (that haven't been opened yet)
        /// because calendar views are using XmlHttpRequest to connect, can take the http server out.
        /// </summary>
        private void InitCalendarViewRegion()
        {
            if (!_calendarViewInit)
            {
                try
                {
                    _log.Info("Init producteev calendar view on first show...");
                    // Add producteev calendar view region.
                    OutlookContext.Context.CustomRegionsManager.AddCustomRegion<ProducteevCalendarViewRegion>(
                        CustomExplorerRegionLocation.TableView, true);
                    _calendarViewInit = true;
                }
                catch (Exception e)
                {
                    // The failure is logged and swallowed, and OpenProducteevCalendarView still
                    // goes on to raise its show event.
                    _log.Error("Failed to init producteev calendar view", e);
                }
            }
        }

        #region New Producteev Task

        /// <summary>
        /// Raised when the user clicks on the convert to producteev task button.
        /// </summary>
        private static void OnConvertToTask()
        {
            // Gets the current explorer item and disposes its wrapper afterwards. Any exception,
            // including one from saving the message or building the form, is logged instead of
            // reaching the button handler.
            try
            {
                using (var current = OutlookHelper.GetCurrentExplorerItem())
                {
                    OnConvertToTask(current.ComObject);
                }
            }
            catch (Exception e)
            {
                _log.Error("Error", e);
            }
        }

        /// <summary>
        /// Raised when the user clicks on the convert to producteev task button.
        /// </summary>
        /// <param name="args">The ribbon action args.</param>
        private static void OnConvertToTask(RibbonActionArgs args)
        {
            // Context-menu path: the first item of the clicked selection (index 1) is converted,
            // and both COM wrappers are released when the call returns.
            using (var selection = ComReleaser.Create((ISelection)args.Control.Context))
            using (var item = ComReleaser.Create(selection.ComObject[1]))
            {
                OnConvertToTask(item.ComObject);
            }
        }

        private static void OnConvertToTask(object item)
        {
            // Only mail items are converted; any other item type returns without doing anything,
            // and only a missing connection is logged.
            if (OutlookContext.Context.ProducteevManager.CheckConnectivity())
            {
                var mailItem = item as IMailItem;

                if (mailItem != null)
                {
                    // The subject is used both to build the temp file name and as the label of the
                    // attached email.
                    string author = mailItem.Subject;
                    TempFileHandler file = TempFileHandler.GetByFileName(ProducteevUtils.GetFileNameForSubject(author));
                    // Saves the message in .msg format to the temp file path, which the
                    // create-task form receives as its attachment.
                    mailItem.SaveAs(file.FilePath, OlSaveAsType.olMSG);

                    // The temp file handler is stored in the form's Tag so that OnFormClose can
                    // dispose it when the form closes.
                    var taskForm = new CreateTaskForm(new AttachedEmail(author, file.FilePath))
                        {
                            Tag = file
                        };
                    taskForm.Closed += OnFormClose;
                    taskForm.CenterFormByWindow(OutlookHelper.GetActiveWindowHandle());
                    // Show is modeless, so this method returns immediately, and all cleanup
                    // happens later in OnFormClose.
                    taskForm.Show();
                }
            }
            else
            {
                _log.Info("No provider available, Can't open create task.");
            }
        }
        #endregion

        #region Inspector Injection
        /// <summary>
        /// Executed when the layout factory asks whether to inject an inspector region.
        /// </summary>
        /// <param name="inspector">The inspector.</param>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        private static bool OnInjectInspectorRegionChecker(IInspector inspector, object item)
        {
            // Inject inspector region for producteev appointments
            if (!ConfigManager.IsSettingTrue(MachineSetting.DisableProducteevIntegration))
            {
                // Reads the item's notification data and entry id. The region is injected only
                // when GetProducteevNotificationItem builds an item from them, and it is never
                // injected while the integration is disabled.
                string notificationData = OutlookHelper.GetOutlookItemNotificationData(item);
                string entryId = OutlookHelper.GetOutlookItemEntryId(item);
                var jViewItem = ProducteevUtils.GetProducteevNotificationItem(notificationData, entryId);
                if (jViewItem != null)
                {
                    _log.InfoFormat("Loading producteev appointment region in inspector... [{0}]", jViewItem);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Open create task form from command bar button generated from the provider.
        /// </summary>
        /// <param name="args">Arguments for the command bar button.</param>
        private static void OpenCreateTask(CommandBarClickArgs args)
        {
            OpenCreateTask();
        }
        /// <summary>
        /// Open create task form from ribbon button generated from the provider.
        /// </summary>
        private static void OpenCreateTask(RibbonActionArgs args)
        {
            OpenCreateTask();
        }

        /// <summary>
        /// Open create task form.
        /// </summary>
        private static void OpenCreateTask()
        {
            if (OutlookContext.Context.ProducteevManager.CheckConnectivity())
            {
                // A null argument starts the form without an attached email, so its Tag stays
                // empty and OnFormClose has nothing extra to dispose.
                var taskForm = new CreateTaskForm(null);
                taskForm.Closed += OnFormClose;
                taskForm.CenterFormByWindow(OutlookHelper.GetActiveWindowHandle());
                taskForm.Show();
            }
            else
            {
                _log.Info("No provider available, Can't open create task.");
            }
        }
        #endregion

        #region Events
        private static void OnFormClose(object sender, EventArgs e)
        {
            // Shared close handler for both create paths. It detaches itself, disposes any
            // IDisposable held in Tag (the temp file on the convert path), and then disposes the
            // form.
            var form = ((Form)sender);
            form.Closed -= OnFormClose;
            (form.Tag as IDisposable).SafeDispose();
            form.Dispose();
        }
        #endregion

        #region Images
        private static IPictureDisp GetItemImage(bool pad = false)
        {
            if (_providerItemIcon == null)
            {
                Bitmap src = CachedResources.Bars_Producteev_16;

                // Padding draws the source at offset (2, 2) on a 22x20 bitmap, giving the ribbon
                // gallery item a margin around the icon.
                if (pad)
                {
                    // For ribbon list item
                    var bitmap = new Bitmap(22, 20);
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.DrawImage(src, 2, 2);
                    }
                    src = bitmap;
                }
                // Converts the bitmap into the IPictureDisp form used by command bar button
                // pictures and the gallery ItemsImages callback.
                _providerItemIcon = PictureDispUtils.GetPicture(src);
            }
            return _providerItemIcon;
        }
        #endregion

        /// <summary>
        /// Open producteev JView.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The JSON convert object args.</param>
        private static void OnOpenProducteevTaskPreviewEvent(object sender, OpenProducteevTaskPreviewEventArgs e)
        {
            // Wraps the event's JSON to read the task title and id. It then opens a JViewForm
            // titled from that task and bound to an item that carries the event's network id and
            // the task id.
            var jView = new ProducteevJViewJson(e.JsonObject);
            var jViewForm = new JViewForm();
            jViewForm.Text = string.Format(OStrings.O_Producteev_JViewForm_Title, jView.Title);
            jViewForm.Icon = CachedResources.Icon_Producteev;
            var jViewItem = new ProducteevJViewItem {NetworkId = e.NetworkId, TaskId = jView.TaskId};
            jViewForm.Show(jViewItem);
        }
}
}
