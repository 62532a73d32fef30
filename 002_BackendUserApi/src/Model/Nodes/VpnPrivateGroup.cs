/*
 * Node for a private group identified by its serialized name, which ServerRepresentation returns.
 * The parameterless constructor leaves Carrier and Name null.
 */
using System.Runtime.Serialization;

namespace Backend.UserApi.Model.Nodes
{
    /// <summary>
    /// $private-group like node
    /// </summary>
    [DataContract]
    public class VpnPrivateGroup : VpnNode
    {
        public VpnPrivateGroup()
        {
        }

        public VpnPrivateGroup(Carrier carrier, string name) : base(carrier)
        {
            Name = name;
        }

        [DataMember(Name = "name")]
        public string Name { get; internal set; }

        public override string ServerRepresentation => Name;
    }
}
