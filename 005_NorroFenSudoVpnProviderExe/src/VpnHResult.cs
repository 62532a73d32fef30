/*
 * Holds the parts used to form provider-specific HRESULTs. In the standard layout, the facility
 * sits in bits 16 to 26 and the code in the low 16 bits. So FACILITY_ITF (4) with
 * ALREADY_CONNECTING (0x3E9) gives the failing HRESULT 0x800403E9.
 */
namespace NorroFen.SudoVpnProviderExe
{
    public static class VpnHResult
    {
        public static class Facility
        {
            // ITF refers to 'Internal to Function'
            // http://www.usefulinc.com/ole/tutorial/ole03-2e.htm
            public const int FACILITY_ITF = 4;
        }

        /// <summary>
        /// All nonzero codes are offsets from ALREADY_CONNECTING (0x3E9 = 1001). For example,
        /// ALREADY_CONNECTED is 1002 and NETWORK_UNAVAILABLE is 1011. Offset 4 (1005) has no name
        /// here.
        /// </summary>
        public static class Codes
        {
            public const int DEFAULT = 0x0;
            public const int ALREADY_CONNECTING = 0x3E9;
            public const int ALREADY_CONNECTED = ALREADY_CONNECTING + 1;
            public const int ALREADY_DISCONNECTING = ALREADY_CONNECTING + 2;
            public const int ALREADY_DISCONNECTED = ALREADY_CONNECTING + 3;
            public const int AUTHENTICATION_EXCEPTION = ALREADY_CONNECTING + 5;
            public const int TOO_MANY_INVALID_REQUESTS = ALREADY_CONNECTING + 6;
            public const int API_KEY_ERROR = ALREADY_CONNECTING + 7;
            public const int PROVIDER_NOT_INITIALIZED = ALREADY_CONNECTING + 8;
            public const int PROTOCOL_NOT_SUPPORTED = ALREADY_CONNECTING + 9;
            public const int NETWORK_UNAVAILABLE = ALREADY_CONNECTING + 10;
        }
    }
}
