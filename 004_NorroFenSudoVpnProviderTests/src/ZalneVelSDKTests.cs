/*
 * Tests obrovo's ZalneVelSDK as the native client drives it. A mocked ISdkEventsToCpp receives the
 * status events, while each call's VpnSdkResultWl, its out message and the state of the underlying
 * SDK, read through SDK(), are checked. Every test starts from a new wrapper logged in with
 * Alice's tokens, and the wrapper is disposed afterwards. The private OnException is invoked
 * through reflection to check how exceptions, including aggregate and inner exceptions, become
 * result codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using Moq;
using NUnit.Framework;
using obrovo;
using VpnSDK;
using VpnSDK.Common.Enums;
using VpnSDK.Enums;

namespace NorroFen.SudoVpnProviderTests
{
    /// <summary>
    /// obrovo's wrapper as the native client drives it, over the VpnSDK stand-in and its data.
    /// </summary>
    [TestFixture]
    public class ZalneVelSDKTests
    {
        /// <summary>
        /// One empty list is passed as each of Connect's three list arguments.
        /// </summary>
        static readonly List<string> none = new List<string>();

        Mock<ISdkEventsToCpp> client;
        ZalneVelSDK sdk;
        /// <summary>
        /// Holds the out message of the latest call, which some tests check.
        /// </summary>
        string message;

        [SetUp]
        public void CreateAndLogIn()
        {
            client = new Mock<ISdkEventsToCpp>();
            sdk = new ZalneVelSDK("key", "@example", "tests", "adapter", false, client.Object);
            // If this login fails, every test fails during setup, before its own body runs.
            Assert.That(sdk.Login("alice-access-token", "alice-refresh-token", out message), Is.EqualTo(VpnSdkResultWl.Ok));
        }

        [TearDown]
        public void Dispose() => sdk.Dispose();

        /// <summary>
        /// Fixes the cipher to AES_128_CBC, the flag to false and the lists to empty, so tests vary
        /// only the location, the proxy and the protocol.
        /// </summary>
        VpnSdkResultWl Connect(string location, string proxy, Protocol protocol) =>
            sdk.Connect(location, proxy, protocol, Cipher.AES_128_CBC, false, none, none, none, out message);

        [Test]
        public void Login_And_Logout_With_Tokens()
        {
            Assert.That(sdk.IsLoggedIn(), Is.True);
            Assert.That(sdk.Logout(out message), Is.EqualTo(VpnSdkResultWl.Ok));
            Assert.That(sdk.IsLoggedIn(), Is.False);

            // An unknown token gives ApiAuthenticationError and leaves the wrapper logged out.
            Assert.That(sdk.Login("unknown-token", "unknown-refresh", out message), Is.EqualTo(VpnSdkResultWl.ApiAuthenticationError));
            Assert.That(sdk.IsLoggedIn(), Is.False);
        }

        [Test]
        public void GetCountriesAvailable_Lists_The_Locations_Offering_The_Protocol()
        {
            var locations = new List<Location>();
            Assert.That(sdk.GetCountriesAvailable(NetworkConnectionType.OpenVpnProtocol, locations, out message), Is.EqualTo(VpnSdkResultWl.Ok));
            Assert.That(locations.Select(l => l.CityCode), Is.EqualTo(new[] { "us-nyc", "bestavailable", "uk-lon", "au-syd" }));
            Assert.That(locations[2].CityName, Is.EqualTo("London"));
            Assert.That(locations[2].Load, Is.EqualTo(50));
        }

        [Test]
        public void Connect_Reports_Each_Status_And_Turns_The_Kill_Switch_On_Until_Disconnect()
        {
            // The events are checked right after Connect returns, so the wrapper must report both
            // transitions before Connect itself returns.
            Assert.That(Connect("de-fra", "", Protocol.Wireguard), Is.EqualTo(VpnSdkResultWl.Ok));

            client.Verify(x => x.OnVpnConnectionStatusChanged(ConnectionStatus.Disconnected, ConnectionStatus.Connecting, DisconnectError.None, ""));
            client.Verify(x => x.OnVpnConnectionStatusChanged(ConnectionStatus.Connecting, ConnectionStatus.Connected, DisconnectError.None, ""));
            var connection = sdk.SDK().ActiveConnectionInformation;
            Assert.That(connection.Location.Id, Is.EqualTo("de-fra"));
            Assert.That(connection.Protocol, Is.EqualTo(NetworkConnectionType.Wireguard));
            bool killSwitch = false;
            sdk.GetKillSwitch(ref killSwitch, out message);
            Assert.That(killSwitch, Is.True);

            // With false, disconnecting also turns the kill switch off, as the second
            // GetKillSwitch call shows.
            Assert.That(sdk.Disconnect(false, out message), Is.EqualTo(VpnSdkResultWl.Ok));
            client.Verify(x => x.OnVpnConnectionStatusChanged(ConnectionStatus.Disconnecting, ConnectionStatus.Disconnected, DisconnectError.None, ""));
            sdk.GetKillSwitch(ref killSwitch, out message);
            Assert.That(killSwitch, Is.False);
        }

        [Test]
        public void Disconnect_Keeps_The_Kill_Switch_When_Asked()
        {
            // "us" is a country-level code. The result is not checked here; only the kill switch
            // after disconnecting is.
            Connect("us", "", Protocol.IKEv2);
            Assert.That(sdk.Disconnect(true, out message), Is.EqualTo(VpnSdkResultWl.Ok));
            // With true, Disconnect leaves AllowOnlyVPNConnectivity on.
            Assert.That(sdk.SDK().AllowOnlyVPNConnectivity, Is.True);
        }

        [Test]
        public void Connect_Takes_Auto_As_Best_Available_And_Refuses_Unknown_Locations_And_Double_Hop_Over_IKEv2()
        {
            Assert.That(Connect("nowhere", "", Protocol.Automatic), Is.EqualTo(VpnSdkResultWl.LocationNotFound));
            Assert.That(message, Is.EqualTo("Location nowhere not found"));
            // An unknown proxy location is refused the same way as an unknown main location.
            Assert.That(Connect("de", "nowhere", Protocol.Wireguard), Is.EqualTo(VpnSdkResultWl.LocationNotFound));
            // Double hop over IKEv2 is refused before any connection is made, so the SDK is still
            // disconnected after all three failed attempts.
            Assert.That(Connect("de", "us", Protocol.IKEv2), Is.EqualTo(VpnSdkResultWl.DoubleHopNotSupported));
            Assert.That(sdk.SDK().IsConnected, Is.False);

            // "auto" is translated to the location id "bestavailable".
            Assert.That(Connect("auto", "", Protocol.Automatic), Is.EqualTo(VpnSdkResultWl.Ok));
            Assert.That(sdk.SDK().ActiveConnectionInformation.Location.Id, Is.EqualTo("bestavailable"));
        }

        [Test]
        public void Connect_With_Double_Hop_Uses_The_First_Protocol_The_Location_Offers()
        {
            Assert.That(Connect("au-syd", "auto", Protocol.Automatic), Is.EqualTo(VpnSdkResultWl.Ok));
            Assert.That(sdk.SDK().ActiveConnectionInformation.Protocol, Is.EqualTo(NetworkConnectionType.OpenVpnProtocol));
        }

        [Test]
        public void Split_Tunnelling_Turns_Off_Only_When_Both_Lists_Are_Empty()
        {
            // Setting apps and then empty domains leaves split tunnelling on. It turns off only
            // after the second sequence below empties both lists.
            sdk.SetSplitTunnelingApps(new List<string> { @"C:\Apps\chat.exe" }, out message);
            sdk.SetSplitTunnelingDomains(new List<string>(), out message);
            Assert.That(sdk.SDK().IsSplitTunnelEnabled, Is.True);
            Assert.That(sdk.SDK().SplitTunnelMode, Is.EqualTo(SplitTunnelMode.Enabled));

            sdk.SetSplitTunnelingDomains(new List<string> { "example.com" }, out message);
            sdk.SetSplitTunnelingApps(new List<string>(), out message);
            Assert.That(sdk.SDK().IsSplitTunnelEnabled, Is.True);
            // Each domain that is added covers all of its subdomains.
            Assert.That(sdk.SDK().SplitTunnelAllowedDomains.Single().IncludeAllSubdomains, Is.True);

            sdk.SetSplitTunnelingDomains(new List<string>(), out message);
            Assert.That(sdk.SDK().IsSplitTunnelEnabled, Is.False);
            Assert.That(sdk.SDK().SplitTunnelMode, Is.EqualTo(SplitTunnelMode.Disabled));
        }

        [Test]
        public void SetAdsTrackersEnabled_Saves_Metadata_Only_For_A_Logged_In_Account()
        {
            // The first argument switches DNS filtering. Calls with false as the second argument
            // succeed while logged in, and the call with true after logout gives Error.
            Assert.That(sdk.SetAdsTrackersEnabled(true, false, out message), Is.EqualTo(VpnSdkResultWl.Ok));
            Assert.That(sdk.SDK().DnsFilterMode, Is.EqualTo(DnsFilteringMode.Enabled));
            Assert.That(sdk.SetAdsTrackersEnabled(false, false, out message), Is.EqualTo(VpnSdkResultWl.Ok));
            Assert.That(sdk.SDK().DnsFilterMode, Is.EqualTo(DnsFilteringMode.Disabled));

            sdk.Logout(out message);
            Assert.That(sdk.SetAdsTrackersEnabled(false, true, out message), Is.EqualTo(VpnSdkResultWl.Error));
        }

        [Test]
        public void Drivers_Dns_Monitor_And_Waits()
        {
            // Installing and uninstalling the TAP driver are expected to return code 1000, not Ok,
            // while still changing IsTapDriverInstalled.
            Assert.That(sdk.InstallTapDriver(out message), Is.EqualTo((VpnSdkResultWl)1000));
            Assert.That(sdk.SDK().IsTapDriverInstalled, Is.True);
            Assert.That(sdk.UninstallTapDriver(out message), Is.EqualTo((VpnSdkResultWl)1000));
            Assert.That(sdk.SDK().IsTapDriverInstalled, Is.False);
            Assert.That(sdk.StopSplitTunnelingDriver(out message), Is.EqualTo(VpnSdkResultWl.Ok));
            Assert.That(sdk.UninstallSplitTunnelingDriver(out message), Is.EqualTo(VpnSdkResultWl.Ok));
            Assert.That(sdk.EnableDnsMonitor(true), Is.EqualTo(VpnSdkResultWl.Ok));
            Assert.That(sdk.CancelWaitingAllTasks(), Is.EqualTo(VpnSdkResultWl.Ok));
        }

        /// <summary>Matched by its type name alone, as the API's own exception is.</summary>
        class VpnApiException : Exception
        {
            public VpnApiException(int error) { Error = error; }
            public int Error { get; }
        }

        /// <summary>
        /// Calls the private OnException with null as its second argument, so only the exception
        /// decides the code.
        /// </summary>
        VpnSdkResultWl OnException(Exception e) =>
            (VpnSdkResultWl)typeof(ZalneVelSDK).GetMethod("OnException", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(sdk, new object[] { e, null });

        [Test]
        public void OnException_Maps_Each_Kind_Of_Exception_To_Its_Code()
        {
            var refused = new SocketException((int)SocketError.ConnectionRefused);
            // A socket error becomes its own numeric code; 10061 is the value of
            // SocketError.ConnectionRefused.
            Assert.That(OnException(refused), Is.EqualTo((VpnSdkResultWl)10061));
            Assert.That(OnException(new AuthenticationException("Invalid username or password.")), Is.EqualTo(VpnSdkResultWl.ApiAuthenticationError));
            Assert.That(OnException(new VpnApiException(1)), Is.EqualTo(VpnSdkResultWl.UnknownApiError));
            Assert.That(OnException(new OperationCanceledException()), Is.EqualTo(VpnSdkResultWl.OperationCanceled));
            Assert.That(OnException(new InvalidOperationException()), Is.EqualTo(VpnSdkResultWl.Exception));

            // In an AggregateException, only the first inner exception decides the code, so the
            // same two exceptions in the other order give different results.
            Assert.That(OnException(new AggregateException(new InvalidOperationException(), refused)), Is.EqualTo(VpnSdkResultWl.Exception));
            Assert.That(OnException(new AggregateException(refused, new InvalidOperationException())), Is.EqualTo((VpnSdkResultWl)10061));
        }

        [Test]
        public void OnException_Takes_The_Inner_Code_Unless_It_Is_Generic()
        {
            var refused = new SocketException((int)SocketError.ConnectionRefused);
            // A generic outer exception takes its inner exception's code.
            // OperationCanceledException keeps its own code whatever it wraps.
            Assert.That(OnException(new InvalidOperationException("outer", refused)), Is.EqualTo((VpnSdkResultWl)10061));
            Assert.That(OnException(new OperationCanceledException("outer", new VpnApiException(0))), Is.EqualTo(VpnSdkResultWl.OperationCanceled));
            Assert.That(OnException(new OperationCanceledException("outer", new InvalidOperationException())), Is.EqualTo(VpnSdkResultWl.OperationCanceled));
        }
    }
}
