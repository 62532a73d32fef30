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
        WireGuardUdp = WireGuard,
        Wireguard = WireGuard,
        RasProtocol = IKEv2,
        OpenVpnProtocol = OpenVPNTCP,
        AllProtocols = AUTOMATIC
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

    public enum RefreshLocationListStatus
    {
        Unknown,
        InProgress,
        Completed
    }

    public enum OperationStatus
    {
        Unknown,
        Completed
    }

    public enum OpenVpnCipherType
    {
        Aes128Cbc,
        Aes256Cbc
    }

    public enum NetworkProtocolType
    {
        Udp,
        Tcp
    }

    public enum DriverInstallResult
    {
        Success
    }

    public enum DriverUninstallResult
    {
        Success
    }

    /// <summary>
    /// Account statuses as InvalidAccountException carries them; no caller names one.
    /// </summary>
    public enum AccountStatus
    {
    }
}

namespace VpnSDK.Common.Enums
{
    public enum SplitTunnelMode
    {
        Disabled,
        Enabled
    }

    public enum DnsFilteringMode
    {
        Disabled,
        Enabled
    }
}

namespace VpnSDK.Private.OpenVpn.Enums
{
    public enum OpenVpnTapAdapter
    {
        Wintun
    }
}
