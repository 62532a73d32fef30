/*
 * Current-user reply in which only Subscriber is read from the JSON. The name, id, device counts,
 * session counts and carrier fields are not data members, so they keep their defaults after
 * parsing.
 */
using System.Runtime.Serialization;
using Backend.UserApi.Model.UserInfo;

namespace Backend.UserApi.Responses
{
    [DataContract]
    public class CurrentResponse : BaseResponse
    {
        internal CurrentResponse() { }

        public string Name { get; internal set; }

        public long UserId { get; internal set; }

        public int DevicesLimit { get; internal set; }

        public int ActivatedDevices { get; internal set; }

        public int ActiveSessions { get; internal set; }

        public int SessionsLimit { get; internal set; }

        public string CarrierName { get; internal set; }

        public string CarrierId { get; internal set; }

        /// <summary>
        /// Has a public setter here, unlike the internal one in LoginResponse.
        /// </summary>
        [DataMember(Name = "subscriber")]
        public Subscriber Subscriber { get; set; }
    }
}
