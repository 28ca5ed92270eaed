using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using Office.Common.Interop;
using Office.Common.Interop.CTP;
using Office.Common.Ribbon;
using SolvaTra.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;

namespace Office.Common
{
    /// <summary>
    /// Base of the add-in object the host loads: it takes the host's connection calls, serves the
    /// ribbon (as RibbonManager) and keeps the task pane factory the host hands over. The derived
    /// add-in sets up logging and its context in CtorInitialization, does its work in OnConnection
    /// and OnStartupComplete, and cleans up in DisconnectInner, which runs once, on the host's quit
    /// or on disconnection, whichever comes first.
    /// </summary>
    [ComVisible(true)]
    public abstract class AddinModuleBase : RibbonManager, IDTExtensibility2, ICustomTaskPaneConsumer, ICustomTaskPaneProvider
    {
        /// <summary>
        /// Times the add-in's own start-up work; it runs only while add-in code runs, the steps log it.
        /// </summary>
        protected readonly Stopwatch _addinInitStopwatch = new Stopwatch();

        /// <summary>
        /// The start-up as a whole, from construction until the derived add-in disposes it.
        /// </summary>
        protected readonly ODC _addinInitOperation = new ODC("AddinInit");

        private readonly ILog _log;
        private readonly List<ComponentBase> _components = new List<ComponentBase>();
        private ICTPFactory _ctpFactory;
        private bool _disconnected;

        protected AddinModuleBase(ILog log)
        {
            _log = log;
            _addinInitStopwatch.Start();
            CtorInitialization();
            LogStep("Step1");
            _addinInitStopwatch.Stop();
        }

        public ICTPFactory CtpFactoryInstance
        {
            get { return _ctpFactory; }
        }

        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            _addinInitStopwatch.Start();
            LogStep("Step2");
            try
            {
                SolvaTraContext.Context.HostApplication = application;
                SolvaTraContext.Context.OfficeVersion = GetMajorVersion(application);
                SolvaTraContext.Context.ColorTheme = ReadColorTheme(SolvaTraContext.Context.OfficeVersion);
                _log.InfoFormat("Connecting to host... [Version: {0}] [Mode: {1}] [Theme: {2}]",
                    SolvaTraContext.Context.OfficeVersion, connectMode, SolvaTraContext.Context.ColorTheme);

                OnConnection();
            }
            catch (Exception ex)
            {
                _log.Error("Failed to connect the add-in", ex);
                throw;
            }
            finally
            {
                LogStep("Step3");
                _addinInitStopwatch.Stop();
            }
        }

        public void OnStartupComplete(ref Array custom)
        {
            _addinInitStopwatch.Start();
            LogStep("Step4");
            try
            {
                OnStartupComplete();
            }
            catch (Exception ex)
            {
                _log.Error("Failed to complete the add-in start-up", ex);
                throw;
            }
            finally
            {
                LogStep("Step5");
                _addinInitStopwatch.Stop();
            }
        }

        public void OnAddInsUpdate(ref Array custom)
        {
            _log.Info("The host's add-ins changed");
        }

        public void OnBeginShutdown(ref Array custom)
        {
            _log.Info("The host begins to shut down");
        }

        public void OnDisconnection(ext_DisconnectMode removeMode, ref Array custom)
        {
            _log.InfoFormat("Disconnecting... [{0}]", removeMode);
            Disconnect(removeMode == ext_DisconnectMode.ext_dm_HostShutdown);
        }

        public void CTPFactoryAvailable(ICTPFactory CTPFactoryInst)
        {
            _log.Info("Custom task pane factory available");
            _ctpFactory = CTPFactoryInst;
        }

        /// <summary>
        /// Runs from the constructor, before the host connects.
        /// </summary>
        protected abstract void CtorInitialization();

        /// <summary>
        /// Runs when the host connects, after the host application and its version are in the context.
        /// </summary>
        protected abstract void OnConnection();

        protected abstract void OnStartupComplete();

        /// <summary>
        /// Releases what the add-in holds; isClosing when the host is shutting down.
        /// </summary>
        protected abstract void DisconnectInner(bool isClosing);

        /// <summary>
        /// The host quits: the add-in disconnects now, as the host may not call OnDisconnection.
        /// </summary>
        protected void OnQuit()
        {
            _log.Info("The host quits");
            Disconnect(true);
        }

        /// <summary>
        /// Configures logging from configFileName next to the program, or else from
        /// defaultConfigXml; $APPDATA$ in it stands for the add-in's data folder.
        /// </summary>
        protected void InitLogging(string configFileName, string defaultConfigXml)
        {
            LogManager.Configure(configFileName, CommonUtils.FixLog4NetConfig(defaultConfigXml), true, GetType().Assembly);
        }

