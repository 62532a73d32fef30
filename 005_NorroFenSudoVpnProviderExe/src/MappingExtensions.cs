/*
 * Converts between the VpnSDK's connection types and locations and this service's COM-facing
 * protocol and server types. It also translates country codes between ISO form and the SDK's form,
 * which differ only in the UK/GB pair held in the alias tables.
 */
using System;
using System.Collections.Generic;
using VpnSDK.Enums;
using VpnSDK.Interfaces;
namespace NorroFen.SudoVpnProviderExe
{
    public static class MappingExtensions
    {
        /// <summary>
        /// Alias tables for both directions; any code not listed passes through unchanged.
        /// </summary>
        static Dictionary<string, string> IsoToVpnAliases = new Dictionary<string, string> { { "GB", "UK" } };
        static Dictionary<string, string> VpnToIsoAliases = new Dictionary<string, string> { { "UK", "GB" } };

        /// <summary>
        /// Four SDK types map directly; any other value falls back to IKEv2.
        /// </summary>
        public static SudoVpnProtocol ToSudoVpnProtocol(this NetworkConnectionType networkConnectionType)
        {
            switch (networkConnectionType)
            {
                case NetworkConnectionType.IKEv2:
                    return SudoVpnProtocol.IKEv2;
                case NetworkConnectionType.OpenVPNTCP:
                    return SudoVpnProtocol.OpenVpnTcp;
                case NetworkConnectionType.WireGuard:
                    return SudoVpnProtocol.WireGuard;
                case NetworkConnectionType.Automatic:
                    return SudoVpnProtocol.Automatic;
                default:
                    return SudoVpnProtocol.IKEv2;
            }
        }

        public static NetworkConnectionType ToNetworkConnectionType(this SudoVpnProtocol sudoVpnProtocol)
        {
            switch (sudoVpnProtocol)
            {
                // L2TP and PPTP have no SDK equivalent and throw NotSupportedException.
                case SudoVpnProtocol.L2TP:
                case SudoVpnProtocol.PPTP:
                    throw new NotSupportedException();
                case SudoVpnProtocol.IKEv2:
                    return NetworkConnectionType.IKEv2;
                // Both OpenVPN variants map to the TCP connection type, so a UDP request connects
                // over TCP.
                case SudoVpnProtocol.OpenVpnUdp:
                case SudoVpnProtocol.OpenVpnTcp:
                    return NetworkConnectionType.OpenVPNTCP;
                case SudoVpnProtocol.WireGuard:
                    return NetworkConnectionType.WireGuard;
                case SudoVpnProtocol.Automatic:
                    return NetworkConnectionType.Automatic;
                default:
                    return NetworkConnectionType.IKEv2;
            }
        }

        /// <summary>
        /// Every location gets a country and a city. Load and coordinates are filled only when the
        /// location is also an IRegion; otherwise Load stays 0 and Coordinates stays null.
        /// </summary>
        public static SudoVpnServer ToSudoVpnServer(this ILocation location)
        {
            var loc = new SudoVpnServer
            {
                Country = location.CountryCode.ToIsoCountryCode(),
                Region = location.City
            };
            if (location is IRegion reg)
            {
                // A missing load becomes -1.
                loc.Load = reg.Load != null ? (int)reg.Load : -1;
                loc.Coordinates = new SudoVpnServerCoordinates
                {
                    Latitude = (double)reg.GeoCoordinate.Latitude,
                    Longitude = (double)reg.GeoCoordinate.Longitude
                };
            }
            return loc;
        }

        public static string ToIsoCountryCode(this string vpnCountryCode)
        {
            // For example, UK returns GB and FR returns FR; a null code makes ContainsKey throw
            // ArgumentNullException.
            return VpnToIsoAliases.ContainsKey(vpnCountryCode) ? VpnToIsoAliases[vpnCountryCode] : vpnCountryCode;
        }

        public static string ToVpnCountryCode(this string isoCountryCode)
        {
            return IsoToVpnAliases.ContainsKey(isoCountryCode) ? IsoToVpnAliases[isoCountryCode] : isoCountryCode;
        }

    }
}
