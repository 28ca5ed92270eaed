using System;
using System.Reflection;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Context
{
    /// <summary>
    /// The handlers of one event type. Interceptors run first and may cancel a cancelable event;
    /// the Event handlers run only when it was not canceled.
    /// </summary>
    public sealed class EventHolder<T> where T : SolvaTraContextEventArgs
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public event EventHandler<T> Event;

        public event EventHandler<T> Interceptor;

        /// <summary>
        /// Raises the event on the calling thread.
        /// </summary>
        public void InvokeEvent(object sender, T args)
        {
            Raise(sender, args);
        }

        internal void Raise(object sender, T args)
        {
            _log.DebugFormat("Raising {0}", args);

            var interceptor = Interceptor;
            if (interceptor != null)
            {
                interceptor(sender, args);
            }

            var cancelable = args as SolvaTraCancelableContextEventArgs;
            if (cancelable != null && cancelable.Cancel)
            {
                _log.DebugFormat("Canceled {0}", args);
                return;
            }

            var handler = Event;
            if (handler != null)
            {
                handler(sender, args);
            }
        }
    }
}
