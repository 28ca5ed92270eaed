// Stand-in for the MAPI wrapper library over a local mail store on disk.
namespace SolvatraRedLib
{
    public enum RestrictionKind
    {
        RES_OR = 1,
        RES_CONTENT = 3
    }
}
