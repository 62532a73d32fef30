namespace Backend.UserApi.Parameters
{
    using System.Net;
    using System.Runtime.Serialization;
    using Attributes;
    using Extensions;
    using Mappers;
    using Responses;

    /// <summary>
    /// Includes WireGuard connect parameters.
    /// </summary>
    [DataContract]
    public class WireguardConnectParams
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WireguardConnectParams"/> class.
        /// </summary>
        public WireguardConnectParams(string serverAddress, IPAddress resolvedServerAddress, string publicKey)
        {
            ServerAddress = serverAddress;
            ResolvedServerAddress = resolvedServerAddress;
            PublicKey = publicKey;
        }

        /// <summary>
        /// Gets the address of the VPN server.
        /// </summary>
        [StringifyIncluded]
        public string ServerAddress { get; }

        /// <summary>
        /// Gets the IP the server address was resolved to.
        /// </summary>
        [StringifyIncluded]
        public IPAddress ResolvedServerAddress { get; }

        /// <summary>
        /// Gets the client's public key.
        /// </summary>
        [StringifyIncluded]
        [DataMember(Name = "public_key")]
        public string PublicKey { get; private set; }

        /// <summary>
        /// A new mapper on each access, so no state is shared between requests.
        /// </summary>
        internal static JsonResponseMapper<WireguardConnectResponse> ResponseMapper => new JsonResponseMapper<WireguardConnectResponse>();

        /// <summary>
        /// Gets the JSON body of the request.
        /// </summary>
        internal string SerializeRequest() => JsonBody.Write(this);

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
