/*
 * Sort direction, with Desc as the default zero value.
 */
namespace SolvaTra.Common.Objects.Producteev
{
    public enum ProducteevViewSortOrder
    {
        Desc,
        Asc
    }
}
