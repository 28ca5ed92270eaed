// Stands in for the mail client's object model: the user properties of an item.
using System.Collections;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// The user properties of a post, each a named property of its message (PS_PUBLIC_STRINGS and the
    /// property's name), as the client keeps them.
    /// </summary>
    public sealed class OutlookUserProperties : ClientObject, IUserProperties
    {
        internal const string Schema = "http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/";

        private readonly OutlookPostItem _item;

        internal OutlookUserProperties(OutlookApplication application, OutlookPostItem item)
            : base(application)
        {
            _item = item;
        }

        IApplication IUserProperties.Application
        {
            get { return Application; }
        }

        INameSpace IUserProperties.Session
        {
            get { return Session; }
        }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olUserProperties; }
        }

        public object Parent
        {
            get { return _item; }
        }

        /// <summary>
        /// A new property with the empty value of its type; an existing one of that name is kept.
        /// </summary>
        public IUserProperty Add(string name, OlUserPropertyType type, object addToFolderFields, object displayFormat)
        {
            if (_item.Rdo.Fields[Schema + name] == null)
            {
                _item.Rdo.Fields[Schema + name] = type == OlUserPropertyType.olText ? (object)string.Empty : 0;
                _item.MarkChanged();
            }
            return new OutlookUserProperty(Application, _item, name, type);
        }

        /// <summary>
        /// The property of that name; null when the item has none.
        /// </summary>
        public IUserProperty Find(string name, object custom)
        {
            object value = _item.Rdo.Fields[Schema + name];
            return value == null ? null : new OutlookUserProperty(Application, _item, name, value is string ? OlUserPropertyType.olText : OlUserPropertyType.olNumber);
        }

        public int Count
        {
            get { throw NotSupported("Count"); }
        }

        public IUserProperty this[object index]
        {
            get { throw NotSupported("Item"); }
        }

        public void Remove(int index)
        {
            throw NotSupported("Remove");
        }

        public IEnumerator GetEnumerator()
        {
            throw NotSupported("GetEnumerator");
        }
    }
}
