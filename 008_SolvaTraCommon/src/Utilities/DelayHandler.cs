using System;
using System.Threading.Tasks;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Utilities
{
    public static class DelayHandler
    {
        public static void InvokeInDelay(ILog log, int delayMs, Action action)
        {
            InvokeInDelay(log, TimeSpan.FromMilliseconds(delayMs), action);
        }

        /// <summary>
        /// Runs the action on a pool thread once the delay has passed; an exception it throws is logged.
        /// </summary>
        public static void InvokeInDelay(ILog log, TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(t =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    log.ErrorFormatEx("Delayed work [{0}] failed", e, action.Method.Name);
                }
            });
        }
    }
}
