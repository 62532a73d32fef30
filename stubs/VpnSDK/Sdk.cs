// Stand-in for the vendor's VPN SDK: the SDK object that SDKBuilder creates. The real SDK drives
// the operating system's VPN adapters and the vendor's account service; this one reads its
// accounts and server locations from VpnSDK.data beside VpnSDK.dll, and its connections only
// move through the states and report what they were made with.
#pragma warning disable CS1998
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using VpnSDK.Common.Enums;
using VpnSDK.Common.Interfaces;
using VpnSDK.DnsMonitor.DTO;
using VpnSDK.DTO;
using VpnSDK.Enums;
using VpnSDK.Interfaces;
using VpnSDK.TrafficOptimizer.DTO;

namespace VpnSDK
{
    internal class Sdk : ISDK
    {
        readonly ObservableCollection<ILocation> locations = new ObservableCollection<ILocation>();
        ConnectionStatus status = ConnectionStatus.DISCONNECTED;

        public Sdk()
        {
            Locations = new ReadOnlyObservableCollection<ILocation>(locations);
        }

        public IUser User { get; private set; }
        public bool IsDisposed { get; private set; }
        public bool IsConnected => status == ConnectionStatus.CONNECTED;
        public bool IsConnecting => status == ConnectionStatus.CONNECTING;
        public bool IsDisconnecting => status == ConnectionStatus.DISCONNECTING;
        public bool AllowOnlyVPNConnectivity { get; set; }
        public bool AllowLANTraffic { get; set; }
        public bool AllowLocalAdaptersWhenConnected { get; set; }
        public bool DisableDNSLeakProtection { get; set; }
        public bool DisableIPv6LeakProtection { get; set; }
        public bool IsSplitTunnelEnabled { get; set; }
        public SplitTunnelMode SplitTunnelMode { get; set; }
        public List<SplitTunnelApp> SplitTunnelAllowedApps { get; set; }
        public List<SplitTunnelDomain> SplitTunnelAllowedDomains { get; set; }
        public DnsFilteringMode DnsFilterMode { get; set; }
        public bool IsTapDriverInstalled { get; private set; }
        internal TrafficOptimizerConfig TrafficOptimizerConfig { get; private set; }
        internal DnsMonitoringConfig DnsMonitoringConfig { get; private set; }
        public ReadOnlyObservableCollection<ILocation> Locations { get; }
        public IConnectionInfo ActiveConnectionInformation { get; private set; }

        public NetworkGeolocation CurrentNetworkGeolocation
        {
            get
            {
                var info = ActiveConnectionInformation;
                var coordinate = (info?.Location as Region)?.GeoCoordinate;
                return coordinate == null ? null : new NetworkGeolocation { IPAddress = info.ServerIp, Latitude = coordinate.Latitude, Longitude = coordinate.Longitude };
            }
        }

        public event ConnectionStatusChangedHandler VpnConnectionStatusChanged;
        public event SDKEventHandler<ConnectionStatus> BeforeConnectionStateFiltersApplied;
        public event SDKEventHandler<AuthenticationStatus> AuthenticationStatusChanged;
        public event SDKEventHandler<RefreshLocationListStatus> LocationsRefreshStatusChanged;
        public event SDKEventHandler<OperationStatus> TapDeviceInstallationStatusChanged;
#pragma warning disable CS0067 // this stand-in has no network errors to report
        public event SDKEventHandler<ISDKError> ErrorRaised;
#pragma warning restore CS0067

        public Task Login(string username, string password)
        {
            return LogIn(Data("account").FirstOrDefault(a => a[1] == username && a[2] == password), "Invalid username or password.");
        }

        public async Task<AuthenticationResult> LoginWithAuthTokens(string accessToken, string refreshToken)
        {
            await LogIn(Data("account").FirstOrDefault(a => a[3] == accessToken), "Invalid authentication token.");
            return new AuthenticationResult();
        }

        async Task LogIn(string[] account, string failure)
        {
            AuthenticationStatusChanged?.Invoke(this, AuthenticationStatus.InProgress);
            if (account == null)
            {
                AuthenticationStatusChanged?.Invoke(this, AuthenticationStatus.NotAuthenticated);
                throw new AuthenticationException(failure);
            }
            User = new User { VpnCredential = new NetworkCredential(account[1], account[2]), EmailAddress = account[1] };
            AuthenticationStatusChanged?.Invoke(this, AuthenticationStatus.Authenticated);
            await RefreshServerInfo();
        }

        public async Task Logout()
        {
            User = null;
            locations.Clear();
        }

        public async Task RefreshServerInfo()
        {
            LocationsRefreshStatusChanged?.Invoke(this, RefreshLocationListStatus.InProgress);
            locations.Clear();
            foreach (var l in User == null ? new string[0][] : Data("location"))
            {
                locations.Add(new Region
                {
                    Id = l[1],
                    CountryCode = l[2],
                    City = l[3],
                    Load = l[4].Length > 0 ? int.Parse(l[4]) : (int?)null,
                    GeoCoordinate = l[5].Length > 0 ? new GeoCoordinate { Latitude = Number(l[5]), Longitude = Number(l[6]) } : null,
                    AvailableProtocols = l[7].Split(',').Select(p => (NetworkConnectionType)Enum.Parse(typeof(NetworkConnectionType), p)).ToList(),
                    ServerAddress = IPAddress.Parse(l[8])
                });
            }
            LocationsRefreshStatusChanged?.Invoke(this, RefreshLocationListStatus.Completed);
        }

