// Stands in for the mail client's object model: the send/receive groups.
using System.Collections;
using System.Collections.Generic;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// One send/receive group, "All Accounts", as a new profile has.
    /// </summary>
    public sealed partial class SyncObjects : ClientObject, ISyncObjects
    {
        private readonly List<SyncObject> _groups = new List<SyncObject>();

        internal SyncObjects(OutlookApplication application)
            : base(application)
        {
            _groups.Add(new SyncObject(application, this, "All Accounts"));
        }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olSyncObjects; }
        }

        public object Parent
        {
            get { return Session; }
        }

        public int Count
        {
            get { return _groups.Count; }
        }

        /// <summary>
        /// By 1-based position or by name.
        /// </summary>
        public ISyncObject this[object index]
        {
            get
            {
                var name = index as string;
                return name != null ? _groups.Find(g => g.Name == name) : _groups[System.Convert.ToInt32(index) - 1];
            }
        }

        IApplication ISyncObjects.Application
        {
            get { return Application; }
        }

        INameSpace ISyncObjects.Session
        {
            get { return Session; }
        }

        public IEnumerator GetEnumerator()
        {
            return _groups.GetEnumerator();
        }
    }
}
