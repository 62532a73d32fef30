/*
 * Defines the exception for failed authentication, which ExceptionHelper returns for SDK
 * authentication errors that are not rate limiting. Each constructor sets HResult to
 * AUTHENTICATION_EXCEPTION under the interface facility.
 */
using System;

namespace NorroFen.SudoVpnProviderExe
{
    public class VpnAuthenticationException : Exception
    {
        public VpnAuthenticationException() : base("Invalid username or password.")
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.AUTHENTICATION_EXCEPTION);
        }
        
        public VpnAuthenticationException(string message) : base(message)
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.AUTHENTICATION_EXCEPTION); 
        }

        public VpnAuthenticationException(string message, Exception inner) : base(message, inner)
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.AUTHENTICATION_EXCEPTION); 
        }
    }
}
