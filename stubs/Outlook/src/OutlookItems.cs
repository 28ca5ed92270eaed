// Stands in for the mail client's object model: the items of a folder.
using System.Collections;
using System.Collections.Generic;
using SolvaTra.Outlook.Common.Interop;
using SolvatraRedLib;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class OutlookItems : ClientObject, IItems
    {
        private readonly OutlookFolder _folder;
        private readonly RDOItems _items;
        private int _position;

        internal OutlookItems(OutlookApplication application, OutlookFolder folder)
            : base(application)
        {
            _folder = folder;
            _items = folder.Rdo.Items;
        }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olItems; }
        }

        public object Parent
        {
            get { return _folder; }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public object this[object index]
        {
            get { return OutlookItem.Wrap(Application, _items.Item(index)); }
        }

        IApplication IItems.Application
        {
            get { return Application; }
        }

        INameSpace IItems.Session
        {
            get { return Session; }
        }

        /// <summary>
        /// A new unsaved item of the folder: an OlItemType number or a message class.
        /// </summary>
        public object Add(object type)
        {
            return OutlookItem.Wrap(Application, _items.Add(type));
        }

        public object Find(string filter)
        {
            return OutlookItem.Wrap(Application, _items.Find(filter));
        }

        public object FindNext()
        {
            return OutlookItem.Wrap(Application, _items.FindNext());
        }

        public object GetFirst()
        {
            _position = 0;
            return GetNext();
        }

        public object GetLast()
        {
            _position = Count + 1;
            return GetPrevious();
        }

        public object GetNext()
        {
            _position = System.Math.Min(_position + 1, Count + 1);
            return _position <= Count ? this[_position] : null;
        }

        public object GetPrevious()
        {
            _position = System.Math.Max(_position - 1, 0);
            return _position >= 1 ? this[_position] : null;
        }

        public void Remove(int index)
        {
            _items[index].Delete();
        }

        public IEnumerator GetEnumerator()
        {
            var items = new List<object>();
            for (int i = 1; i <= _items.Count; i++)
            {
                items.Add(this[i]);
            }
            return items.GetEnumerator();
        }
    }
}
