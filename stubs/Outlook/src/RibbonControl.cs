// Stands in for the Office ribbon of the mail client: the control a ribbon callback is made for.
using Office.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id, object context, string tag)
        {
            Id = id;
            Context = context;
            Tag = tag;
        }

        public string Id { get; private set; }

        /// <summary>
        /// The explorer or inspector the ribbon belongs to.
        /// </summary>
        public object Context { get; private set; }

        public string Tag { get; private set; }
    }
}
