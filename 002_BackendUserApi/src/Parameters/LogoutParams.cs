namespace Backend.UserApi.Parameters
{
    using Attributes;
    using Extensions;
    using Mappers;
    using Responses;

    /// <summary>
    /// Includes logout parameters.
    /// </summary>
    public class LogoutParams
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LogoutParams"/> class.
        /// </summary>
        public LogoutParams(string accessToken)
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
        internal static ParsedResponseMapper<LogoutResponse> ResponseMapper => new ParsedResponseMapper<LogoutResponse>();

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
