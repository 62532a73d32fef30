using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Backend.UserApi.Model.Provide
{
    /// <summary>
    /// Connection settings handed out with provide.
    /// </summary>
    [DataContract]
    public class Config
    {
        [DataMember(Name = "dns")]
        public IList<string> Dns { get; set; }
    }
}
