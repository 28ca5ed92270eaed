/*
 * Item importance levels: low 0, normal 1, high 2.
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public enum OlImportance
    {
        olImportanceLow,
        olImportanceNormal,
        olImportanceHigh
    }
}
