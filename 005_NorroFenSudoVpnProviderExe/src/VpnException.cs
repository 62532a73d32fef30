/*
 * Defines the general VPN failure, which ExceptionHelper falls back to for SDK errors it does not
 * match. All constructors set HResult to the DEFAULT code, the same HRESULT as
 * AccessTokenException.
 */
using System;

namespace NorroFen.SudoVpnProviderExe
{
    public class VpnException : Exception
    {
        public VpnException() : base()
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.DEFAULT);
        }
        
        public VpnException(string message) : base(message)
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.DEFAULT);
        }

        public VpnException(string message, Exception inner) : base(message, inner)
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.DEFAULT);
        }
    }
}
