/*
 * Reply whose IsConnected is set internally, not read from JSON.
 */
namespace Backend.UserApi.Responses
{
    public class IsVpnResponse : BaseResponse
    {
        internal IsVpnResponse() { }

        public bool IsConnected { get; internal set; }
    }
}
