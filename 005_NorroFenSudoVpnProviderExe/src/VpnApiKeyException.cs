using System;

namespace NorroFen.SudoVpnProviderExe
{
    public class VpnApiKeyException : Exception
    {
        public VpnApiKeyException() : base("Invalid API Request.")
        {
            this.HResult = ExceptionHelper.MakeHResult(4, 1008);
        }

        public VpnApiKeyException(string message) : base(message)
        {
            this.HResult = ExceptionHelper.MakeHResult(4, 1008);
        }

        public VpnApiKeyException(string message, Exception inner) : base(message, inner)
        {
            this.HResult = ExceptionHelper.MakeHResult(4, 1008);
        }
    }
}
