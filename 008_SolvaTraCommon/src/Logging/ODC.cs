/*
 * Times one operation from construction to Dispose and writes a single summary line, and is meant
 * to wrap the work in a using block. The stopwatch starts during field initialisation. The
 * constructors may log a start line and seed the data list. While the work runs, callers set
 * Successful and SubOperation or add more data. Dispose stops the clock and logs, unless Cancel
 * was called or the time is below the threshold. The static LogAtomicOperationData methods log a
 * one-off outcome with a caller-supplied value and do no timing.
 */
using System;
using System.Collections.Generic;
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
        /// <summary>
        /// Starts before any constructor body runs, so the measured time includes the optional
        /// start logging.
        /// </summary>
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        /// <summary>
        /// Joined with a vertical bar in the final line; null entries come out as empty fields.
        /// </summary>
        private readonly List<object> _operationData = new List<object>();
        private bool _disposed;
        private bool _canceled;

        public ODC(string operation, int thresholdMs)
        {
            _operation = operation;
            // A threshold of 0 logs every completed operation, because elapsed milliseconds are
            // never negative. With 500, an operation finishing in 499 ms is skipped and one taking
            // 500 ms is logged.
            _thresholdMs = thresholdMs;
        }

        public ODC(string operation)
            : this(operation, 0)
        {
        }

        public ODC(string operation, object data)
            : this(operation, data, 0)
        {
        }

        public ODC(string operation, object data, int thresholdMs)
            : this(operation, data, false, thresholdMs)
        {
        }

        /// <summary>
        /// With logStart the start of the operation is logged too.
        /// </summary>
        public ODC(string operation, object data, bool logStart, int thresholdMs)
            : this(operation, thresholdMs)
        {
            // The data is added even when null, so it always occupies the first field of the
            // summary.
            _operationData.Add(data);
            if (logStart)
            {
                _log.InfoFormat("Operation [{0}] started [{1}]", _operation, data);
            }
        }

        /// <summary>
        /// An operation with a sub-operation name (or null) and the id that ties its log lines together.
        /// </summary>
        public ODC(string operation, string subOperation, Guid operationId, bool logStart)
            : this(operation, operationId, logStart, 0)
        {
            // The operation id becomes the first data item through the data constructor, so it
            // appears in both the start line and the end line.
            SubOperation = subOperation;
        }

        /// <summary>
        /// Defaults to false, so an operation disposed without setting it is logged as failed.
        /// </summary>
        public bool Successful { get; set; }

        public string Operation
        {
            get { return _operation; }
        }

        public string SubOperation { get; set; }

        public long ElapsedMilliseconds
        {
            get { return _stopwatch.ElapsedMilliseconds; }
        }

        public void AddOperationData(params object[] data)
        {
            // A null array is ignored. Otherwise the elements are appended in order after the
            // constructor's data.
            if (data != null)
            {
                _operationData.AddRange(data);
            }
        }

        /// <summary>
        /// Nothing is logged for a canceled operation.
        /// </summary>
        public void Cancel()
        {
            _canceled = true;
        }

        public static void LogAtomicOperationData(string operation, object data, bool successful, long value)
        {
            _log.InfoFormat("Operation [{0}] {1} [{2}] [{3}]", operation, successful ? "succeeded" : "failed", data, value);
        }

        public static void LogAtomicOperationData(string operation, object data1, object data2, bool successful, long value)
        {
            _log.InfoFormat("Operation [{0}] {1} [{2}] [{3}] [{4}]", operation, successful ? "succeeded" : "failed", data1, data2, value);
        }

        public void Dispose()
        {
            // Repeated Dispose calls return here, so the summary is written at most once.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _stopwatch.Stop();
            // Cancel suppresses the line whatever the time. The elapsed value read here is frozen
            // by Stop.
            if (!_canceled && _stopwatch.ElapsedMilliseconds >= _thresholdMs)
            {
                // SubOperation is appended after a slash: operation Sync with sub-operation Mail
                // shows as [Sync/Mail], and without one as [Sync].
                _log.InfoFormat("Operation [{0}{1}] {2} in [{3}] ms [{4}]", _operation, SubOperation == null ? string.Empty : "/" + SubOperation,
                    Successful ? "succeeded" : "failed", _stopwatch.ElapsedMilliseconds, string.Join("|", _operationData));
            }
        }
    }
}
