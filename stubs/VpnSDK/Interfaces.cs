// Stand-in for the vendor's VPN SDK: its interfaces, with only the members the project's files call.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using VpnSDK.Common.Enums;
using VpnSDK.Common.Interfaces;
using VpnSDK.DnsMonitor.DTO;
using VpnSDK.DTO;
using VpnSDK.Enums;
using VpnSDK.TrafficOptimizer.DTO;

namespace VpnSDK.Interfaces
{
    public delegate void ConnectionStatusChangedHandler(ISDK sender, ConnectionStatus previous, ConnectionStatus current);

    public delegate void SDKEventHandler<T>(ISDK sender, T args);

    public interface ISDK : IDisposable
    {
        IUser User { get; }
        bool IsDisposed { get; }
        bool IsConnected { get; }
        bool IsConnecting { get; }
        bool IsDisconnecting { get; }
        bool AllowOnlyVPNConnectivity { get; set; }
        bool AllowLANTraffic { get; set; }
        bool AllowLocalAdaptersWhenConnected { get; set; }
        bool DisableDNSLeakProtection { get; set; }
        bool DisableIPv6LeakProtection { get; set; }
        bool IsSplitTunnelEnabled { get; set; }
        SplitTunnelMode SplitTunnelMode { get; set; }
        List<SplitTunnelApp> SplitTunnelAllowedApps { get; set; }
        List<SplitTunnelDomain> SplitTunnelAllowedDomains { get; set; }
        DnsFilteringMode DnsFilterMode { get; set; }
        bool IsTapDriverInstalled { get; }
        ReadOnlyObservableCollection<ILocation> Locations { get; }
        IConnectionInfo ActiveConnectionInformation { get; }
        NetworkGeolocation CurrentNetworkGeolocation { get; }

        event ConnectionStatusChangedHandler VpnConnectionStatusChanged;
        event SDKEventHandler<ConnectionStatus> BeforeConnectionStateFiltersApplied;
        event SDKEventHandler<AuthenticationStatus> AuthenticationStatusChanged;
        event SDKEventHandler<RefreshLocationListStatus> LocationsRefreshStatusChanged;
        event SDKEventHandler<OperationStatus> TapDeviceInstallationStatusChanged;
        event SDKEventHandler<ISDKError> ErrorRaised;

        Task Login(string username, string password);
        Task<AuthenticationResult> LoginWithAuthTokens(string accessToken, string refreshToken);
        Task Logout();
        Task RefreshServerInfo();
        Task Connect(ILocation location, IConnectionConfiguration configuration, CancellationToken cancellationToken = default);
        Task Connect(ILocation location, List<IConnectionConfiguration> configurations, CancellationToken cancellationToken = default);
        Task Disconnect();
        Task<bool> SaveAccountMetadata(Dictionary<string, string> metadata);
        void SetTrafficOptimizerConfig(TrafficOptimizerConfig config);
        void SetDnsMonitorConfig(DnsMonitoringConfig config);
        Task<DriverInstallResult> InstallTapDriver();
        Task<DriverUninstallResult> UninstallTapDriver();
        bool StopSplitTunnelDriverService(bool wait);
        bool UninstallSplitTunnelDriverService(bool wait);
    }

    public interface IUser
    {
        NetworkCredential VpnCredential { get; }
        string EmailAddress { get; }
        DateTime? AccessTokenExpiry { get; }
        DateTime? SubscriptionExpiry { get; }
    }

    public interface ILocation
    {
        string Id { get; }
        string CountryCode { get; }
        string City { get; }
        List<NetworkConnectionType> AvailableProtocols { get; }
    }

    public interface IRegion : ILocation
    {
        int? Load { get; }
        GeoCoordinate GeoCoordinate { get; }
    }

    public interface IServer : ILocation
    {
        int? Load { get; }
    }

    public interface IConnectionConfiguration
    {
        NetworkConnectionType ConnectionType { get; }
    }

    public interface IConnectionInfo
    {
        ILocation Location { get; }
        IPAddress ServerIp { get; }
        NetworkConnectionType Protocol { get; }
        bool IsAutomaticProtocolUsed { get; }
        bool IsDnsProtected { get; }
        bool IsIPv6Protected { get; }
        bool IsKillKwitchOn { get; }
        bool IsLanTrafficAllowed { get; }
    }
}

namespace VpnSDK.Common.Interfaces
{
    public interface ISDKError
    {
        Exception SystemException { get; }
    }
}
