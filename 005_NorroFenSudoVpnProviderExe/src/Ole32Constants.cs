/*
 * Values used with CoInitializeEx and for checking the HRESULTs it returns.
 */
namespace NorroFen.SudoVpnProviderExe
{
    public static class Ole32Constants
    {
        public const int COINIT_MULTITHREADED = 0x0;
        public const int COINIT_APARTMENTTHREADED = 0x2;

        public const uint S_OK = 0;
        public const uint S_FALSE = 1;
        /// <summary>
        /// This is uint because 0x80010106 exceeds int.MaxValue.
        /// </summary>
        public const uint RPC_E_CHANGED_MODE = 0x80010106;
    }
}
