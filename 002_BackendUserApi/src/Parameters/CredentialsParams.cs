namespace Backend.UserApi.Parameters
{
    using Attributes;
    using Extensions;
    using Mappers;
    using Responses;

    /// <summary>
    /// Includes credentials parameters.
    /// </summary>
    public class CredentialsParams
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CredentialsParams"/> class.
        /// </summary>
        public CredentialsParams(string accessToken, string country)
        {
            AccessToken = accessToken;
            Country = country;
        }

        /// <summary>
        /// Gets the access token.
        /// </summary>
        [StringifyIncluded]
        [ParamName("access_token")]
        public string AccessToken { get; }

        /// <summary>
        /// Gets the country code of the server asked for.
        /// </summary>
        [StringifyIncluded]
        [ParamName("country")]
        public string Country { get; }

        /// <summary>
        /// A new mapper on each access, so no state is shared between requests.
        /// </summary>
        internal static CredentialsResponseMapper ResponseMapper => new CredentialsResponseMapper();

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
