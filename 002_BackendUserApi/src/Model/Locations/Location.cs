using System.Runtime.Serialization;

namespace Backend.UserApi.Model.Locations
{
    /// <summary>
    /// A location of a carrier, as the locations reply lists it.
    /// </summary>
    [DataContract]
    public class Location
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }
    }
}
