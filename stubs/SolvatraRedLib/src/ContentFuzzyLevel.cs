// Stand-in for the MAPI wrapper library over a local mail store on disk.
namespace SolvatraRedLib
{
    public enum ContentFuzzyLevel
    {
        FL_FULLSTRING = 0,
        FL_SUBSTRING = 1,
        FL_PREFIX = 2
    }
}
