/*
 * Explicit values declared out of numeric order; comparisons depend on the numbers, not the
 * declaration position.
 */
namespace SolvaTra.Outlook.Common.Entities
{
    public enum OutlookClass
    {
        Explorer = 34,
        Inspector = 35,
        Folder = 2
    }
}
