namespace Backend.UserApi.Parameters
{
    using Attributes;
    using Extensions;
    using Mappers;

    /// <summary>
    /// Includes counters parameters.
    /// </summary>
    public class CountersParams
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CountersParams"/> class.
        /// </summary>
        /// <param name="accessToken">Access token.</param>
        /// <param name="userName">User name.</param>
        public CountersParams(string accessToken, string userName)
        {
            // Both values are sent as query parameters through their ParamName keys: access_token
            // and username.
            AccessToken = accessToken;
            UserName = userName;
        }

        /// <summary>
        /// Gets the access token.
        /// </summary>
        [StringifyIncluded]
        [ParamName("access_token")]
        public string AccessToken { get; }

        /// <summary>
        /// Gets user name.
        /// </summary>
        [StringifyIncluded]
        [ParamName("username")]
        public string UserName { get; }

        /// <summary>
        /// A new mapper is created on every access; callers should not expect one shared instance.
        /// </summary>
        internal static CountersResponseMapper ResponseMapper => new CountersResponseMapper();

        /// <summary>
        /// Gets string representation.
        /// </summary>
        /// <returns>String representation.</returns>
        public override string ToString()
        {
            // The access token is marked StringifyIncluded, so it appears in this string
            // representation.
            return ParamExtension.AttributesToString(this);
        }
    }
}
