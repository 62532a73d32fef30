/*
 * Node for a custom location with optional proxy settings, and ServerRepresentation returns
 * Location. Only location, proxy_location and proxy_optimal are data members, so the inherited
 * Carrier is not serialized. The parameterless constructor leaves every property unset.
 */
using System.Runtime.Serialization;

namespace Backend.UserApi.Model.Nodes
{
    /// <summary>
    /// $customlocation like node
    /// </summary>
    [DataContract]
    public class VpnCustomLocation : VpnNode
    {
        public VpnCustomLocation() { }

        public VpnCustomLocation(Carrier carrier, string location, string proxyLocation, bool proxyOptimal)
        {
            Carrier = carrier;
            Location = location;
            ProxyLocation = proxyLocation;
            ProxyOptimal = proxyOptimal;
        }

        [DataMember(Name = "location")]
        public string Location { get; internal set; }

        [DataMember(Name = "proxy_location")]
        public string ProxyLocation { get; set; }

        [DataMember(Name = "proxy_optimal")]
        public bool ProxyOptimal { get; set; }

        public override string ServerRepresentation => Location;
    }
}
