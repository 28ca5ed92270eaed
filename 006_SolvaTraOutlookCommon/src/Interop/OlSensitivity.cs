/*
 * Item sensitivity levels, numbered implicitly from normal 0 to confidential 3.
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public enum OlSensitivity
    {
        olNormal,
        olPersonal,
        olPrivate,
        olConfidential
    }
}
