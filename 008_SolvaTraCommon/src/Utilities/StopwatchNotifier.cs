/*
 * Runs each registered action once, on a pool thread, after its delay counted from the latest
 * Start. Start, Stop and the timer callbacks share one lock and a run counter. Each timer carries
 * the counter value from the Start that made it, and a callback whose value no longer matches does
 * nothing. This also covers callbacks that were already queued when their timer was disposed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Runs actions when a given time has passed since Start, unless Stop came first. Each Start
    /// begins a new count; the actions run on pool threads.
    /// </summary>
    public sealed class StopwatchNotifier : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Delays and actions registered so far; only Start reads them, so an action added after
        /// Start first runs after the next Start.
        /// </summary>
        private readonly List<KeyValuePair<TimeSpan, Action>> _actions = new List<KeyValuePair<TimeSpan, Action>>();
        private readonly List<Timer> _timers = new List<Timer>();
        /// <summary>
        /// Example: Start makes run 1; Stop raises it to 2, so a late callback carrying 1 returns
        /// without running.
        /// </summary>
        private int _run;

        public void AddAction(TimeSpan elapsed, Action action)
        {
            lock (_timers)
            {
                _actions.Add(new KeyValuePair<TimeSpan, Action>(elapsed, action));
            }
        }

        public void Start()
        {
            lock (_timers)
            {
                StopTimers();
                int run = ++_run;
                foreach (var pair in _actions)
                {
                    Action action = pair.Value;
                    // An infinite period makes each timer fire once.
                    _timers.Add(new Timer(state => Fire(run, action), null, pair.Key, Timeout.InfiniteTimeSpan));
                }
            }
        }

        public void Stop()
        {
            lock (_timers)
            {
                _run++;
                StopTimers();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void Fire(int run, Action action)
        {
            lock (_timers)
            {
                if (run != _run)
                {
                    return;
                }
            }

            // The action runs after the lock is released, so a long action does not hold up Start,
            // Stop or other callbacks. An exception is logged, not rethrown on the pool thread.
            try
            {
                action();
            }
            catch (Exception e)
            {
                _log.ErrorFormatEx("Timed action [{0}] failed", e, action.Method.Name);
            }
        }

        private void StopTimers()
        {
            foreach (var timer in _timers)
            {
                timer.Dispose();
            }

            _timers.Clear();
        }
    }
}
