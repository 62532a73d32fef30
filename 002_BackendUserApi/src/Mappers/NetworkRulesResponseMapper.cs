using Backend.UserApi.Responses;

namespace Backend.UserApi.Mappers
{
    /// <summary>
    /// The client networks list is handed on as its text; an empty text gives empty rules.
    /// </summary>
    internal class NetworkRulesResponseMapper : IResponseMapper<NetworkRulesResponse>
    {
        public NetworkRulesResponse FromResponse(string response)
        {
            return new NetworkRulesResponse { Rules = response };
        }
    }
}
