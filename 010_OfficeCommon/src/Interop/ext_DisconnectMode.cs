namespace Office.Common.Interop
{
    /// <summary>
    /// Why the host disconnects the add-in.
    /// </summary>
    public enum ext_DisconnectMode
    {
        ext_dm_HostShutdown = 0,
        ext_dm_UserClosed = 1,
        ext_dm_UISetupComplete = 2,
        ext_dm_SolutionClosed = 3
    }
}
