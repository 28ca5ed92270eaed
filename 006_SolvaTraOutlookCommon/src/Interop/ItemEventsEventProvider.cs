/*
 * Serves both AttachmentAdd and BeforeSend from a single sink registered with the item's
 * connection point. Every add or remove changes the matching delegate under the sink lock and then
 * calls Update. Update keeps the registration in step with whether any handler of either event is
 * left.
 */
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    /// <summary>
    /// Turns an item's connection point into the AttachmentAdd and BeforeSend events of its wrapper.
    /// </summary>
    internal sealed class ItemEventsEventProvider : IItemEventsEvent
    {
        private readonly ConnectionPointAdvisor _advisor;
        private readonly Sink _sink = new Sink();

        public ItemEventsEventProvider(object source)
        {
            _advisor = new ConnectionPointAdvisor(source, typeof(IItemEvents).GUID);
        }

        public event AttachmentAddEventHandler AttachmentAdd
        {
            add
            {
                lock (_sink)
                {
                    _sink.AttachmentAddHandler += value;
                    Update();
                }
            }

            remove
            {
                lock (_sink)
                {
                    _sink.AttachmentAddHandler -= value;
                    Update();
                }
            }
        }

        public event SendEventHandler BeforeSend
        {
            add
            {
                lock (_sink)
                {
                    _sink.SendHandler += value;
                    Update();
                }
            }

            remove
            {
                lock (_sink)
                {
                    _sink.SendHandler -= value;
                    Update();
                }
            }
        }

        /// <summary>
        /// Advises when either delegate is set and nothing is registered yet, and unadvises when
        /// both are empty. Adding AttachmentAdd advises; adding BeforeSend then changes nothing.
        /// Removing AttachmentAdd keeps the registration for BeforeSend, and removing BeforeSend
        /// then unadvises.
        /// </summary>
        private void Update()
        {
            bool hasHandlers = _sink.AttachmentAddHandler != null || _sink.SendHandler != null;
            if (hasHandlers && !_advisor.IsAdvised)
            {
                _advisor.Advise(_sink);
            }
            else if (!hasHandlers)
            {
                _advisor.Unadvise();
            }
        }

        [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
        private sealed class Sink : IItemEvents
        {
            public AttachmentAddEventHandler AttachmentAddHandler;
            public SendEventHandler SendHandler;

            public void AttachmentAdd(IAttachment attachment)
            {
                var handler = AttachmentAddHandler;
                if (handler != null)
                {
                    handler(attachment);
                }
            }

            /// <summary>
            /// The COM Send callback raises BeforeSend. Cancel is passed by ref, so a handler can
            /// set it to true, and with several handlers each one sees the value left by the one
            /// before.
            /// </summary>
            public void Send(ref bool cancel)
            {
                var handler = SendHandler;
                if (handler != null)
                {
                    handler(ref cancel);
                }
            }
        }
    }
}
