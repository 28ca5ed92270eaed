/*
 * Reference strength: olWeak = 0, olStrong = 1.
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public enum OlReferenceType
    {
        olWeak,
        olStrong
    }
}
