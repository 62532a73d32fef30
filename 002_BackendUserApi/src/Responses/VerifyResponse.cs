/*
 * Verify reply with nothing beyond BaseResponse's error and result.
 */
namespace Backend.UserApi.Responses
{
    public class VerifyResponse : BaseResponse
    {
        internal VerifyResponse() { }
    }
}
