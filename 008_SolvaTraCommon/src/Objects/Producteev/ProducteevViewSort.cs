/*
 * The field a task view is sorted by, valued from 0 in declaration order.
 */
namespace SolvaTra.Common.Objects.Producteev
{
    public enum ProducteevViewSort
    {
        SortLastChanged,
        SortCreationDate,
        SortCreator,
        SortDeadline,
        SortPriority,
        SortProject,
        SortStatus,
        SortTitle
    }
}
