namespace Backend.UserApi.Parameters
{
    using Attributes;
    using Extensions;
    using Mappers;
    using Responses;

    /// <summary>
    /// Includes current user parameters.
    /// </summary>
    public class CurrentParams
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CurrentParams"/> class.
        /// </summary>
        public CurrentParams(string accessToken)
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
        internal static CurrentResponseMapper ResponseMapper => new CurrentResponseMapper();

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
