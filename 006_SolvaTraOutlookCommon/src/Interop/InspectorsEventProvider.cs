/*
 * Registers a single sink for NewInspector with the source's connection point while the event has
 * subscribers. It advises on the first add and unadvises when the last handler is removed. All
 * changes to the handler list and the registration happen under a lock on the sink.
 */
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    /// <summary>
    /// Turns the Inspectors connection point into the NewInspector event of an IInspectors wrapper.
    /// </summary>
    internal sealed class InspectorsEventProvider : IInspectorsEventsEvent
    {
        private readonly ConnectionPointAdvisor _advisor;
        private readonly Sink _sink = new Sink();

        public InspectorsEventProvider(object source)
        {
            _advisor = new ConnectionPointAdvisor(source, typeof(IInspectorsEvents).GUID);
        }

        public event NewInspectorEventHandler NewInspector
        {
            add
            {
                lock (_sink)
                {
                    _sink.NewInspectorHandler += value;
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
                    _sink.NewInspectorHandler -= value;
                    // A null delegate means no subscriber is left; removing a handler that was
                    // never added changes nothing.
                    if (_sink.NewInspectorHandler == null)
                    {
                        _advisor.Unadvise();
                    }
                }
            }
        }

        /// <summary>
        /// ComVisible lets the COM source call the sink; with ClassInterface None only
        /// IInspectorsEvents is exposed.
        /// </summary>
        [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
        private sealed class Sink : IInspectorsEvents
        {
            public NewInspectorEventHandler NewInspectorHandler;

            public void NewInspector(IInspector inspector)
            {
                // The local copy keeps a concurrent removal from nulling the handler between check
                // and call.
                var handler = NewInspectorHandler;
                if (handler != null)
                {
                    handler(inspector);
                }
            }
        }
    }
}
