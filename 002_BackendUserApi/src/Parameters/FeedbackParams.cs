namespace Backend.UserApi.Parameters
{
    using Attributes;
    using Extensions;
    using Mappers;
    using Responses;

    /// <summary>
    /// Includes feedback parameters.
    /// </summary>
    public class FeedbackParams
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FeedbackParams"/> class.
        /// </summary>
        public FeedbackParams(string accessToken, string message)
        {
            AccessToken = accessToken;
            Message = message;
        }

        /// <summary>
        /// Gets the access token.
        /// </summary>
        [StringifyIncluded]
        [ParamName("access_token")]
        public string AccessToken { get; }

        /// <summary>
        /// Gets the feedback text.
        /// </summary>
        [StringifyIncluded]
        [ParamName("message")]
        public string Message { get; }

        /// <summary>
        /// A new mapper on each access, so no state is shared between requests.
        /// </summary>
        internal static ParsedResponseMapper<FeedbackResponse> ResponseMapper => new ParsedResponseMapper<FeedbackResponse>();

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
