/*
 * Defines the exception for rate limiting after too many invalid requests, which ExceptionHelper
 * picks by the SDK's message text. Every constructor sets HResult to TOO_MANY_INVALID_REQUESTS
 * under the interface facility.
 */
using System;

namespace NorroFen.SudoVpnProviderExe
{
    public class VpnRateLimitedException : Exception
    {
        public VpnRateLimitedException() : base("Vpn is being rate limited.")
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.TOO_MANY_INVALID_REQUESTS);
        }

        public VpnRateLimitedException(string message) : base(message)
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.TOO_MANY_INVALID_REQUESTS);
        }

        public VpnRateLimitedException(string message, Exception inner) : base(message, inner)
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.TOO_MANY_INVALID_REQUESTS);
        }
    }
}
