using System.Runtime.Serialization;

namespace Backend.UserApi.Model.Locations
{
    /// <summary>
    /// A carrier's custom profile, with its label.
    /// </summary>
    [DataContract]
    public class CustomProfile
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "label")]
        public CustomProfileLable Label { get; set; }
    }
}
