using System;

namespace NorroFen.SudoVpnProviderExe
{
    public class AccessTokenException : Exception
    {
        public AccessTokenException() : base("Access Token Exception.")
        {
            this.HResult = ExceptionHelper.MakeHResult(4, 0);
        }

        public AccessTokenException(string message) : base(message)
        {
            this.HResult = ExceptionHelper.MakeHResult(4, 0);
        }

        public AccessTokenException(string message, Exception inner) : base(message, inner)
        {
            this.HResult = ExceptionHelper.MakeHResult(4, 0);
        }
    }
}
