/*
 * Runs BackendService against a local BackendServer.exe process, started once per fixture on a
 * free loopback port, and checks each API call's parsed response against the fixed data that
 * server returns. The order of setup matters. The port is picked and the process started, and its
 * first output line is awaited before any test runs. Each test then gets a fresh service, logged
 * in, with the access token and a Carrier built from the login answer. Some tests reach private
 * static query builders of BackendServiceProxy by reflection. Two tests depend on the HTTP client
 * manager's 25-second timeout and on its shared static list of resolved backend addresses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Backend.UserApi;
using Backend.UserApi.Extensions;
using Backend.UserApi.Misc;
using Backend.UserApi.Model.Enums;
using Backend.UserApi.Model.Nodes;
using Backend.UserApi.Parameters;
using Backend.UserApi.Proxies;
using Backend.UserApi.Responses;
using NUnit.Framework;
using ProtocolType = Backend.UserApi.Misc.ProtocolType;

namespace NorroFen.SudoVpnProviderTests
{
    /// <summary>
    /// BackendService's calls against the backend stand-in, started here on a free port.
    /// </summary>
    [TestFixture]
    public class BackendServiceTests
    {
        Process server;
        int port;
        IBackendService backend;
        Carrier carrier;
        string token;

        /// <summary>
        /// Launches the executable that sits beside the test assembly under mono, with the port as
        /// its only argument; ReadLine on the redirected output blocks until the process prints its
        /// first line, and the fixture waits for that line before going on.
        /// </summary>
        static Process StartBackend(int port)
        {
            var exe = Path.Combine(Path.GetDirectoryName(typeof(BackendServiceTests).Assembly.Location), "BackendServer.exe");
            var process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {port}") { UseShellExecute = false, RedirectStandardOutput = true });
            process.StandardOutput.ReadLine();
            return process;
        }

        /// <summary>
        /// Binding to port 0 lets the operating system choose an unused loopback port, which is
        /// read back from the endpoint and released again for the server to bind.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Runs once before all tests, so every test shares one server process and port.
        /// </summary>
        [OneTimeSetUp]
        public void StartStandIn()
        {
            port = FreePort();
            server = StartBackend(port);
        }

        /// <summary>
        /// Kill ends the process without a graceful shutdown, once after all tests.
        /// </summary>
        [OneTimeTearDown]
        public void StopStandIn()
        {
            server.Kill();
        }

        /// <summary>
        /// Runs before every test: a new service with proxy use off points at the local server, and
        /// .Result blocks until the anonymous login completes so its token and carrier are ready.
        /// </summary>
        [SetUp]
        public void LogIn()
        {
            backend = new BackendService(new Uri($"http://127.0.0.1:{port}/")) { UseProxy = false };
            var login = backend.LoginAsync(new LoginParams("example-carrier", "device", "alice", "alice-pass", AuthenticationMethod.Anonymous)).Result;
            token = login.AccessToken;
            // The carrier holds the token, so nodes and locations built from it carry the same
            // credentials.
            carrier = new Carrier(login.CarrierId, login.CarrierName, token);
        }

        [Test]
        public void Login_Verify_Logout()
        {
            var login = backend.LoginAsync(new LoginParams("example-carrier", "device", "bob", "bob-pass", null)).Result;
            Assert.That(login.IsSuccess, Is.True);
            Assert.That(login.Name, Is.EqualTo("Bob"));
            Assert.That(login.CarrierId, Is.EqualTo("example-carrier"));
            Assert.That(backend.VerifyAsync(new VerifyParams(login.AccessToken)).Result.Result, Is.EqualTo(ResponseResult.Ok));

            // Verify accepts the fresh token, and after logout the same token is answered
            // NotAuthorized, so logout ends the session on the server.
            Assert.That(backend.LogoutAsync(new LogoutParams(login.AccessToken)).Result.IsSuccess, Is.True);
            Assert.That(backend.VerifyAsync(new VerifyParams(login.AccessToken)).Result.Result, Is.EqualTo(ResponseResult.NotAuthorized));

            // A wrong password comes back as a failed response carrying the server's message, not
            // as an exception.
            var refused = backend.LoginAsync(new LoginParams("example-carrier", "device", "bob", "wrong", null)).Result;
            Assert.That(refused.IsSuccess, Is.False);
            Assert.That(refused.Error, Is.EqualTo("Wrong login or password."));
        }

        [Test]
        public void Calls_Without_A_Valid_Token_Are_Not_Authorized()
        {
            // A token the server did not issue gets NotAuthorized, and Error holds the raw result
            // code.
            var current = backend.CurrentAsync(new CurrentParams("expired")).Result;
            Assert.That(current.IsSuccess, Is.False);
            Assert.That(current.Result, Is.EqualTo(ResponseResult.NotAuthorized));
            Assert.That(current.Error, Is.EqualTo("NOT_AUTHORIZED"));
        }

        [Test]
        public void Current_User_And_Purchase()
        {
            var current = backend.CurrentAsync(new CurrentParams(token)).Result;
            Assert.That(current.Name, Is.EqualTo("Alice"));
            Assert.That(current.UserId, Is.EqualTo(1001));
            Assert.That(current.SessionsLimit, Is.EqualTo(2));

            var purchase = backend.PurchaseAsync(new PurchaseParams(token, "order-1")).Result;
            Assert.That(purchase.IsPurchased, Is.False);
        }

        [Test]
        public void Nodes_And_Locations_Carry_Their_Carrier()
        {
            // Nodes keep the server's order, and each node holds the very Carrier passed in
            // NodesParams, because NodesResponseMapper is built from it.
            var nodes = backend.NodesAsync(new NodesParams(carrier)).Result;
            Assert.That(nodes.VpnNodes.Select(n => n.ServerRepresentation), Is.EqualTo(new[] { "US", "DE", "GB", "office" }));
            Assert.That(nodes.VpnNodes.All(n => n.Carrier == carrier));
            Assert.That(nodes.VpnCountries[0].Servers, Is.EqualTo(2));

            var locations = backend.LocationsAsync(new LocationsParams(carrier)).Result;
            Assert.That(locations.Locations.Select(l => l.Name), Is.EqualTo(new[] { "streaming", "privacy" }));
            Assert.That(locations.Profiles.Single().Label.Description, Is.EqualTo("Blocks adult content"));
            Assert.That(locations.VpnCustomLocations.All(l => l.Carrier == carrier));
        }

        [Test]
        public void Credentials_And_Provide_For_Each_Kind_Of_Node()
        {
            // Credentials for DE give one address and the shared OpenVpnUdp instance, compared by
            // reference.
            var credentials = backend.CredentialsAsync(new CredentialsParams(token, "DE")).Result;
            Assert.That(credentials.Ip, Is.EqualTo("127.0.0.4"));
            Assert.That(credentials.ProtocolType, Is.SameAs(ProtocolType.OpenVpnUdp));

            // The proxy turns each node kind into different query keys (see the query test below),
            // and the server answers each with its own server list; the one-hour lifetime is
            // checked as expire time minus create time.
            var country = backend.ProvideAsync(new ProvideParams(token, new VpnServerCountry(carrier, "US", 2))).Result;
            Assert.That(country.ProvidedServers.Select(s => s.Name), Is.EqualTo(new[] { "us-nyc-1", "us-chi-1" }));
            Assert.That(country.ProtocolType, Is.SameAs(ProtocolType.Wireguard));
            Assert.That(country.ExpireTime - country.CreateTime, Is.EqualTo(TimeSpan.FromHours(1)));
            var group = backend.ProvideAsync(new ProvideParams(token, new VpnPrivateGroup(carrier, "office"))).Result;
            Assert.That(group.ProvidedServers.Select(s => s.Name), Is.EqualTo(new[] { "de-fra-1", "gb-lon-1" }));
            // A custom location with no proxy location and optimal off yields a single server in
            // DE.
            var custom = backend.ProvideAsync(new ProvideParams(token, new VpnCustomLocation(carrier, "privacy", null, false))).Result;
            Assert.That(custom.ProvidedServers.Single().Country, Is.EqualTo("DE"));
        }

        [Test]
        public void Counters_And_Remaining_Traffic()
        {
            // Rx and Tx are compared as a tuple of longs; the remaining traffic below is the limit
            // minus their sum, 1048576 + 524288 = 1572864.
            var counters = backend.CountersAsync(new CountersParams(token, "alice")).Result;
            Assert.That((counters.Rx, counters.Tx), Is.EqualTo((1048576L, 524288L)));
            var traffic = backend.RemainingTrafficAsync(new RemainingTrafficParams(token)).Result;
            Assert.That(traffic.TrafficRemaining, Is.EqualTo(10737418240L - 1572864L));
            Assert.That(traffic.IsUnlimited, Is.False);

            // A second account's token reports unlimited traffic, so IsUnlimited follows the
            // account, not the call.
            var bob = backend.LoginAsync(new LoginParams("example-carrier", "device", "bob", "bob-pass", null)).Result;
            Assert.That(backend.RemainingTrafficAsync(new RemainingTrafficParams(bob.AccessToken)).Result.IsUnlimited, Is.True);
        }

        [Test]
        public void Config_Remote_Config_IsVpn_And_Feedback()
        {
            // ConfigAsync and IsVpnAsync take no parameters, and config values arrive as strings.
            Assert.That(backend.ConfigAsync().Result.Config["connection_timeout"], Is.EqualTo("30"));
            var remote = backend.RemoteConfigAsync(new RemoteConfigParams(token)).Result;
            Assert.That(remote.CurrentVersion, Is.EqualTo("2.4.0"));
            Assert.That(remote.SupportEmails, Is.EqualTo(new[] { "support@example.com" }));
            // Only the bypass hash's length is checked here; its value is used as a file key in
            // the remote files test.
            Assert.That(remote.ByPassHash, Has.Length.EqualTo(40));
            Assert.That(backend.IsVpnAsync().Result.IsConnected, Is.False);
            Assert.That(backend.FeedbackAsync(new FeedbackParams(token, "Fine.")).Result.IsSuccess, Is.True);
        }

        [Test]
        public void WireGuard_Session_Connects_Updates_And_Disconnects()
        {
            // Connect sends the client public key as a JSON body to the server address, and the
            // returned session id is reused for update and disconnect.
            var connect = backend.WireguardConnectAsync(new WireguardConnectParams("127.0.0.2", IPAddress.Parse("127.0.0.2"), "client-public-key")).Result;
            Assert.That(connect.SessionId, Is.Not.Empty);
            Assert.That((connect.ConnectIP, connect.ConnectPort, connect.TTL), Is.EqualTo(("127.0.0.2", 51820, 3600L)));

            var session = new WireguardSessionParams("127.0.0.2", connect.SessionId);
            Assert.That(backend.WireguardUpdateAsync(session).Result.TTL, Is.EqualTo(3600));
            Assert.That(backend.WireguardDisconnectAsync(session).Result, Is.True);
            // After disconnect, an update for the same session still answers, with TTL 0 rather
            // than a failure.
            Assert.That(backend.WireguardUpdateAsync(session).Result.TTL, Is.EqualTo(0));
        }

        [Test]
        public void Remote_Files_Are_Fetched_By_The_Hashes_Of_The_Remote_Config()
        {
            // Files are addressed by hash: the bypass hash yields the domain list, the client
            // networks hash yields JSON rules, and asking for bypass domains with the networks
            // hash gives an empty list.
            var remote = backend.RemoteConfigAsync(new RemoteConfigParams(token)).Result;
            var server = new Backend.UserApi.Model.ProvidedServer { Name = "us-nyc-1" };

            var bypass = backend.BypassDomainsAsync(new BypassDomainsParams(carrier, server, remote.ByPassHash)).Result;
            Assert.That(bypass.Domains, Is.EqualTo(new[] { "intranet.example.com", "printer.local", "updates.example.org" }));
            var rules = backend.NetworkRulesAsync(new NetworkRulesParams(carrier, server, remote.ClientNetworksListHash)).Result;
            Assert.That(rules.Rules, Does.StartWith("{\"rules\""));

            Assert.That(backend.BypassDomainsAsync(new BypassDomainsParams(carrier, server, remote.ClientNetworksListHash)).Result.Domains, Is.Empty);
        }

        [Test]
        public void Unreachable_Servers_Give_The_Empty_Answer()
        {
            // When a server cannot be reached, each call gives its empty answer (an empty list,
            // empty rules, a null session id or false) instead of throwing.
            var nowhere = new Backend.UserApi.Model.ProvidedServer { Name = "nowhere" };
            Assert.That(backend.BypassDomainsAsync(new BypassDomainsParams(carrier, nowhere, "hash")).Result.Domains, Is.Empty);
            Assert.That(backend.NetworkRulesAsync(new NetworkRulesParams(carrier, nowhere, "hash")).Result.Rules, Is.Empty);
            Assert.That(backend.WireguardConnectAsync(new WireguardConnectParams("127.0.0.9", IPAddress.Parse("127.0.0.9"), "key")).Result.SessionId, Is.Null);
            Assert.That(backend.WireguardDisconnectAsync(new WireguardSessionParams("127.0.0.9", "session")).Result, Is.False);

            // A server that takes connections and never answers: the request times out (after the
            // manager's 25 seconds).
            Process.Start("kill", $"-STOP {server.Id}").WaitForExit();
            try
            {
                var slow = new Backend.UserApi.Model.ProvidedServer { Name = "us-nyc-1" };
                Assert.That(backend.BypassDomainsAsync(new BypassDomainsParams(carrier, slow, "hash")).Result.Domains, Is.Empty);
            }
            finally
            {
                // Resuming in finally keeps the process usable for the remaining tests and for
                // Kill in teardown, even when the assertion throws.
                Process.Start("kill", $"-CONT {server.Id}").WaitForExit();
            }
        }

        [Test]
        public void Bypass_List_Takes_One_Domain_A_Line()
        {
            // Blank lines are dropped and surrounding spaces trimmed, so mixed CRLF and LF endings
            // leave exactly three domains.
            var list = new Backend.UserApi.Mappers.BypassDomainsResponseMapper().FromResponse("a.example\r\n\r\n  b.example  \nc.example\n");
            Assert.That(list.Domains, Is.EqualTo(new[] { "a.example", "b.example", "c.example" }));
        }

        [Test]
        public void Backend_Address_And_Its_Ips()
        {
            // The address given to the constructor is the current one, and resolving it includes
            // loopback.
            Assert.That(backend.GetCurrentBackendAddress(), Is.EqualTo(new Uri($"http://127.0.0.1:{port}/")));
            Assert.That(backend.GetCurrentBackendAddressIps(), Does.Contain(IPAddress.Loopback));
        }

        /// <summary>
        /// The current address accepts connections and never answers, so the request times out
        /// (after the manager's 25 seconds) and goes on to the next saved address.
        /// </summary>
        [Test]
        public void A_Timed_Out_Request_Moves_To_The_Next_Saved_Address()
        {
            var silent = new TcpListener(IPAddress.Parse("127.0.0.2"), port);
            silent.Start();
            try
            {
                var service = new BackendService(new Uri($"http://127.0.0.2:{port}/")) { UseProxy = false };
                // The resolved address list is static and shared by every service, so entries left
                // by earlier tests are removed, keeping only the silent address before the working
                // one is added.
                HttpClientManager.ResolvedBaseAddressesCollection.RemoveAll(a => a.Address.Host != "127.0.0.2");
                // Saves the working loopback address as the next address to try after the silent
                // one.
                service.ResolveAndSafeBackendAddress(new Uri($"http://127.0.0.1:{port}/"));

                var login = service.LoginAsync(new LoginParams("example-carrier", "device", "alice", "alice-pass", null)).Result;

                Assert.That(login.IsSuccess, Is.True);
                Assert.That(service.GetCurrentBackendAddress().Host, Is.EqualTo("127.0.0.1"));
                // After the timeout, the silent address is gone from the shared list, leaving only
                // the one that answered.
                Assert.That(HttpClientManager.ResolvedBaseAddressesCollection.Select(a => a.Address.Host), Is.EqualTo(new[] { "127.0.0.1" }));
            }
            finally
            {
                silent.Stop();
            }
        }

        [Test]
        public void ResponseParser_Tells_Malformed_Bodies_And_Errors_Apart()
        {
            // A body that is not JSON gives a failed response with a non-empty error instead of
            // throwing.
            var malformed = ResponseParser.Parse<CountersResponse>("<html>");
            Assert.That(malformed.IsSuccess, Is.False);
            Assert.That(malformed.Error, Is.Not.Empty);

            var error = ResponseParser.Parse<CountersResponse>("{\"result\":\"INVALID\",\"error\":\"Bad request.\"}");
            Assert.That((error.IsSuccess, error.Result, error.Error), Is.EqualTo((false, ResponseResult.Invalid, "Bad request.")));

            // An unrecognised result string maps to ResponseResult.None yet counts as success, and
            // fields such as rx are still read.
            var unknown = ResponseParser.Parse<CountersResponse>("{\"result\":\"SOMETHING_NEW\",\"rx\":5}");
            Assert.That((unknown.IsSuccess, unknown.Result, unknown.Rx), Is.EqualTo((true, ResponseResult.None, 5L)));
        }

        /// <summary>
        /// Calls a non-public static method of BackendServiceProxy by name with one argument and
        /// casts its result; if no method has that name, GetMethod returns null and the call
        /// throws.
        /// </summary>
        static List<QueryKeyValue> Query(string method, object argument) =>
            (List<QueryKeyValue>)typeof(BackendServiceProxy).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new[] { argument });

        [Test]
        public void Query_Holds_The_ParamName_Properties_And_The_Nodes_Own_Keys()
        {
            // Only properties marked with ParamName enter the query, so the carrier and device
            // arguments are absent; the ampersand stays raw in the pair and is percent-encoded
            // only when BuildUrlParameters builds the URI.
            var login = Query("GetObjectParams", new LoginParams("c", "d", "alice", "p&w", null));
            Assert.That(login.Select(p => p.Key + "=" + p.Value), Is.EquivalentTo(new[] { "login=alice", "password=p&w" }));
            Assert.That(new Uri("http://h/user/login").BuildUrlParameters(login.ToArray()).Query, Does.Contain("password=p%26w"));

            string Keys(VpnNode node) => string.Join("&", Query("GetNodeExtraParams", node).Select(p => p.Key + "=" + p.Value));
            // An optimal custom location sends proxy_optimal and omits its country, a non-optimal
            // one sends proxy_location, and the optimal location node adds no keys and reports
            // itself automatic.
            Assert.That(Keys(new VpnCustomLocation(carrier, "streaming", "DE", true)), Is.EqualTo("location=streaming&proxy_optimal=True"));
            Assert.That(Keys(new VpnCustomLocation(carrier, "streaming", "DE", false)), Is.EqualTo("location=streaming&proxy_location=DE"));
            Assert.That(Keys(new VpnPrivateGroup(carrier, "office")), Is.EqualTo("private_group=office"));
            Assert.That(Keys(new VpnServerCountry(carrier, "US", 2)), Is.EqualTo("country=US"));
            Assert.That(Keys(new OptimalLocationNode(carrier)), Is.Empty);
            Assert.That(new OptimalLocationNode(carrier).IsAutomatic, Is.True);
        }

        [Test]
        public void AuthenticationMethod_And_ProtocolType_Parse_As_Their_Comments_Say()
        {
            // Authentication method names are parsed regardless of case into the shared static
            // instances, and a null name throws ArgumentNullException.
            Assert.That(AuthenticationMethod.Parse("GITHUB"), Is.SameAs(AuthenticationMethod.GitHub));
            Assert.That(AuthenticationMethod.Parse("SAML").Method, Is.EqualTo("saml"));
            Assert.Throws<ArgumentNullException>(() => AuthenticationMethod.Parse(null));

            // Plain udp maps to OpenVpn rather than OpenVpnUdp, tcp maps to OpenVpnTcp, and an
            // unknown protocol gives null instead of throwing.
            Assert.That(ProtocolType.Parse("udp"), Is.SameAs(ProtocolType.OpenVpn));
            Assert.That(ProtocolType.Parse("TCP"), Is.SameAs(ProtocolType.OpenVpnTcp));
            Assert.That(ProtocolType.Parse("openvpn-udp"), Is.SameAs(ProtocolType.OpenVpnUdp));
            Assert.That(ProtocolType.Parse("pptp"), Is.Null);
        }
    }
}
