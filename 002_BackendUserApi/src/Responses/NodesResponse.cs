/*
 * Nodes reply. Countries, private groups and DNS servers come from the JSON, while VpnNodes is not
 * a data member and stays as the empty list that Initialize creates.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Backend.UserApi.Model.Locations;
using Backend.UserApi.Model.Nodes;
using ProvidedCarrier = Backend.UserApi.Model.Nodes.Carrier;

namespace Backend.UserApi.Responses
{
    [DataContract]
    public class NodesResponse : BaseResponse
    {
        [DataMember(Name = "countries")]
        public IList<VpnServerCountry> VpnCountries { get; private set; }

        [DataMember(Name = "private_groups")]
        public IList<VpnPrivateGroup> VpnPrivateGroups { get; private set; }

        [DataMember(Name = "dns_servers")]
        public IList<DnsServer> DnsServers { get; private set; }

        public IList<VpnNode> VpnNodes { get; private set; }

        /// <summary>
        /// Runs before members are read. RawResult defaults to "OK" when the JSON lacks "result",
        /// and DnsServers, which gets no default here, is null if "dns_servers" is absent.
        /// </summary>
        [OnDeserializing]
        internal void Initialize(StreamingContext ctx)
        {
            RawResult = "OK";

            VpnCountries = new List<VpnServerCountry>();
            VpnPrivateGroups = new List<VpnPrivateGroup>();
            VpnNodes = new List<VpnNode>();
        }
    }
}
