namespace Backend.UserApi.Parameters
{
    using Attributes;
    using Extensions;
    using Mappers;
    using Model.Nodes;

    /// <summary>
    /// Includes nodes parameters.
    /// </summary>
    public class NodesParams
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NodesParams"/> class.
        /// </summary>
        public NodesParams(Carrier carrier)
        {
            Carrier = carrier;
        }

        /// <summary>
        /// Gets the carrier, whose token authorizes the request.
        /// </summary>
        [StringifyIncluded]
        public Carrier Carrier { get; }

        /// <summary>
        /// A new mapper for this carrier, which it gives to each node.
        /// </summary>
        internal NodesResponseMapper ResponseMapper => new NodesResponseMapper(Carrier);

        /// <summary>
        /// Gets string representation.
        /// </summary>
        /// <returns>String representation.</returns>
        public override string ToString()
        {
            return ParamExtension.AttributesToString(this);
        }
    }
}
