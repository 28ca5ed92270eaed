// Stand-in for the MAPI wrapper library over a local mail store on disk.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace SolvatraRedLib
{
    /// <summary>The stores under the store root, 1-based, ordered by name.</summary>
    public sealed class RDOStores
    {
        private readonly RDOSession _session;
        private readonly List<LocalStore> _stores;

        internal RDOStores(RDOSession session)
        {
            _session = session;
            _stores = LocalStore.GetStores();
        }

        public int Count
        {
            get { return _stores.Count; }
        }

        [IndexerName("Default")]
        public RDOStore this[int index]
        {
            get
            {
                if (index < 1 || index > _stores.Count)
                {
                    throw MapiErrors.NotFound("store " + index);
                }
                return RDOStore.Create(_session, _stores[index - 1]);
            }
        }

        /// <summary>A store by 1-based position or by name.</summary>
        public RDOStore Item(object index)
        {
            var name = index as string;
            if (name == null)
            {
                return this[Convert.ToInt32(index, CultureInfo.InvariantCulture)];
            }
            var store = _stores.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
            if (store == null)
            {
                throw MapiErrors.NotFound("store " + name);
            }
            return RDOStore.Create(_session, store);
        }

        /// <summary>The store marked Default=true in its settings, else the first one.</summary>
        public RDOStore DefaultStore
        {
            get
            {
                var store = _stores.FirstOrDefault(s => s.IsDefault) ?? _stores.FirstOrDefault();
                if (store == null)
                {
                    throw MapiErrors.NotFound("default store");
                }
                return RDOStore.Create(_session, store);
            }
        }
    }
}
