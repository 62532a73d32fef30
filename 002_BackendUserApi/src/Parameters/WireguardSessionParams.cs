namespace Backend.UserApi.Parameters
{
    using System.Runtime.Serialization;
    using Attributes;
    using Extensions;
    using Mappers;
    using Responses;

    /// <summary>
    /// Includes WireGuard session parameters.
    /// </summary>
    [DataContract]
    public class WireguardSessionParams
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WireguardSessionParams"/> class.
        /// </summary>
        public WireguardSessionParams(string serverAddress, string sessionId)
        {
            ServerAddress = serverAddress;
            SessionId = sessionId;
        }

        /// <summary>
        /// Gets the address of the VPN server.
        /// </summary>
        [StringifyIncluded]
        public string ServerAddress { get; }

        /// <summary>
        /// Gets the session id.
        /// </summary>
        [StringifyIncluded]
        [DataMember(Name = "session_id")]
        public string SessionId { get; private set; }

        /// <summary>
        /// A new mapper on each access, so no state is shared between requests.
        /// </summary>
        internal static JsonResponseMapper<WireguardUpdateResponse> UpdateResponseMapper => new JsonResponseMapper<WireguardUpdateResponse>();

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
