/*
 * Completes a login reply by copying the parsed subscriber's account fields onto the response
 * itself, the same copy that CurrentResponseMapper makes for a current-user reply.
 */
using Backend.UserApi.Responses;

namespace Backend.UserApi.Mappers
{
    /// <summary>
    /// Fills the user fields from the subscriber.
    /// </summary>
    internal class LoginResponseMapper : ParsedResponseMapper<LoginResponse>
    {
        protected override void Fill(LoginResponse result, string response)
        {
            var subscriber = result.Subscriber;
            // A reply with no subscriber object leaves all of these fields at their defaults.
            if (subscriber == null)
            {
                return;
            }
            result.Name = subscriber.Name;
            // The subscriber's long Id becomes UserId.
            result.UserId = subscriber.Id;
            result.DevicesLimit = subscriber.DevicesLimit;
            result.ActivatedDevices = subscriber.ActivatedDevices;
            result.SessionsLimit = subscriber.SessionsLimit;
            result.ActiveSessions = subscriber.ActiveSessions;
            result.CarrierName = subscriber.CarrierName;
            result.CarrierId = subscriber.CarrierId;
        }
    }
}
