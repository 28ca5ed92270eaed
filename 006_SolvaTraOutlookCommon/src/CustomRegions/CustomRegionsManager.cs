/*
 * Coordinates custom UI regions injected into Outlook explorer and inspector windows. Callers
 * register templates through the two AddCustomRegion overloads. The first explorer registration
 * enumerates open explorers and subscribes to explorer events, the first inspector registration
 * subscribes to inspector events, and each registration lazily creates the shared helpers its
 * location needs. Every tracked window is keyed by its handle in parallel dictionaries that hold
 * the window object and the region handlers built for it: HandleExplorer and HandleInspector fill
 * them, while DoReleaseExplorer and DoReleaseInspector empty them. Folder, view and close events
 * are routed to the handlers of the matching explorer, and Dispose tears everything down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Office.Common;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common.CustomRegions.CTP;
using SolvaTra.Outlook.Common.CustomRegions.Entities;
using SolvaTra.Outlook.Common.CustomRegions.Handlers;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.OutlookEvents;
using System.Runtime.CompilerServices;
using SolvaTra.Common.Context;

namespace SolvaTra.Outlook.Common.CustomRegions
{
    /// <summary>
    /// Holds the per-window handler lists and the helper objects, and passes itself to every
    /// handler it creates. Dispose unsubscribes the events and releases all tracked windows.
    /// </summary>
    public sealed class CustomRegionsManager : IDisposable
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static CustomRegionsManager()
        {
            // GetCurrentMethod here is the static constructor, so DeclaringType resolves to
            // CustomRegionsManager and the logger is named after this class.
            _Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        }

        private static readonly ILog _Logger;
        
        /// <summary>
        /// Collaborators supplied to the constructor. The event source is subscribed lazily in the
        /// OnCustomRegionAdded overloads and unsubscribed in Dispose.
        /// </summary>
        private readonly ICustomTaskPaneProvider _taskPaneProvider;
        private readonly IApplication _application;
        private readonly OutlookEventsHandler _outlookEvents;

        /// <summary>
        /// These helpers stay null until a registered location needs them. HandleExplorer checks
        /// the painter and the detector for null before using them.
        /// </summary>
        private OutlookKeyboardHookFix _outlookKeyboardHookFix;
        private ExplorerLinePainter _explorerLinePainter;
        private Gdi32RenderingFixHandler _gdi32RenderingFixHandler;
        private CustomTaskPaneManager _customTaskPaneManager;
        private ReadingPaneDetector _readingPaneDetector;
        private readonly SubclassManager _subclassManager;

        /// <summary>
        /// Registered explorer templates, at most one per location. A multi-host template collects
        /// several control types under one location.
        /// </summary>
        private readonly List<ExplorerCustomRegionTemplateItem> _explorersCustomRegionTemplates = new List<ExplorerCustomRegionTemplateItem>();
        /// <summary>
        /// Registered inspector templates, at most one per location. Each one is tested against
        /// every inspector reported after it was added.
        /// </summary>
        private readonly List<InspectorCustomRegionTemplateItem> _inspectorsCustomRegionTemplates = new List<InspectorCustomRegionTemplateItem>();
        
        /// <summary>
        /// Explorers currently tracked, keyed by window handle. Its keys match those of
        /// _openExplorersCustomRegions, because HandleExplorer adds to both and DoReleaseExplorer
        /// removes from both.
        /// </summary>
        private readonly Dictionary<IntPtr, IExplorer> _openExplorers = new Dictionary<IntPtr, IExplorer>();
        private readonly Dictionary<IntPtr, IInspector> _openInspectors = new Dictionary<IntPtr, IInspector>();
        /// <summary>
        /// One handler per injected template for each tracked explorer. These lists receive the
        /// folder, view and multi-region calls and are disposed when their window is released.
        /// </summary>
        private readonly Dictionary<IntPtr, List<ExplorerCustomRegionHandlerBase>> _openExplorersCustomRegions = new Dictionary<IntPtr, List<ExplorerCustomRegionHandlerBase>>();
        private readonly Dictionary<IntPtr, List<InspectorCustomRegionHandlerBase>> _openInspectorsCustomRegions = new Dictionary<IntPtr, List<InspectorCustomRegionHandlerBase>>();

        /// <summary>
        /// Set on the first registration of each kind, so later registrations neither enumerate nor
        /// subscribe again; a second += would make every event reach its handler twice.
        /// </summary>
        private bool _explorerEventsHandled;
        private bool _inspectorEventsHandled;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CustomRegionsManager(IApplication application, ICustomTaskPaneProvider taskPaneProvider, OutlookEventsHandler outlookEvents)
        {
            // Arguments are checked before the logging scope is entered, so a null argument fails
            // before anything is stored.
            ArgChecker.AssertArgNotNull(taskPaneProvider, "taskPaneProvider");
            ArgChecker.AssertArgNotNull(application, "application");
            ArgChecker.AssertArgNotNull(outlookEvents, "outlookEvents");

            // The pushed context name and the ODC scope wrap construction. Successful is set only
            // if the body reaches its end.
            using (NDC.Push("CustomRegionsManagerCtor"))
            using (var odc = new ODC("CustomRegionsManagerCtor"))
            {
                _application = application;
                _taskPaneProvider = taskPaneProvider;
                _outlookEvents = outlookEvents;

                _Logger.Info("Init subclass manager...");
                // The subclass manager is the only helper created eagerly; the others wait for the
                // first AddCustomRegion call.
                _subclassManager = new SubclassManager();

                odc.Successful = true;
            }
        }

        /// <summary>
        /// Null until an explorer location accepted by CustomTaskPaneManager.IsFixRequired has been
        /// registered. Dispose sets it back to null.
        /// </summary>
        internal CustomTaskPaneManager CustomTaskPaneManager
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _customTaskPaneManager; }
        }

        /// <summary>
        /// Created in the constructor and disposed in Dispose; region handlers receive this manager
        /// in their constructors and can reach it here.
        /// </summary>
        internal SubclassManager SubclassManager
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _subclassManager; }
        }

        /// <summary>
        /// Add custom to all open outlook explorers, and also to always-on explorers created in the future.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExplorerCustomRegionTemplateItem AddCustomRegion<T>(CustomExplorerRegionLocation location, bool multiHost = false) where T : ExplorerCustomRegionControlBase, new()
        {
            using (NDC.Push("AddExpRegion"))
            using (var odc = new ODC("AddExplorerCustomRegion", typeof (T).Name))
            {
                _Logger.InfoFormat("Add explorer custom region... [{0}] [{1}]", location, typeof(T).Name);
                
                // Only one template may exist per location. A second registration for the same
                // location is accepted only when both the existing template and this call are
                // multi-host.
                var template = _explorersCustomRegionTemplates.FirstOrDefault(item => item.Location == location);

                if (template != null)
                {
                    // The is-var pattern always matches, so multiTemplate is null when the
                    // existing template is a plain one. A plain template or multiHost false both
                    // lead to the exception. Example: registering X and then Y at the same
                    // location, both with multiHost true, adds Y to the same template and to each
                    // open explorer's existing handler.
                    if (template as ExplorerCustomMultiRegionTemplateItem is var multiTemplate && multiHost && multiTemplate != null)
                    {
                        multiTemplate.Add<T>();

                        // The existing template is already injected into open explorers, so only
                        // the new control type is pushed into their existing handlers; no new
                        // handlers are created.
                        InjectMultiRegionControl<T>(multiTemplate);
                    }
                    else
                    {
                        throw new InvalidOperationException("Two custom region for same location is not allowed if not explicitly specified: " + location);
                    }
                }
                else
                {
                    // Runs before the template is added. On the first registration it enumerates
                    // open explorers through HandleExplorer, which injects only templates already
                    // in the list. The loop below then injects the new template into every open
                    // explorer, so each explorer gets exactly one handler for it. With the order
                    // reversed, the enumerated explorers would receive it twice.
                    OnCustomRegionAdded(location);

                    // multiHost chooses the template type; only a multi template can take more
                    // control types at this location later.
                    template = multiHost
                        ? new ExplorerCustomMultiRegionTemplateItem(location, typeof(T))
                        : new ExplorerCustomRegionTemplateItem(location, typeof(T));

                    _explorersCustomRegionTemplates.Add(template);
                
                    _Logger.DebugFormat("Inject region to all open explorers... [Count: {0}]", _openExplorers.Count);

                    // Inject to any already subscribed explorer.
                    foreach (var explorerPair in _openExplorers)
                        InjectCustomRegionToExplorer(template, explorerPair.Value, explorerPair.Key);
                }

                odc.Successful = true;

                return template;
            }
        }

        /// <summary>
        /// Add custom region to outlook inspectors created in the future.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public InspectorCustomRegionTemplateItem AddCustomRegion<T>(CustomInspectorRegionLocation location, Func<IInspector, object, bool> injectRegionChecker) where T : InspectorCustomRegionControlBase, new()
        {
            // Unlike the explorer overload, nothing is injected here. Inspectors open at this
            // moment are not enumerated, so the template only affects inspectors reported by
            // NewInspector afterwards.
            using (NDC.Push("AddInsRegion"))
            using (var odc = new ODC("AddInspectorCustomRegion"))
            {
                _Logger.InfoFormat("Add inspector custom region... [{0}] [{1}]", location, typeof(T).Name);
                
                // Duplicates are always rejected for inspectors; there is no multi-host form.
                if (_inspectorsCustomRegionTemplates.Any(item => item.Location == location))
                {
                    throw new InvalidOperationException("Two custom region for same location is not allowed: " + location);
                }

                // Subscribe first occurence of custom region.
                OnCustomRegionAdded();

                // injectRegionChecker is stored with the template. HandleInspector calls it with
                // the inspector and its current item to decide whether this region applies.
                var template = new InspectorCustomRegionTemplateItem(location, typeof(T), injectRegionChecker);

                _inspectorsCustomRegionTemplates.Add(template);

                odc.Successful = true;

                return template;
            }
        }

        /// <summary>
        /// Lets other code reach an explorer's handlers. An untracked handle yields an empty
        /// sequence rather than null, so callers can iterate without a check.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal IEnumerable<ExplorerCustomRegionHandlerBase> GetCustomRegionsHandlers(IntPtr explorerHandle)
        {
            var handlers = _openExplorersCustomRegions.GetValue(explorerHandle);

            return handlers ?? Enumerable.Empty<ExplorerCustomRegionHandlerBase>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            using (NDC.Push("Dispose"))
            {
                _Logger.Info("Dispose...");

                // Helpers are disposed before events are unsubscribed and windows released. Each
                // field is cleared so that later null checks treat the helper as gone.
                _outlookKeyboardHookFix.SafeDispose(true);
                _outlookKeyboardHookFix = null;
                
                _gdi32RenderingFixHandler.SafeDispose(true);
                _gdi32RenderingFixHandler = null;
                
                _explorerLinePainter.SafeDispose(true);
                _explorerLinePainter = null;

                // Unsubscribing before the release loops keeps close and switch events from
                // calling back into the dictionaries while they are being emptied.
                _outlookEvents.NewExplorer -= OutlookEvents_NewExplorer;
                _outlookEvents.ExplorerClose -= OutlookEvents_ExplorerClose;

                _outlookEvents.NewInspector -= OutlookEvents_NewInspector;
                _outlookEvents.InspectorClose -= OutlookEvents_InspectorClose;

                _outlookEvents.ExplorerBeforeFolderSwitch -= OutlookEvents_ExplorerBeforeFolderSwitch;
                _outlookEvents.ExplorerFolderSwitch -= OutlookEvents_ExplorerFolderSwitch;

                // Release open explorers.
                _Logger.InfoFormat("Release all explorers... [Count: {0}]", _openExplorers.Count);

                // ToArray snapshots the keys because DoReleaseExplorer removes entries, and
                // changing a Dictionary while enumerating its Keys would throw
                // InvalidOperationException.
                foreach (var explorerHandle in _openExplorers.Keys.ToArray())
                    DoReleaseExplorer(explorerHandle);

                // Release open inspectors.
                _Logger.InfoFormat("Release all inspectors... [Count: {0}]", _openInspectors.Count);

                foreach (var inspectorHandle in _openInspectors.Keys.ToArray())
                    DoReleaseInspector(inspectorHandle);

                // Disposed only after every explorer, inspector and their handlers have been
                // released above.
                _customTaskPaneManager.SafeDispose(true);
                _customTaskPaneManager = null;
                
                // _subclassManager is readonly, so it is disposed but not cleared.
                _subclassManager.SafeDispose(true);

                _Logger.Info("Done dispose.");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EnumerateExplorers()
        {
            _Logger.Info("Handle init of currently open explorers...");

            // The collection and each item are wrapped so they are disposed when their using block
            // ends. HandleExplorer takes its own reference through ComReleaser.Increment for each
            // explorer it keeps.
            using (var explorers = ComReleaser.Create(_application.Explorers))
            {
                _Logger.InfoFormat("Add existing explorers... [Count: {0}]", explorers.ComObject.Count);

                // Outlook collections are 1-based, so the index runs from 1 to Count inclusive;
                // with two explorers it reads items 1 and 2.
                for (var iExp = 1; iExp <= explorers.ComObject.Count; ++iExp)
                {
                    using (var explorer = ComReleaser.Create(explorers.ComObject[iExp]))
                    {
                        HandleExplorer(explorer.ComObject.GetWindowHandleId(), explorer.ComObject);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OutlookEvents_NewExplorer(IntPtr arg1, IExplorer explorer)
        {
            // New explorers take the same path as enumerated ones, so both get identical setup.
            HandleExplorer(arg1, explorer);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OutlookEvents_NewInspector(IntPtr arg1, IInspector arg2)
        {
            HandleInspector(arg1, arg2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleInspector(IntPtr inspectorHandle, IInspector inspector)
        {
            using (NDC.Push("HandleInsp"))
            using (var odc = new ODC("HandleInspector"))
            {
                odc.AddOperationData(inspectorHandle);

                try
                {
                    // Checkers run first and collect the matching templates, so an inspector that
                    // matches no region is never added to the dictionaries.
                    var hitRegions = new List<InspectorCustomRegionTemplateItem>();

                    // The current item is needed only by the checkers and is disposed before any
                    // injection starts.
                    using (var currentItem = ComReleaser.Create(inspector.CurrentItem))
                    {
                        foreach (var region in _inspectorsCustomRegionTemplates)
                        {
                            if (region.InjectRegionChecker(inspector, currentItem.ComObject))
                                hitRegions.Add(region);
                        }
                    }

                    if (hitRegions.Count > 0)
                    {
                        _Logger.InfoFormat("Add inspector to custom region handling... [0x{0}]", inspectorHandle.ToString("x"));

                        // Only inspectors with at least one hit are kept. The reference taken here
                        // is balanced by the ComReleaser.Release call in DoReleaseInspector.
                        ComReleaser.Increment(inspector);

                        // Dictionary.Add throws ArgumentException for a handle that is already
                        // tracked; the catch below logs it, and no region is injected a second
                        // time.
                        _openInspectors.Add(inspectorHandle, inspector);
                        _openInspectorsCustomRegions.Add(inspectorHandle, new List<InspectorCustomRegionHandlerBase>());

                        foreach (var region in hitRegions)
                        {
                            _Logger.InfoFormat("Inject custom regions to inspector... [{0}]", region.ControlType.Name);

                            InjectCustomRegionToInspector(region, inspector, inspectorHandle);
                        }

                        odc.Successful = true;
                    }
                    else
                    {
                        _Logger.Debug("No regions require injection.");
                        // Nothing is stored for this inspector, so its later close finds no entry
                        // and only logs at debug level.
                        odc.Cancel();
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and swallowed, so a failing checker or handler does
                    // not propagate to the event source. Entries already added stay in the
                    // dictionaries and are cleaned up when the inspector closes.
                    _Logger.Error("Exception in handle inspector", ex);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InjectCustomRegionToInspector(InspectorCustomRegionTemplateItem controlItem, IInspector inspector, IntPtr inspectorHandle)
        {
            // The handler is recorded before InjectCustomRegion runs. If injection throws, the
            // handler is still in the list and is disposed when the inspector is released.
            var customRegionHandler = this.CreateRegionHandler(controlItem, inspector, inspectorHandle);
            _openInspectorsCustomRegions[inspectorHandle].Add(customRegionHandler);
            customRegionHandler.InjectCustomRegion();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private InspectorCustomRegionHandlerBase CreateRegionHandler(InspectorCustomRegionTemplateItem controlItem, IInspector inspector, IntPtr inspectorHandle)
        {
            // The location picks the handler class. A location with no case throws
            // ArgumentOutOfRangeException, which HandleInspector catches and logs.
            switch (controlItem.Location)
            {
                case CustomInspectorRegionLocation.NewMessageInspectorTop:
                    return new InspectorTopHandler(this, controlItem, inspector, inspectorHandle);

                case CustomInspectorRegionLocation.InspectorContent:
                    return new InspectorContentHandler(this, controlItem, inspector, inspectorHandle);

                case CustomInspectorRegionLocation.NewMessageInspectorEditorHeader:
                    return new InspectorEditorHeaderHandler(this, controlItem, inspector, inspectorHandle);

                default:
                    throw new ArgumentOutOfRangeException(controlItem.Location.ToString(), "Unexcpected custom region location");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleExplorer(IntPtr explorerHandle, IExplorer explorer)
        {
            using (NDC.Push("HandleExp"))
            using (var odc = new ODC("HandleExplorer"))
            {
                odc.AddOperationData(explorerHandle);

                try
                {
                    // Init explorer line painter if needed.
                    if (_explorerLinePainter != null)
                        _explorerLinePainter.AddExplorer(explorerHandle);

                    // Detect sliding mouse (when the user moves the reading pane).
                    if (_readingPaneDetector != null)
                        _readingPaneDetector.AddExplorer(explorerHandle, explorer);

                    // DPI adjustment runs only when the context reports Office version 16, and it
                    // is attempted for each explorer. Failures are logged and do not stop the
                    // explorer from being tracked.
                    if (SolvaTraContext.Context.OfficeVersion == 16)
                    {
                        // Fix DPI awareness (a thread awareness that differs from the window's
                        // breaks the Outlook UI).

                        _Logger.Info("Adjusting DPI awareness...");

                        try
                        {
                            // EntryPointNotFoundException is caught on its own because the User32
                            // DPI-context functions do not exist on older Windows versions, where
                            // the P/Invoke call cannot bind.
                            SetAppropriateThreadProperty(explorerHandle);
                        }
                        catch (EntryPointNotFoundException ex)
                        {
                            _Logger.Error("DPI awareness not supported by OS", ex);
                        }
                        catch (Exception ex)
                        {
                            _Logger.Error("Exception in setting DPI awareness", ex);
                        }
                    }

                    _Logger.InfoFormat("Add explorer to custom region handling... [0x{0}]", explorerHandle.ToString("x"));

                    // The reference taken here is balanced by the ComReleaser.Release call in
                    // DoReleaseExplorer.
                    ComReleaser.Increment(explorer);

                    // Add throws for a handle that is already present, for example one enumerated
                    // and then reported again by NewExplorer. The catch logs it, and no template
                    // is injected a second time.
                    _openExplorers.Add(explorerHandle, explorer);
                    _openExplorersCustomRegions.Add(explorerHandle, new List<ExplorerCustomRegionHandlerBase>());

                    // Every registered template is injected, so an explorer opened after several
                    // registrations gets all of them, in registration order.
                    foreach (var template in _explorersCustomRegionTemplates)
                    {
                        _Logger.InfoFormat("Inject custom regions to explorer... [{0}]", template.ControlType.Name);

                        InjectCustomRegionToExplorer(template, explorer, explorerHandle);
                    }

                    odc.Successful = true;
                }
                catch (Exception ex)
                {
                    _Logger.Error("Exception in handle explorer", ex);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetAppropriateThreadProperty(IntPtr explorerHandle)
        {
            // Both awareness values are derived from DPI awareness contexts. The window's context,
            // not its awareness value, is what gets applied to the thread.
            var currentThreadAwareness = User32.GetAwarenessFromDpiAwarenessContext(User32.GetThreadDpiAwarenessContext());
            var windowAwarenessContext = User32.GetWindowDpiAwarenessContext(explorerHandle);
            var windowAwareness = User32.GetAwarenessFromDpiAwarenessContext(windowAwarenessContext);

            _Logger.Info($"Main window DPI awareness = {windowAwareness}, current thread DPI awareness = {currentThreadAwareness}");

            // The thread is switched only when the two values differ and both are valid and aware.
            // A thread at one aware level and a window at another triggers the switch; an unaware
            // or invalid value on either side leaves the thread unchanged.
            if (windowAwareness != currentThreadAwareness && ActualDPIAwarenessManagementNeeded(currentThreadAwareness, windowAwareness))
            {
                User32.SetThreadDpiAwarenessContext(windowAwarenessContext);

                // Re-reads the thread awareness so the log line shows the value actually in effect
                // after the call.
                currentThreadAwareness = User32.GetAwarenessFromDpiAwarenessContext(User32.GetThreadDpiAwarenessContext());

                _Logger.Info($"Main window DPI awareness = {windowAwareness}, current thread DPI awareness = {currentThreadAwareness}");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ActualDPIAwarenessManagementNeeded(DPI_AWARENESS currentThreadAwareness, DPI_AWARENESS windowAwareness)
        {
            // Returns false when either side is invalid or unaware, so only a mismatch between two
            // aware modes is corrected.
            return currentThreadAwareness != DPI_AWARENESS.DPI_AWARENESS_INVALID &&
                   windowAwareness != DPI_AWARENESS.DPI_AWARENESS_INVALID &&
                   currentThreadAwareness != DPI_AWARENESS.DPI_AWARENESS_UNAWARE &&
                   windowAwareness != DPI_AWARENESS.DPI_AWARENESS_UNAWARE;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InjectCustomRegionToExplorer(ExplorerCustomRegionTemplateItem controlItem, IExplorer explorer, IntPtr explorerHandle)
        {
            // The handler is recorded before injection, so a throwing InjectCustomRegion still
            // leaves it in the list to be disposed on release. The indexer requires that
            // HandleExplorer has already created the list for this handle.
            var customRegionHandler = this.CreateRegionHandler(controlItem, explorer, explorerHandle);
            _openExplorersCustomRegions[explorerHandle].Add(customRegionHandler);
            customRegionHandler.InjectCustomRegion();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InjectMultiRegionControl<T>(ExplorerCustomMultiRegionTemplateItem multiTemplate) where T : ExplorerCustomRegionControlBase, new()
        {
            _Logger.DebugFormat("Inject multi region part to all open explorers... [Count: {0}]", _openExplorers.Count);

            // Inject to any already subscribed explorer.
            foreach (var explorerPair in _openExplorers)
            {
                // Finds the handler built for this multi template in each explorer. Explorers
                // without such a handler are skipped rather than given a new one.
                var multiHandler = _openExplorersCustomRegions[explorerPair.Key].FirstOrDefault(handlerBase => handlerBase.Template == multiTemplate);

                if (multiHandler != null)
                {
                    multiHandler.AddMultiRegionControl<T>();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ExplorerCustomRegionHandlerBase CreateRegionHandler(ExplorerCustomRegionTemplateItem controlItem, IExplorer explorer, IntPtr explorerHandle)
        {
            // DockRight is the only location whose handler depends on the Outlook version; the
            // 2003 variant is used when SolvaTraContext.Is2003 is true.
            switch (controlItem.Location)
            {
                case CustomExplorerRegionLocation.TopTableView:
                    return new TableViewTopHandler(this, controlItem, explorer, explorerHandle);

                case CustomExplorerRegionLocation.SearchBar:
                    return new SearchBarHandler(this, controlItem, explorer, explorerHandle);

                case CustomExplorerRegionLocation.ReadingPane:
                    return new ReadingPaneHandler(this, controlItem, explorer, explorerHandle);

                case CustomExplorerRegionLocation.TableView:
                    return new TableViewHandler(this, controlItem, explorer, explorerHandle);

                case CustomExplorerRegionLocation.TopReadingPane:
                    return new ReadingPaneTopHandler(this, controlItem, explorer, explorerHandle);

                case CustomExplorerRegionLocation.DockRight:
                    if (!SolvaTraContext.Is2003())
                        return new DockRightHandler(this, controlItem, explorer, explorerHandle);

                    return new DockRightHandler2003(this, controlItem, explorer, explorerHandle);

                default:
                    throw new ArgumentOutOfRangeException(controlItem.Location.ToString(), "Unexcpected custom region location");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OutlookEvents_ExplorerClose(IntPtr explorerHandle, IExplorer explorer)
        {
            // Close events for explorers that were never tracked also reach DoReleaseExplorer,
            // which then only logs a warning.
            DoReleaseExplorer(explorerHandle);
        }
 
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoReleaseExplorer(IntPtr explorerHandle)
        {
            using (NDC.Push("ReleaseExp"))
            using (var odc = new ODC("ReleaseExplorer", "0x" + explorerHandle.ToString("x")))
            {
                try
                {
                    // Null means the handle is not tracked, for example on a second release of the
                    // same handle.
                    var explorer = _openExplorers.GetValue(explorerHandle);

                    if (explorer != null)
                    {
                        // The helpers stop tracking the handle first. The explorer then leaves
                        // _openExplorers before its reference is released.
                        if (_explorerLinePainter != null)
                            _explorerLinePainter.RemoveExplorer(explorerHandle);
                        
                        _readingPaneDetector.RemoveExplorer(explorerHandle);

                        _Logger.InfoFormat("Remove explorer... [Handle: 0x{0}]", explorerHandle.ToString("x"));

                        // Removed before the release and the handler disposal, so a later call for
                        // the same handle finds nothing and does not release twice.
                        _openExplorers.Remove(explorerHandle);

                        // Release and hopefully trigger explorer destruction.
                        ComReleaser.Release(explorer, false);
                        
                        _Logger.DebugFormat("Release all explorers regions... [Count: {0}]", _openExplorersCustomRegions[explorerHandle].Count);

                        // Release all custom regions.
                        foreach (var customRegion in _openExplorersCustomRegions[explorerHandle])
                        {
                            customRegion.SafeDispose(true);
                        }

                        _openExplorersCustomRegions.Remove(explorerHandle);

                        odc.Successful = true;
                    }
                    else
                    {
                        _Logger.WarnFormat("Failed to find explorer to remove by handle [0x{0}]", explorerHandle.ToString("x"));
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and swallowed; entries removed before the failure stay
                    // removed.
                    _Logger.Error("Exception in explorer release", ex);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OutlookEvents_InspectorClose(IntPtr inspectorHandle, IInspector inspector)
        {
            DoReleaseInspector(inspectorHandle);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoReleaseInspector(IntPtr inspectorHandle)
        {
            using (NDC.Push("ReleaseInsp"))
            using (var odc = new ODC("ReleaseInspector", "0x" + inspectorHandle.ToString("x")))
            {
                try
                {
                    // Follows the same sequence as DoReleaseExplorer, without the explorer
                    // helpers. The local named explorer holds the IInspector looked up by handle.
                    var explorer = _openInspectors.GetValue(inspectorHandle);

                    if (explorer != null)
                    {
                        _Logger.InfoFormat("Remove inspector... [Handle: 0x{0}]", inspectorHandle.ToString("x"));

                        _openInspectors.Remove(inspectorHandle);

                        // Release and hopefully trigger inspector destruction.
                        ComReleaser.Release(explorer, false);

                        _Logger.DebugFormat("Release all inspector regions... [Count: {0}]", _openInspectorsCustomRegions[inspectorHandle].Count);

                        // Release all custom regions.
                        foreach (var customRegion in _openInspectorsCustomRegions[inspectorHandle])
                        {
                            customRegion.SafeDispose(true);
                        }

                        _openInspectorsCustomRegions.Remove(inspectorHandle);

                        odc.Successful = true;
                    }
                    else
                    {
                        // Inspectors skipped by HandleInspector end up here when they close, so
                        // this case is logged at debug level, not as a warning.
                        _Logger.DebugFormat("Inspector not handled [0x{0}]", inspectorHandle.ToString("x"));
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Error("Exception in inspector release", ex);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnCustomRegionAdded(CustomExplorerRegionLocation location)
        {
            // Runs on every explorer registration. The flag limits enumeration and subscription to
            // the first call, while each helper below is created the first time a registered
            // location calls for it.
            if (!_explorerEventsHandled)
            {
                _explorerEventsHandled = true;

                // Subscribe to existing explorers.
                this.EnumerateExplorers();

                // Subscribe to outlook events regarding open explorers.
                _outlookEvents.NewExplorer += this.OutlookEvents_NewExplorer;
                _outlookEvents.ExplorerClose += this.OutlookEvents_ExplorerClose;

                _outlookEvents.ExplorerBeforeFolderSwitch += this.OutlookEvents_ExplorerBeforeFolderSwitch;
                _outlookEvents.ExplorerFolderSwitch += this.OutlookEvents_ExplorerFolderSwitch;
                _outlookEvents.ExplorerViewSwitch += this.OutlookEvents_ExplorerViewSwitch;
            }

            if (_outlookKeyboardHookFix == null)
            {
                _Logger.Info("Init outlook keyboard hook...");

                // The keyboard hook fix is shared by explorer and inspector registrations and does
                // not depend on the location.
                _outlookKeyboardHookFix = new OutlookKeyboardHookFix();
            }

            if (_readingPaneDetector == null)
            {
                _Logger.Info("Init reading pane detector...");
                
                // On the first registration, explorers were enumerated above while the detector
                // was still null, so HandleExplorer skipped it; this loop submits them now.
                // Explorers opened later are added by HandleExplorer.
                _readingPaneDetector = new ReadingPaneDetector();

                foreach (var explorerPair in _openExplorers)
                {
                    _readingPaneDetector.AddExplorer(explorerPair.Key, explorerPair.Value);
                }
            }

            // Created only for locations where Gdi32RenderingFixHandler.IsFixRequired holds, so a
            // later registration at another location can still create it.
            if (_gdi32RenderingFixHandler == null && Gdi32RenderingFixHandler.IsFixRequired(location))
            {
                _Logger.Info("Init GDI rendering fixer...");

                _gdi32RenderingFixHandler = new Gdi32RenderingFixHandler(this);
            }

            if (_explorerLinePainter == null && ExplorerLinePainter.IsFixRequired(location))
            {
                _Logger.Info("Init explorer line painter...");

                // Like the detector, the painter back-fills the explorers already tracked, because
                // HandleExplorer only reaches it once it exists.
                _explorerLinePainter = new ExplorerLinePainter();

                // Submit existing explorers.
                foreach (var explorerPair in _openExplorers)
                    _explorerLinePainter.AddExplorer(explorerPair.Key);
            }
            
            // Built with the task pane provider passed to the constructor, and only for locations
            // that CustomTaskPaneManager.IsFixRequired accepts.
            if (_customTaskPaneManager == null && CustomTaskPaneManager.IsFixRequired(location))
            {
                _Logger.Info("Init custom task manager...");

                _customTaskPaneManager = new CustomTaskPaneManager(_taskPaneProvider);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnCustomRegionAdded()
        {
            // Inspector counterpart: it subscribes to inspector events once and creates the shared
            // keyboard hook fix and reading pane detector if no registration has done so yet. Open
            // inspectors are not enumerated.
            if (!_inspectorEventsHandled)
            {
                _inspectorEventsHandled = true;

                // Subscribe to new inspectors.
                _outlookEvents.NewInspector += this.OutlookEvents_NewInspector;
                _outlookEvents.InspectorClose += this.OutlookEvents_InspectorClose;
            }

            if (_outlookKeyboardHookFix == null)
            {
                _Logger.Info("Init outlook keyboard hook...");

                _outlookKeyboardHookFix = new OutlookKeyboardHookFix();
            }

            if (_readingPaneDetector == null)
            {
                _Logger.Info("Init reading pane detector...");

                // No explorers are submitted to this detector here; HandleExplorer adds explorers
                // to it once it exists.
                _readingPaneDetector = new ReadingPaneDetector();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OutlookEvents_ExplorerBeforeFolderSwitch(IntPtr explorerHandle, IExplorer explorer, IMAPIFolder folder)
        {
            // The folder comes from the event and is read directly, without a ComReleaser. The
            // identified folder and WebViewOn are computed once and passed to every handler of
            // this explorer.
            var fullPath = folder.FullFolderPath;

            var folderPath = OutlookFolderIdentifier.Identify(fullPath, folder);

            var webViewOn = folder.WebViewOn;

            // The indexer expects the explorer to be tracked; for an untracked handle it throws
            // KeyNotFoundException.
            foreach (var handler in _openExplorersCustomRegions[explorerHandle])
            {
                handler.BeforeFolderSwitch(explorerHandle, folderPath, webViewOn);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OutlookEvents_ExplorerFolderSwitch(IntPtr explorerHandle, IExplorer explorer)
        {
            // After the switch, the explorer's current folder is fetched and wrapped in a using
            // block, so it is disposed only after all handlers have been notified.
            using (var folder = OutlookHelper.GetCurrentFolder(explorer))
            {
                var fullPath = folder.ComObject.FullFolderPath;

                var folderPath = OutlookFolderIdentifier.Identify(fullPath, folder.ComObject);

                var webViewOn = folder.ComObject.WebViewOn;

                foreach (var handler in _openExplorersCustomRegions[explorerHandle])
                {
                    handler.FolderSwitch(explorerHandle, folderPath, webViewOn);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OutlookEvents_ExplorerViewSwitch(IntPtr explorerHandle, IExplorer explorer)
        {
            // Only the handle is forwarded to each handler. As with the folder events, the indexer
            // expects the explorer to be tracked.
            foreach (var handler in _openExplorersCustomRegions[explorerHandle])
            {
                handler.ViewSwitch(explorerHandle);
            }
        }
    }
}
