namespace Backend.UserApi.Parameters
{
    using Attributes;
    using Extensions;
    using Mappers;
    using Model;
    using Model.Nodes;

    /// <summary>
    /// Includes network rules parameters.
    /// </summary>
    public class NetworkRulesParams
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkRulesParams"/> class.
        /// </summary>
        public NetworkRulesParams(Carrier carrier, ProvidedServer server, string hash)
        {
            Carrier = carrier;
            Server = server;
            Hash = hash;
        }

        /// <summary>
        /// Gets the carrier info.
        /// </summary>
        [StringifyIncluded]
        public Carrier Carrier { get; }

        /// <summary>
        /// Gets the server info.
        /// </summary>
        [StringifyIncluded]
        public ProvidedServer Server { get; }

        /// <summary>
        /// Gets the request hash.
        /// </summary>
        [StringifyIncluded]
        public string Hash { get; }

        /// <summary>
        /// A new mapper on each access, so no state is shared between requests.
        /// </summary>
        internal static NetworkRulesResponseMapper ResponseMapper => new NetworkRulesResponseMapper();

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
