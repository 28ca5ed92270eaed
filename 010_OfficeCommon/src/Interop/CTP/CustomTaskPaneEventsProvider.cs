/*
 * Carries out the two task pane events for a COM task pane object. Each handler that is added gets
 * its own Sink, which fills only the slot for its own event and leaves the other slot null. Every
 * sink is advised through one shared ConnectionPointEvents, keyed by the handler delegate, so
 * removing that delegate unadvises its sink. The connection point itself is looked up when the
 * first handler is added.
 */
using System.Runtime.InteropServices;

namespace Office.Common.Interop.CTP
{
    /// <summary>
    /// Connects VisibleStateChange / DockPositionStateChange handlers to a task pane's connection point.
    /// </summary>
    internal sealed class CustomTaskPaneEventsProvider : ICustomTaskPaneEventsEvent
    {
        /// <summary>
        /// With no class interface generated, COM sees the sink only through ICustomTaskPaneEvents.
        /// </summary>
        [ClassInterface(ClassInterfaceType.None)]
        private sealed class Sink : ICustomTaskPaneEvents
        {
            private readonly CustomTaskPaneEventHandler _visibleStateChange;
            private readonly CustomTaskPaneEventHandler _dockPositionStateChange;

            public Sink(CustomTaskPaneEventHandler visibleStateChange, CustomTaskPaneEventHandler dockPositionStateChange)
            {
                _visibleStateChange = visibleStateChange;
                _dockPositionStateChange = dockPositionStateChange;
            }

            public void VisibleStateChange(CustomTaskPane customTaskPaneInst)
            {
                // A sink built for the other event holds null here, so this notification is
                // ignored.
                if (_visibleStateChange != null)
                {
                    _visibleStateChange(customTaskPaneInst);
                }
            }

            public void DockPositionStateChange(CustomTaskPane customTaskPaneInst)
            {
                if (_dockPositionStateChange != null)
                {
                    _dockPositionStateChange(customTaskPaneInst);
                }
            }
        }

        private readonly ConnectionPointEvents _events;

        public CustomTaskPaneEventsProvider(object source)
        {
            _events = new ConnectionPointEvents(source, typeof(ICustomTaskPaneEvents).GUID);
        }

        public event CustomTaskPaneEventHandler VisibleStateChange
        {
            // A new sink per handler gives each handler its own connection and cookie.
            add { _events.Advise(value, new Sink(value, null)); }
            remove { _events.Unadvise(value); }
        }

        public event CustomTaskPaneEventHandler DockPositionStateChange
        {
            add { _events.Advise(value, new Sink(null, value)); }
            remove { _events.Unadvise(value); }
        }
    }
}
