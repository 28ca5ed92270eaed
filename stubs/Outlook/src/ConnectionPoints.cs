// Stands in for the mail client's object model: the connection points of one event source.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// The event interfaces an object of the client offers, for its IConnectionPointContainer.
    /// </summary>
    public sealed class ConnectionPoints
    {
        private const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);

        private readonly Dictionary<Guid, ConnectionPoint> _points = new Dictionary<Guid, ConnectionPoint>();

        public ConnectionPoints(IConnectionPointContainer container, params Guid[] eventsIids)
        {
            foreach (Guid iid in eventsIids)
            {
                _points.Add(iid, new ConnectionPoint(container, iid));
            }
        }

        public void Find(ref Guid riid, out IConnectionPoint ppCP)
        {
            ConnectionPoint point;
            if (!_points.TryGetValue(riid, out point))
            {
                throw new COMException("No connection point for " + riid, CONNECT_E_NOCONNECTION);
            }
            ppCP = point;
        }

        public void Raise(Guid eventsIid, int dispId, params object[] args)
        {
            _points[eventsIid].Raise(dispId, args);
        }
    }
}
