// Stands in for the mail client's object model: the property accessor of an item.
using SolvaTra.Outlook.Common.Interop;
using SolvatraRedLib;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// MAPI properties by schema name, read and written through the message's fields.
    /// </summary>
    public sealed partial class PropertyAccessor : ClientObject, IPropertyAccessor
    {
        private readonly object _parent;
        private readonly RDOFields _fields;

        internal PropertyAccessor(OutlookApplication application, object parent, RDOFields fields)
            : base(application)
        {
            _parent = parent;
            _fields = fields;
        }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olPropertyAccessor; }
        }

        public object Parent
        {
            get { return _parent; }
        }

        IApplication IPropertyAccessor.Application
        {
            get { return Application; }
        }

        INameSpace IPropertyAccessor.Session
        {
            get { return Session; }
        }

        public object GetProperty(string schemaName)
        {
            // Outlook raises an error for a property the item does not have. Here the result is
            // whatever the fields give for that name.
            return _fields[schemaName];
        }

        public void SetProperty(string schemaName, object value)
        {
            _fields[schemaName] = value;
        }

        public object GetProperties(object schemaNames)
        {
            var names = (object[])schemaNames;
            var values = new object[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                values[i] = _fields[names[i]];
            }
            return values;
        }
    }
}
