/*
 * Reply holding the rules as one string, set internally rather than deserialized.
 */
namespace Backend.UserApi.Responses
{
    public class NetworkRulesResponse : BaseResponse
    {
        public string Rules { get; internal set; }
    }
}
