/*
 * Data contract for one DNS server entry, read from the JSON "address" field.
 */
using System.Runtime.Serialization;

namespace Backend.UserApi.Model.Locations
{
    [DataContract]
    public class DnsServer
    {
        [DataMember(Name = "address")]
        public string Address { get; set; }
    }
}
