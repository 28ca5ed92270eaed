// Stand-in for the MAPI wrapper library over a local mail store on disk.
using System;

namespace SolvatraRedLib
{
    /// <summary>The indexed "Item[...]" property of a collection.</summary>
    public sealed class ItemProperty<T>
    {
        private readonly Func<object, T> _get;

        internal ItemProperty(Func<object, T> get)
        {
            _get = get;
        }

        public T this[object index]
        {
            get { return _get(index); }
        }
    }
}
