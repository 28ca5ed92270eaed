// Stands in for the mail client's program: starts the client over the local store and loads the add-in.
using System;
using System.Threading;
using System.Windows.Forms;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook.Host
{
    /// <summary>
    /// Does the client's part and no more: on an STA thread with a Windows Forms message loop it
    /// logs on to the store, shows the explorer on the Inbox, registers the add-in (default
    /// "EltaRel.AddinModule, EltaRel", loaded by name), connects it (which asks it for its ribbon),
    /// tells it that start-up is complete, and on close disconnects it.
    /// Usage: OutlookHost [--store DIR] [--addin "Type, Assembly"] [--progid ProgId] [--no-addin]
    /// </summary>
    internal static class Program
    {
        private const string DefaultAddIn = "EltaRel.AddinModule, EltaRel";

        [STAThread]
        private static int Main(string[] args)
        {
            string addInType = DefaultAddIn;
            string progId = "EltaRel.AddinModule";
            bool loadAddIn = true;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--store":
                        Environment.SetEnvironmentVariable("SOLVATRA_MAIL_STORE", args[++i]);
                        break;
                    case "--addin":
                        addInType = args[++i];
                        break;
                    case "--progid":
                        progId = args[++i];
                        break;
                    case "--no-addin":
                        loadAddIn = false;
                        break;
                    default:
                        Console.Error.WriteLine("Usage: OutlookHost [--store DIR] [--addin \"Type, Assembly\"] [--progid ProgId] [--no-addin]");
                        return 2;
                }
            }

            Application.EnableVisualStyles();
            var application = new OutlookApplication();
            application.Session.Logon(null, null, false, false);
            var inbox = (OutlookFolder)application.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            OutlookExplorer explorer = application.Explorers.OpenStartupExplorer(inbox);
            explorer.Display();

            if (loadAddIn)
            {
                Type type = Type.GetType(addInType, true);
                ComAddIn addIn = application.COMAddIns.Register(progId, type.FullName, () => Activator.CreateInstance(type));
                try
                {
                    addIn.Connect = true;
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("The add-in failed to connect: " + ex);
                }
            }

            application.COMAddIns.StartupComplete();
            application.Ended += (s, e) => Application.ExitThread();
            Application.Run();
            return 0;
        }
    }
}
