namespace Backend.UserApi.Parameters
{
    using Attributes;
    using Extensions;
    using Mappers;
    using Misc;

    /// <summary>
    /// Includes login parameters.
    /// </summary>
    public class LoginParams
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginParams"/> class.
        /// </summary>
        public LoginParams(string carrierId, string deviceId, string userName, string password, AuthenticationMethod authenticationMethod, string accessToken = null)
        {
            CarrierId = carrierId;
            DeviceId = deviceId;
            UserName = userName;
            Password = password;
            AuthenticationMethod = authenticationMethod;
            AccessToken = accessToken;
        }

        /// <summary>
        /// Gets the carrier id.
        /// </summary>
        [StringifyIncluded]
        public string CarrierId { get; }

        /// <summary>
        /// Gets the device id.
        /// </summary>
        [StringifyIncluded]
        public string DeviceId { get; }

        /// <summary>
        /// Gets the user name.
        /// </summary>
        [StringifyIncluded]
        [ParamName("login")]
        public string UserName { get; }

        /// <summary>
        /// Gets the password.
        /// </summary>
        [ParamName("password")]
        public string Password { get; }

        /// <summary>
        /// Gets the authentication method; null stands for the anonymous one.
        /// </summary>
        [StringifyIncluded]
        public AuthenticationMethod AuthenticationMethod { get; }

        /// <summary>
        /// Gets the token of an authentication method that uses one, sent as the bearer.
        /// </summary>
        public string AccessToken { get; }

        /// <summary>
        /// A new mapper on each access, so no state is shared between requests.
        /// </summary>
        internal static LoginResponseMapper ResponseMapper => new LoginResponseMapper();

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
