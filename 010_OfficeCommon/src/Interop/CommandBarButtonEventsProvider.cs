/*
 * Carries out a command bar button's Click event. Each handler that is added is wrapped in its own
 * Sink and advised through ConnectionPointEvents, which stores the cookie under that delegate.
 * Removing the same delegate later unadvises its sink.
 */
using System;
using System.Runtime.InteropServices;

namespace Office.Common.Interop
{
    /// <summary>
    /// Connects Click handlers to a command bar button's connection point.
    /// </summary>
    internal sealed class CommandBarButtonEventsProvider : ICommandBarButtonEventsEvent
    {
        [ClassInterface(ClassInterfaceType.None)]
        private sealed class Sink : ICommandBarButtonEvents
        {
            private readonly CommandBarButtonClickEventHandler _handler;

            public Sink(CommandBarButtonClickEventHandler handler)
            {
                _handler = handler;
            }

            public void Click(ICommandBarButton ctrl, ref bool cancelDefault)
            {
                // cancelDefault is passed on by reference, so a value the handler sets goes back
                // to the caller.
                _handler(ctrl, ref cancelDefault);
            }
        }

        private readonly ConnectionPointEvents _events;

        public CommandBarButtonEventsProvider(object source)
        {
            _events = new ConnectionPointEvents(source, typeof(ICommandBarButtonEvents).GUID);
        }

        public event CommandBarButtonClickEventHandler Click
        {
            add { _events.Advise(value, new Sink(value)); }
            remove { _events.Unadvise(value); }
        }
    }
}
