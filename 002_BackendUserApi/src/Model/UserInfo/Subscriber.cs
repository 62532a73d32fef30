/*
 * Data contract for the subscriber object of login and current-user replies. Both of their mappers
 * copy every field shown here onto the response.
 */
using System.Runtime.Serialization;

namespace Backend.UserApi.Model.UserInfo
{
    /// <summary>
    /// The account as the login and current user replies describe it.
    /// </summary>
    [DataContract]
    public class Subscriber
    {
        /// <summary>
        /// Id is a long, while CarrierId below is a string.
        /// </summary>
        [DataMember(Name = "id")]
        public long Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "carrier_id")]
        public string CarrierId { get; set; }

        [DataMember(Name = "carrier_name")]
        public string CarrierName { get; set; }

        /// <summary>
        /// The four counters read as 0 when their keys are missing from the reply.
        /// </summary>
        [DataMember(Name = "devices_limit")]
        public int DevicesLimit { get; set; }

        [DataMember(Name = "activated_devices")]
        public int ActivatedDevices { get; set; }

        [DataMember(Name = "sessions_limit")]
        public int SessionsLimit { get; set; }

        [DataMember(Name = "active_sessions")]
        public int ActiveSessions { get; set; }
    }
}
