// Stands in for the mail client's object model: the collection of inspector (item) windows.
using System;
using System.Linq;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class OutlookInspectors : ClientWindows<OutlookInspector, InspectorWindow>, IInspectors
    {
        internal OutlookInspectors(OutlookApplication application)
            : base(application)
        {
        }

        public event NewInspectorEventHandler NewInspector;

        public OlObjectClass Class
        {
            get { return OlObjectClass.olInspectors; }
        }

        public IInspector this[object index]
        {
            get { return OpenAt(index); }
        }

        IApplication IInspectorsInterface.Application
        {
            get { return Application; }
        }

        INameSpace IInspectorsInterface.Session
        {
            get { return Session; }
        }

        /// <summary>
        /// A new inspector on the item, not shown until Display.
        /// </summary>
        public IInspector Add(object item)
        {
            var backed = item as MailBackedItem;
            // An item that is neither a MailBackedItem nor an OutlookMailItem fails the cast here,
            // unlike Outlook, which opens an inspector for any item type.
            return backed != null ? Open(backed.Mail, backed) : Open((OutlookMailItem)item);
        }

        internal OutlookInspector FindFor(string entryId)
        {
            return string.IsNullOrEmpty(entryId) ? null : OpenWindows.FirstOrDefault(i => string.Equals(i.Item.EntryID, entryId, StringComparison.Ordinal));
        }

        internal OutlookInspector Open(OutlookMailItem item, object currentItem = null)
        {
            var inspector = Track(new OutlookInspector(Application, item, currentItem));
            NewInspector?.Invoke(inspector);
            return inspector;
        }
    }
}
