/*
 * Color theme choices. Default is 0, the value of an unset field.
 */
namespace SolvaTra.Common.Enums
{
    public enum OfficeColorTheme
    {
        Default,
        Blue,
        Silver,
        Black,
        SilverGray,
        White
    }
}
