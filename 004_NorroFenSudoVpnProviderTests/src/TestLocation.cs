/*
 * A fixed location with literal values for tests, offering only the WireGuard UDP protocol and
 * reporting its ping from a settable property.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using VpnSDK.Enums;
using VpnSDK.Interfaces;

namespace NorroFen.SudoVpnProviderTests
{
    public class TestLocation : ILocation, INotifyPropertyChanged
    {
        public List<NetworkConnectionType> AvailableProtocols { get; set; } = new List<NetworkConnectionType> { NetworkConnectionType.WireGuardUdp };
        public string City { get; set; } = "Test City";
        public string CityCode { get; set; } = "TCY";
        public string Country { get; set; } = "Testland";
        public string CountryCode { get; set; } = "TL";
        public string Id { get; set; } = "test-location-001";
        public ushort? PingMs { get; set; } = 42;
        public string SearchName { get; set; } = "Test Search";

        /// <summary>
        /// Ping returns an already-completed task holding PingMs, which is 42 by default, with no
        /// network call; set PingMs to change the result or to make it null.
        /// </summary>
        public Task<ushort?> Ping()
        {
            return Task.FromResult(PingMs);
        }

        /// <summary>
        /// Nothing raises this event, and the auto-property setters do not notify.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
