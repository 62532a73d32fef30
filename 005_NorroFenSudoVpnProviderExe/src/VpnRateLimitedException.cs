using System;

namespace NorroFen.SudoVpnProviderExe
{
    public class VpnRateLimitedException : Exception
    {
        public VpnRateLimitedException() : base("Vpn is being rate limited.")
        {
            this.HResult = ExceptionHelper.MakeHResult(4, 1007);
        }

        public VpnRateLimitedException(string message) : base(message)
        {
            this.HResult = ExceptionHelper.MakeHResult(4, 1007);
        }

        public VpnRateLimitedException(string message, Exception inner) : base(message, inner)
        {
            this.HResult = ExceptionHelper.MakeHResult(4, 1007);
        }
    }
}
