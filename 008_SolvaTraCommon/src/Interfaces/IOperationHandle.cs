using System;

namespace SolvaTra.Common.Interfaces
{
    public interface IOperationHandle
    {
        bool IsCanceled { get; }

        void Cancel();

        /// <summary>
        /// How much of the operation is done, from 0 to 1.
        /// </summary>
        double Progress { get; }

        event Action<double> ProgressUpdate;

        /// <summary>
        /// Reports how much of the current part (the innermost open sub-range, else the whole) is done, from 0 to 1.
        /// </summary>
        void ReportProgress(double progress);

        /// <summary>
        /// Starts a part that takes the given share of the current part, from the progress reached
        /// so far; disposing it marks the part done.
        /// </summary>
        IDisposable StartProgressSubRange(double share);
    }
}
