/*
 * Data contract with one text field, serialized under the name "description".
 */
using System.Runtime.Serialization;

namespace Backend.UserApi.Model.Locations
{
    /// <summary>
    /// Description of <see cref="Policies.UserCustomPolicy"/>
    /// </summary>
    [DataContract]
    public class CustomProfileLable
    {
        [DataMember(Name = "description")]
        public string Description { get; set; }
    }
}
