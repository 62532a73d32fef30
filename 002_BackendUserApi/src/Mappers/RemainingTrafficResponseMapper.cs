using Backend.UserApi.Responses;

namespace Backend.UserApi.Mappers
{
    /// <summary>
    /// An account with no traffic limit is unlimited.
    /// </summary>
    internal class RemainingTrafficResponseMapper : ParsedResponseMapper<RemainingTrafficResponse>
    {
        protected override void Fill(RemainingTrafficResponse result, string response)
        {
            result.IsUnlimited = result.IsSuccess && result.TrafficLimit == 0;
        }
    }
}
