namespace Backend.UserApi.Parameters
{
    using Attributes;
    using Extensions;
    using Mappers;
    using Responses;

    /// <summary>
    /// Includes verification parameters.
    /// </summary>
    public class VerifyParams
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VerifyParams"/> class.
        /// </summary>
        public VerifyParams(string accessToken)
        {
            AccessToken = accessToken;
        }

        /// <summary>
        /// Gets the access token.
        /// </summary>
        [StringifyIncluded]
        [ParamName("access_token")]
        public string AccessToken { get; }

        /// <summary>
        /// A new mapper on each access, so no state is shared between requests.
        /// </summary>
        internal static ParsedResponseMapper<VerifyResponse> ResponseMapper => new ParsedResponseMapper<VerifyResponse>();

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
