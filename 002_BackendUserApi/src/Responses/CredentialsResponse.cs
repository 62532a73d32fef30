/*
 * Credentials reply read from JSON: address, port (as text), user name, password, country, name, a
 * cert flag and two certificate strings.
 */
using System.Runtime.Serialization;
using Backend.UserApi.Misc;

namespace Backend.UserApi.Responses
{
    [DataContract]
    public class CredentialsResponse : BaseResponse
    {
        internal CredentialsResponse() { }

        [DataMember(Name = "ip")]
        public string Ip { get; internal set; }

        [DataMember(Name = "port")]
        public string Port { get; internal set; }

        [DataMember(Name = "username")]
        public string UserName { get; internal set; }

        [DataMember(Name = "password")]
        public string Password { get; internal set; }

        [DataMember(Name = "country")]
        public string Country { get; internal set; }

        [DataMember(Name = "name")]
        public string Name { get; internal set; }

        [DataMember(Name = "cert")]
        public bool Cert { get; internal set; }

        [DataMember(Name = "openvpn_cert")]
        public string OpenVpnCertificate { get; internal set; }

        [DataMember(Name = "hydra_cert")]
        public string HydraCertificate { get; internal set; }

        /// <summary>
        /// Not a data member, so the serializer leaves it at its default. The raw "protocol" text
        /// goes into the internal Protocol property below.
        /// </summary>
        public ProtocolType ProtocolType { get; internal set; }

        [DataMember(Name = "protocol")]
        internal string Protocol { get; set; }
    }
}
