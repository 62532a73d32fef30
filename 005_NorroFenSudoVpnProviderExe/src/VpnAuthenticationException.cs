using System;

namespace NorroFen.SudoVpnProviderExe
{
    public class VpnAuthenticationException : Exception
    {
        public VpnAuthenticationException() : base("Invalid username or password.")
        {
            this.HResult = ExceptionHelper.MakeHResult(4, 1006);
        }
        
        public VpnAuthenticationException(string message) : base(message)
        {
            this.HResult = ExceptionHelper.MakeHResult(4, 1006); 
        }

        public VpnAuthenticationException(string message, Exception inner) : base(message, inner)
        {
            this.HResult = ExceptionHelper.MakeHResult(4, 1006); 
        }
    }
}
