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
using VpnSDK.DTO;
using VpnSDK.Enums;
using VpnSDK.Interfaces;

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

        public async Task Login(string username, string password)
        {
            if (!Data("account").Any(a => a[1] == username && a[2] == password))
            {
                throw new AuthenticationException("Invalid username or password.");
            }
            User = new User { VpnCredential = new NetworkCredential(username, password) };
            await RefreshServerInfo();
        }

        public async Task Logout()
        {
            User = null;
            locations.Clear();
        }

        public async Task RefreshServerInfo()
        {
            locations.Clear();
            if (User == null)
            {
                return;
            }
            foreach (var l in Data("location"))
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
                Configuration = configuration
            };
            SetStatus(ConnectionStatus.CONNECTED);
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

        public void Dispose()
        {
            IsDisposed = true;
        }

        void SetStatus(ConnectionStatus next)
        {
            var previous = status;
            status = next;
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
        public IConnectionConfiguration Configuration { get; set; }
        public bool IsKillKwitchOn => Sdk.AllowOnlyVPNConnectivity;
        public bool IsLanTrafficAllowed => Sdk.AllowLANTraffic;
    }
}
