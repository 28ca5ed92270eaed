// Stand-in for the MAPI wrapper library over a local mail store on disk.
using System.Globalization;

namespace SolvatraRedLib
{
    /// <summary>The account of a store, from the store settings "Account.*" (Account.Field.0xNNNN for Fields).</summary>
    public sealed class RDOAccount : IPropertySource
    {
        private readonly LocalStore _store;

        internal RDOAccount(LocalStore store)
        {
            _store = store;
        }

        public string Name
        {
            get { return _store.GetSetting("Account.Name"); }
        }

        public string Stamp
        {
            get { return _store.GetSetting("Account.Stamp") ?? string.Empty; }
        }

        public string SendStamp
        {
            get { return _store.GetSetting("Account.SendStamp") ?? string.Empty; }
        }

        public int AccountCategories
        {
            get { return ReadInt("Account.Categories"); }
        }

        public int AccountType
        {
            get { return ReadInt("Account.Type"); }
        }

        public string AccountTypeStr
        {
            get { return _store.GetSetting("Account.TypeStr") ?? string.Empty; }
        }

        public RDOFields Fields
        {
            get { return new RDOFields(this); }
        }

        private int ReadInt(string key)
        {
            int value;
            return int.TryParse(_store.GetSetting(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        object IPropertySource.GetProperty(PropertyKey key)
        {
            if (key.Id == 0x3001)
            {
                return Name;
            }
            return _store.GetSetting("Account.Field.0x" + key.Id.ToString("X4"));
        }

        void IPropertySource.SetProperty(PropertyKey key, object value)
        {
            throw MapiErrors.NoAccess("account property 0x" + key.Tag.ToString("X8"));
        }
    }
}
