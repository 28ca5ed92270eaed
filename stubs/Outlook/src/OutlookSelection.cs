// Stands in for the mail client's object model: the items selected in an explorer.
using System;
using System.Collections;
using System.Collections.Generic;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class OutlookSelection : ClientObject, ISelection
    {
        private readonly OutlookExplorer _explorer;
        private readonly List<object> _items;

        internal OutlookSelection(OutlookApplication application, OutlookExplorer explorer, List<object> items)
            : base(application)
        {
            _explorer = explorer;
            _items = items;
        }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olSelection; }
        }

        public object Parent
        {
            get { return _explorer; }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public object this[object index]
        {
            get { return _items[Convert.ToInt32(index) - 1]; }
        }

        public OlSelectionLocation Location
        {
            // This is always the view list here. Outlook reports the actual place, such as the
            // to-do bar or the attachment well.
            get { return OlSelectionLocation.olViewList; }
        }

        IApplication ISelection.Application
        {
            get { return Application; }
        }

        INameSpace ISelection.Session
        {
            get { return Session; }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
