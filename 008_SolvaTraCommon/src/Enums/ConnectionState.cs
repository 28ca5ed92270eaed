/*
 * Connection states of a service provider. The later names are aliases that share a value, so
 * InternetDown equals NoInternet and Available equals Connected.
 */
namespace SolvaTra.Common.Enums
{
    public enum ConnectionState
    {
        Disconnected,
        Connected,
        NeedsAttention,
        NotInstalled,
        None,
        Connecting,
        Authenticating,
        Offline,
        NoInternet,
        InternetDown = NoInternet,
        NotConnected = Disconnected,
        ValidSession = Connected,
        Available = Connected
    }
}
