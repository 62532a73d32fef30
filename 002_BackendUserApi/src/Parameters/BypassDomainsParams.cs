namespace Backend.UserApi.Parameters
{
    using Attributes;
    using Extensions;
    using Mappers;
    using Model;
    using Model.Nodes;

    /// <summary>
    /// Includes by pass domains parameters.
    /// </summary>
    public class BypassDomainsParams
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BypassDomainsParams"/> class.
        /// </summary>
        /// <param name="carrier"><see cref="Carrier"/> instance.</param>
        /// <param name="server"><see cref="ProvidedServer"/> instance.</param>
        /// <param name="hash">Request hash.</param>
        public BypassDomainsParams(Carrier carrier, ProvidedServer server, string hash)
        {
            // No values are checked here; a null carrier or server fails later, when the remote
            // file URI is built.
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
        /// Each access creates a new mapper, so no state is shared between requests.
        /// </summary>
        internal static BypassDomainsResponseMapper ResponseMapper => new BypassDomainsResponseMapper();

        /// <summary>
        /// Gets string representation.
        /// </summary>
        /// <returns>String representation.</returns>
        public override string ToString()
        {
            // Only properties marked StringifyIncluded appear in the text; none here have
            // ParamName, as this request builds its own URI.
            return ParamExtension.AttributesToString(this);
        }
    }
}
