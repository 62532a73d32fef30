using System.Linq;
using Backend.UserApi.Responses;

namespace Backend.UserApi.Mappers
{
    /// <summary>
    /// The bypass list is plain text, one domain a line; an empty text gives an empty list.
    /// </summary>
    internal class BypassDomainsResponseMapper : IResponseMapper<BypassDomainsResponse>
    {
        public BypassDomainsResponse FromResponse(string response)
        {
            return new BypassDomainsResponse(response
                .Split(new[] { '\r', '\n' })
                .Select(line => line.Trim())
                .Where(line => line.Length > 0)
                .ToList());
        }
    }
}
