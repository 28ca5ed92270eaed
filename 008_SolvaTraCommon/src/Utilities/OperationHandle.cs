/*
 * Besides cancellation, tracks progress from 0 to 1 across nested sub-ranges.
 * StartProgressSubRange pushes a slice that starts at the current progress, and ReportProgress
 * maps a local value from 0 to 1 into the innermost slice. Disposing the returned object pops that
 * slice and moves progress to the slice's end. One lock guards the stack and the progress, while
 * both events are raised outside it on the calling thread.
 */
using System;
using System.Collections.Generic;
using SolvaTra.Common.Interfaces;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Lets the starter of an operation cancel it; the operation checks IsCanceled.
    /// </summary>
    public class OperationHandle : IOperationHandle
    {
        private readonly object _progressLock = new object();
        /// <summary>
        /// Each entry is a (start, size) pair in overall progress, and the top entry is the
        /// innermost open sub-range.
        /// </summary>
        private readonly Stack<KeyValuePair<double, double>> _ranges = new Stack<KeyValuePair<double, double>>();
        private volatile bool _isCanceled;
        private double _progress;

        public event EventHandler Canceled;

        public event Action<double> ProgressUpdate;

        public double Progress
        {
            get { return _progress; }
        }

        public void ReportProgress(double progress)
        {
            double overall;
            lock (_progressLock)
            {
                double start = _ranges.Count == 0 ? 0 : _ranges.Peek().Key;
                double size = _ranges.Count == 0 ? 1 : _ranges.Peek().Value;
                // The local value is clamped to 0..1 and then scaled; inside a slice that starts
                // at 0.2 with size 0.5, reporting 0.4 gives 0.2 + 0.5 * 0.4 = 0.4.
                overall = start + size * Math.Max(0, Math.Min(1, progress));
                _progress = overall;
            }

            var handler = ProgressUpdate;
            if (handler != null)
            {
                handler(overall);
            }
        }

        public IDisposable StartProgressSubRange(double share)
        {
            lock (_progressLock)
            {
                double parentSize = _ranges.Count == 0 ? 1 : _ranges.Peek().Value;
                // share is a fraction of the parent slice's size, so nesting multiplies: a 0.5
                // share inside a slice of size 0.5 spans 0.25 overall.
                _ranges.Push(new KeyValuePair<double, double>(_progress, parentSize * share));
            }

            return new SubRange(this);
        }

        private void EndSubRange()
        {
            double overall;
            lock (_progressLock)
            {
                // When no sub-range is open there is nothing to end, and no event is raised.
                if (_ranges.Count == 0)
                {
                    return;
                }

                var range = _ranges.Pop();
                // Progress jumps to the slice's end even when less was reported, and Max keeps it
                // from moving backwards.
                _progress = Math.Max(_progress, range.Key + range.Value);
                overall = _progress;
            }

            var handler = ProgressUpdate;
            if (handler != null)
            {
                handler(overall);
            }
        }

        public bool IsCanceled
        {
            get { return _isCanceled; }
        }

        public void Cancel()
        {
            // Only the first Cancel raises Canceled.
            if (_isCanceled)
            {
                return;
            }
            _isCanceled = true;
            var canceled = Canceled;
            if (canceled != null)
            {
                canceled(this, EventArgs.Empty);
            }
        }

        private sealed class SubRange : IDisposable
        {
            private OperationHandle _owner;

            public SubRange(OperationHandle owner)
            {
                _owner = owner;
            }

            public void Dispose()
            {
                // Clearing _owner makes a second Dispose do nothing, so each sub-range is popped
                // at most once.
                if (_owner != null)
                {
                    _owner.EndSubRange();
                    _owner = null;
                }
            }
        }
    }
}
