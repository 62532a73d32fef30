/*
 * Defines the exception for an unavailable network. All three constructors set HResult to the
 * NETWORK_UNAVAILABLE code under the interface facility, so COM clients can tell it apart from
 * other VPN failures.
 */
using System;

namespace NorroFen.SudoVpnProviderExe
{
    public class NetworkUnavailableException : Exception
    {
        public NetworkUnavailableException() : base("Network unavailable.")
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.NETWORK_UNAVAILABLE);
        }

        public NetworkUnavailableException(string message) : base(message)
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.NETWORK_UNAVAILABLE);
        }

        public NetworkUnavailableException(string message, Exception inner) : base(message, inner)
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.NETWORK_UNAVAILABLE);
        }
    }
}