        public async Task Connect(ILocation location, IConnectionConfiguration configuration, CancellationToken cancellationToken = default)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }
            if (status != ConnectionStatus.DISCONNECTED)
            {
                throw new BaseSDKException(ErrorType.AlreadyConnected, "A VPN connection is already active.");
            }
            cancellationToken.ThrowIfCancellationRequested();
            SetStatus(ConnectionStatus.CONNECTING);
            var automatic = configuration.ConnectionType == NetworkConnectionType.AUTOMATIC;
            ActiveConnectionInformation = new ConnectionInfo
            {
                Sdk = this,
                Location = location,
                ServerIp = (location as Region)?.ServerAddress,
                Protocol = automatic ? location.AvailableProtocols.First() : configuration.ConnectionType,
                IsAutomaticProtocolUsed = automatic
            };
            SetStatus(ConnectionStatus.CONNECTED);
        }

        public Task Connect(ILocation location, List<IConnectionConfiguration> configurations, CancellationToken cancellationToken = default)
        {
            var offered = configurations.FirstOrDefault(c => location.AvailableProtocols.Contains(c.ConnectionType));
            if (offered == null)
            {
                throw new ArgumentException($"Location {location.Id} offers none of the given protocols.", nameof(configurations));
            }
            return Connect(location, offered, cancellationToken);
        }

        public async Task Disconnect()
        {
            if (status == ConnectionStatus.DISCONNECTED)
            {
                return;
            }
            SetStatus(ConnectionStatus.DISCONNECTING);
            ActiveConnectionInformation = null;
            SetStatus(ConnectionStatus.DISCONNECTED);
        }

        public async Task<bool> SaveAccountMetadata(Dictionary<string, string> metadata)
        {
            if (!(User is User user))
            {
                return false;
            }
            user.Metadata = new Dictionary<string, string>(metadata);
            return true;
        }

        public void SetTrafficOptimizerConfig(TrafficOptimizerConfig config)
        {
            TrafficOptimizerConfig = config;
        }

        public void SetDnsMonitorConfig(DnsMonitoringConfig config)
        {
            DnsMonitoringConfig = config;
        }

        public async Task<DriverInstallResult> InstallTapDriver()
        {
            IsTapDriverInstalled = true;
            TapDeviceInstallationStatusChanged?.Invoke(this, OperationStatus.Completed);
            return DriverInstallResult.Success;
        }

        public async Task<DriverUninstallResult> UninstallTapDriver()
        {
            IsTapDriverInstalled = false;
            TapDeviceInstallationStatusChanged?.Invoke(this, OperationStatus.Completed);
            return DriverUninstallResult.Success;
        }

        /// <summary>
        /// There is no split tunnel driver service here, so there is nothing to stop or remove.
        /// </summary>
        public bool StopSplitTunnelDriverService(bool wait) => true;

        public bool UninstallSplitTunnelDriverService(bool wait) => true;

        public void Dispose()
        {
            IsDisposed = true;
        }

        void SetStatus(ConnectionStatus next)
        {
            var previous = status;
            status = next;
            BeforeConnectionStateFiltersApplied?.Invoke(this, next);
            VpnConnectionStatusChanged?.Invoke(this, previous, next);
        }

        static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        static IEnumerable<string[]> Data(string kind)
        {
            var path = Path.Combine(Path.GetDirectoryName(typeof(Sdk).Assembly.Location), "VpnSDK.data");
            return File.ReadAllLines(path).Where(l => l.StartsWith(kind + "|")).Select(l => l.Split('|')).ToList();
        }
    }

    internal class User : IUser
    {
        public NetworkCredential VpnCredential { get; set; }
        public string EmailAddress { get; set; }
        public DateTime? AccessTokenExpiry => null;
        public DateTime? SubscriptionExpiry => null;
        public Dictionary<string, string> Metadata { get; set; }
    }

    internal class Region : IRegion, IServer
    {
        public string Id { get; set; }
        public string CountryCode { get; set; }
        public string City { get; set; }
        public List<NetworkConnectionType> AvailableProtocols { get; set; }
        public int? Load { get; set; }
        public GeoCoordinate GeoCoordinate { get; set; }
        public IPAddress ServerAddress { get; set; }
    }

    internal class ConnectionInfo : IConnectionInfo
    {
        public Sdk Sdk { get; set; }
        public ILocation Location { get; set; }
        public IPAddress ServerIp { get; set; }
        public NetworkConnectionType Protocol { get; set; }
        public bool IsAutomaticProtocolUsed { get; set; }
        public bool IsKillKwitchOn => Sdk.AllowOnlyVPNConnectivity;
        public bool IsLanTrafficAllowed => Sdk.AllowLANTraffic;
        public bool IsDnsProtected => !Sdk.DisableDNSLeakProtection;
        public bool IsIPv6Protected => !Sdk.DisableIPv6LeakProtection;
    }
}
