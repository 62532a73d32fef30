/*
 * Logout reply with nothing beyond BaseResponse's error and result.
 */
namespace Backend.UserApi.Responses
{
    public class LogoutResponse : BaseResponse
    {
        internal LogoutResponse() { }
    }
}
