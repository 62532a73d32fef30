/*
 * Defines the exception for disconnecting when the VPN is already disconnected. Every constructor
 * sets HResult to ALREADY_DISCONNECTED under the interface facility, and the parameterless form
 * supplies a default message.
 */
using System;

namespace NorroFen.SudoVpnProviderExe
{
    public class VpnAlreadyDisconnectedException : Exception
    {
        public VpnAlreadyDisconnectedException() : base("Vpn already disconnected.")
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.ALREADY_DISCONNECTED);
        }

        public VpnAlreadyDisconnectedException(string message) : base(message)
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.ALREADY_DISCONNECTED);
        }

        public VpnAlreadyDisconnectedException(string message, Exception inner) : base(message, inner)
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.ALREADY_DISCONNECTED);
        }
    }
}
