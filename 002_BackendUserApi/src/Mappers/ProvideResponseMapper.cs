/*
 * Completes a provide reply. The protocol text becomes a ProtocolType, and the create and expire
 * times are read a second time from the same JSON through the private Times contract, then
 * converted from Unix seconds to UTC DateTime values.
 */
using System;
using System.Runtime.Serialization;
using Backend.UserApi.Misc;
using Backend.UserApi.Responses;

namespace Backend.UserApi.Mappers
{
    /// <summary>
    /// Fills the protocol type and the session's times, which the reply gives in Unix seconds.
    /// </summary>
    internal class ProvideResponseMapper : ParsedResponseMapper<ProvideResponse>
    {
        [DataContract]
        class Times
        {
            [DataMember(Name = "create_time")]
            internal long CreateTime { get; set; }

            [DataMember(Name = "expire_time")]
            internal long ExpireTime { get; set; }
        }

        protected override void Fill(ProvideResponse result, string response)
        {
            result.ProtocolType = ProtocolType.Parse(result.Protocol);
            // Read gives null only for empty or malformed text. A time field missing from the
            // reply stays 0, and so converts to the Unix epoch.
            var times = JsonBody.Read<Times>(response);
            if (times != null)
            {
                // For example, 3600 gives one hour past the epoch, with the kind set to UTC.
                result.CreateTime = DateTimeOffset.FromUnixTimeSeconds(times.CreateTime).UtcDateTime;
                result.ExpireTime = DateTimeOffset.FromUnixTimeSeconds(times.ExpireTime).UtcDateTime;
            }
        }
    }
}
