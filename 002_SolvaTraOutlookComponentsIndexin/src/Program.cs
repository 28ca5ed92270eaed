/*
 * Fills the shared logging context, configures logging and hands the command-line arguments to a
 * new indexing component, logging any exception from these steps as an error before Main returns.
 */
using System;
using System.Reflection;

using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Components.Indexing.Properties;

namespace SolvaTra.Outlook.Components.Indexing.SubProcess.x64
{
    public static class Program
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static IndexingComponent _component;

        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                GlobalContext.ComponentId = 11;
                GlobalContext.Hostname = Environment.UserDomainName + "\\" + Environment.UserName;
                var version = typeof(Program).Assembly.GetName().Version;
                GlobalContext.Version = ((((version.Major + version.Minor) * 100 + version.Build) * 100000) + version.Revision);

                LogManager.Configure("log4net-Indexing.config", CommonUtils.FixLog4NetConfig(Resources.log4net_Indexing), false, null);

                _component = new IndexingComponent();
                _component.Start(args);
            }
            catch (Exception ex)
            {
                // Errors from logging setup or from Start end up here.
                _log.Error("Exception in indexing process", ex);
            }
        }
    }
}
