// Stand-in for the vendor's VPN SDK: its data classes, with only the members the project's files call.
using System.Net;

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
}
