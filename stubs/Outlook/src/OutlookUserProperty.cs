// Stands in for the mail client's object model: one user property of an item.
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// A user property: its value is the named property of the item's message.
    /// </summary>
    public sealed partial class OutlookUserProperty : ClientObject, IUserProperty
    {
        private readonly OutlookPostItem _item;

        internal OutlookUserProperty(OutlookApplication application, OutlookPostItem item, string name, OlUserPropertyType type)
            : base(application)
        {
            _item = item;
            Name = name;
            Type = type;
        }

        IApplication IUserProperty.Application
        {
            get { return Application; }
        }

        INameSpace IUserProperty.Session
        {
            get { return Session; }
        }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olUserProperty; }
        }

        public object Parent
        {
            get { return _item; }
        }

        public string Name { get; private set; }

        public OlUserPropertyType Type { get; private set; }

        public bool IsUserProperty
        {
            get { return true; }
        }

        public object Value
        {
            get { return _item.Rdo.Fields[OutlookUserProperties.Schema + Name]; }
            set
            {
                _item.Rdo.Fields[OutlookUserProperties.Schema + Name] = value;
                _item.MarkChanged();
            }
        }

        public void Delete()
        {
            // Delete here only writes null into the message field and marks the item changed,
            // while Outlook removes the property from the item's UserProperties.
            _item.Rdo.Fields[OutlookUserProperties.Schema + Name] = null;
            _item.MarkChanged();
        }
    }
}
