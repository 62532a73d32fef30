/*
 * Defines the exception for a rejected API key or API request, which ExceptionHelper produces from
 * matching SDK messages. Every constructor sets HResult to API_KEY_ERROR under the interface
 * facility.
 */
using System;

namespace NorroFen.SudoVpnProviderExe
{
    public class VpnApiKeyException : Exception
    {
        public VpnApiKeyException() : base("Invalid API Request.")
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.API_KEY_ERROR);
        }

        public VpnApiKeyException(string message) : base(message)
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.API_KEY_ERROR);
        }

        public VpnApiKeyException(string message, Exception inner) : base(message, inner)
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.API_KEY_ERROR);
        }
    }
}
