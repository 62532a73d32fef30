// Stand-in for the vendor's VPN SDK: its data classes, with only the members the project's files call.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using VpnSDK.Common.Interfaces;
using VpnSDK.Private.OpenVpn.Enums;

namespace VpnSDK.DTO
{
    public class GeoCoordinate
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class NetworkGeolocation
    {
        public IPAddress IPAddress { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class AuthenticationResult
    {
    }

    public class SplitTunnelApp
    {
        public SplitTunnelApp(string name, string path)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; }
        public string Path { get; }
    }

    public class SplitTunnelDomain
    {
        public SplitTunnelDomain(string domain, bool includeAllSubdomains)
        {
            Domain = domain;
            IncludeAllSubdomains = includeAllSubdomains;
        }

        public string Domain { get; }
        public bool IncludeAllSubdomains { get; set; }
    }

    /// <summary>
    /// The errors ErrorRaised reports; this stand-in raises none of them.
    /// </summary>
    public class ConnectionError : ISDKError
    {
        public Exception SystemException { get; set; }
        public IPAddress Ip { get; set; }
    }

    public class ApiProxyError : ISDKError
    {
        public Exception SystemException { get; set; }
    }

    public class ApiHttpError : ISDKError
    {
        public Exception SystemException { get; set; }
        public HttpResponseMessage HttpResponse { get; set; }
        public Uri RequestUri { get; set; }
    }
}

namespace VpnSDK.Common.Settings
{
    public class OpenVpnConfiguration
    {
        public OpenVpnTapAdapter PreferredTapAdapter { get; set; }
        public string TapDeviceDescription { get; set; }
        public Dictionary<string, string[]> ConfigurationFileOptions { get; } = new Dictionary<string, string[]>();
    }
}

namespace VpnSDK.TrafficOptimizer.DTO
{
    public class TrafficOptimizerConfig
    {
        public string[] PrioritizedApps { get; set; }
        public int PrioritizedAppsMaxBandwidth { get; set; }
        public bool IsEnabled { get; set; }
    }
}

namespace VpnSDK.DnsMonitor.DTO
{
    public class DnsMonitoringConfig
    {
        public bool IsEnabled { get; set; }
    }
}
