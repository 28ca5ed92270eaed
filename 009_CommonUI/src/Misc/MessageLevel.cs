/*
 * Message severities in rising order, from 0 for info to 2 for error.
 */
namespace CommonUI.Misc
{
    public enum MessageLevel
    {
        Info = 0,
        Warn = 1,
        Error = 2
    }
}
