using System;
using SolvaTra.Common.Interfaces;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Lets the starter of an operation cancel it; the operation checks IsCanceled.
    /// </summary>
    public class OperationHandle : IOperationHandle
    {
        private volatile bool _isCanceled;

        public event EventHandler Canceled;

        public bool IsCanceled
        {
            get { return _isCanceled; }
        }

        public void Cancel()
        {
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
    }
}
