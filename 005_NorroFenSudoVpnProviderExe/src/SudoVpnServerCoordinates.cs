/*
 * A COM-creatable holder for a latitude and longitude pair. MappingExtensions fills it from a
 * region's geographic coordinate, and clients reach it through ISudoVpnServerCoordinates.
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
    [Guid("3D6976E0-7F72-4FDB-9B0E-AEC7E4E7C65B")]
    public class SudoVpnServerCoordinates: ISudoVpnServerCoordinates
    {
        /// <summary>Gets the latitude.</summary>
        public double Latitude { get; set; }
        /// <summary>Gets the longitude.</summary>
        public double Longitude { get; set; }

        public SudoVpnServerCoordinates() { }
    }
}
