/*
 * Flag icon colours, numbered implicitly from 0 for no flag up to olRedFlagIcon = 6.
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public enum OlFlagIcon
    {
        olNoFlagIcon,
        olPurpleFlagIcon,
        olOrangeFlagIcon,
        olGreenFlagIcon,
        olYellowFlagIcon,
        olBlueFlagIcon,
        olRedFlagIcon
    }
}
