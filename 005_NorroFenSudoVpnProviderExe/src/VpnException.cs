using System;

namespace NorroFen.SudoVpnProviderExe
{
    public class VpnException : Exception
    {
        public VpnException() : base()
        {
            this.HResult = ExceptionHelper.MakeHResult(4, 0);
        }
        
        public VpnException(string message) : base(message)
        {
            this.HResult = ExceptionHelper.MakeHResult(4, 0);
        }

        public VpnException(string message, Exception inner) : base(message, inner)
        {
            this.HResult = ExceptionHelper.MakeHResult(4, 0);
        }
    }
}
