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

namespace VpnSDK
{
    /// <summary>
    /// An account refused for its status; this stand-in's accounts are all in order, so it never
    /// throws one.
    /// </summary>
    public class InvalidAccountException : BaseSDKException
    {
        public InvalidAccountException(AccountStatus? accountStatus, string message) : base(ErrorType.AuthenticationFailed, message)
        {
            AccountStatus = accountStatus;
        }

        public AccountStatus? AccountStatus { get; }
    }
}
