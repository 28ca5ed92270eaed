/*
 * A thread-pool timer callback and a callback posted to the UI thread share the two flags and the
 * stopwatch, guarded by _sync. At most one ping is in flight at a time, so a blocked UI thread
 * does not collect a queue of pings.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Components
{
    /// <summary>
    /// Watches the UI thread: a worker timer posts a ping to it every second; a ping that waits
    /// longer than the hang threshold is logged as a hang, and the answer that finally comes logs
    /// how long the UI thread was blocked.
    /// </summary>
    public sealed class HangDetectionComponent : ComponentBase
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const int CheckIntervalMs = 1000;
        private const int HangThresholdMs = 5000;

        private readonly object _sync = new object();
        private readonly Stopwatch _pingStopwatch = new Stopwatch();
        private Timer _timer;
        private bool _pingPending;
        private bool _hangReported;

        public override string Name
        {
            get { return "HangDetectionComponent"; }
        }

        public override void Initialize()
        {
            // The first tick comes after one second and then one comes every second, on pool
            // threads that can overlap.
            _timer = new Timer(OnTimer, null, CheckIntervalMs, CheckIntervalMs);
        }

        public override void Dispose()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        private void OnTimer(object state)
        {
            lock (_sync)
            {
                if (_pingPending)
                {
                    // For example, a ping is posted at 0 s and the UI blocks. The ticks up to
                    // about 5 s see no more than 5000 ms and only return. The tick at about 6 s
                    // logs once, and _hangReported keeps every later tick quiet.
                    if (!_hangReported && _pingStopwatch.ElapsedMilliseconds > HangThresholdMs)
                    {
                        _hangReported = true;
                        _log.WarnFormat("UI thread hang detected, not responding for {0} msec", _pingStopwatch.ElapsedMilliseconds);
                    }
                    return;
                }

                _pingPending = true;
                _pingStopwatch.Restart();
            }

            // The ping is posted after the lock is released, so a tick never holds _sync while
            // handing work to the UI thread.
            SolvaTraContext.Context.InvokeFormAsync(OnPingAnswered);
        }

        private void OnPingAnswered()
        {
            lock (_sync)
            {
                if (_hangReported)
                {
                    // The stopwatch was never stopped, so this is the whole time from posting the
                    // ping to its answer.
                    _log.WarnFormat("UI thread responding again after {0} msec", _pingStopwatch.ElapsedMilliseconds);
                }

                // Clearing both flags lets the next tick post a fresh ping, and a later hang can
                // be reported again.
                _pingPending = false;
                _hangReported = false;
            }
        }
    }
}
