/*
 * Defines the exception for access token failures. Each of its three constructors sets HResult to
 * the DEFAULT code under the interface facility, so COM clients receive that HRESULT, which
 * VpnException also uses.
 */
using System;

namespace NorroFen.SudoVpnProviderExe
{
    public class AccessTokenException : Exception
    {
        public AccessTokenException() : base("Access Token Exception.")
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.DEFAULT);
        }

        public AccessTokenException(string message) : base(message)
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.DEFAULT);
        }

        public AccessTokenException(string message, Exception inner) : base(message, inner)
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.DEFAULT);
        }
    }
}
