/*
 * Hosts the add-in inside Outlook through COM aggregation and runs its whole lifecycle against the
 * shared OutlookContext. ManagedAggregator builds an AddinModule and joins it to an outer COM
 * object. The base class then drives the lifecycle: CtorInitialization sets up logging, exception
 * handling and the context. OnConnection sets the UI culture, events, bars and branding, then
 * takes either the disabled path (a single toggle component) or the enabled path (the full
 * component set). OnStartupComplete finishes MAPI set-up and queues the remaining work to a worker
 * thread, and DisconnectInner disposes components and managers. _addinDisabled is written in
 * OnConnection and read in OnStartupComplete.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using CommonUI;
using CommonUI.Branding;
using Microsoft.Win32;
using Office.Common;
using Office.Common.Interop;
using SolvaTra.Common;
using SolvaTra.Common.Cache;
using SolvaTra.Common.Components;
using SolvaTra.Common.Config;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Mapi;
using SolvaTra.Outlook.Common.OutlookEvents;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Outlook.Components.Indexing;
using SolvaTra.Providers.Minevio;
using SolvaTra.Providers.Producteev;
using EltaRel.Components.Attachments;
using EltaRel.Components.Automation;
using EltaRel.Components.Easteregg;
using EltaRel.Components.Events;
using EltaRel.Components.Indexing;
using EltaRel.Components.JView;
using EltaRel.Components.Options;
using EltaRel.Components.Post;
using EltaRel.Components.Producteev;
using EltaRel.Components.Search;
using EltaRel.Components.SocialBar;
using EltaRel.Components.Streams;
using EltaRel.Properties;
using IImageCacheManager = SolvaTra.Outlook.Common.IImageCacheManager;

namespace EltaRel
{
    /// <summary>
    /// Com Callable Wrapper for the managed application object
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("EltaRel.ManagedAggregator")]
    // ReSharper disable once InconsistentNaming
    public class ManagedAggregator : IManagedAggregator
    {
        #region IManagedAggregator Members

        /// <summary>
        /// Builds a new AddinModule as the aggregated inner object of outerObject and passes the
        /// inner IUnknown back through SetInnerPointer. There is no catch, so a failure propagates
        /// after the finally block and the closing trace line is not written.
        /// </summary>
        public void CreateAggregatedInstance(string assemblyName, string typeName, IComAggregator outerObject)
        {
            IntPtr outerObjectPtr = IntPtr.Zero;
            IntPtr innerObjectPtr = IntPtr.Zero;

            Stopwatch sw = Stopwatch.StartNew();

            try
            {
                Trace.WriteLine("[LOS] ManagedAggregator: Create addim module instance... ");

                // GetIUnknownForObject adds a reference to the returned pointer, which is why the
                // finally block releases it.
                outerObjectPtr = Marshal.GetIUnknownForObject(outerObject);

                object innerManagedObject = new AddinModule();
                // The returned inner IUnknown belongs to the aggregate, whose identity is the
                // outer object; outerObjectPtr must be valid before this call.
                innerObjectPtr = Marshal.CreateAggregatedObject(outerObjectPtr, innerManagedObject);

                Trace.WriteLine(string.Format("[LOS] ManagedAggregator: Set inner pointer... [{0}]", innerObjectPtr));
                // The outer object gets the pointer before the local reference on it is released
                // in the finally block.
                outerObject.SetInnerPointer(innerObjectPtr);
            }
            finally
            {
                // Each pointer is released only if it was actually obtained, so a failure partway
                // through still releases whatever was acquired.
                if (outerObjectPtr != IntPtr.Zero)
                {
                    Marshal.Release(outerObjectPtr);
                }

                if (innerObjectPtr != IntPtr.Zero)
                {
                    Marshal.Release(innerObjectPtr);
                }

                // Drops the runtime callable wrapper's reference to outerObject on both success
                // and failure.
                Marshal.ReleaseComObject(outerObject);
            }

            Trace.WriteLine(string.Format("[LOS] ManagedAggregator: Create aggregated instance successful [Time: {0} msec]", sw.ElapsedMilliseconds));
        }

        #endregion
    }

    [Guid("42F8EC12-C6DA-4CFC-95A8-BCDDFC3C17A3")]
    [ProgId("EltaRel.AddinModule")]
    // ReSharper disable once InconsistentNaming
    public sealed class AddinModule : AddinModuleBase
    {
        /// <summary>
        /// One logger for the declaring type, shared by every static and instance member below.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Inline log4net configuration passed to InitLogging together with a config file name. It
        /// defines a size-based rolling file appender (5MB files, up to 20 backups) and a trace
        /// appender; the root logs at DEBUG level to the file appender.
        /// </summary>
        private const string Log4NetConfig = "<log4net>  <appender name=\"LogFile\" type=\"SolvaTra.Common.Logging.Appenders.RollingFileAppender\">    <File value=\"$APPDATA$/Logs/Outlook\" />    <StaticLogFileName value=\"false\"/>    <RollingStyle value=\"Size\"/>    <AppendToFile value=\"false\" />    <maxSizeRollBackups value=\"20\" />    <maximumFileSize value=\"5MB\" />    <FileNameExtension value=\"log\"/>    <layout type=\"log4net.Layout.PatternLayout\">      <conversionPattern value=\"%date{ABSOLUTE} [%-4thread] %-5level [%property{NDC}] %logger{1}: %message%newline\" />    </layout>  </appender>  <appender name=\"DebugTrace\" type=\"SolvaTra.Common.Logging.Appenders.TraceAppender\">    <layout type=\"log4net.Layout.PatternLayout\">      <conversionPattern value=\"%date{ABSOLUTE} [OOS] [%-3thread] %-5level [%property{NDC}] %logger{1}: %message%newline\" />    </layout>  </appender>  <root>    <level value=\"DEBUG\" />    <appender-ref ref=\"LogFile\" />  </root></log4net>";

        /// <summary>
        /// True when Outlook reports the add-in as disabled. It is set in OnConnection and checked
        /// in OnStartupComplete to skip MAPI set-up and the asynchronous startup.
        /// </summary>
        private bool _addinDisabled;

        public AddinModule()
            : base(_log)
        {
        }

        /// <summary>
        /// Logging is set up first so that every later step can log, and the context is created
        /// last so it exists before OnConnection reads it.
        /// </summary>
        protected override void CtorInitialization()
        {
            base.InitLogging("log4net-outlook.config", Log4NetConfig);

            _log.InfoFormat("Executing assembly: {0}", Assembly.GetExecutingAssembly().FullName);
            // Environment.TickCount is a signed 32-bit millisecond count that wraps after about
            // 24.9 days, so on a long-running machine this value can be negative.
            _log.InfoFormat("System up time: {0}", TimeSpan.FromMilliseconds(Environment.TickCount));
            _log.InfoFormat("AppDataPath: {0}", CommonUtils.AppDataPath);
            _log.InfoFormat("BigAppDataPath: {0}", CommonUtils.BigAppDataPath);

            base.InitExceptionHandling();

            _log.Info("Initializing Context...");
            // OnConnection and the later steps reach this context through OutlookContext.Context
            // and SolvaTraContext.Context.
            SolvaTraContext.Context = new OutlookContext();
        }

        /// <summary>
        /// Order matters here. The culture is set before the resource managers so strings load in
        /// Outlook's UI language. OutlookEvents is created before BarsManager because BarsManager
        /// receives it. Both the disabled and the enabled path finish with FinalizeBarsCreation.
        /// </summary>
        protected override void OnConnection()
        {
            _log.Debug("Init current culture...");

            int lcid;
            // ComReleaser releases the LanguageSettings COM object when the using block ends; only
            // the LCID is kept.
            using (var lang = ComReleaser.Create(OutlookContext.Context.HostApplication.LanguageSettings))
            {
                lcid = lang.ComObject[MsoAppLanguageID.msoAppLanguageIDUI];
            }

            // Maps the Outlook UI LCID to a culture, e.g. 1033 becomes en-US. An LCID the system
            // does not know makes GetCultureInfo throw.
            CultureInfo currentCulture = CultureInfo.GetCultureInfo( lcid );

            _log.InfoFormat("CurrentUICulture = {0}", currentCulture);
            // Only the thread running OnConnection gets this UI culture; other threads keep their
            // own.
            Thread.CurrentThread.CurrentUICulture = currentCulture;

            _log.InfoFormat("Initialize resource managers... [{0}]", currentCulture);
            InitResourceManagers(currentCulture);

            _log.Info("Initializing sync context...");
            SolvaTraContext.Context.InitSynchronizationContext();

            _log.Info("Init outlook events...");
            OutlookContext.Context.OutlookEvents = new OutlookEventsHandler(OutlookContext.Context.HostApplication);
            // Outlook's Quit event is routed to the base class shutdown handling.
            OutlookContext.Context.OutlookEvents.Quit += base.OnQuit;

            _log.Debug("Init bars manager...");
            // The bar definition resource depends on the host version: one for 2013 or later,
            // another for earlier versions.
            OutlookContext.Context.BarsManager = new BarsManager(this, OutlookContext.Context.HostApplication, OutlookContext.Context.OutlookEvents
                ,SolvaTraContext.Is2013OrAbove() ? CachedResources.Bars_Create2013_32
                : CachedResources.Bars_Create_32);

            _log.InfoFormat("Init branding manager...");
            // ReSharper disable once RedundantCast
            ((SolvaTraContext)OutlookContext.Context).BrandingManager = new BrandingManager();

            // The same result is stored so that OnStartupComplete follows the same path as
            // OnConnection.
            this._addinDisabled = OutlookHelper.IsAddinDisabled();
            if (this._addinDisabled)
            {
                _log.Info("Init disabled addin...");
                InitDisabledAddin();
            }
            else
            {
                _log.Info("Init enabled addin...");
                InitEnabledAddin();
            }

            _log.Info("Finalize bars creation...");
            OutlookContext.Context.BarsManager.FinalizeBarsCreation();
        }

        /// <summary>
        /// Runs the base initialization, then uses reflection to overwrite OStrings' static
        /// resourceMan field with a StringOverrideResourceManager for the given culture. After
        /// that, every OStrings lookup goes through the override manager. The field name must match
        /// the one the resource designer generates.
        /// </summary>
        protected override void InitResourceManagers(CultureInfo cultureInfo)
        {
            _log.DebugFormat("Initialize resource managers on Base... [{0}]", cultureInfo);
            base.InitResourceManagers(cultureInfo);

            _log.DebugFormat("Getting a new string manager [{0}/{1}]", cultureInfo, typeof(OStrings).Assembly);
            StringOverrideResourceManager stringManager = new StringOverrideResourceManager(
                typeof(OStrings).FullName, typeof(OStrings).Assembly, cultureInfo);

            _log.DebugFormat("Setting the ressource manager on current instance... [{0}]", stringManager);
            ReflectionUtilities.SetStaticField(typeof(OStrings), "resourceMan", stringManager);
        }

        /// <summary>
        /// The SuperSearch capability is set before the components are created, so it is already
        /// known when they are constructed. The managers are created before InitComponents, which
        /// comes last.
        /// </summary>
        private void InitEnabledAddin()
        {
            SetSuperSerachEnableFlag();

            _log.Info("Enable visual styles...");
            Application.EnableVisualStyles();

            // Custom scrollbars are turned on only when the host is 2013 or later.
            UiConfiguration.UseCustomScrollbars = SolvaTraContext.Is2013OrAbove();

            _log.Info("Enabling mouse events when no focus...");
            UiConfiguration.HandleMouseEventsWhenNoFocus = true;

            _log.Info("Create components...");
            // The components are created in the order GetComponentsTypes lists them.
            CreateComponents(GetComponentsTypes());

            _log.Info("Init image cache manager...");
            // ReSharper disable once RedundantCast
            ((SolvaTraContext)OutlookContext.Context).ImageCacheManager = new DiskImageCacheManager();

            // The context menu manager is created only when OfficeVersion equals 12; on other
            // versions this property is left as it was.
            if (SolvaTraContext.Context.OfficeVersion == 12)
            {
                _log.Info("Init context menu handler...");
                OutlookContext.Context.ContextMenuManager = new ContextMenuManager();
            }

            _log.Info("Init current folder...");
            // Fills in folder details for explorers that are already open at startup.
            InitCurrentFolderInContext();

            _log.Info("Init custom regions manager...");
            OutlookContext.Context.CustomRegionsManager = new CustomRegionsManager(OutlookContext.Context.HostApplication, this, OutlookContext.Context.OutlookEvents);

            _log.Info("Initializing components command bars...");
            InitComponents();
        }

        /// <summary>
        /// Registers ToggleDisableAddinComponent as the only entry in a new Components dictionary
        /// keyed by its Name, after both its synchronous and asynchronous initialization.
        /// DisconnectInner therefore disposes just this one component.
        /// </summary>
        private static void InitDisabledAddin()
        {
            var toggleDisableAddinComponent = new ToggleDisableAddinComponent();
            toggleDisableAddinComponent.Initialize();
            toggleDisableAddinComponent.InitializeAsync();

            // ReSharper disable once RedundantCast
            ((SolvaTraContext)OutlookContext.Context).Components = new Dictionary<string, ComponentBase>();
            // ReSharper disable once RedundantCast
            ((SolvaTraContext)OutlookContext.Context).Components[toggleDisableAddinComponent.Name] = toggleDisableAddinComponent;
        }

        /// <summary>
        /// Walks the open explorers; Outlook collections are 1-based, so the loop runs from 1 to
        /// Count. An explorer's context is filled only when its CurrentFolderEntryId is empty, so
        /// existing values are not overwritten. Any exception is logged and ends the whole loop,
        /// and Successful is then left unset.
        /// </summary>
        private static void InitCurrentFolderInContext()
        {
            using (ODC operationData = new ODC("InitCurrentFolderInContext"))
            {
                try
                {
                    using (var explorers = ComReleaser.Create(OutlookContext.Context.HostApplication.Explorers))
                    {
                        for (int i = 1; i <= explorers.ComObject.Count; i++)
                        {
                            using (var explorer = ComReleaser.Create(explorers.ComObject[i]))
                            {
                                ExplorerContext explorerContext =
                                    OutlookContext.Context.GetExplorerContext(explorer.ComObject.GetWindowHandleId());

                                if (explorerContext.CurrentFolderEntryId.IsNullOrEmpty())
                                {
                                    using (var folder = OutlookHelper.GetCurrentFolder(explorer.ComObject))
                                    {
                                        // FullFolderPath is read once and used both as the stored
                                        // path and as input to folder identification.
                                        string fullFolderPath = folder.ComObject.FullFolderPath;
                                        explorerContext.CurrentFolderEntryId = folder.ComObject.EntryID;
                                        explorerContext.CurrentFolderPath = fullFolderPath;
                                        explorerContext.CurrentFolderName = folder.ComObject.Name;
                                        explorerContext.CurrentFolderDefaultItemType = folder.ComObject.DefaultItemType;
                                        explorerContext.CurrentFolderIdentity =
                                            OutlookFolderIdentifier.Identify(fullFolderPath, folder.ComObject);
                                        explorerContext.CurrentFolderStoreId = folder.ComObject.StoreID;

                                        explorerContext.WebViewOn = folder.ComObject.WebViewOn;
                                    }
                                    _log.DebugFormat("Initialized explorer context on init [0x{0}] [{1}]",
                                                     explorerContext.ExplorerHandle.ToString("x"),
                                                     explorerContext.CurrentFolderPath);
                                }
                            }
                        }

                        // Reached only when every explorer was processed without an exception.
                        operationData.Successful = true;
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to init current folder in context", ex);
                }
            }
        }

        /// <summary>
        /// Decides the SuperSearch capability. The machine-level disable setting takes precedence
        /// and forces false. On 2003, the stored setting decides: "true" in any case gives true,
        /// any other non-empty value gives false, and an empty value gives null. On later versions,
        /// the first run writes both settings as "true" and enables the feature. After that the
        /// stored value decides, with false as the default. Example: on a second run with
        /// SuperSearchEnabled set to "false", firstTime is false, so the result is false.
        /// </summary>
        private static void SetSuperSerachEnableFlag()
        {
            if (ConfigManager.IsSettingTrue(MachineSetting.DisableMinevioSuperSearch, false))
            {
                OutlookContext.Context.Capabilities.SuperSearchEnabled = false;
                return;
            }

            if (SolvaTraContext.Is2003())
            {
                string superSearchOptionString = ConfigManager.GetSetting(SettingName.SuperSearchEnabled);
                OutlookContext.Context.Capabilities.SuperSearchEnabled =
                    !superSearchOptionString.IsNullOrEmpty()
                        ? (bool?) string.Equals(superSearchOptionString, "true", StringComparison.InvariantCultureIgnoreCase)
                        : null;
                return;
            }

            // The first time means the first-invocation marker is not yet true; the marker is set
            // immediately, so this branch runs once per configuration store.
            bool firstTime = !ConfigManager.IsSettingTrue(SettingName.SuperSearchFirstInvocationDone, false);
            if (firstTime)
            {
                ConfigManager.SetSetting(SettingName.SuperSearchEnabled, "true");
                ConfigManager.SetSetting(SettingName.SuperSearchFirstInvocationDone, "true");
            }

            OutlookContext.Context.Capabilities.SuperSearchEnabled =
                firstTime || ConfigManager.IsSettingTrue(SettingName.SuperSearchEnabled, false);
        }

        /// <summary>
        /// Builds the ordered list of component types for CreateComponents. EventsComponent,
        /// OptionsAndHelpComponent, ToggleDisableAddinComponent and EastereggComponent are added
        /// unconditionally. Most other components are dropped by a machine setting, and Producteev
        /// is also excluded on 2003. The three search types depend on the same
        /// DisableMinevioSuperSearch setting that SetSuperSerachEnableFlag checks.
        /// AutomationComponent is the reverse: it is added only when its setting is true.
        /// </summary>
        private static List<Type> GetComponentsTypes()
        {
            var componentsTypes = new List<Type>();

            if (!ConfigManager.IsSettingTrue(MachineSetting.AutoUpdateDisabled, false))
            {
                componentsTypes.Add(typeof(AutoUpdateComponent));
            }

            componentsTypes.Add(typeof(EventsComponent));

            if (!PostComponent.DisablePostComponent)
            {
                componentsTypes.Add(typeof(PostComponent));
            }

            if (!ConfigManager.IsSettingTrue(MachineSetting.AttachDisabled, false))
            {
                componentsTypes.Add(typeof(AttachmentsComponent));
            }

            // Add StreamsComponent only if not disabled
            if (!ConfigManager.IsSettingTrue(MachineSetting.DisableStreamsFeature, false))
            {
                componentsTypes.Add(typeof(StreamsComponent));
            }

            // Add ProducteevComponent only if can run Producteev
            if (!SolvaTraContext.Is2003() && !ConfigManager.IsSettingTrue(MachineSetting.ProducteevDisabled, false))
            {
                componentsTypes.Add(typeof(ProducteevComponent));
            }

            // Add JView only if not disabled
            if (!ConfigManager.IsSettingTrue(MachineSetting.JViewDisabled, false))
            {
                componentsTypes.Add(typeof(JViewComponent));
            }

            if (!ConfigManager.IsSettingTrue(MachineSetting.SocialBarDisabled, false))
            {
                componentsTypes.AddRange(new[] { typeof(SocialBarComponent) });
            }

            componentsTypes.AddRange(new[]
                {
                    typeof(OptionsAndHelpComponent),
                    typeof(ToggleDisableAddinComponent),
                    typeof(EastereggComponent)
                });

            if (!ConfigManager.IsSettingTrue(MachineSetting.DisableMinevioSuperSearch, false))
            {
                componentsTypes.AddRange(
                    new[]
                    {
                        typeof(IndexingBridgeComponent),
                        typeof(SuperSearchComponent),
                        typeof(ServiceProviderSearch)
                    });
            }

            if (!ConfigManager.IsSettingTrue(MachineSetting.DisableHangDetection, false))
            {
                componentsTypes.Add(typeof(HangDetectionComponent));
            }

            if (ConfigManager.IsSettingTrue(MachineSetting.AutomationEnabled, false))
            {
                componentsTypes.Add(typeof(AutomationComponent));
            }

            return componentsTypes;
        }

        /// <summary>
        /// On the enabled path, MAPI is initialized on the calling thread, the profile name is fed
        /// into the secondary initialization, and the remaining work goes to a thread-pool item
        /// through QueueUserWorkItemSafe.
        /// </summary>
        protected override void OnStartupComplete()
        {
            if (!this._addinDisabled)
            {
                _log.Info("Init MAPI helper...");
                MapiHelper.Initialize();

                _log.Info("Get outlook profile name...");
                string profileName = OutlookHelper.GetOutlookProfileName();

                _log.Info("Init MAPI helper secondary...");
                MapiHelper.InitializeSecondary( profileName );

                // Run the rest of the code separately
                CommonUtils.QueueUserWorkItemSafe(_log, StartupCompleteAsync);
            }
        }
        
        /// <summary>
        /// Runs on the worker thread. The Step6 and Step7 records bracket this work, each logging
        /// the stopwatch's elapsed milliseconds and the init operation's elapsed time. Proxy
        /// credentials are set before the provider managers are created. The "WriteOppLog" action
        /// is registered before ExecuteInitialization runs the queued Outlook initialization
        /// actions.
        /// </summary>
        private void StartupCompleteAsync()
        {
            // Stopwatch.Start resumes without resetting, so the logged values include any time
            // accumulated earlier.
            _addinInitStopwatch.Start();
            ODC.LogAtomicOperationData(_addinInitOperation.Operation, "Step6", _addinInitStopwatch.ElapsedMilliseconds.ToString(), true,
                _addinInitOperation.ElapsedMilliseconds);

            _log.Info("Init default proxy credentials...");
            InitDefaultProxyCredentials();

            _log.Info("Init Minevio provider manager...");
            // ReSharper disable once RedundantCast
            ((SolvaTraContext)OutlookContext.Context).ProvidersManager = new MinevioProviderManager();

            _log.Info("Create Producteev manager provider manager...");
            OutlookContext.Context.ProducteevManager = new ProducteevManager();

            _log.Info("Set startup registry...");
            AddStartupToRegistry();

            _log.Info("Init components async...");
            this.InitComponentsAsync();

            SolvaTraContext.Context.GetEventHolder<Office.Common.ContextEvents.OpenNewMailEventArgs>().Event += OnOpenNewMailEvent;

            OutlookInitializeExecuter.AddInitOnOutlookAction("WriteOppLog", this.WriteAddinInitOperationLog);
            OutlookInitializeExecuter.ExecuteInitialization();

            ODC.LogAtomicOperationData(_addinInitOperation.Operation, "Step7", _addinInitStopwatch.ElapsedMilliseconds.ToString(),
                true, _addinInitOperation.ElapsedMilliseconds);
            _addinInitStopwatch.Stop();
        }

        /// <summary>
        /// Gives the default web proxy the current user's default credentials when both exist, and
        /// records which case happened. The operation is marked successful in both cases.
        /// </summary>
        private static void InitDefaultProxyCredentials()
        {
            using (ODC operationData = new ODC("DefaultProxyCredentials", 50))
            {
                if (WebRequest.DefaultWebProxy != null && CredentialCache.DefaultCredentials != null)
                {
                    operationData.AddOperationData(true);
                    WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
                }
                else
                {
                    operationData.AddOperationData(false);
                }

                operationData.Successful = true;
            }
        }

        /// <summary>
        /// Registers the startup executable under the current user's Run key so Windows launches it
        /// at logon. Any failure is logged and swallowed, so startup continues.
        /// </summary>
        private static void AddStartupToRegistry()
        {
            try
            {
                // Picks the executable with the "64" suffix in a 64-bit process; e.g. it becomes
                // MinevioOutlookStartup64.exe.
                string minevioStartupExePath = CommonUtils.ConvertToFullPath(
                    string.Format("MinevioOutlookStartup{0}.exe", Win32Helper.Is64BitProcess() ? "64" : string.Empty));

                RegistryUtils.SetValue(RegHkey.HKEY_CURRENT_USER, @"Software\Microsoft\Windows\CurrentVersion\Run",
                    "Minevio Startup", minevioStartupExePath);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Runs as the "WriteOppLog" initialization action; disposing the init operation is what
        /// this method does.
        /// </summary>
        private void WriteAddinInitOperationLog()
        {
            _addinInitOperation.Dispose();
        }

        /// <summary>
        /// Forwards the To, Subject and HtmlBody from the context event to Outlook to open a new
        /// mail.
        /// </summary>
        private static void OnOpenNewMailEvent(object sender, Office.Common.ContextEvents.OpenNewMailEventArgs e)
        {
            OutlookHelper.OpenNewMail(e.To, e.Subject, e.HtmlBody);
        }

        /// <summary>
        /// Tears down in order. On 2003, when Outlook is closing, the kill script runs first. Then
        /// the components are disposed, then the managers and event handler, each reference being
        /// cleared from the context after disposal. Temp files are deleted next, and MAPI is
        /// disposed last.
        /// </summary>
        protected override void DisconnectInner(bool isClosing)
        {
            if (isClosing && SolvaTraContext.Is2003())
            {
                _log.Info("Run kill outlook script...");
                CommonUtils.KillProcessByScript(-1, 20);
            }

            // Each component is disposed inside its own try, so one failing dispose does not stop
            // the rest.
            foreach (ComponentBase component in OutlookContext.Context.Components.Values)
            {
                try
                {
                    component.SafeDispose(true);
                }
                catch (Exception ex)
                {
                    _log.ErrorFormatEx("Exception in component dispose [{0}]", ex, component.Name);
                }
            }

            // Clearing each reference after disposal leaves no disposed manager reachable through
            // the context.
            OutlookContext.Context.BarsManager.SafeDispose(true);
            OutlookContext.Context.BarsManager = null;
            OutlookContext.Context.ContextMenuManager.SafeDispose(true);
            OutlookContext.Context.ContextMenuManager = null;
            OutlookContext.Context.CustomRegionsManager.SafeDispose(true);
            OutlookContext.Context.CustomRegionsManager = null;
            OutlookContext.Context.OutlookEvents.SafeDispose(true);
            OutlookContext.Context.OutlookEvents = null;
            TempFileHandler.DeleteTempFiles();
            MapiHelper.Dispose();
        }
    }
}
