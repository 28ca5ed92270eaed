// Stands in for the mail client's object model: the command bars of an inspector window.
using Office.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// The command bars of an inspector; of the client's commands it runs Edit Message.
    /// </summary>
    public sealed partial class InspectorCommandBars : ClientObject, ICommandBars
    {
        private readonly OutlookInspector _inspector;

        internal InspectorCommandBars(OutlookInspector inspector)
            : base(inspector.Application)
        {
            _inspector = inspector;
        }

        /// <summary>
        /// Runs a built-in command; "EditMessage" lets the user edit the item the window shows read-only.
        /// </summary>
        public void ExecuteMso(string idMso)
        {
            if (idMso != "EditMessage")
            {
                throw NotSupported("ExecuteMso(" + idMso + ")");
            }
            _inspector.Window.Edit();
        }
    }
}
