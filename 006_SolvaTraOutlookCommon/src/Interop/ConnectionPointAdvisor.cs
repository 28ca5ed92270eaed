/*
 * Finds the connection point for one events interface on a COM source and registers a sink there.
 * It keeps the returned cookie so that registration can be undone; IsAdvised holds while a
 * connection point is kept.
 */
using System;
using System.Runtime.InteropServices.ComTypes;

namespace SolvaTra.Outlook.Common.Interop
{
    /// <summary>
    /// Connects one sink to the connection point of a COM event source while it has handlers.
    /// </summary>
    internal sealed class ConnectionPointAdvisor
    {
        private readonly object _source;
        /// <summary>
        /// Not readonly because FindConnectionPoint takes it by ref.
        /// </summary>
        private Guid _eventsIid;
        private IConnectionPoint _connectionPoint;
        private int _cookie;

        public ConnectionPointAdvisor(object source, Guid eventsIid)
        {
            _source = source;
            _eventsIid = eventsIid;
        }

        public bool IsAdvised
        {
            get { return _connectionPoint != null; }
        }

        /// <summary>
        /// Callers check IsAdvised first; a second call would replace the kept connection point and
        /// cookie. A source that is not an IConnectionPointContainer throws InvalidCastException.
        /// </summary>
        public void Advise(object sink)
        {
            var container = (IConnectionPointContainer)_source;
            container.FindConnectionPoint(ref _eventsIid, out _connectionPoint);
            _connectionPoint.Advise(sink, out _cookie);
        }

        /// <summary>
        /// Does nothing when not advised, so repeated calls have no further effect.
        /// </summary>
        public void Unadvise()
        {
            if (_connectionPoint != null)
            {
                _connectionPoint.Unadvise(_cookie);
                _connectionPoint = null;
                _cookie = 0;
            }
        }
    }
}
