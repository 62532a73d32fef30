/*
 * Test doubles for the VpnSDK connection interfaces, with defaults of a loopback server, WireGuard
 * UDP and a TestLocation, so tests can describe a connection without real servers.
 */
using System.Net;
using VpnSDK;
using VpnSDK.Enums;
using VpnSDK.Interfaces;

namespace NorroFen.SudoVpnProviderTests
{
    public class TestConnectionInfo : IConnectionInfo
    {
        /// <summary>
        /// This property is get-only, so every instance points at loopback.
        /// </summary>
        public IPAddress ServerIp { get; } = IPAddress.Loopback;
        public NetworkConnectionType Protocol { get; set; } = NetworkConnectionType.WireGuardUdp;
        public ILocation Location { get; set; } = new TestLocation();
        /// <summary>
        /// These flags start false until a test sets them.
        /// </summary>
        public bool IsAutomaticProtocolUsed { get; set; }
        public IConnectionConfiguration Configuration { get; set; } = new TestConnectionConfiguration();
        public bool IsDnsProtected { get; set; }
        public bool IsIPv6Protected { get; set; }
        public bool IsKillKwitchOn { get; set; }
        public bool IsLanTrafficAllowed { get; set; }
    }

    public class TestConnectionConfiguration : IConnectionConfiguration
    {
        /// <summary>
        /// This is separate from TestConnectionInfo.Protocol, so changing one does not change the
        /// other.
        /// </summary>
        public NetworkConnectionType ConnectionType { get; set; } = NetworkConnectionType.WireGuardUdp;
        public VpnManagerType ManagerType { get; set; }
    }
}