        /// <summary>
        /// Logs the exceptions no one catches: of any thread, of the UI thread's messages, and of
        /// tasks nobody waits for.
        /// </summary>
        protected void InitExceptionHandling()
        {
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            Application.ThreadException += OnThreadException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        }

        /// <summary>
        /// Makes the culture the UI culture of the threads the add-in starts from now on.
        /// </summary>
        protected virtual void InitResourceManagers(CultureInfo cultureInfo)
        {
            CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
        }

        /// <summary>
        /// Creates the components in the given order and registers them in the context by name. A
        /// component whose constructor fails is logged and left out.
        /// </summary>
        protected void CreateComponents(List<Type> componentTypes)
        {
            var components = new Dictionary<string, ComponentBase>();
            SolvaTraContext.Context.Components = components;
            _components.Clear();
            foreach (Type type in componentTypes)
            {
                using (var operationData = new ODC("CreateComponent", type.Name))
                {
                    try
                    {
                        var component = (ComponentBase)Activator.CreateInstance(type, true);
                        components[component.Name] = component;
                        _components.Add(component);
                        operationData.Successful = true;
                    }
                    catch (Exception ex)
                    {
                        _log.ErrorFormatEx("Failed to create component [{0}]", ex is TargetInvocationException ? ex.InnerException : ex, type.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the created components in creation order; a failure is logged and the rest go on.
        /// </summary>
        protected void InitComponents()
        {
            foreach (ComponentBase component in _components.ToArray())
            {
                using (var operationData = new ODC("InitComponent", component.Name))
                {
                    try
                    {
                        component.Initialize();
                        operationData.Successful = true;
                    }
                    catch (Exception ex)
                    {
                        _log.ErrorFormatEx("Failed to initialize component [{0}]", ex, component.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the components' asynchronous initialization, in creation order, on the calling thread.
        /// </summary>
        protected void InitComponentsAsync()
        {
            foreach (ComponentBase component in _components.ToArray())
            {
                using (var operationData = new ODC("InitComponentAsync", component.Name))
                {
                    try
                    {
                        component.InitializeAsync();
                        operationData.Successful = true;
                    }
                    catch (Exception ex)
                    {
                        _log.ErrorFormatEx("Failed to initialize component async [{0}]", ex, component.Name);
                    }
                }
            }
        }

        private void Disconnect(bool isClosing)
        {
            if (_disconnected)
            {
                return;
            }
            _disconnected = true;

            using (var operationData = new ODC("AddinDisconnect", isClosing))
            {
                try
                {
                    DisconnectInner(isClosing);
                    operationData.Successful = true;
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to disconnect the add-in", ex);
                }
            }
        }

        private void LogStep(string step)
        {
            ODC.LogAtomicOperationData(_addinInitOperation.Operation, step, _addinInitStopwatch.ElapsedMilliseconds.ToString(), true,
                _addinInitOperation.ElapsedMilliseconds);
        }

        private static int GetMajorVersion(object application)
        {
            string version = application.GetPropertyValue<string>("Version");
            return int.Parse(version.Split('.')[0], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The color theme chosen in the host's options: before 2013 the "Theme" value (1 blue,
        /// 2 silver, 3 black), from 2013 on "UI Theme" (0 white, 1 light gray, 2 dark gray).
        /// </summary>
        private static OfficeColorTheme ReadColorTheme(int officeVersion)
        {
            string keyName = string.Format(@"HKEY_CURRENT_USER\Software\Microsoft\Office\{0}.0\Common", officeVersion);
            if (officeVersion >= 15)
            {
                switch (Registry.GetValue(keyName, "UI Theme", null) as int?)
                {
                    case 1:
                        return OfficeColorTheme.Silver;
                    case 2:
                        return OfficeColorTheme.SilverGray;
                    default:
                        return OfficeColorTheme.White;
                }
            }

            switch (Registry.GetValue(keyName, "Theme", null) as int?)
            {
                case 1:
                    return OfficeColorTheme.Blue;
                case 2:
                    return OfficeColorTheme.Silver;
                case 3:
                    return OfficeColorTheme.Black;
                default:
                    return OfficeColorTheme.Default;
            }
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            _log.Error(string.Format("Unhandled exception [Terminating: {0}]", e.IsTerminating), e.ExceptionObject as Exception);
        }

        private void OnThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            _log.Error("Unhandled exception on the UI thread", e.Exception);
        }

        private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            _log.Error("Unobserved task exception", e.Exception);
            e.SetObserved();
        }
    }
}
