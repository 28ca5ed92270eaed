// Stands in for the mail client's object model: the stores of the session.
using System.Collections;
using System.Collections.Generic;
using SolvaTra.Outlook.Common.Interop;
using SolvatraRedLib;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class OutlookStores : ClientObject, IStores
    {
        internal OutlookStores(OutlookApplication application)
            : base(application)
        {
        }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olStores; }
        }

        public object Parent
        {
            get { return Session; }
        }

        public int Count
        {
            get { return Session.Rdo.Stores.Count; }
        }

        /// <summary>
        /// By 1-based position or by display name.
        /// </summary>
        public IStore this[object index]
        {
            get { return new OutlookStore(Application, Session.Rdo.Stores.Item(index)); }
        }

        IApplication IStores.Application
        {
            get { return Application; }
        }

        INameSpace IStores.Session
        {
            get { return Session; }
        }

        public IEnumerator GetEnumerator()
        {
            var stores = new List<IStore>();
            RDOStores rdoStores = Session.Rdo.Stores;
            for (int i = 1; i <= rdoStores.Count; i++)
            {
                stores.Add(new OutlookStore(Application, rdoStores[i]));
            }
            return stores.GetEnumerator();
        }
    }
}
