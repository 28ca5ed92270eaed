/*
 * Drives a timed animation from a WinForms Timer. Each tick reads a stopwatch that started at
 * construction and reports the elapsed milliseconds and the progress. Once the duration is reached
 * it stops the timer, sends one last tick at exactly the full duration with progress 1.0, then
 * calls end.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace CommonUI.LightUi
{
    /// <summary>
    /// Calls tick(elapsed ms, progress 0..1) every interval ms on the UI thread for duration ms, then end().
    /// </summary>
    public class LightAnimation : IDisposable
    {
        private readonly int _durationMs;
        private readonly Action<long, double> _tick;
        private readonly Action _end;
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private Timer _timer;

        public LightAnimation(int durationMs, int intervalMs, Action<long, double> tick, Action end)
        {
            // Clamped to at least 1 so the progress division never divides by zero. A duration of
            // 0 therefore finishes on the first tick.
            _durationMs = Math.Max(1, durationMs);
            _tick = tick;
            _end = end;
            _timer = new Timer { Interval = Math.Max(1, intervalMs) };
            _timer.Tick += OnTick;
            _timer.Start();
        }

        public bool IsRunning
        {
            get { return _timer != null; }
        }

        private void OnTick(object sender, EventArgs e)
        {
            var elapsed = _stopwatch.ElapsedMilliseconds;
            if (elapsed >= _durationMs)
            {
                // Stopping first means IsRunning is already false inside the final tick and end,
                // and no later tick can run end a second time.
                Stop();
                if (_tick != null)
                {
                    _tick(_durationMs, 1.0);
                }
                if (_end != null)
                {
                    _end();
                }
                return;
            }
            if (_tick != null)
            {
                _tick(elapsed, (double)elapsed / _durationMs);
            }
        }

        private void Stop()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
                _timer = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
