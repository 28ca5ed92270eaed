// Stand-in for the MAPI wrapper library over a local mail store on disk.
namespace SolvatraRedLib
{
    /// <summary>The restriction of a MAPITable: SetKind makes the top restriction, Restrict applies it.</summary>
    public sealed class TableFilter
    {
        private readonly MAPITable _table;
        private Restriction _restriction;

        internal TableFilter(MAPITable table)
        {
            _table = table;
        }

        public object SetKind(RestrictionKind kind)
        {
            _restriction = Restriction.Create(kind);
            return _restriction;
        }

        public void Restrict()
        {
            var restriction = _restriction;
            _table.Restrict(restriction == null ? null : new System.Func<IPropertySource, bool>(restriction.Matches));
        }
    }
}
