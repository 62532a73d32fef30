// Stand-in for the vendor's VPN SDK: its exceptions, each carrying the SDK's error type.
using System;
using VpnSDK.Enums;

namespace VpnSDK
{
    public class BaseSDKException : Exception
    {
        public BaseSDKException(ErrorType type, string message) : base(message)
        {
            Type = type;
        }

        public ErrorType Type { get; }
    }

    public class AuthenticationException : BaseSDKException
    {
        public AuthenticationException(string message) : base(ErrorType.AuthenticationFailed, message) { }
    }

    public class APIException : BaseSDKException
    {
        public APIException(string message) : base(ErrorType.InvalidApiRequest, message) { }
    }
}
