/*
 * Defines the exception for connecting while the VPN is already connected. All constructors set
 * HResult to ALREADY_CONNECTED under the interface facility, and ExceptionHelper returns this type
 * for the SDK's AlreadyConnected error.
 */
using System;

namespace NorroFen.SudoVpnProviderExe
{
    public class VpnAlreadyConnectedException : Exception
    {
        public VpnAlreadyConnectedException() : base("Vpn already connected.")
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.ALREADY_CONNECTED);
        }

        public VpnAlreadyConnectedException(string message) : base(message)
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.ALREADY_CONNECTED);
        }

        public VpnAlreadyConnectedException(string message, Exception inner) : base(message, inner)
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.ALREADY_CONNECTED);
        }
    }
}
