/*
 * A COM-creatable settings object that holds the target server and protocol for a connection. The
 * protocol starts as IKEv2 and the server stays null until a client sets it.
 */
using System;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using VpnSDK;
using VpnSDK.Enums;

namespace NorroFen.SudoVpnProviderExe
{
    [ComVisible(true)]
    [Guid("F6514BAF-B625-499B-B696-0C97C3714900")]
    public class SudoVpnConfiguration: ISudoVpnConfiguration
    {
        /// <inheritdoc />
        public ISudoVpnServer Server { get; set; }

        /// <inheritdoc />
        public SudoVpnProtocol Protocol { get; set; } = SudoVpnProtocol.IKEv2;

        public SudoVpnConfiguration() {}
    }
}
