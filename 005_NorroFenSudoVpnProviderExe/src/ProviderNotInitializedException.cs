/*
 * Defines the exception for a provider that has not been set up. Every constructor sets HResult to
 * PROVIDER_NOT_INITIALIZED under the interface facility, and SudoVpnProvider.EnsuredProvider
 * throws it when no provider exists after login.
 */
using System;

namespace NorroFen.SudoVpnProviderExe
{
    public class ProviderNotInitializedException : Exception
    {
        public ProviderNotInitializedException() : base("Please initialize the Vpn Provider by making a connection.")
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.PROVIDER_NOT_INITIALIZED);
        }

        public ProviderNotInitializedException(string message) : base(message)
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.PROVIDER_NOT_INITIALIZED);
        }

        public ProviderNotInitializedException(string message, Exception inner) : base(message, inner)
        {
            this.HResult = ExceptionHelper.MakeHResult(VpnHResult.Facility.FACILITY_ITF, VpnHResult.Codes.PROVIDER_NOT_INITIALIZED);
        }
    }
}
