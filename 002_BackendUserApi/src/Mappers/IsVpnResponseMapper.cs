using Backend.UserApi.Model.Enums;
using Backend.UserApi.Responses;

namespace Backend.UserApi.Mappers
{
    /// <summary>
    /// The backend answers OK when the request came through one of its VPN servers.
    /// </summary>
    internal class IsVpnResponseMapper : ParsedResponseMapper<IsVpnResponse>
    {
        protected override void Fill(IsVpnResponse result, string response)
        {
            result.IsConnected = result.Result == ResponseResult.Ok;
        }
    }
}
