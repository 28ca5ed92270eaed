namespace SolvaTra.Outlook.Common.Interop
{
    /// <summary>
    /// Exchange connection modes in steps of 100. The declaration order differs from the numeric
    /// order, so any ranking of modes has to compare the values, where olOnline = 800 is the
    /// highest.
    /// </summary>
    public enum OlExchangeConnectionMode
    {
        olCachedConnectedDrizzle = 600,
        olCachedConnectedFull = 700,
        olCachedConnectedHeaders = 500,
        olCachedDisconnected = 400,
        olCachedOffline = 200,
        olDisconnected = 300,
        olNoExchange = 0,
        olOffline = 100,
        olOnline = 800
    }
}
