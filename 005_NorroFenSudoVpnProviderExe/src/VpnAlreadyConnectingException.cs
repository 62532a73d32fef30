/*
 * Defines the exception for a request made while a connection is still in progress. Each
 * constructor sets HResult to ALREADY_CONNECTING under the interface facility, and the
 * parameterless form supplies a default message.
 */
using System;

namespace NorroFen.SudoVpnProviderExe
{
    public class VpnAlreadyConnectingException : Exception
    {
        public VpnAlreadyConnectingException() : base("Vpn already connecting.")
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.ALREADY_CONNECTING);
        }
        
        public VpnAlreadyConnectingException(string message) : base(message)
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.ALREADY_CONNECTING);
        }

        public VpnAlreadyConnectingException(string message, Exception inner) : base(message, inner)
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.ALREADY_CONNECTING);
        }
    }
}
