// Example native client of obrovo.ZalneVelSDK: it receives the status changes through its own
// ISdkEventsToCpp and makes the calls its command line asks for, printing each result.
using System;
using System.Collections.Generic;
using obrovo;
using VpnSDK.Enums;

namespace ObrovoClient
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: ObrovoClient.exe <access token> <refresh token> <location code|auto> [proxy code] [protocol]");
                return 2;
            }
            // The proxy and protocol are optional; without them the call uses an empty proxy code
            // and Protocol.Automatic.
            var proxyCode = args.Length > 3 ? args[3] : "";
            // Enum.Parse ignores case here, so "wireguard" gives Protocol.Wireguard. An unknown
            // name throws and ends the program.
            var protocol = args.Length > 4 ? (Protocol)Enum.Parse(typeof(Protocol), args[4], true) : Protocol.Automatic;

            // Status changes arrive through StatusPrinter, interleaved with this method's own
            // output.
            using (var sdk = new ZalneVelSDK("example-api-key", "@example", "ObrovoClient", "VPN adapter", false, new StatusPrinter()))
            {
                string message;
                Print("Login", sdk.Login(args[0], args[1], out message), message);
                Console.WriteLine($"IsLoggedIn: {sdk.IsLoggedIn()}");
                var countries = new List<Location>();
                Print("GetCountriesAvailable", sdk.GetCountriesAvailable(NetworkConnectionType.AllProtocols, countries, out message), message);
                foreach (var location in countries)
                {
                    Console.WriteLine($"  {location.CityCode} {location.CountryCode} {location.CityName} load {location.Load}");
                }
                var empty = new List<string>();
                Print("Connect", sdk.Connect(args[2], proxyCode, protocol, Cipher.AES_256_CBC, false, empty, empty, empty, out message), message);
                // ActiveConnectionInformation is checked for null before use, so a failed Connect
                // prints no connection line.
                var connection = sdk.SDK().ActiveConnectionInformation;
                if (connection != null)
                {
                    Console.WriteLine($"  connected to {connection.Location.Id} at {connection.ServerIp} over {connection.Protocol}");
                }
                bool killSwitch = false;
                Print("GetKillSwitch", sdk.GetKillSwitch(ref killSwitch, out message), message);
                Console.WriteLine($"  kill switch: {killSwitch}");
                Print("SetAdsTrackersEnabled", sdk.SetAdsTrackersEnabled(true, true, out message), message);
                Print("Disconnect", sdk.Disconnect(false, out message), message);
                Print("Logout", sdk.Logout(out message), message);
                // Uninit runs before the using block disposes the wrapper.
                sdk.Uninit();
            }
            return 0;
        }

        static void Print(string call, VpnSdkResultWl result, string message)
        {
            // The message is appended in brackets only when it is not empty.
            Console.WriteLine($"{call}: {result}{(string.IsNullOrEmpty(message) ? "" : " (" + message + ")")}");
        }

        class StatusPrinter : ISdkEventsToCpp
        {
            public void OnVpnConnectionStatusChanged(ConnectionStatus previous, ConnectionStatus current, DisconnectError disconnectError, string message)
            {
                // Prints each transition as previous -> current, for example "Connecting ->
                // Connected (None)", and adds the message only when it has text.
                Console.WriteLine($"  status: {previous} -> {current} ({disconnectError}{(message.Length > 0 ? ", " + message : "")})");
            }
        }
    }
}
