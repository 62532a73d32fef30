// Example client application of Backend.UserApi: with the backend's address and an account from its
// command line, it logs in and calls each user route once, printing the main fields of each answer.
using System;
using System.Linq;
using System.Net;
using Backend.UserApi;
using Backend.UserApi.Misc;
using Backend.UserApi.Model.Nodes;
using Backend.UserApi.Parameters;
using Backend.UserApi.Responses;

namespace BackendClient
{
    class Program
    {
        /// <summary>
        /// Exits with 2 on a usage error, 1 when login fails and 0 otherwise. Each call blocks on
        /// .Result, so a faulted task throws an AggregateException and ends the program.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: BackendClient.exe <backend address> <login> <password>");
                return 2;
            }
            IBackendService backend = new BackendService(new Uri(args[0]));
            backend.UseProxy = false;

            // The carrier and device names are fixed; only the login and password come from the
            // command line.
            var login = backend.LoginAsync(new LoginParams("example-carrier", "example-device", args[1], args[2], AuthenticationMethod.Anonymous)).Result;
            // Prints before the success check, so a failed login still shows its Result and Error.
            Print("login", login, $"user {login.UserId} {login.Name}, carrier {login.CarrierId}");
            if (!login.IsSuccess)
            {
                return 1;
            }
            var token = login.AccessToken;
            // The carrier carries the access token and is what the nodes, locations, bypass and
            // rules calls take instead of the bare token.
            var carrier = new Carrier(login.CarrierId, login.CarrierName, token);

            var current = backend.CurrentAsync(new CurrentParams(token)).Result;
            Print("current", current, $"{current.Name}, devices {current.ActivatedDevices}/{current.DevicesLimit}, sessions {current.ActiveSessions}/{current.SessionsLimit}");
            var nodes = backend.NodesAsync(new NodesParams(carrier)).Result;
            Print("nodes", nodes, string.Join(", ", nodes.VpnNodes.Select(n => n.ServerRepresentation)));
            var locations = backend.LocationsAsync(new LocationsParams(carrier)).Result;
            Print("locations", locations, string.Join(", ", locations.Locations.Select(l => $"{l.Name} ({l.Description})")));
            // First() throws if nodes lists no country, so the calls below need at least one.
            var country = nodes.VpnCountries.First();
            var credentials = backend.CredentialsAsync(new CredentialsParams(token, country.CountryCode)).Result;
            Print("credentials", credentials, $"{credentials.Name} {credentials.Ip}:{credentials.Port} {credentials.ProtocolType} user {credentials.UserName}");
            var provide = backend.ProvideAsync(new ProvideParams(token, country)).Result;
            Print("provide " + country.CountryCode, provide, $"{string.Join(", ", provide.ProvidedServers.Select(s => s.Name + " " + s.Address))}, {provide.ProtocolType}, until {provide.ExpireTime:u}");
            var server = provide.ProvidedServers.First();
            // Two GUIDs give 32 bytes, which Base64 turns into a 44-character string of the same
            // form as a WireGuard public key; no matching private key is kept.
            var publicKey = Convert.ToBase64String(Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).ToArray());
            // server.Address is used both as the host and as a parsed IP address, so it must be an
            // IP literal or IPAddress.Parse throws.
            var session = backend.WireguardConnectAsync(new WireguardConnectParams(server.Address, IPAddress.Parse(server.Address), publicKey)).Result;
            Console.WriteLine($"wireguard connect: session {session.SessionId}, server key {session.ServerPublicKey}, {session.InternalIP}/{session.InternalIPLength} via {session.ConnectIP}:{session.ConnectPort}, ttl {session.TTL}");
            // The update and disconnect calls reuse the session id from connect, so they must come
            // after it and in this order.
            var update = backend.WireguardUpdateAsync(new WireguardSessionParams(server.Address, session.SessionId)).Result;
            Console.WriteLine($"wireguard update: ttl {update.TTL}");
            Console.WriteLine($"wireguard disconnect: {backend.WireguardDisconnectAsync(new WireguardSessionParams(server.Address, session.SessionId)).Result}");
            var counters = backend.CountersAsync(new CountersParams(token, args[1])).Result;
            Print("counters", counters, $"rx {counters.Rx}, tx {counters.Tx}");
            var traffic = backend.RemainingTrafficAsync(new RemainingTrafficParams(token)).Result;
            Print("remaining traffic", traffic, $"{traffic.TrafficRemaining} of {traffic.TrafficLimit}, unlimited {traffic.IsUnlimited}");
            var config = backend.ConfigAsync().Result;
            Print("config", config, string.Join(", ", config.Config.Select(c => c.Key + "=" + c.Value)));
            var remoteConfig = backend.RemoteConfigAsync(new RemoteConfigParams(token)).Result;
            Print("remote config", remoteConfig, $"version {remoteConfig.CurrentVersion}, bypass list {remoteConfig.ByPassHash}, networks list {remoteConfig.ClientNetworksListHash}");
            // The bypass and rules calls take the hashes that the remote config just returned.
            var bypass = backend.BypassDomainsAsync(new BypassDomainsParams(carrier, server, remoteConfig.ByPassHash)).Result;
            Console.WriteLine($"bypass domains: {string.Join(", ", bypass.Domains)}");
            var rules = backend.NetworkRulesAsync(new NetworkRulesParams(carrier, server, remoteConfig.ClientNetworksListHash)).Result;
            Console.WriteLine($"network rules: {rules.Rules.Trim()}");
            var isVpn = backend.IsVpnAsync().Result;
            Print("is VPN", isVpn, $"connected {isVpn.IsConnected}");
            var feedback = backend.FeedbackAsync(new FeedbackParams(token, "Works well.")).Result;
            Print("feedback", feedback, "");
            var logout = backend.LogoutAsync(new LogoutParams(token)).Result;
            Print("logout", logout, "");
            return 0;
        }

        /// <summary>
        /// Prints the Error only when it is non-null, and prints the call's own fields only on
        /// success.
        /// </summary>
        static void Print(string call, BaseResponse response, string fields)
        {
            Console.WriteLine($"{call}: IsSuccess {response.IsSuccess}, Result {response.Result}{(response.Error != null ? ", Error " + response.Error : "")}");
            if (response.IsSuccess)
            {
                Console.WriteLine("  " + fields);
            }
        }
    }
}
