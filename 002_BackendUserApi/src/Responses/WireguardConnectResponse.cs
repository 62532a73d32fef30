/*
 * WireGuard session details read from JSON. Unlike the other replies it does not derive from
 * BaseResponse, so it has no IsSuccess, Error or Result and cannot pass through
 * ResponseParser.Parse, which requires a BaseResponse type.
 */
using System.Runtime.Serialization;

namespace Backend.UserApi.Responses
{
    [DataContract]
    public class WireguardConnectResponse
    {
        [DataMember(Name = "session_id")]
        public string SessionId { get; set; }

        [DataMember(Name = "server_public_key")]
        public string ServerPublicKey { get; set; }

        [DataMember(Name = "internal_ip")]
        public string InternalIP { get; set; }

        /// <summary>
        /// Both prefix lengths arrive as strings, while ConnectPort is an int. A missing numeric
        /// field stays 0.
        /// </summary>
        [DataMember(Name = "internal_ip_len")]
        public string InternalIPLength { get; set; }

        [DataMember(Name = "internal_ip6")]
        public string InternalIPv6 { get; set; }

        [DataMember(Name = "internal_ip6_len")]
        public string InternalIPv6Length { get; set; }

        [DataMember(Name = "connect_ip")]
        public string ConnectIP { get; set; }

        [DataMember(Name = "connect_port")]
        public int ConnectPort { get; set; }

        [DataMember(Name = "connect_ip6")]
        public string ConnectIPv6 { get; set; }

        [DataMember(Name = "rx_timeout")]
        public long RXTimeout { get; set; }

        [DataMember(Name = "persistent_keepalive")]
        public long PersistentKeepalive { get; set; }

        [DataMember(Name = "ttl")]
        public long TTL { get; set; }
    }
}
