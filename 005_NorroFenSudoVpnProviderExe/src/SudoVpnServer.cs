using System;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using VpnSDK;
using VpnSDK.Enums;

namespace NorroFen.SudoVpnProviderExe
{
    /// <summary>
    /// COM-creatable. This Guid is the CLSID registered for the class.
    /// </summary>
    [ComVisible(true)]
    [Guid("4D3E1B48-8DE5-4CD9-887A-BD711F538B83")]
    public class SudoVpnServer: ISudoVpnServer
    {
        public string Country { get; set; }
        public string Region { get; set; }
        public ISudoVpnServerCoordinates Coordinates { get; set; }
        /// <summary>
        /// ToSudoVpnServer writes -1 when a region reports no load.
        /// </summary>
        public int Load { get; set; }
        public string IpAddress { get; set; }
        /// <summary>
        /// Marshals to COM as a VARIANT.
        /// </summary>
        public object Metadata { get; set; }

        public SudoVpnServer() { }
    }

    /// <summary>
    /// Represents a server used by <see cref="ISudoVpnProvider"/>.
    /// </summary>
    ///
    /// <remarks>
    /// Interface ISudoVpnServer
    /// 06FC1482-AF54-4EA5-BAF1-01F5F06FE5E9
    /// </remarks>
    [ComVisible(true)]
    [Guid("06FC1482-AF54-4EA5-BAF1-01F5F06FE5E9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISudoVpnServer
    {
        /// <summary>
        /// The country where this VPN server is physically located.
        /// </summary>
        string Country { get; set; }

        /// <summary>
        /// The region where this VPN server is physically located.
        /// </summary>
        string Region { get; set; }

        /// <summary>
        /// The geographical coordinates of the region where the VPN server is located.
        /// </summary>
        ISudoVpnServerCoordinates Coordinates { get; set; }

        /// <summary>
        /// The current server load for this server in percentage. A value of 0 means the load is unknown.
        /// </summary>
        int Load { get; set; }

        /// <summary>
        /// The hostname of this server.
        /// </summary>
        string IpAddress { get; set; }

        /// <summary>
        /// Miscellaneous metadata related to this server.
        /// </summary>
        Object Metadata { get; set; }
    }

    /// <summary>
    /// Defines geographcial coordinates used by <see cref="ISudoVpnServer"/>.
    /// </summary>
    [ComVisible(true)]
    [Guid("00E42D64-804D-4C92-932F-A76FB1701C6E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISudoVpnServerCoordinates
    {
        /// <summary>
        /// Per ISudoVpnServer.Coordinates, these locate the server's region rather than the server
        /// itself.
        /// </summary>
        double Latitude { get; set; }
        double Longitude { get; set; }
    }
}
