using System;
using System.Diagnostics;
using System.Reflection;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Background work and the user's idle time. This platform offers no system-wide last-input
    /// time, so the idle time is the time since this process started, in which it has seen no
    /// input of its own.
    /// </summary>
    public static class IdleWorkManager
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly DateTime LastInputTime = Process.GetCurrentProcess().StartTime.ToUniversalTime();
        private static readonly Lazy<SolvaTraSingleThread> Worker = new Lazy<SolvaTraSingleThread>(() =>
        {
            var worker = new SolvaTraSingleThread("IDL", 100);
            worker.Start();
            return worker;
        });

        public static TimeSpan GetCurrentIdleTime()
        {
            return DateTime.UtcNow - LastInputTime;
        }

        /// <summary>
        /// Queues the action on the idle worker, which runs the queued work one item at a time.
        /// </summary>
        public static void QueueUserWorkItem(Action action)
        {
            Worker.Value.InvokeAsync(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    _log.Error("Exception in idle work item", ex);
                }
            });
        }
    }
}
