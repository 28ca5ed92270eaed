/*
 * Advises event sinks on one connection point of a COM object and remembers the cookie for each
 * handler so that handler can be unadvised later. The connection point is found on the first
 * Advise. Both Advise and Unadvise run under the same lock, so the lookup and the cookie changes
 * from different threads do not interleave.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;

namespace Office.Common.Interop
{
    /// <summary>
    /// Wires event sinks to one connection point of a COM object, as the event providers of the
    /// interop event interfaces need.
    /// </summary>
    internal sealed class ConnectionPointEvents
    {
        private readonly object _source;
        private readonly Guid _eventsInterface;
        private readonly Dictionary<Delegate, int> _cookies = new Dictionary<Delegate, int>();
        private IConnectionPoint _connectionPoint;

        public ConnectionPointEvents(object source, Guid eventsInterface)
        {
            _source = source;
            _eventsInterface = eventsInterface;
        }

        public void Advise(Delegate handler, object sink)
        {
            lock (_cookies)
            {
                // Looked up once and then reused; the source must implement
                // IConnectionPointContainer, or the cast throws.
                if (_connectionPoint == null)
                {
                    Guid iid = _eventsInterface;
                    ((IConnectionPointContainer)_source).FindConnectionPoint(ref iid, out _connectionPoint);
                }
                int cookie;
                _connectionPoint.Advise(sink, out cookie);
                // One cookie per delegate: advising the same delegate again overwrites its stored
                // cookie.
                _cookies[handler] = cookie;
            }
        }

        public void Unadvise(Delegate handler)
        {
            lock (_cookies)
            {
                int cookie;
                // An unknown handler, or a call made before any Advise, does nothing.
                if (_connectionPoint != null && _cookies.TryGetValue(handler, out cookie))
                {
                    _connectionPoint.Unadvise(cookie);
                    _cookies.Remove(handler);
                }
            }
        }
    }
}
