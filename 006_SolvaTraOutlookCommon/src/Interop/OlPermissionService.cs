namespace SolvaTra.Outlook.Common.Interop
{
    /// <summary>
    /// Permission service kinds: unknown 0, Windows 1, Passport 2.
    /// </summary>
    public enum OlPermissionService
    {
        olUnknown,
        olWindows,
        olPassport
    }
}
