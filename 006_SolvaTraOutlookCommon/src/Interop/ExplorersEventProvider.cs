/*
 * Keeps NewExplorer subscribers in one COM-visible sink and registers that sink with the source's
 * connection point only while at least one subscriber exists. The first add advises, and the
 * removal that leaves none unadvises. The sink doubles as the lock, so adds and removes never
 * interleave with the check of the advise state.
 */
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    /// <summary>
    /// Turns the Explorers connection point into the NewExplorer event of an IExplorers wrapper.
    /// </summary>
    internal sealed class ExplorersEventProvider : IExplorersEventsEvent
    {
        private readonly ConnectionPointAdvisor _advisor;
        private readonly Sink _sink = new Sink();

        public ExplorersEventProvider(object source)
        {
            _advisor = new ConnectionPointAdvisor(source, typeof(IExplorersEvents).GUID);
        }

        public event NewExplorerEventHandler NewExplorer
        {
            add
            {
                lock (_sink)
                {
                    _sink.NewExplorerHandler += value;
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
                    _sink.NewExplorerHandler -= value;
                    // Removing a handler that was never added leaves the delegate as it was.
                    if (_sink.NewExplorerHandler == null)
                    {
                        _advisor.Unadvise();
                    }
                }
            }
        }

        /// <summary>
        /// ClassInterface None exposes only the events interface to COM.
        /// </summary>
        [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
        private sealed class Sink : IExplorersEvents
        {
            public NewExplorerEventHandler NewExplorerHandler;

            public void NewExplorer(IExplorer explorer)
            {
                // Copied first so a removal on another thread cannot null the field between the
                // check and the call.
                var handler = NewExplorerHandler;
                if (handler != null)
                {
                    handler(explorer);
                }
            }
        }
    }
}
