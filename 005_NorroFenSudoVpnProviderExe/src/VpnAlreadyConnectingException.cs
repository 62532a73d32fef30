using System;

namespace NorroFen.SudoVpnProviderExe
{
    public class VpnAlreadyConnectingException : Exception
    {
        public VpnAlreadyConnectingException() : base("Vpn already connecting.")
        {
            this.HResult = ExceptionHelper.MakeHResult(4, 1001);
        }
        
        public VpnAlreadyConnectingException(string message) : base(message)
        {
            this.HResult = ExceptionHelper.MakeHResult(4, 1001); ;
        }

        public VpnAlreadyConnectingException(string message, Exception inner) : base(message, inner)
        {
            this.HResult = ExceptionHelper.MakeHResult(4, 1001); ;
        }
    }
}
