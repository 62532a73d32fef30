/*
 * Converts VpnSDK exceptions into this service's exception types, which carry HRESULTs, and builds
 * those HRESULT values.
 */
using System;
using VpnSDK;
using VpnSDK.Enums;

namespace NorroFen.SudoVpnProviderExe
{
    internal static class ExceptionHelper
    {
        public static Exception ToVpnException(this BaseSDKException e)
        {
            switch (e.Type)
            {
                case ErrorType.InvalidApiRequest:
                    // An invalid API request becomes VpnApiKeyException only when its message
                    // contains one of these phrases, compared case-insensitively; otherwise the
                    // break leads to a plain VpnException.
                    if (e.Message.IndexOf("Invalid API Key.", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        e.Message.IndexOf("Invalid API request.", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return new VpnApiKeyException(e.Message);
                    }
                    break;
                case ErrorType.AuthenticationFailed:
                    // Authentication failures are split by the rate-limit message; all other
                    // authentication errors become VpnAuthenticationException.
                    if (e.Message.IndexOf("API requests are currently being rate limited due to too many invalid requests.", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return new VpnRateLimitedException(e.Message);
                    }
                    return new VpnAuthenticationException(e.Message);
                case ErrorType.AlreadyConnected:
                    return new VpnAlreadyConnectedException();
                default:
                    return new VpnException(e.Message);
            }
            return new VpnException(e.Message);
        }

        public static int MakeHResult(uint facility, uint errorNo)
        {
            // Sets the severity bit, shifts the facility to bit 16 and keeps the code in the low
            // bits. For example, facility 4 with code 0x200 gives 0x80040200. Codes above 0xFFFF
            // would overlap the facility bits.
            return int.MinValue | (int)facility << 16 | (int)errorNo;
        }
    }
}
