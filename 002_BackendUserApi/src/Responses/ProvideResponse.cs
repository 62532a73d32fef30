/*
 * Provisioning reply holding the client IP, country, credentials, certificates, server and proxy
 * lists, a config block and the raw protocol text.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Backend.UserApi.Misc;
using Backend.UserApi.Model;
using Backend.UserApi.Model.Provide;

namespace Backend.UserApi.Responses
{
    [DataContract]
    public class ProvideResponse : BaseResponse
    {
        [DataMember(Name = "client_ip")]
        public string ClientIp { get; internal set; }

        /// <summary>
        /// CreateTime and ExpireTime, like ProtocolType, are not data members, so parsing leaves
        /// them at DateTime.MinValue.
        /// </summary>
        public DateTime CreateTime { get; internal set; }

        public DateTime ExpireTime { get; internal set; }

        [DataMember(Name = "user_country")]
        public string UserCountry { get; internal set; }

        [DataMember(Name = "username")]
        public string UserName{ get; internal set; }

        [DataMember(Name = "password")]
        public string Password { get; internal set; }

        /// <summary>
        /// HydraCertificate wins whenever it is not null, even when it is empty. Example:
        /// HydraCertificate null and OpenVpnCertificate "abc" gives "abc"; both null gives null.
        /// </summary>
        public string Certificate => HydraCertificate ?? OpenVpnCertificate;

        [DataMember(Name = "openvpn_cert")]
        public string OpenVpnCertificate { get; internal set; }

        [DataMember(Name = "hydra_cert")]
        public string HydraCertificate { get; internal set; }

        public ProtocolType ProtocolType { get; internal set; }

        [DataMember(Name = "servers")]
        public IList<ProvidedServer> ProvidedServers { get; internal set; }

        [DataMember(Name = "proxy")]
        public IList<ProxyServer> ProxyServers { get; internal set; }

        [DataMember(Name = "config")]
        public Config Config { get; set; }

        [DataMember(Name = "protocol")]
        internal string Protocol { get; set; }
    }
}
