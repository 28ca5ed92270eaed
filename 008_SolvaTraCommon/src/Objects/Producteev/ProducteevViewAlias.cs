/*
 * The predefined task views. Members take the values 0 through 9 in declaration order.
 */
namespace SolvaTra.Common.Objects.Producteev
{
    public enum ProducteevViewAlias
    {
        All,
        Active,
        AssignedToMe,
        CreatedByMe,
        Completed,
        DueToday,
        DueThisWeek,
        Late,
        Starred,
        WithFilesAttached
    }
}
