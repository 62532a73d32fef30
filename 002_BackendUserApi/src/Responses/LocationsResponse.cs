/*
 * Reply listing locations, DNS servers, custom profiles and VPN custom locations, each read from
 * its own JSON key.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Backend.UserApi.Model.Locations;
using Backend.UserApi.Model.Nodes;

namespace Backend.UserApi.Responses
{
    [DataContract]
    public class LocationsResponse : BaseResponse
    {
        /// <summary>
        /// These empty lists exist only when the constructor runs, as in ResponseParser's error
        /// path. DataContractJsonSerializer skips constructors, so a key missing from the JSON
        /// leaves its list null.
        /// </summary>
        internal LocationsResponse()
        {
            Locations = new List<Location>();
            VpnCustomLocations = new List<VpnCustomLocation>();
            Profiles = new List<CustomProfile>();
            DnsServers = new List<DnsServer>();
        }

        [DataMember(Name = "locations")]
        public IList<Location> Locations { get; internal set; }

        [DataMember(Name = "dns_servers")]
        public IList<DnsServer> DnsServers { get; private set; }

        [DataMember(Name = "profiles")]
        public IList<CustomProfile> Profiles { get; internal set; }

        [DataMember(Name = "vpn_custom_locations")]
        public IList<VpnCustomLocation> VpnCustomLocations { get; internal set; }
    }
}
