/*
 * Abstract base for VPN nodes. Each subtype supplies ServerRepresentation, the text naming its
 * server choice, and may override IsAutomatic. Carrier is not a data member, so data-contract
 * serialization leaves it out.
 */
using System.Runtime.Serialization;
using Backend.UserApi.Attributes;
using Backend.UserApi.Extensions;

namespace Backend.UserApi.Model.Nodes
{
    /// <summary>
    /// Representing VPN node for user (~# servers properties)
    /// </summary>
    [DataContract]
    public abstract class VpnNode
    {
        internal VpnNode() { }

        internal VpnNode(Carrier carrier)
        {
            Carrier = carrier;
        }

        [StringifyIncluded]
        public Carrier Carrier { get; internal set; }

        [StringifyIncluded]
        public virtual bool IsAutomatic => false;

        [StringifyIncluded]
        public abstract string ServerRepresentation { get; }

        public override string ToString() => $"({this.AttributesToString()})";
    }
}
