/*
 * Defines the exception for a requested network protocol that is not supported. Each constructor
 * sets HResult to PROTOCOL_NOT_SUPPORTED under the interface facility, and the parameterless
 * constructor also supplies a default message.
 */
using System;

namespace NorroFen.SudoVpnProviderExe
{
    public class ProtocolNotSupportedException : Exception
    {
        public ProtocolNotSupportedException() : base("The Network Protocol is not supported by this Vpn Provider.")
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.PROTOCOL_NOT_SUPPORTED);
        }

        public ProtocolNotSupportedException(string message) : base(message)
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.PROTOCOL_NOT_SUPPORTED);
        }

        public ProtocolNotSupportedException(string message, Exception inner) : base(message, inner)
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.PROTOCOL_NOT_SUPPORTED);
        }
    }
}
