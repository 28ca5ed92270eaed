/*
 * Stream filters. All is another name for None, so both are 0.
 */
namespace SolvaTra.Common.Enums
{
    public enum StreamTypeFilter
    {
        None,
        All = None,
        Mentions,
        Messages,
        Shares
    }
}
