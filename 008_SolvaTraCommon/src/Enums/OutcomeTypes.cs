/*
 * Outcome kinds numbered from Decision 1 up to WontFix 10, so the value 0 names no member.
 */
namespace SolvaTra.Common.Enums
{
    public enum OutcomeTypes
    {
        Decision = 1,
        Helpful,
        Success,
        Finalized,
        Outdated,
        Official,
        Pending,
        ActionRequired,
        Resolved,
        WontFix
    }
}
