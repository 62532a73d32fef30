/*
 * Login reply in which only the access token and the internal Subscriber come from JSON. The name,
 * id, limits and carrier properties are not data members, so parsing leaves them at their
 * defaults.
 */
using System.Runtime.Serialization;
using Backend.UserApi.Model.UserInfo;

namespace Backend.UserApi.Responses
{
    [DataContract]
    public class LoginResponse : BaseResponse
    {
        internal LoginResponse() { }

        [DataMember(Name = "access_token")]
        public string AccessToken { get; internal set; }

        public string Name { get; internal set; }

        public long UserId { get; internal set; }

        public int DevicesLimit { get; internal set; }

        public int ActivatedDevices { get; internal set; }

        public int ActiveSessions { get; internal set; }

        public int SessionsLimit { get; internal set; }

        public string CarrierName { get; internal set; }

        public string CarrierId { get; internal set; }

        [DataMember(Name = "subscriber")]
        internal Subscriber Subscriber { get; set; }
    }
}
