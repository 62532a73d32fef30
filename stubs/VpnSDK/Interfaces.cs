// Stand-in for the vendor's VPN SDK: its interfaces, with only the members the project's files call.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using VpnSDK.DTO;
using VpnSDK.Enums;

namespace VpnSDK.Interfaces
{
    public delegate void ConnectionStatusChangedHandler(ISDK sender, ConnectionStatus previous, ConnectionStatus current);

    public interface ISDK : IDisposable
    {
        IUser User { get; }
        bool IsDisposed { get; }
        bool IsConnected { get; }
        bool IsConnecting { get; }
        bool IsDisconnecting { get; }
        bool AllowOnlyVPNConnectivity { get; set; }
        bool AllowLANTraffic { get; set; }
        ReadOnlyObservableCollection<ILocation> Locations { get; }
        IConnectionInfo ActiveConnectionInformation { get; }
        NetworkGeolocation CurrentNetworkGeolocation { get; }

        event ConnectionStatusChangedHandler VpnConnectionStatusChanged;

        Task Login(string username, string password);
        Task Logout();
        Task RefreshServerInfo();
        Task Connect(ILocation location, IConnectionConfiguration configuration, CancellationToken cancellationToken = default);
        Task Disconnect();
    }

    public interface IUser
    {
        NetworkCredential VpnCredential { get; }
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
    }
}
