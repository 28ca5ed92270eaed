/*
 * Raises Outlook window, sync and application events to managed subscribers, and hooks the
 * underlying COM events only when the first handler for an event is added. Each public event's add
 * and remove accessors store the delegate in a per-event list; this lookup and change runs through
 * SolvaTraContext.Context.InvokeForm. The event sinks and COM callbacks created here are handed
 * this object as their IOutlookEventsInvoker. InvokeOutlookEvent then calls every stored delegate
 * with the given arguments. Explorers and inspectors are tracked by window handle from creation
 * until their close callback, and Dispose releases the COM references and sinks that were
 * collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Outlook.Common.OutlookEvents
{
    public sealed class OutlookEventsHandler : IOutlookEventsInvoker, IDisposable
    {
        #region Fields & properties

        /// <summary>
        /// One logger per class, named after the declaring type found by reflection.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // ReSharper disable NotAccessedField.Local
        private readonly Dictionary<OutlookEventsEnum, List<Delegate>> m_HandleOutlookEventInvokes;
        /// <summary>
        /// Its COM reference count is raised in the constructor and released in Dispose.
        /// </summary>
        private readonly IApplication m_Application;

        /// <summary>
        /// Created on the first subscription to FolderContextMenuDisplay, ItemContextMenuDisplay or
        /// Quit. All three share this one sink.
        /// </summary>
        private OutlookApplicationEventsSink m_ApplicationEventsSink;

        /// <summary>
        /// Set by InitNewExplorerEvent. Once it is non-null, Explorers_NewExplorer is attached to
        /// its NewExplorer event and Dispose detaches it.
        /// </summary>
        private IExplorers m_Explorers;
        /// <summary>
        /// Set once by InitAllInspectors; the null check there makes inspector initialization run a
        /// single time.
        /// </summary>
        private IInspectors m_Inspectors;
        /// <summary>
        /// Filled once from the session's SyncObjects collection when SyncEnd is first subscribed.
        /// Each item is released in Dispose.
        /// </summary>
        private readonly List<ISyncObject> m_SyncObjects;
        /// <summary>
        /// Holds explorers by window handle only after m_PrvFullEventsSubscribed is set. Its keys
        /// always match those of m_ExplorerEventsSink, because both are added and removed together.
        /// </summary>
        private readonly Dictionary<IntPtr, IExplorer> m_Explorer2HWND;
        private readonly Dictionary<IntPtr, ExplorerEventsSink> m_ExplorerEventsSink;
        /// <summary>
        /// Inspectors by window handle, kept in step with m_InspectorEventsSink. Unlike explorers,
        /// every inspector is tracked once inspector events are initialized.
        /// </summary>
        private readonly Dictionary<IntPtr, IInspector> m_Inspector2HWND;
        private readonly Dictionary<IntPtr, InspectorEventsSink> m_InspectorEventsSink;

        /// <summary>
        /// Set by InitAllExplorers. After that, each new explorer gets a sink, and later first
        /// subscriptions to other explorer events skip re-initialization.
        /// </summary>
        private bool m_PrvFullEventsSubscribed;

        #endregion

        #region Events

        /// <summary>
        /// Every event here follows the same pattern: add and remove forward the delegate and its
        /// OutlookEventsEnum key to the registration helpers, and no backing delegate field exists.
        /// Because handlers are called by DynamicInvoke, the delegate's parameters must match the
        /// arguments passed for that key.
        /// </summary>
        public event Action<IntPtr, IExplorer> NewExplorer
        {
            // NoInlining keeps each accessor as its own stack frame rather than letting the JIT
            // merge it into the caller.
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                HandleOutlookEventRegistration(OutlookEventsEnum.NewExplorer, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                HandleOutlookEventUnregistration(OutlookEventsEnum.NewExplorer, value);
            }
        }

        public event Action<IntPtr, IExplorer> ExplorerClose
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                HandleOutlookEventRegistration(OutlookEventsEnum.ExplorerClose, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                HandleOutlookEventUnregistration(OutlookEventsEnum.ExplorerClose, value);
            }
        }

        public event Action<IntPtr, IExplorer> ExplorerActivate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                HandleOutlookEventRegistration(OutlookEventsEnum.ExplorerActivate, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                HandleOutlookEventUnregistration(OutlookEventsEnum.ExplorerActivate, value);
            }
        }

        public event Action<IntPtr, IExplorer> ExplorerSelectionChange
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                HandleOutlookEventRegistration(OutlookEventsEnum.ExplorerSelectionChange, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                HandleOutlookEventUnregistration(OutlookEventsEnum.ExplorerSelectionChange, value);
            }
        }

        public event Action<IntPtr, IExplorer> ExplorerFolderSwitch
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                HandleOutlookEventRegistration(OutlookEventsEnum.ExplorerFolderSwitch, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                HandleOutlookEventUnregistration(OutlookEventsEnum.ExplorerFolderSwitch, value);
            }
        }

        /// <summary>
        /// Besides the window handle and explorer, subscribers receive the target folder.
        /// </summary>
        public event Action<IntPtr, IExplorer, IMAPIFolder> ExplorerBeforeFolderSwitch
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                HandleOutlookEventRegistration(OutlookEventsEnum.ExplorerBeforeFolderSwitch, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                HandleOutlookEventUnregistration(OutlookEventsEnum.ExplorerBeforeFolderSwitch, value);
            }
        }

        public event Action<IntPtr, IExplorer> ExplorerBeforeItemCopy
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                HandleOutlookEventRegistration(OutlookEventsEnum.ExplorerBeforeItemCopy, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                HandleOutlookEventUnregistration(OutlookEventsEnum.ExplorerBeforeItemCopy, value);
            }
        }

        public event Action<IntPtr, IExplorer> ExplorerBeforeItemCut
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                HandleOutlookEventRegistration(OutlookEventsEnum.ExplorerBeforeItemCut, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                HandleOutlookEventUnregistration(OutlookEventsEnum.ExplorerBeforeItemCut, value);
            }
        }

        /// <summary>
        /// Receives the window handle, the explorer, an object argument and a destination folder,
        /// in that order.
        /// </summary>
        public event Action<IntPtr, IExplorer, object, IMAPIFolder> ExplorerBeforeItemPaste
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                HandleOutlookEventRegistration(OutlookEventsEnum.ExplorerBeforeItemPaste, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                HandleOutlookEventUnregistration(OutlookEventsEnum.ExplorerBeforeItemPaste, value);
            }
        }

        /// <summary>
        /// Unlike the other explorer events, the first parameter is a string rather than a window
        /// handle.
        /// </summary>
        public event Action<string, IExplorer, object> ExplorerBeforeViewSwitch
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                HandleOutlookEventRegistration(OutlookEventsEnum.ExplorerBeforeViewSwitch, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                HandleOutlookEventUnregistration(OutlookEventsEnum.ExplorerBeforeViewSwitch, value);
            }
        }

        public event Action<IntPtr, IExplorer,object> ExplorerInlineResponse
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                HandleOutlookEventRegistration(OutlookEventsEnum.ExplorerInlineResponse, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                HandleOutlookEventUnregistration(OutlookEventsEnum.ExplorerInlineResponse, value);
            }
        }

        public event Action<IntPtr, IExplorer> ExplorerInlineResponseClose
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                HandleOutlookEventRegistration(OutlookEventsEnum.ExplorerInlineResponseClose, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                HandleOutlookEventUnregistration(OutlookEventsEnum.ExplorerInlineResponseClose, value);
            }
        }
        
        public event Action<IntPtr, IExplorer> ExplorerViewSwitch
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                HandleOutlookEventRegistration(OutlookEventsEnum.ExplorerViewSwitch, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                HandleOutlookEventUnregistration(OutlookEventsEnum.ExplorerViewSwitch, value);
            }
        }

        /// <summary>
        /// Subscribing here runs InitAllInspectors, so handlers are also called for inspectors that
        /// were already open at that moment.
        /// </summary>
        public event Action<IntPtr, IInspector> NewInspector
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                HandleOutlookEventRegistration(OutlookEventsEnum.NewInspector, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                HandleOutlookEventUnregistration(OutlookEventsEnum.NewInspector, value);
            }
        }

        public event Action<IntPtr, IInspector> InspectorClose
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                HandleOutlookEventRegistration(OutlookEventsEnum.InspectorClose, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                HandleOutlookEventUnregistration(OutlookEventsEnum.InspectorClose, value);
            }
        }

        public event Action<IntPtr, IInspector> InspectorActivate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                HandleOutlookEventRegistration(OutlookEventsEnum.InspectorActivate, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                HandleOutlookEventUnregistration(OutlookEventsEnum.InspectorActivate, value);
            }
        }

        public event Action<IntPtr, IInspector> InspectorDeactivate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                HandleOutlookEventRegistration(OutlookEventsEnum.InspectorDeactivate, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                HandleOutlookEventUnregistration(OutlookEventsEnum.InspectorDeactivate, value);
            }
        }

        /// <summary>
        /// The single argument passed is the sync object that finished, captured in
        /// InitSyncEndEvent.
        /// </summary>
        public event Action<object> SyncEnd
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                HandleOutlookEventRegistration(OutlookEventsEnum.SyncEnd, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                HandleOutlookEventUnregistration(OutlookEventsEnum.SyncEnd, value);
            }
        }

        public event Action<object, IMAPIFolder> FolderContextMenuDisplay
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                HandleOutlookEventRegistration(OutlookEventsEnum.FolderContextMenuDisplay, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                HandleOutlookEventUnregistration(OutlookEventsEnum.FolderContextMenuDisplay, value);
            }
        }

        public event Action<object, ISelection> ItemContextMenuDisplay
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                HandleOutlookEventRegistration(OutlookEventsEnum.ItemContextMenuDisplay, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                HandleOutlookEventUnregistration(OutlookEventsEnum.ItemContextMenuDisplay, value);
            }
        }

        /// <summary>
        /// Raised with no arguments, both from the application sink and from ForceQuitEvent.
        /// </summary>
        public event Action Quit
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                HandleOutlookEventRegistration(OutlookEventsEnum.Quit, value);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                HandleOutlookEventUnregistration(OutlookEventsEnum.Quit, value);
            }
        }

        #endregion

        #region Ctor

        /// <summary>
        /// All collections are created before the argument check, so fields are never null even if
        /// the check fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public OutlookEventsHandler(IApplication application)
        {
            m_HandleOutlookEventInvokes = new Dictionary<OutlookEventsEnum, List<Delegate>>();
            m_SyncObjects = new List<ISyncObject>();
            m_Explorer2HWND = new Dictionary<IntPtr, IExplorer>();
            m_ExplorerEventsSink = new Dictionary<IntPtr, ExplorerEventsSink>();
            m_Inspector2HWND = new Dictionary<IntPtr, IInspector>();
            m_InspectorEventsSink = new Dictionary<IntPtr, InspectorEventsSink>();

            ArgChecker.AssertArgNotNull(application, "application");
            m_Application = application;
            // Pairs with ComReleaser.Release(m_Application) in Dispose.
            ComReleaser.Increment(m_Application);
        }

        #endregion

        #region IOutlookEventsInvoker implementation

        /// <summary>
        /// See <see cref="IOutlookEventsInvoker.InvokeOutlookEvent"/> for details
        /// </summary>
        /// <param name="outlookEvent">The event to invoke</param>
        /// <param name="args">Invocation args (in place of sender & EventArgs)</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IOutlookEventsInvoker.InvokeOutlookEvent(OutlookEventsEnum outlookEvent, params object[] args)
        {
            // Nothing thrown here leaves the method; failures are only logged.
            try
            {
                // Events that never had a subscriber are skipped with a debug log. No COM objects
                // are touched for them.
                if (m_HandleOutlookEventInvokes.ContainsKey(outlookEvent))
                {
                    // The odc object is passed to InvokeFormAsync for disposal instead of being
                    // disposed by a using block in this method.
                    var odc = new ODC("InvokeOutlookEvent", outlookEvent);
                    using (NDC.Push("IOE({0})", (int)outlookEvent))
                    {
                        SolvaTraContext.Context.InvokeFormAsync(odc.Dispose);

                        var invokeList = m_HandleOutlookEventInvokes[outlookEvent];

                        Logger.DebugFormat("Invoke outlook event... [{0}] [Count: {1}]", outlookEvent, invokeList.Count);
                        foreach (var invoke in invokeList)
                        {
                            try
                            {
                                // The args array is spread over the delegate's parameters.
                                // Example: NewExplorer passes (hwnd, admin), matching
                                // Action<IntPtr, IExplorer>. A count or type mismatch throws, and
                                // the inner catch logs it.
                                invoke.DynamicInvoke(args);
                                // The elapsed time is recorded only after a handler returns
                                // without throwing.
                                odc.AddOperationData(odc.ElapsedMilliseconds);
                            }
                            catch (Exception ex)
                            {
                                Logger.ErrorFormatEx("Outlook event invocation failed [{0}]", ex, outlookEvent);
                                // A failing handler marks the whole operation unsuccessful, but
                                // the loop continues so later handlers still run.
                                odc.Successful = false;
                            }
                        }
                    }
                }
                else
                {
                    Logger.DebugFormat("Non-subscribed outlook event ignored [{0}]", outlookEvent);
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorFormatEx("Exception in outlook event [{0}]", ex, outlookEvent);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ForceQuitEvent()
        {
            // The work is queued through InvokeFormAsync, so this method may return before
            // explorers are closed and Quit is raised.
            SolvaTraContext.Context.InvokeFormAsync(() =>
                {
                    Logger.Info("Force quit event...");

                    // The keys are copied first because ExplorerEventsSink_OnClose removes entries
                    // from m_Explorer2HWND, and changing a dictionary while enumerating it throws.
                    // Only explorers tracked after full explorer subscription are closed here.
                    var hwnds = m_Explorer2HWND.Keys.ToArray();
                    foreach (var hwnd in hwnds)
                    {
                        // Each explorer is passed through the same close path as a real close, so
                        // ExplorerClose handlers run before Quit.
                        ExplorerEventsSink_OnClose(hwnd, m_Explorer2HWND[hwnd]);
                    }

                    ((IOutlookEventsInvoker)this).InvokeOutlookEvent(OutlookEventsEnum.Quit);

                    Logger.Info("Force quit done.");
                });
        }
        
        #endregion

        #region IDisposable implementation

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // All cleanup shares one try block, so the first exception is logged and the steps
            // after it are not run.
            try
            {
                Logger.Info("Dispose...");

                ComReleaser.Release(m_Application);

                if (m_Explorers != null)
                {
                    // The managed handler is detached before the collection's COM reference is
                    // released.
                    m_Explorers.NewExplorer -= Explorers_NewExplorer;
                    ComReleaser.Release(m_Explorers);
                }

                if (m_Inspectors != null)
                {
                    m_Inspectors.NewInspector -= Inspectors_NewInspector;
                    ComReleaser.Release(m_Inspectors);
                }

                if (m_ApplicationEventsSink != null)
                {
                    m_ApplicationEventsSink.Dispose();
                }

                // The explorer COM objects are released first, then their sinks are disposed; the
                // same order is used for inspectors below.
                foreach (var explorer in m_Explorer2HWND)
                {
                    ComReleaser.Release(explorer.Value);
                }
                m_Explorer2HWND.Clear();


                foreach (var explorerEventsSink in m_ExplorerEventsSink)
                {
                    explorerEventsSink.Value.Dispose();
                }
                m_ExplorerEventsSink.Clear();

                foreach (var inspector in m_Inspector2HWND)
                {
                    ComReleaser.Release(inspector.Value);
                }
                m_Inspector2HWND.Clear();

                foreach (var inspectorEventsSink in m_InspectorEventsSink)
                {
                    inspectorEventsSink.Value.Dispose();
                }
                m_InspectorEventsSink.Clear();
                
                foreach (var syncObject in m_SyncObjects)
                {
                    ComReleaser.Release(syncObject);
                }
                m_SyncObjects.Clear();

            }
            catch (Exception ex)
            {
                Logger.Error("Exception in dispose", ex);
            }
        }

        #endregion

        #region Event subscription methods

        /// <summary>
        /// Adds a MS Outlook's event for instance invocation. Can either an existing
        /// event or new added event delegate.
        /// </summary>
        /// <param name="outlookEvent">Outlook event to add to instance</param>
        /// <param name="invoke">Event handler instance</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleOutlookEventRegistration(OutlookEventsEnum outlookEvent, Delegate invoke)
        {
            // Through GetOutlookEventInvokeList, the first subscriber to an event also triggers
            // the COM hookup. Adding the same delegate twice stores it twice, so it is called
            // twice per event.
            SolvaTraContext.Context.InvokeForm(() =>
                    {
                        var invokeList = GetOutlookEventInvokeList(outlookEvent);
                        invokeList.Add(invoke);
                    });
        }

        /// <summary>
        /// Removes a MS Outlook's event from the invocation items
        /// </summary>
        /// <param name="outlookEvent">Outlook event to remove from instance</param>
        /// <param name="invoke">Event handler instance</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleOutlookEventUnregistration(OutlookEventsEnum outlookEvent, Delegate invoke)
        {
            // List.Remove drops only the first matching delegate. Removing an unknown delegate, or
            // removing from an event never subscribed, does nothing. The COM hookup stays in place
            // even when the list becomes empty.
            SolvaTraContext.Context.InvokeForm(() =>
                {
                    var invokeList = m_HandleOutlookEventInvokes.GetValue(outlookEvent);
                    if (invokeList != null)
                    {
                        invokeList.Remove(invoke);
                    }
                });
        }

        /// <summary>
        /// Search outlook event invocation list. Tries to add the event handler if not
        /// yet initialized.
        /// </summary>
        /// <param name="outlookEvent">Outlook event search [or add if not exist]</param>
        /// <returns>Outlook event handler invocation list</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<Delegate> GetOutlookEventInvokeList(OutlookEventsEnum outlookEvent)
        {
            // GetValue is expected to return null for a missing key, which marks the first
            // subscription.
            var invokeList = m_HandleOutlookEventInvokes.GetValue(outlookEvent);
            if (invokeList == null)
            {
                Logger.InfoFormat("First subscription to outlook event... [{0}]", outlookEvent);
                // Initialization runs before the list is stored. If it throws, no key is added,
                // and the next subscription to this event tries the initialization again.
                InitOutlookEvent(outlookEvent);

                invokeList = new List<Delegate>();
                m_HandleOutlookEventInvokes.Add(outlookEvent, invokeList);
            }

            return invokeList;
        }

        /// <summary>
        /// Initialize a specific outlook event according to its initialization code
        /// </summary>
        /// <param name="outlookEvent">Outlook event to initialize</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitOutlookEvent(OutlookEventsEnum outlookEvent)
        {
            // Each branch maps an event to the COM source that raises it. Example: the first
            // ExplorerClose subscription calls InitAllExplorers. A later first ExplorerActivate
            // subscription finds the flag set, fails every branch and does nothing, because the
            // existing sinks already cover it.
            if (outlookEvent == OutlookEventsEnum.SyncEnd)
            {
                InitSyncEndList();
                InitSyncEndEvent();
            }
            else if (outlookEvent == OutlookEventsEnum.FolderContextMenuDisplay ||
                     outlookEvent == OutlookEventsEnum.ItemContextMenuDisplay ||
                     outlookEvent == OutlookEventsEnum.Quit)
            {
                InitOutlookApplicationEvents();
            }
            else if (outlookEvent == OutlookEventsEnum.NewExplorer)
            {
                // NewExplorer needs only the collection's NewExplorer event; it does not create
                // per-explorer sinks.
                InitNewExplorerEvent();
            }
            else if (!m_PrvFullEventsSubscribed && IsExplorerEvent(outlookEvent))
            {
                InitAllExplorers();
            }
            else if (IsInspectorEvent(outlookEvent))
            {
                // NewInspector is included in IsInspectorEvent, so it is handled here as well.
                InitAllInspectors();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsExplorerEvent(OutlookEventsEnum outlookEvent)
        {
            // There are twelve per-explorer events here. NewExplorer is excluded because it comes
            // from the Explorers collection rather than from an explorer sink.
            return outlookEvent == OutlookEventsEnum.ExplorerActivate ||
                   outlookEvent == OutlookEventsEnum.ExplorerBeforeFolderSwitch ||
                   outlookEvent == OutlookEventsEnum.ExplorerBeforeItemCopy ||
                   outlookEvent == OutlookEventsEnum.ExplorerBeforeItemCut ||
                   outlookEvent == OutlookEventsEnum.ExplorerBeforeItemPaste ||
                   outlookEvent == OutlookEventsEnum.ExplorerBeforeViewSwitch ||
                   outlookEvent == OutlookEventsEnum.ExplorerClose ||
                   outlookEvent == OutlookEventsEnum.ExplorerFolderSwitch ||
                   outlookEvent == OutlookEventsEnum.ExplorerSelectionChange ||
                   outlookEvent == OutlookEventsEnum.ExplorerViewSwitch ||
                   outlookEvent == OutlookEventsEnum.ExplorerInlineResponse ||
                   outlookEvent == OutlookEventsEnum.ExplorerInlineResponseClose;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsInspectorEvent(OutlookEventsEnum outlookEvent)
        {
            return outlookEvent == OutlookEventsEnum.NewInspector ||
                   outlookEvent == OutlookEventsEnum.InspectorClose ||
                   outlookEvent == OutlookEventsEnum.InspectorActivate ||
                   outlookEvent == OutlookEventsEnum.InspectorDeactivate;
        }

        /// <summary>
        /// Handle new explorer invocation
        /// </summary>
        /// <param name="admin">Active explorer instance</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Explorers_NewExplorer(IExplorer admin)
        {
            // Called both by the COM NewExplorer event and by InitAllExplorers for explorers that
            // already exist.
            using (NDC.Push("NewExp"))
            using (var odc = new ODC("NewExp"))
            {
                try
                {
                    // The window handle is the key that ties this explorer to its sink and to
                    // later close handling.
                    var hwnd = admin.GetWindowHandleId();

                    // When only NewExplorer has subscribers, the explorer is neither stored nor
                    // given a sink. Handlers are still called below.
                    if (m_PrvFullEventsSubscribed)
                    {
                        Logger.InfoFormat("Handle events for new explorer... [0x{0}]", hwnd.ToString("x"));

                        // A handle that is already present makes Add throw. The catch logs it, and
                        // no events are raised for that call.
                        m_Explorer2HWND.Add(hwnd, admin);
                        m_ExplorerEventsSink.Add(hwnd, new ExplorerEventsSink(hwnd, admin, this, ExplorerEventsSink_OnClose));
                    }

                    ((IOutlookEventsInvoker)this).InvokeOutlookEvent(OutlookEventsEnum.NewExplorer, hwnd, admin);
                    ((IOutlookEventsInvoker)this).InvokeOutlookEvent(OutlookEventsEnum.ExplorerFolderSwitch, hwnd, admin);

                    odc.Successful = true;
                }
                catch (Exception ex)
                {
                    Logger.Error("Exception in new explorer", ex);
                }
            }
        }

        /// <summary>
        /// Handle explorer's close event and remove handling the explorer
        /// for future closed explorers
        /// </summary>
        /// <param name="hwnd">Closed explorer HWND</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExplorerEventsSink_OnClose(IntPtr hwnd, IExplorer admin)
        {
            // ComReleaser.Create scopes the explorer to this block, so its wrapper is disposed
            // when the block ends, after handlers have used it.
            using (NDC.Push("CloseExp"))
            using (var odc = new ODC("CloseExplorer"))
            using (ComReleaser.Create(admin))
            {
                try
                {
                    Logger.InfoFormat("Remove handling events for explorer... [0x{0}]", hwnd.ToString("x"));

                    ((IOutlookEventsInvoker)this).InvokeOutlookEvent(OutlookEventsEnum.ExplorerClose, hwnd, admin);

                    // If the handle has no sink, the indexer throws. The catch logs it, and the
                    // m_Explorer2HWND entry is left in place.
                    m_ExplorerEventsSink[hwnd].Dispose();
                    m_ExplorerEventsSink.Remove(hwnd);

                    m_Explorer2HWND.Remove(hwnd);

                    odc.Successful = true;
                }
                catch (Exception ex)
                {
                    Logger.Error("Exception in close explorer", ex);
                }
            }
        }

        /// <summary>
        /// Initialize handling of the new explorer event
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitNewExplorerEvent()
        {
            Logger.Info("Init explorers collection for new explorer event...");

            // Only the collection's NewExplorer event is hooked here. Existing explorers are not
            // visited.
            m_Explorers = m_Application.Explorers;
            m_Explorers.NewExplorer += Explorers_NewExplorer;
        }

        /// <summary>
        /// Initialize all the available explorers of the Outlook host app
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitAllExplorers()
        {
            // Called when a per-explorer event is subscribed before NewExplorer, so the collection
            // hookup is made first.
            if (m_Explorers == null)
            {
                InitNewExplorerEvent();
            }

            // Checked again in case the Explorers property returned null.
            if(m_Explorers != null)
            {
                Logger.Info("Init explorers objects for explorer events...");

                // The flag is set before the loop so that each existing explorer passed to
                // Explorers_NewExplorer is stored and gets a sink.
                m_PrvFullEventsSubscribed = true;
                // Outlook COM collections are 1-based. Example: with two open explorers, indices 1
                // and 2 are read, and Count is re-read on each pass.
                for (var index = 1; index <= m_Explorers.Count; index++)
                {
                    Explorers_NewExplorer(m_Explorers[index]);
                }
            }
        }

        /// <summary>
        /// Initialize all the available inspectors of the Outlook host app
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitAllInspectors()
        {
            if (m_Inspectors == null)
            {
                Logger.Info("Init inspectors objects for events...");

                m_Inspectors = m_Application.Inspectors;
                // The event is hooked before existing inspectors are visited, so a window opened
                // during the loop is still reported.
                m_Inspectors.NewInspector += Inspectors_NewInspector;

                // The loop is 1-based like the explorer loop, and each inspector already open goes
                // through the same path as a newly opened one.
                for (var index = 1; index <= m_Inspectors.Count; index++)
                {
                    Inspectors_NewInspector(m_Inspectors[index]);
                }
            }
        }

        #region Inspectors

        /// <summary>
        /// Handle new inspector invocation
        /// </summary>
        /// <param name="mailItem">Active inspector instance</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Inspectors_NewInspector(IInspector mailItem)
        {
            using (NDC.Push("NewInsp"))
            using (var odc = new ODC("NewInsp"))
            {
                try
                {
                    // Every inspector is stored and given a sink; there is no flag check like the
                    // one used for explorers.
                    var hwnd = mailItem.GetWindowHandleId();

                    Logger.InfoFormat("Handle events for new inspector... [0x{0}]", hwnd.ToString("x"));

                    // A duplicate window handle makes Add throw. The catch logs it, and
                    // NewInspector is not raised for that call.
                    m_Inspector2HWND.Add(hwnd, mailItem);
                    m_InspectorEventsSink.Add(hwnd, new InspectorEventsSink(hwnd, mailItem, this, InspectorEventsSink_OnClose));

                    ((IOutlookEventsInvoker) this).InvokeOutlookEvent(OutlookEventsEnum.NewInspector, hwnd, mailItem);


                    odc.Successful = true;
                }
                catch (Exception ex)
                {
                    Logger.Error("Exception in new inspector", ex);
                }
            }
        }

        /// <summary>
        /// Handle inspector's close event and remove handling the inspector
        /// for future closed inspectors
        /// </summary>
        /// <param name="hwnd">Closed inspector HWND</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InspectorEventsSink_OnClose(IntPtr hwnd, IInspector mailItem)
        {
            // Mirrors ExplorerEventsSink_OnClose: InspectorClose is raised while the sink is still
            // alive, and the inspector wrapper is disposed when the block ends.
            using (NDC.Push("CloseInsp"))
            using (var odc = new ODC("CloseInspector"))
            using (ComReleaser.Create(mailItem))
            {
                try
                {
                    Logger.InfoFormat("Remove handling events for inspector... [0x{0}]", hwnd.ToString("x"));

                    ((IOutlookEventsInvoker) this).InvokeOutlookEvent(OutlookEventsEnum.InspectorClose, hwnd, mailItem);

                    m_InspectorEventsSink[hwnd].Dispose();
                    m_InspectorEventsSink.Remove(hwnd);

                    m_Inspector2HWND.Remove(hwnd);
                    // Inspector closing also removes the per-window state that OutlookContext
                    // keeps for this handle.
                    OutlookContext.Context.RemoveInspectorContext(hwnd);

                    odc.Successful = true;
                }
                catch (Exception ex)
                {
                    Logger.Error("Exception in close inspector", ex);
                }
            }
        }

        #endregion

        #endregion

        #region Event initialization methods

        /// <summary>
        /// Initialize Sync End list
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitSyncEndList()
        {
            // The Count check keeps the list from being filled twice. If the session has no sync
            // objects, the list stays empty and SyncEnd never fires.
            if (m_SyncObjects.Count == 0)
            {
                Logger.Info("Init sync objects for events...");

                // The session and the SyncObjects collection are scoped by the using blocks, while
                // the individual items are kept in m_SyncObjects until Dispose.
                using (var session = ComReleaser.Create(m_Application.Session))
                using (var syncObjects = ComReleaser.Create(session.ComObject.SyncObjects))
                {
                    for (var index = 1; index <= syncObjects.ComObject.Count; index++)
                    {
                        m_SyncObjects.Add(syncObjects.ComObject[index]);
                    }
                }
            }
        }

        /// <summary>
        /// Initialize Outlook Application wrapper & events
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitOutlookApplicationEvents()
        {
            if (m_ApplicationEventsSink == null)
            {
                Logger.Info("Init outlook application events...");

                m_ApplicationEventsSink = new OutlookApplicationEventsSink(m_Application, this);
            }
        }

        /// <summary>
        /// Initialize Sync End event
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitSyncEndEvent()
        {
            // Runs right after InitSyncEndList, once per process lifetime of this handler, because
            // InitOutlookEvent runs once per event key.
            foreach (var lSyncObject in m_SyncObjects)
            {
                // Each lambda captures its own local copy. Example: with sync objects A and B, a
                // SyncEnd raised by B passes B to the handlers, not the last item of the loop.
                var syncObject = lSyncObject;
                syncObject.SyncEnd += () =>
                                       ((IOutlookEventsInvoker) this).InvokeOutlookEvent(OutlookEventsEnum.SyncEnd, syncObject);
            }
        }

        #endregion
    }
}
