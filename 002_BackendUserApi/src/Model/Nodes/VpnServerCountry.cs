/*
 * Node for one country, holding its country code and server count, and ServerRepresentation
 * returns the code. Its only constructor takes all three values, so unlike its sibling nodes it
 * has no parameterless form.
 */
using System.Runtime.Serialization;
using Backend.UserApi.Attributes;

namespace Backend.UserApi.Model.Nodes
{
    /// <summary>
    /// Representing country of available VPN server for user
    /// </summary>
    [DataContract]
    public class VpnServerCountry : VpnNode
    {
        public VpnServerCountry(Carrier carrier, string countryCode, int servers)
        {
            Carrier = carrier;
            CountryCode = countryCode;
            Servers = servers;
        }

        [DataMember(Name = "country")]
        public string CountryCode { get; internal set; }

        [StringifyIncluded]
        [DataMember(Name = "servers")]
        public int Servers { get; internal set; }

        public override string ServerRepresentation => CountryCode;
    }
}
