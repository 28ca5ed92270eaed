/*
 * Console entry point that asks OutlookHelper to restart the Outlook add-in and reports the
 * outcome through Trace output and the process exit code.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SolvaTra.Outlook.Common;

namespace SolvaTra.Outlook.SubProcess.Restarter.x86
{
    internal class Program
    {
        [STAThread]
        private static int Main()
        {
            try
            {
                Trace.WriteLine("[OOS] Restarter: starting...");

                Restart();

                Trace.WriteLine("[OOS] Restarter: successful.");
                return 0;
            }
            catch (COMException e)
            {
                // COM failures are logged with their error code and return -2, so callers can tell
                // them apart from other exceptions (-1) and success (0).
                Trace.WriteLine(string.Format(
                    "[OOS] Restarter: Failed: [Code: {0}]: {1}", e.ErrorCode, e
                    ));
                return -2;
            }
            catch (Exception e)
            {
                Trace.WriteLine("[OOS] Restarter: Failed: " + e);
                return -1;
            }
        }

        /// <summary>
        /// NoInlining keeps Restart as its own stack frame, so it shows up in logged exception
        /// traces.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Restart()
        {
            Trace.WriteLine("[OOS] Restarter: Restart outlook addin...");
            OutlookHelper.RestartOutlookAddin();
        }
    }
}
