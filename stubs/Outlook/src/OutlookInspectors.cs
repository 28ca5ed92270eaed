// Stands in for the mail client's object model: the collection of inspector (item) windows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class OutlookInspectors : ClientObject, IInspectors
    {
        private readonly List<OutlookInspector> _inspectors = new List<OutlookInspector>();

        internal OutlookInspectors(OutlookApplication application)
            : base(application)
        {
        }

        public event NewInspectorEventHandler NewInspector;

        public IEnumerable<OutlookInspector> OpenInspectors
        {
            get { return _inspectors.Where(i => i.IsOpen); }
        }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olInspectors; }
        }

        public object Parent
        {
            get { return Application; }
        }

        public int Count
        {
            get { return OpenInspectors.Count(); }
        }

        public IInspector this[object index]
        {
            get { return OpenInspectors.ElementAt(Convert.ToInt32(index) - 1); }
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
            var post = item as OutlookPostItem;
            var appointment = item as OutlookAppointmentItem;
            return post != null ? Open(post.Mail, post) : appointment != null ? Open(appointment.Mail, appointment) : Open((OutlookMailItem)item);
        }

        public IEnumerator GetEnumerator()
        {
            return OpenInspectors.ToList().GetEnumerator();
        }

        internal OutlookInspector FindFor(string entryId)
        {
            return entryId == null ? null : OpenInspectors.FirstOrDefault(i => string.Equals(i.Item.EntryID, entryId, StringComparison.Ordinal));
        }

        internal OutlookInspector Open(OutlookMailItem item, object currentItem = null)
        {
            var inspector = new OutlookInspector(Application, item, currentItem);
            _inspectors.Add(inspector);
            NewInspector?.Invoke(inspector);
            return inspector;
        }
    }
}
