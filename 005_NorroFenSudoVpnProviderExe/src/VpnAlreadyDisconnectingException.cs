using System;

namespace NorroFen.SudoVpnProviderExe
{
    public class VpnAlreadyDisconnectingException : Exception
    {
        public VpnAlreadyDisconnectingException() : base("Vpn already disconnecting.")
        {
            this.HResult = ExceptionHelper.MakeHResult(4, 1003);
        }
        
        public VpnAlreadyDisconnectingException(string message) : base(message)
        { 
            this.HResult = ExceptionHelper.MakeHResult(4, 1003); ;
        }

        public VpnAlreadyDisconnectingException(string message, Exception inner) : base(message, inner)
        {
            this.HResult = ExceptionHelper.MakeHResult(4, 1003);
        }
    }
}
