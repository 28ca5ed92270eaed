/*
 * Turns the COM connection point of a SyncObject into a .NET SyncEnd event: every handler is
 * combined on one sink, which is advised to the source when a handler is added while not advised,
 * and unadvised once the last handler is removed.
 */
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    /// <summary>
    /// Turns the SyncObject connection point into the SyncEnd event of an ISyncObject wrapper.
    /// </summary>
    internal sealed class SyncObjectEventProvider : ISyncObjectEventsEvent
    {
        private readonly ConnectionPointAdvisor _advisor;
        private readonly Sink _sink = new Sink();

        public SyncObjectEventProvider(object source)
        {
            _advisor = new ConnectionPointAdvisor(source, typeof(ISyncObjectEvents).GUID);
        }

        public event SyncEndEventHandler SyncEnd
        {
            add
            {
                // Locking on the sink keeps the handler change and the advise or unadvise
                // together, so concurrent adds and removes cannot interleave them.
                lock (_sink)
                {
                    _sink.SyncEndHandler += value;
                    if (!_advisor.IsAdvised)
                    {
                        _advisor.Advise(_sink);
                    }
                }
            }

            remove
            {
                lock (_sink)
                {
                    _sink.SyncEndHandler -= value;
                    // With no handler left the connection is dropped; a later add advises again.
                    if (_sink.SyncEndHandler == null)
                    {
                        _advisor.Unadvise();
                    }
                }
            }
        }

        [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
        private sealed class Sink : ISyncObjectEvents
        {
            public SyncEndEventHandler SyncEndHandler;

            public void SyncEnd()
            {
                // The local copy means a remove made at the same time cannot null the delegate
                // between the check and the call.
                var handler = SyncEndHandler;
                if (handler != null)
                {
                    handler();
                }
            }
        }
    }
}
