using System.Runtime.Serialization;

namespace Backend.UserApi.Model
{
    /// <summary>
    /// A VPN server handed out by provide. Name also names the server's remote-file host.
    /// </summary>
    [DataContract]
    public class ProvidedServer
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "address")]
        public string Address { get; set; }

        [DataMember(Name = "country")]
        public string Country { get; set; }
    }
}
