/*
 * After parsing, turns the reply's protocol text into a ProtocolType with ProtocolType.Parse, kept
 * beside the raw text.
 */
using Backend.UserApi.Misc;
using Backend.UserApi.Responses;

namespace Backend.UserApi.Mappers
{
    internal class CredentialsResponseMapper : ParsedResponseMapper<CredentialsResponse>
    {
        protected override void Fill(CredentialsResponse result, string response)
        {
            result.ProtocolType = ProtocolType.Parse(result.Protocol);
        }
    }
}
