/*
 * Defines the exception for a request made while a disconnect is still in progress. All three
 * constructors set HResult to ALREADY_DISCONNECTING under the interface facility, and the
 * parameterless form supplies a default message.
 */
using System;

namespace NorroFen.SudoVpnProviderExe
{
    public class VpnAlreadyDisconnectingException : Exception
    {
        public VpnAlreadyDisconnectingException() : base("Vpn already disconnecting.")
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.ALREADY_DISCONNECTING);
        }
        
        public VpnAlreadyDisconnectingException(string message) : base(message)
        { 
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.ALREADY_DISCONNECTING);
        }

        public VpnAlreadyDisconnectingException(string message, Exception inner) : base(message, inner)
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.ALREADY_DISCONNECTING);
        }
    }
}
