// Stand-in for the MAPI wrapper library over a local mail store on disk.
namespace SolvatraRedLib
{
    public abstract class Restriction
    {
        internal Restriction()
        {
        }

        internal static Restriction Create(RestrictionKind kind)
        {
            switch (kind)
            {
                case RestrictionKind.RES_OR:
                    return new RestrictionOr();
                case RestrictionKind.RES_CONTENT:
                    return new RestrictionContent();
                default:
                    throw MapiErrors.InvalidParameter("restriction kind " + kind);
            }
        }

        internal abstract bool Matches(IPropertySource row);
    }
}
