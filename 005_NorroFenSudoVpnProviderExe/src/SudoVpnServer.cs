using System;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using VpnSDK;
using VpnSDK.Enums;

namespace NorroFen.SudoVpnProviderExe
{
    [ComVisible(true)]
    [Guid("4D3E1B48-8DE5-4CD9-887A-BD711F538B83")]
    public class SudoVpnServer: ISudoVpnServer
    {
        public string Country { get; set; }
        public string Region { get; set; }
        public ISudoVpnServerCoordinates Coordinates { get; set; }
        public int Load { get; set; }
        public string IpAddress { get; set; }
        public object Metadata { get; set; }

        public SudoVpnServer() { }
    }
}
