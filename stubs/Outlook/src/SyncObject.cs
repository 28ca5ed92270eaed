// Stands in for the mail client's object model: a send/receive group.
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// A send/receive group over the local store: there is nothing to fetch, so a started sync
    /// ends at once.
    /// </summary>
    public sealed partial class SyncObject : ClientObject, ISyncObject
    {
        private readonly object _parent;

        internal SyncObject(OutlookApplication application, object parent, string name)
            : base(application)
        {
            _parent = parent;
            Name = name;
        }

        public event SyncEndEventHandler SyncEnd;

        public string Name { get; private set; }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olSyncObject; }
        }

        public object Parent
        {
            get { return _parent; }
        }

        IApplication ISyncObjectInterface.Application
        {
            get { return Application; }
        }

        INameSpace ISyncObjectInterface.Session
        {
            get { return Session; }
        }

        public void Start()
        {
            SyncEnd?.Invoke();
        }

        public void Stop()
        {
        }
    }
}
