/*
 * Runs a restart of the Outlook add-in through OutlookHelper, traces each stage, and reports the
 * outcome as the exit code: 0 on success, -2 for a COMException, -1 for any other exception.
 */
#region

using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SolvaTra.Outlook.Common;

#endregion

namespace SolvaTra.Outlook.SubProcess.Restarter.x64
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
            catch (COMException ex)
            {
                // ErrorCode holds the COM HRESULT, which is logged ahead of the full exception
                // text.
                Trace.WriteLine(string.Format("[OOS] Restarter: Failed: [Code: {0}]: {1}", ex.ErrorCode, ex));
                return -2;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[OOS] Restarter: Failed: " + ex);
                return -1;
            }
        }

        /// <summary>
        /// Without inlining, the assembly holding OutlookHelper is loaded only when Restart is
        /// compiled, inside Main's try, so a load failure returns -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Restart()
        {
            Trace.WriteLine("[OOS] Restarter: Restart outlook addin...");
            OutlookHelper.RestartOutlookAddin();
        }
    }
}
