using System;
using System.Runtime.InteropServices;

namespace NorroFen.SudoVpnProviderExe
{
    /// <summary>
    /// Represents a protocol supported by <see cref="ISudoVpnProvider"/>.
    ///
    /// See <see href="https://docs.microsoft.com/en-us/dotnet/framework/interop/guidelines-for-enumerations"/>
    /// </summary>
    [Guid("264DE65D-6286-49B6-A012-45316C2AFCBE")]
    [ComVisible(true)]
    public enum SudoVpnProtocol
    {
        /// <summary>
        /// Values are implicit from 0 and cross COM as integers, so inserting or reordering members
        /// changes what existing clients receive.
        /// </summary>
        L2TP,
        PPTP,
        IPSec,
        IKEv2,
        OpenVpnUdp,
        OpenVpnTcp,
        WireGuard,
        /// <summary>
        /// Automatic is 7; new protocols added after it keep every existing value stable.
        /// </summary>
        Automatic
    }

    /// <summary>
    /// The state of the VPN connection.
    /// </summary>
    /// <remarks>
    /// See <see href="https://docs.microsoft.com/en-us/dotnet/framework/interop/guidelines-for-enumerations"/>
    /// </remarks>
    [Guid("F96E763A-3121-47DA-B85A-B726B4D09B3C")]
    [ComVisible(true)]
    public enum SudoVpnConnectionStatus
    {
        /// <summary>
        /// Disconnected is 0, the value an unset field holds; keep this order because the numbers
        /// are positional.
        /// </summary>
        Disconnected,
        Disconnecting,
        Connecting,
        Connected,
        Error,
        Unknown
    }

    /// <summary>
    /// Specifies which VPN servers (or cached servers) to return when listing servers.
    /// </summary>
    [Guid("E7D140B0-BE83-4653-A204-D8C28E23FC29")]
    [ComVisible(true)]
    public enum CachePolicy
    {
        // Get the VPN servers from cache only.
        CacheOnly,

        // Get the VPN servers from the VPN service only.
        RemoteOnly
    }

    /// <summary>
    /// Specifies the policy to determine network connectivity
    /// while the VPN is connected.
    /// </summary>
    [Guid("06AE57A6-8880-4372-93B1-4FD69CCA7424")]
    [ComVisible(true)]
    public enum KillSwitchPolicy
    {
        /// <summary>
        /// Activates the kill switch when there is no connectivity to the VPN but connected to the LAN.
        /// While the VPN is connecting, the network will be active and will auto-deactivate when VPN is connected.
        /// </summary>
        AllowVpnConnectedOnly,

        /// <summary>
        /// Activates the kill switch when there is no connectivity to either the LAN or VPN.
        /// While the VPN is connecting, the network will be in kill switch mode.
        /// </summary>
        AllowVpnOrLanConnected,

        /// <summary>
        /// Kill switch is not enabled while the VPN is connected.
        /// </summary>
        AllowAllConnected
    }
}
