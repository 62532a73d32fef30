namespace Backend.UserApi.Parameters
{
    using Attributes;
    using Extensions;
    using Mappers;
    using Responses;
    using Model.Nodes;

    /// <summary>
    /// Includes provide parameters.
    /// </summary>
    public class ProvideParams
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProvideParams"/> class.
        /// </summary>
        public ProvideParams(string accessToken, VpnNode vpnNode)
        {
            AccessToken = accessToken;
            VpnNode = vpnNode;
        }

        /// <summary>
        /// Gets the access token.
        /// </summary>
        [StringifyIncluded]
        [ParamName("access_token")]
        public string AccessToken { get; }

        /// <summary>
        /// Gets the node to provide a server of; its own query keys are added by the proxy.
        /// </summary>
        [StringifyIncluded]
        public VpnNode VpnNode { get; }

        /// <summary>
        /// A new mapper on each access, so no state is shared between requests.
        /// </summary>
        internal static ProvideResponseMapper ResponseMapper => new ProvideResponseMapper();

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
