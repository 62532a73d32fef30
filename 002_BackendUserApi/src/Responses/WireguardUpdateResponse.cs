/*
 * Reply carrying only the refreshed ttl. It does not derive from BaseResponse.
 */
using System.Runtime.Serialization;

namespace Backend.UserApi.Responses
{
    [DataContract]
    public class WireguardUpdateResponse
    {
        [DataMember(Name = "ttl")]
        public long TTL { get; set; }
    }
}
