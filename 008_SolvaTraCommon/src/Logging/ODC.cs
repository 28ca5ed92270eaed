using System;
using System.Diagnostics;
using System.Reflection;

namespace SolvaTra.Common.Logging
{
    /// <summary>
    /// Operation data context: times one operation and logs its outcome when disposed, if it took at
    /// least the threshold.
    /// </summary>
    public sealed class ODC : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string _operation;
        private readonly int _thresholdMs;
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private bool _disposed;

        public ODC(string operation, int thresholdMs)
        {
            _operation = operation;
            _thresholdMs = thresholdMs;
        }

        public bool Successful { get; set; }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _stopwatch.Stop();
            if (_stopwatch.ElapsedMilliseconds >= _thresholdMs)
            {
                _log.InfoFormat("Operation [{0}] {1} in [{2}] ms", _operation, Successful ? "succeeded" : "failed", _stopwatch.ElapsedMilliseconds);
            }
        }
    }
}
