/*
 * Host application kinds. Unknown is 0, the value of an unset field.
 */
namespace SolvaTra.Common.Enums
{
    public enum OfficeApplication
    {
        Unknown,
        Outlook
    }
}
