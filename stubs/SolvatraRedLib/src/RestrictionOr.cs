// Stand-in for the MAPI wrapper library over a local mail store on disk.
using System.Collections.Generic;
using System.Linq;

namespace SolvatraRedLib
{
    /// <summary>Matches a row that any of its sub-restrictions matches.</summary>
    public sealed class RestrictionOr : Restriction
    {
        private readonly List<Restriction> _restrictions = new List<Restriction>();

        internal RestrictionOr()
        {
        }

        public object Add(RestrictionKind kind)
        {
            var restriction = Create(kind);
            _restrictions.Add(restriction);
            return restriction;
        }

        internal override bool Matches(IPropertySource row)
        {
            return _restrictions.Any(r => r.Matches(row));
        }
    }
}
