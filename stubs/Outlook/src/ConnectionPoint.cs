// Stands in for the mail client's object model: a connection point of one of its event sources.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// Keeps the sinks advised for one events interface and calls them the way the client calls a
    /// dispatch sink: by DispId. A sink whose interface lacks the DispId does not get the event
    /// (IDispatch::Invoke answers DISP_E_MEMBERNOTFOUND there).
    /// </summary>
    public sealed class ConnectionPoint : IConnectionPoint
    {
        private const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);

        private readonly IConnectionPointContainer _container;
        private readonly Guid _eventsIid;
        private readonly Dictionary<int, object> _sinks = new Dictionary<int, object>();
        private int _lastCookie;

        public ConnectionPoint(IConnectionPointContainer container, Guid eventsIid)
        {
            _container = container;
            _eventsIid = eventsIid;
        }

        public void GetConnectionInterface(out Guid pIID)
        {
            pIID = _eventsIid;
        }

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
        {
            ppCPC = _container;
        }

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            if (pUnkSink == null || FindEventsInterface(pUnkSink) == null)
            {
                throw new COMException("The sink does not implement the events interface", unchecked((int)0x80040202));
            }
            pdwCookie = ++_lastCookie;
            _sinks.Add(pdwCookie, pUnkSink);
        }

        public void Unadvise(int dwCookie)
        {
            if (!_sinks.Remove(dwCookie))
            {
                throw new COMException("No such connection", CONNECT_E_NOCONNECTION);
            }
        }

        public void EnumConnections(out IEnumConnections ppEnum)
        {
            throw new COMException("EnumConnections is not available in the stand-in client", unchecked((int)0x80004001));
        }

        /// <summary>
        /// Calls the method with the DispId on every sink; by-ref arguments (cancel flags) come
        /// back in args, so one sink's answer is what the next one sees.
        /// </summary>
        public void Raise(int dispId, object[] args)
        {
            foreach (object sink in _sinks.Values.ToArray())
            {
                Type eventsInterface = FindEventsInterface(sink);
                MethodInfo method = eventsInterface == null ? null : eventsInterface.GetMethods().FirstOrDefault(m => HasDispId(m, dispId));
                if (method == null)
                {
                    continue;
                }
                try
                {
                    method.Invoke(sink, args);
                }
                catch (TargetInvocationException ex)
                {
                    throw ex.InnerException ?? ex;
                }
            }
        }

        private Type FindEventsInterface(object sink)
        {
            return sink.GetType().GetInterfaces().FirstOrDefault(i => i.GUID == _eventsIid);
        }

        private static bool HasDispId(MethodInfo method, int dispId)
        {
            var attribute = (DispIdAttribute)Attribute.GetCustomAttribute(method, typeof(DispIdAttribute));
            return attribute != null && attribute.Value == dispId;
        }
    }
}
