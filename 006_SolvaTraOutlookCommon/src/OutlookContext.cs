/*
 * Extends the shared context for the Outlook host. The constructor sets OfficeApplication to
 * Outlook and creates the folder handler and cache; the other managers start null and are assigned
 * later through their setters. Per-window state lives in two dictionaries keyed by native window
 * handle, where contexts are created on first lookup and removed explicitly, each under a lock on
 * the dictionary itself. AnalyticsState ORs flags from capabilities, explorer social bar states
 * and the managers onto the base flags. The contact queries go through GetExplorerContext, so
 * asking about an unknown explorer registers a context for it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Context;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.CustomRegions;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.OutlookEvents;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Social;
using SolvaTra.Providers.Producteev;

namespace SolvaTra.Outlook.Common
{
    public sealed class OutlookContext : SolvaTraContext
    {
        /// <summary>
        /// One logger, named after the declaring type, shared by all instances.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private readonly OutlookCapabilities capabilities;
        /// <summary>
        /// Holds five entries, and the first is the enum's zero value rather than a named member.
        /// </summary>
        private readonly IEnumerable<AccountType> supportedAccountTypes = new[]
                                                    {
                                                          default(AccountType),
                                                          AccountType.MicrosoftOffice365,
                                                          AccountType.GoogleApps,
                                                          AccountType.GoogleMail,
                                                          AccountType.SharePoint
                                                    };

        /// <summary>
        /// Keys are explorer window handles. IntPtr.Zero is never stored here, because
        /// GetExplorerContext filters it out.
        /// </summary>
        private readonly Dictionary<IntPtr, ExplorerContext> explorerContexts = new Dictionary<IntPtr, ExplorerContext>();
        /// <summary>
        /// Keys are inspector window handles. Unlike the explorer map, a zero handle can be stored.
        /// </summary>
        private readonly Dictionary<IntPtr, InspectorContext> inspectorContexts = new Dictionary<IntPtr, InspectorContext>();

        private ProducteevManager producteevManager;

        private SocialManager socialManager;
        private OutlookCache outlookCache;
        private ContextMenuManager contextMenuManager;
        private OutlookEventsHandler outlookEvents;
        private BarsManager barsManager;

        private CustomRegionsManager customRegionsManager;
        private AppFolderHandler appFolderHandler;


        /// <summary>
        /// Only the cache and folder handler are created here, which is why AnalyticsState
        /// null-checks SocialManager and ProducteevManager.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public OutlookContext()
        {
            capabilities = new OutlookCapabilities();
            OfficeApplication = OfficeApplication.Outlook;
            AppFolderHandler = new AppFolderHandler();
            OutlookCache = new OutlookCache();
        }

        /// <summary>
        /// Hides the base static and casts its value. A non-null base context of another type makes
        /// the cast throw.
        /// </summary>
        public new static OutlookContext Context { [MethodImpl(MethodImplOptions.NoInlining)] get => (OutlookContext)SolvaTraContext.Context; }

        /// <summary>
        /// Reads the host from the static base context, not from this instance, and casts it to the
        /// Outlook interface.
        /// </summary>
        public new IApplication HostApplication { [MethodImpl(MethodImplOptions.NoInlining)] get => (IApplication)SolvaTraContext.Context.HostApplication; }

        public ProducteevManager ProducteevManager { [MethodImpl(MethodImplOptions.NoInlining)] get => producteevManager; [MethodImpl(MethodImplOptions.NoInlining)] set => producteevManager = value; }

        public SocialManager SocialManager { [MethodImpl(MethodImplOptions.NoInlining)] get => socialManager; [MethodImpl(MethodImplOptions.NoInlining)] set => socialManager = value; }

        /// <summary>
        /// The private setter means only the constructor assigns the cache.
        /// </summary>
        public OutlookCache OutlookCache { [MethodImpl(MethodImplOptions.NoInlining)] get => outlookCache; [MethodImpl(MethodImplOptions.NoInlining)] private set => outlookCache = value; }

        public OutlookCapabilities Capabilities { [MethodImpl(MethodImplOptions.NoInlining)] get => capabilities; }

        public ContextMenuManager ContextMenuManager { [MethodImpl(MethodImplOptions.NoInlining)] get => contextMenuManager; [MethodImpl(MethodImplOptions.NoInlining)] set => contextMenuManager = value; }

        public OutlookEventsHandler OutlookEvents { [MethodImpl(MethodImplOptions.NoInlining)] get => outlookEvents; [MethodImpl(MethodImplOptions.NoInlining)] set => outlookEvents = value; }

        public BarsManager BarsManager { [MethodImpl(MethodImplOptions.NoInlining)] get => barsManager; [MethodImpl(MethodImplOptions.NoInlining)] set => barsManager = value; }
        
        public CustomRegionsManager CustomRegionsManager { [MethodImpl(MethodImplOptions.NoInlining)] get => customRegionsManager; [MethodImpl(MethodImplOptions.NoInlining)] set => customRegionsManager = value; }

        /// <summary>
        /// Returns a copy of the dictionary values taken under the lock, so a context added or
        /// removed while a caller enumerates does not disturb it.
        /// </summary>
        public IEnumerable<ExplorerContext> ExplorerContexts { [MethodImpl(MethodImplOptions.NoInlining)] get { lock (explorerContexts) return explorerContexts.Values.ToArray(); } }

        /// <summary>
        /// Gives the same kind of locked snapshot as ExplorerContexts, so callers can enumerate it
        /// while inspectors open or close.
        /// </summary>
        public IEnumerable<InspectorContext> InspectorContexts { [MethodImpl(MethodImplOptions.NoInlining)] get { lock (inspectorContexts) return inspectorContexts.Values.ToArray(); } }

        public override IEnumerable<AccountType> SupportedAccountTypes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Every read of the property writes this debug line. The count is taken from the
                // fixed array.
                Log.DebugFormat("Supported Account Types: {0}", supportedAccountTypes.Count());
                return supportedAccountTypes;
            }
        }

        public override AnalyticsState AnalyticsState
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Starts from None and ORs in one flag per condition. For example, SuperSearch on
                // and one explorer with a Full bar give OutlookSuperSearchEnabled |
                // OutlookSocialBarInlineReplyOpen, plus the base flags.
                AnalyticsState analyticState = AnalyticsState.None;

                // GetValueOrDefault treats an unset capability as false.
                if (Capabilities != null && Capabilities.SuperSearchEnabled.GetValueOrDefault())
                    analyticState |= AnalyticsState.OutlookSuperSearchEnabled;
                // Each read of ExplorerContexts takes a new snapshot, so this check and the next
                // one can see different sets of explorers.
                if (ExplorerContexts != null && ExplorerContexts.Any((context => context != null && context.SocialBarState == SocialBarState.Full)))
                    analyticState |= AnalyticsState.OutlookSocialBarInlineReplyOpen;
                if (ExplorerContexts != null && ExplorerContexts.Any((context => context != null && context.SocialBarState == SocialBarState.Mini)))
                    analyticState |= AnalyticsState.OutlookSocialBarNewIM;
                if (SocialManager != null && !SocialManager.IsEmpty())
                    analyticState |= AnalyticsState.Social;
                if (ProducteevManager != null && ProducteevManager.HasAccount)
                    analyticState |= AnalyticsState.Producteev;

                // The base flags are ORed in last, so flags set by both sides simply merge.
                analyticState |= base.AnalyticsState;

                return analyticState;
            }
        }

        public AppFolderHandler AppFolderHandler { [MethodImpl(MethodImplOptions.NoInlining)] get => appFolderHandler; [MethodImpl(MethodImplOptions.NoInlining)] private set => appFolderHandler = value; }

        /// <summary>
        /// Builds the path only and does not create the directory.
        /// </summary>
        public static string IndexingPath { [MethodImpl(MethodImplOptions.NoInlining)] get => Path.Combine(CommonUtils.BigAppDataPath, @"IdxDb"); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExplorerContext GetExplorerContext(IntPtr explorerHandle)
        {
            ExplorerContext context;
            // The lookup runs under the lock, so it never reads the dictionary while another
            // thread adds to it, and no two callers both create a context.
            lock (explorerContexts)
            {
                if (!explorerContexts.TryGetValue(explorerHandle, out context))
                {
                    Log.InfoFormat("Create explorer context... [0x{0}]", explorerHandle.ToString("x"));
                    context = new ExplorerContext(explorerHandle);

                    // A zero handle still gets a context, but it is not stored. Each such call
                    // returns a fresh object, and RemoveExplorerContext cannot remove it.
                    if (explorerHandle != IntPtr.Zero)
                        explorerContexts[explorerHandle] = context;
                    else
                        Log.Warn($"Attempt to get explorer context for zero handle: {new StackTrace()}");
                }
            }

            return context;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveExplorerContext(IntPtr explorerHandle)
        {
            Log.DebugFormat("Remove explorer context... [0x{0}]", explorerHandle.ToString("x"));
            // Takes the same lock as creation. Removing a handle that is absent does nothing.
            lock (explorerContexts)
                explorerContexts.Remove(explorerHandle);
        }

        /// <summary>
        /// Same locked lookup as GetExplorerContext, but zero is not filtered, so a zero handle
        /// gets one shared, stored context.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public InspectorContext GetInspectorContext(IntPtr inspectorHandle)
        {
            InspectorContext context;
            lock (inspectorContexts)
            {
                if (!inspectorContexts.TryGetValue(inspectorHandle, out context))
                {
                    Log.DebugFormat("Create inspector context... [0x{0}]", inspectorHandle.ToString("x"));
                    // The assignment expression stores the new context and also yields it as the
                    // return value.
                    context = (inspectorContexts[inspectorHandle] = new InspectorContext(inspectorHandle));
                }
            }
            return context;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveInspectorContext(IntPtr inspectorHandle)
        {
            Log.DebugFormat("Remove inspector context... [0x{0}]", inspectorHandle.ToString("x"));
            lock (inspectorContexts)
                inspectorContexts.Remove(inspectorHandle);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Guid GetContactChangeGuid(IntPtr explorerId)
        {
            // Goes through GetExplorerContext, so a handle not seen before creates and stores a
            // new ExplorerContext before its guid is read.
            return GetExplorerContext(explorerId).ContactChangeGuid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Contact GetCurrentContact(IntPtr explorerId)
        {
            return GetExplorerContext(explorerId).CurrentContact;
        }
    }
}
