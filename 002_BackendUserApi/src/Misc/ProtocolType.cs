/*
 * Fixed set of VPN protocols, each pairing a protocol name (Type) with a network name
 * (NetworkType); ToString returns Type.
 */
using System;
using System.Linq;

namespace Backend.UserApi.Misc
{
    public class ProtocolType
    {
        public static readonly ProtocolType HydraTcp = new("hydra-tcp", "hydra-tcp");

        public static readonly ProtocolType Hydra = new("hydra", "hydra");

        public static readonly ProtocolType OpenVpn = new("openvpn", "udp");

        public static readonly ProtocolType OpenVpnTcp = new("openvpn-tcp", "tcp");

        public static readonly ProtocolType OpenVpnUdp = new("openvpn-udp", "udp");

        public static readonly ProtocolType IPSec = new("ipsec-eap-mschapv2", "ipsec-eap-mschapv2");

        public static readonly ProtocolType Wireguard = new ("wireguard", "wireguard");

        public static readonly ProtocolType[] Choices = {
            HydraTcp, Hydra, OpenVpn, OpenVpnTcp, OpenVpnUdp, IPSec, Wireguard
        };

        private ProtocolType(string vpnType, string networkType)
        {
            Type = vpnType;
            NetworkType = networkType;
        }

        public string Type { get; }

        public string NetworkType { get; }

        /// <summary>
        /// NetworkType is tried before Type, in Choices order. Parse("udp") gives OpenVpn, not
        /// OpenVpnUdp, while Parse("openvpn-udp") matches no NetworkType and falls back to
        /// OpenVpnUdp. Null or unknown text returns null.
        /// </summary>
        public static ProtocolType Parse(string type) =>
            Choices.FirstOrDefault(x => x.NetworkType.Equals(type, StringComparison.OrdinalIgnoreCase)) ??
            Choices.FirstOrDefault(x => x.Type.Equals(type, StringComparison.OrdinalIgnoreCase));

        public override string ToString() => Type;
    }
}
