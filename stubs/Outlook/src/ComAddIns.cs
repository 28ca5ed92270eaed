// Stands in for the mail client's object model: the COM add-ins registered with the client.
using System;
using System.Collections.Generic;
using System.Linq;
using Office.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// The add-ins the host registered, by ProgId; connecting one creates and connects it as the
    /// client does.
    /// </summary>
    public sealed partial class ComAddIns : ClientObject, ICOMAddIns
    {
        private readonly List<ComAddIn> _addIns = new List<ComAddIn>();

        internal ComAddIns(OutlookApplication application)
            : base(application)
        {
        }

        /// <summary>
        /// True once the client's start-up is done: add-ins connected later are connected
        /// "after start-up" and get no OnStartupComplete.
        /// </summary>
        public bool StartupDone { get; private set; }

        public int Count
        {
            get { return _addIns.Count; }
        }

        public IEnumerable<ComAddIn> Connected
        {
            get { return _addIns.Where(a => a.Connect).ToList(); }
        }

        public ComAddIn Register(string progId, string description, Func<object> create)
        {
            var addIn = new ComAddIn(Application, progId, description, create);
            _addIns.Add(addIn);
            return addIn;
        }

        /// <summary>
        /// By 1-based position or by ProgId.
        /// </summary>
        public ICOMAddIn Item(ref object index)
        {
            var progId = index as string;
            ComAddIn addIn = progId != null
                ? _addIns.FirstOrDefault(a => string.Equals(a.ProgId, progId, StringComparison.OrdinalIgnoreCase))
                : _addIns.ElementAtOrDefault(Convert.ToInt32(index) - 1);
            if (addIn == null)
            {
                throw new System.Runtime.InteropServices.COMException("No such add-in: " + index, unchecked((int)0x80070057));
            }
            return addIn;
        }

        /// <summary>
        /// The registered list is the host's; there is nothing to re-read.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>
        /// The client finished starting: every connected add-in hears OnStartupComplete.
        /// </summary>
        public void StartupComplete()
        {
            StartupDone = true;
            foreach (ComAddIn addIn in Connected)
            {
                var custom = (Array)new object[0];
                ((IDTExtensibility2)addIn.Object).OnStartupComplete(ref custom);
            }
        }

        internal void DisconnectAll(bool hostShutdown)
        {
            foreach (ComAddIn addIn in Connected)
            {
                addIn.Disconnect(hostShutdown);
            }
        }
    }
}
