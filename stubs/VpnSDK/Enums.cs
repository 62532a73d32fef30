// Stand-in for the vendor's VPN SDK: its enums, with only the members the project's files call.
// A member that callers spell in several ways is declared once; the other spellings are aliases.
namespace VpnSDK.Enums
{
    public enum ConnectionStatus
    {
        DISCONNECTED,
        CONNECTING,
        CONNECTED,
        DISCONNECTING,
        Disconnected = DISCONNECTED,
        Connecting = CONNECTING,
        Connected = CONNECTED,
        Disconnecting = DISCONNECTING
    }

    public enum NetworkConnectionType
    {
        AUTOMATIC,
        IKEv2,
        OpenVPNTCP,
        WireGuard,
        Automatic = AUTOMATIC,
        WireGuardUdp = WireGuard
    }

    public enum VpnManagerType
    {
        Ras,
        WireGuard
    }

    public enum ErrorType
    {
        InvalidApiRequest,
        AuthenticationFailed,
        AlreadyConnected
    }

    public enum AuthenticationStatus
    {
        Unknown,
        InProgress,
        Authenticated,
        NotAuthenticated
    }
}
