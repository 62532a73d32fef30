namespace Backend.UserApi.Parameters
{
    using Attributes;
    using Extensions;
    using Mappers;
    using Model.Nodes;

    /// <summary>
    /// Includes locations parameters.
    /// </summary>
    public class LocationsParams
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LocationsParams"/> class.
        /// </summary>
        public LocationsParams(Carrier carrier)
        {
            Carrier = carrier;
        }

        /// <summary>
        /// Gets the carrier, whose token authorizes the request.
        /// </summary>
        [StringifyIncluded]
        public Carrier Carrier { get; }

        /// <summary>
        /// A new mapper for this carrier, which it gives to each custom location.
        /// </summary>
        internal LocationsResponseMapper ResponseMapper => new LocationsResponseMapper(Carrier);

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
