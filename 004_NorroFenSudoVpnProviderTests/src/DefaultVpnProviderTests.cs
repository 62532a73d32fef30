using Moq;
using Moq.Language;
using Moq.Language.Flow;
using NUnit.Framework;
using Serilog;
using Serilog.Events;
using NorroFen.SudoVpnProviderExe;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading;
using VpnSDK;
using VpnSDK.Interfaces;

namespace NorroFen.SudoVpnProviderTests
{
    /// <summary>
    /// Test the <see cref="DefaultVpnProvider"/> class.
    /// </summary>
    [TestFixture]
    public class DefaultVpnProviderTests
    {
        DefaultVpnProvider defaultVpnProvider;
        /// <summary>
        /// Shared token in the form "1:ZALNEVEL:{json}"; the JSON carries an API key, auth suffix,
        /// username and password so Connect has complete input to parse before it reaches the
        /// mocked engine.
        /// </summary>
        private const string accessToken = "1:ZALNEVEL:{ \"clientApiKey\": \"1234\", \"authSuffix\": \"@telravio\", \"username\": \"tester\", \"password\": \"testing\"}";

        Mock<ISDK> isdkMock;
        SudoVpnProvider vpnProvider;

        /// <summary>
        /// Setup data to be used for each test case.
        /// </summary>
        [SetUp]
        public void SetupBeforeEachTest()
        {
            //start each test with a fake ISDK object
            SudoVpnProvider.Instance.Provider = null;
            isdkMock = new Mock<ISDK>();
            defaultVpnProvider = new DefaultVpnProvider();
            vpnProvider = SudoVpnProvider.Instance;
            // Every test after this point talks to the mock through the singleton; a test that
            // needs the "not initialized" path must set Provider back to null itself.
            vpnProvider.Provider = isdkMock.Object;
            Mock<IUser> userMock = new Mock<IUser>();
            // The mock user hands back fixed credentials so that code reading User.VpnCredential
            // during Connect gets a value instead of null.
            userMock.Setup(x => x.VpnCredential).Returns(new NetworkCredential("tester", "testing"));
            _ = isdkMock.Setup(x => x.User).Returns(userMock.Object);
        }

        /// <summary>
        /// Test if Connect fails if no account token is specified.
        /// </summary>
        [Test]
        public void Connect_Throws_When_No_AccessToken()
        {
            string accessToken = "";
            // A fresh provider is built here, but the singleton still holds the mock from setup,
            // so this only checks that an empty token is rejected as ArgumentNullException before
            // any engine call.
            DefaultVpnProvider defaultVpnProvider = new DefaultVpnProvider();
            _ = Assert.Throws<ArgumentNullException>(() => { defaultVpnProvider.Connect(accessToken, null); });
        }

        /// <summary>
        /// Test if Connect fails if the protocol is not supported.
        /// </summary>
        [Test]
        public void Connect_Throws_When_Protocol_Not_Supported()
        {
            string accessToken = "1:ZALNEVEL:{}";
            // Protocol value 2 is cast straight from an integer and is expected to fall outside
            // what Connect accepts, which must surface as ProtocolNotSupportedException.
            SudoVpnConfiguration config = new SudoVpnConfiguration { Protocol = (SudoVpnProtocol)2 };

            DefaultVpnProvider defaultVpnProvider = new DefaultVpnProvider();
            _ = Assert.Throws<ProtocolNotSupportedException>(() => { defaultVpnProvider.Connect(accessToken, config); });
        }

        /// <summary>
        /// Test if Connect fails if provider is already connected.
        /// </summary>
        [Test]
        public void Connect_Throws_If_Already_Connected()
        {
            // Only IsConnected is set up; IsConnecting keeps Moq's default of false, so the
            // already-connected check alone has to trigger the exception.
            _ = isdkMock.Setup(x => x.IsConnected).Returns(true);
            _ = Assert.Throws<VpnAlreadyConnectedException>(() => { defaultVpnProvider.Connect(accessToken, null); });
        }

        /// <summary>
        /// Test if Connect fails if provider is already connecting.
        /// </summary>
        [Test]
        public void Connect_Throws_If_Already_Connecting()
        {
            // IsConnected keeps Moq's default of false here, so this covers the in-progress state
            // on its own.
            _ = isdkMock.Setup(x => x.IsConnecting).Returns(true);
            _ = Assert.Throws<VpnAlreadyConnectingException>(() => { defaultVpnProvider.Connect(accessToken, null); });
        }

        /// <summary>
        /// Test if Connect sets the connected date if successful.
        /// </summary>
        [Test]
        public void Connect_Can_Make_Successful_Connection()
        {
            _ = isdkMock.Setup(x => x.IsConnected).Returns(false);
            _ = isdkMock.Setup(x => x.IsConnecting).Returns(false);
            // The first Connect argument is matched as null because no server is passed in, so the
            // location lookup is expected to hand null to the engine.
            isdkMock.Setup(x => x.Connect(null, It.IsAny<IConnectionConfiguration>(), It.IsAny<CancellationToken>())).Verifiable();
            defaultVpnProvider.Connect(accessToken, null);
            isdkMock.Verify(x => x.Connect(null, It.IsAny<IConnectionConfiguration>(), It.IsAny<CancellationToken>()), Times.Once);
            // ConnectedDate is stored on the singleton rather than on DefaultVpnProvider, so the
            // assertion reads it from vpnProvider.
            Assert.That(vpnProvider.ConnectedDate.HasValue);
        }

        /// <summary>
        /// Test if Connect sets the connected date if successful when server is null.
        /// </summary>
        [Test]
        public void Connect_Can_Make_Successful_Connection_With_Null_Server()
        {
            // IkeV2 is treated as a supported protocol; with no server in the config, the engine
            // must still be called with a null location.
            SudoVpnConfiguration config = new SudoVpnConfiguration { Protocol = SudoVpnProtocol.IKEv2 };
            _ = isdkMock.Setup(x => x.IsConnected).Returns(false);
            _ = isdkMock.Setup(x => x.IsConnecting).Returns(false);
            isdkMock.Setup(x => x.Connect(null, It.IsAny<IConnectionConfiguration>(), It.IsAny<CancellationToken>())).Verifiable();
            defaultVpnProvider.Connect(accessToken, config);
            isdkMock.Verify(x => x.Connect(null, It.IsAny<IConnectionConfiguration>(), It.IsAny<CancellationToken>()), Times.Once);
            Assert.That(vpnProvider.ConnectedDate.HasValue);
        }

        /// <summary>
        /// Test if Connect fails if credentials are invalid.
        /// </summary>
        [Test]
        public void Connect_Throws_When_Invalid_Credentials()
        {
            // This mock is created and thrown away, and IUser comes from the setup method's mock
            // until the Verifiable call below replaces that setup.
            new Mock<IUser>();
            vpnProvider.Provider = isdkMock.Object;
            _ = isdkMock.Setup(x => x.IsConnected).Returns(false);
            isdkMock.Setup(x => x.User).Verifiable();
            // An AuthenticationException raised by the engine must be turned into the component's
            // own VpnAuthenticationException, not passed through unchanged.
            _ = isdkMock.Setup(x => x.Connect(null, It.IsAny<IConnectionConfiguration>(), It.IsAny<CancellationToken>())).Throws(new AuthenticationException("Invalid username or password."));
            _ = Assert.Throws<VpnAuthenticationException>(() => { defaultVpnProvider.Connect(accessToken, null); });
        }

        /// <summary>
        /// Test if Connect fails if api key is invalid.
        /// </summary>
        [Test]
        public void Connect_Throws_When_Invalid_ApiKey()
        {
            string accessToken = DefaultVpnProviderTests.accessToken;
            _ = isdkMock.Setup(x => x.IsConnected).Returns(false);
            // An APIException from the engine must come out as VpnApiKeyException, so callers can
            // tell a bad key apart from bad credentials.
            _ = isdkMock.Setup(x => x.Connect(null, It.IsAny<IConnectionConfiguration>(), It.IsAny<CancellationToken>())).Throws(new APIException("Invalid API request."));
            _ = Assert.Throws<VpnApiKeyException>(() => { defaultVpnProvider.Connect(accessToken, null); });
        }

        /// <summary>
        /// Test if ListServers fails if no account token is specified.
        /// </summary>
        [Test]
        public void ListServers_Throws_When_No_AccessToken()
        {
            string accessToken = "";
            // RemoteOnly is chosen so the missing-token check would have to run before any cache
            // lookup.
            TestListServerOptions options = new TestListServerOptions
            {
                CachePolicy = CachePolicy.RemoteOnly
            };
            _ = Assert.Throws<ArgumentNullException>(() => { defaultVpnProvider.ListServers(accessToken, options); });
        }

        /// <summary>
        /// Test if GetConfiguration returns the server country as an ISO code.
        /// </summary>
        [Test]
        public void GetConfiguration_Returns_Country_As_ISO_Code()
        {
            TestConnectionInfo testConnectionInfo = new TestConnectionInfo();

            _ = isdkMock.Setup(x => x.ActiveConnectionInformation).Returns(testConnectionInfo);
            _ = isdkMock.Setup(x => x.IsConnected).Returns(true);

            // The country must be returned exactly as the code from the connection info, with no
            // conversion to a name, and only while IsConnected is true.
            Assert.That(defaultVpnProvider.GetConfiguration(accessToken).Server.Country == testConnectionInfo.Location.CountryCode);
        }

        /// <summary>
        /// Test if SetKillSwitch correctly converts NorroFen configurations to/from SDK configurations.
        /// </summary>
        [Test]
        public void SetKillSwitch_Converts_To_Correct_Booleans()
        {
            // IsDisposed is set to true and SetKillSwitchOptions is still expected to set the
            // flags, so these setters must not depend on the engine being live.
            _ = isdkMock.Setup(x => x.IsDisposed).Returns(true);
            TestKillSwitchOptions disabled = new TestKillSwitchOptions { KillSwitchPolicy = KillSwitchPolicy.AllowAllConnected };
            TestKillSwitchOptions onlyLan = new TestKillSwitchOptions { KillSwitchPolicy = KillSwitchPolicy.AllowVpnOrLanConnected };
            TestKillSwitchOptions onlyVpnNoLan = new TestKillSwitchOptions { KillSwitchPolicy = KillSwitchPolicy.AllowVpnConnectedOnly };

            defaultVpnProvider.SetKillSwitchOptions(accessToken, disabled);
            // Disabled maps to AllowOnlyVPNConnectivity = false; AllowLANTraffic is not checked
            // for this policy.
            isdkMock.VerifySet(x => x.AllowOnlyVPNConnectivity = false);
            defaultVpnProvider.SetKillSwitchOptions(accessToken, onlyLan);
            // VerifySet looks at every set made so far, so the only-VPN check counts the second
            // true set, made by that policy after the one made by only-LAN.
            isdkMock.VerifySet(x => x.AllowOnlyVPNConnectivity = true);
            isdkMock.VerifySet(x => x.AllowLANTraffic = true);
            defaultVpnProvider.SetKillSwitchOptions(accessToken, onlyVpnNoLan);
            isdkMock.VerifySet(x => x.AllowOnlyVPNConnectivity = true, Times.Exactly(2));
            // OnlyVpn maps to (true, false) and OnlyLan maps to (true, true).
            isdkMock.VerifySet(x => x.AllowLANTraffic = false);
        }

        /// <summary>
        /// Test if KillSwitchPolicy properly converts from true true.
        /// </summary>
        [Test]
        public void GetKillSwitch_Converts_Correctly_From_True_True()
        {
            _ = isdkMock.Setup(x => x.IsDisposed).Returns(true);
            _ = isdkMock.Setup(x => x.AllowOnlyVPNConnectivity).Returns(true);
            _ = isdkMock.Setup(x => x.AllowLANTraffic).Returns(true);

            // The reverse mapping: (true, true) reads back as OnlyLan.
            Assert.That(defaultVpnProvider.GetKillSwitchOptions(accessToken).KillSwitchPolicy == KillSwitchPolicy.AllowVpnOrLanConnected);
        }

        /// <summary>
        /// Test if KillSwitchPolicy properly converts from true false.
        /// </summary>
        [Test]
        public void GetKillSwitch_Converts_Correctly_From_True_False()
        {
            _ = isdkMock.Setup(x => x.IsDisposed).Returns(true);
            _ = isdkMock.Setup(x => x.AllowOnlyVPNConnectivity).Returns(true);
            _ = isdkMock.Setup(x => x.AllowLANTraffic).Returns(false);

            Assert.That(defaultVpnProvider.GetKillSwitchOptions(accessToken).KillSwitchPolicy == KillSwitchPolicy.AllowVpnConnectedOnly);
        }

        /// <summary>
        /// Test if KillSwitchPolicy properly converts from false true.
        /// </summary>
        [Test]
        public void GetKillSwitch_Converts_Correctly_From_False_True()
        {
            _ = isdkMock.Setup(x => x.IsDisposed).Returns(true);
            _ = isdkMock.Setup(x => x.AllowOnlyVPNConnectivity).Returns(false);
            _ = isdkMock.Setup(x => x.AllowLANTraffic).Returns(true);

            // When only-VPN is false the policy is Disabled whatever the LAN flag holds, so
            // (false, true) and (false, false) both give Disabled.
            Assert.That(defaultVpnProvider.GetKillSwitchOptions(accessToken).KillSwitchPolicy == KillSwitchPolicy.AllowAllConnected);
        }

        /// <summary>
        /// Test if KillSwitchPolicy properly converts from false false.
        /// </summary>
        [Test]
        public void GetKillSwitch_Converts_Correctly_From_False_False()
        {
            _ = isdkMock.Setup(x => x.IsDisposed).Returns(true);
            _ = isdkMock.Setup(x => x.AllowOnlyVPNConnectivity).Returns(false);
            _ = isdkMock.Setup(x => x.AllowLANTraffic).Returns(false);

            Assert.That(defaultVpnProvider.GetKillSwitchOptions(accessToken).KillSwitchPolicy == KillSwitchPolicy.AllowAllConnected);
        }

        /// <summary>
        /// Test if GetConnectedDate returns the maximum date if not connected.
        /// </summary>
        [Test]
        public void GetConnectedDate_Return_Max_When_Not_Connected()
        {
            // With the engine disposed and no connect date, MaxValue stands for "not connected"
            // instead of null or an exception.
            _ = isdkMock.Setup(x => x.IsDisposed).Returns(true);

            Assert.That(defaultVpnProvider.GetConnectedDate(accessToken) == DateTime.MaxValue);
        }

        /// <summary>
        /// Test if GetConnectedDate returns the maximum date if provider not initialized.
        /// </summary>
        [Test]
        public void GetConnectedDate_Return_Max_When_Provider_Not_Initialized()
        {
            // Setup gave the singleton a provider; this test takes it away again.
            vpnProvider.Provider = null;
            Assert.That(defaultVpnProvider.GetConnectedDate(accessToken) == DateTime.MaxValue);
        }

        /// <summary>
        /// Test if GetConnectedDate returns UTC when connect date was set.
        /// </summary>
        [Test]
        public void GetConnectedDate_Return_Date_in_UTC_When_Connected()
        {
            _ = isdkMock.Setup(x => x.IsConnected).Returns(false);
            _ = isdkMock.Setup(x => x.IsConnecting).Returns(false);
            isdkMock.Setup(x => x.Connect(null, It.IsAny<IConnectionConfiguration>(), It.IsAny<CancellationToken>())).Verifiable();
            defaultVpnProvider.Connect(accessToken, null);
            isdkMock.Verify(x => x.Connect(null, It.IsAny<IConnectionConfiguration>(), It.IsAny<CancellationToken>()), Times.Once);
            Assert.That(vpnProvider.ConnectedDate.HasValue);
            // IsConnected is switched to true only after Connect, because Connect throws if it
            // already sees a connected engine.
            _ = isdkMock.Setup(x => x.IsConnected).Returns(true);
            DateTime currentDate = defaultVpnProvider.GetConnectedDate(accessToken);
            DateTime localTime = DateTime.Now;
            // The window runs from five minutes before to one minute after now, converted to UTC;
            // a value kept in local time would fall outside it in any timezone offset from UTC by
            // more than a minute.
            Assert.That(currentDate > localTime.AddMinutes(-5).ToUniversalTime() && currentDate < localTime.AddMinutes(1).ToUniversalTime());
        }

        /// <summary>
        /// Test if Disconnect fails if already disconnecting.
        /// </summary>
        [Test]
        public void Disconnect_Throws_When_Is_Disconnecting()
        {
            // The disconnecting check must win even though IsConnected is false by default, or the
            // "already disconnected" exception would be thrown instead.
            _ = isdkMock.Setup(x => x.IsDisconnecting).Returns(true);
            _ = Assert.Throws<VpnAlreadyDisconnectingException>(() => { defaultVpnProvider.Disconnect(); });
        }

        /// <summary>
        /// Test if Disconnect fails if not connected or connecting.
        /// </summary>
        [Test]
        public void Disconnect_Throws_When_Not_Connected_Or_Connecting()
        {
            // With IsConnected and IsConnecting at their default false, Disconnect must refuse
            // rather than call the engine.
            _ = isdkMock.Setup(x => x.IsDisposed).Returns(true);
            _ = Assert.Throws<VpnAlreadyDisconnectedException>(() => { defaultVpnProvider.Disconnect(); });
        }

        /// <summary>
        /// Test if Disconnect fails if Sudo Vpn Provider not initialized.
        /// </summary>
        [Test]
        public void Disconnect_Throws_When_Provider_Not_Initialized()
        {
            DefaultVpnProvider defaultVpnProvider = new DefaultVpnProvider();
            // The provider is cleared after setup has assigned the mock, so the not-initialized
            // check is reached before any engine state is read.
            SudoVpnProvider.Instance.Provider = null;
            _ = Assert.Throws<ProviderNotInitializedException>(() => { defaultVpnProvider.Disconnect(); });
        }

        /// <summary>
        /// Test if Disconnect clears connected date.
        /// </summary>
        [Test]
        public void Disconnect_Clears_ConnectedDate()
        {
            _ = isdkMock.Setup(x => x.IsConnected).Returns(true);
            isdkMock.Setup(x => x.Disconnect()).Verifiable();
            // The date is seeded by hand so that the test only checks that Disconnect clears it.
            vpnProvider.ConnectedDate = DateTime.Now;
            defaultVpnProvider.Disconnect();
            Assert.That(!vpnProvider.ConnectedDate.HasValue);
        }

        /// <summary>
        /// Test if GetLocation returns the matching SDK location if only region is provided.
        /// </summary>
        [Test]
        public void GetLocation_Gets_By_Region_Only()
        {
            // With no country given, the match is on region against City alone.
            SudoVpnServer server = new SudoVpnServer { Region = "Warsaw" };
            ReadOnlyObservableCollection<ILocation> locations = new ReadOnlyObservableCollection<ILocation>(new ObservableCollection<ILocation>(new List<ILocation>
            {
                new VpnLocation { CountryCode = "US", City = "Chicago" },
                new VpnLocation { CountryCode = "DE", City = "Frankfurst" },
                new VpnLocation { CountryCode = "AU", City = "Melbourne" },
                new VpnLocation { CountryCode = "UK", City = "London" },
                new VpnLocation { CountryCode = "PL", City = "Warsaw" }
            }));
            _ = isdkMock.Setup(x => x.Locations).Returns(locations);

            ILocation location = defaultVpnProvider.GetLocation(server);
            Assert.IsNotNull(location);
            Assert.That(location.CountryCode == "PL");
            Assert.That(location.City == "Warsaw");
        }

        /// <summary>
        /// Test if GetLocation returns the matching SDK location if only country is provided using Alias.
        /// </summary>
        [Test]
        public void GetLocation_Gets_By_Country_Only_Using_Alias()
        {
            // "GB" has to resolve to the engine's "UK" code; a plain string compare would find
            // nothing in this list.
            SudoVpnServer server = new SudoVpnServer { Country = "GB" };
            ReadOnlyObservableCollection<ILocation> locations = new ReadOnlyObservableCollection<ILocation>(new ObservableCollection<ILocation>(new List<ILocation>
            {
                new VpnLocation { CountryCode = "US", City = "Chicago" },
                new VpnLocation { CountryCode = "DE", City = "Frankfurst" },
                new VpnLocation { CountryCode = "AU", City = "Melbourne" },
                new VpnLocation { CountryCode = "UK", City = "London" },
                new VpnLocation { CountryCode = "PL", City = "Warsaw" }
            }));
            _ = isdkMock.Setup(x => x.Locations).Returns(locations);

            ILocation location = defaultVpnProvider.GetLocation(server);
            Assert.IsNotNull(location);
            //Expecting UK when GB alias used
            Assert.That(location.CountryCode == "UK");
            Assert.That(location.City == "London");
            //now test reverse, i.e. location to server
            SudoVpnServer newServer = location.ToSudoVpnServer();
            Assert.IsNotNull(newServer);
            //Expecting alias GB again
            Assert.That(newServer.Country == "GB");
            Assert.That(newServer.Region == "London");
        }

        /// <summary>
        /// Test if GetLocation returns the matching SDK location if only country is provided.
        /// </summary>
        [Test]
        public void GetLocation_Gets_By_Country_Only()
        {
            SudoVpnServer server = new SudoVpnServer { Country = "DE" };
            ReadOnlyObservableCollection<ILocation> locations = new ReadOnlyObservableCollection<ILocation>(new ObservableCollection<ILocation>(new List<ILocation>
            {
                new VpnLocation { CountryCode = "US", City = "Chicago" },
                new VpnLocation { CountryCode = "DE", City = "Frankfurst" },
                new VpnLocation { CountryCode = "AU", City = "Melbourne" },
                new VpnLocation { CountryCode = "UK", City = "London" },
                new VpnLocation { CountryCode = "PL", City = "Warsaw" }
            }));
            _ = isdkMock.Setup(x => x.Locations).Returns(locations);

            ILocation location = defaultVpnProvider.GetLocation(server);
            Assert.IsNotNull(location);
            Assert.That(location.CountryCode == "DE");
            Assert.That(location.City == "Frankfurst");
        }

        /// <summary>
        /// Test if GetLocation returns the matching SDK location if country and region are provided.
        /// </summary>
        [Test]
        public void GetLocation_Gets_By_Country_And_Region()
        {
            // There are two AU entries, so region has to narrow the country match; country alone
            // would give Sydney or Melbourne depending on order.
            SudoVpnServer server = new SudoVpnServer { Country = "AU", Region = "Melbourne" };
            ReadOnlyObservableCollection<ILocation> locations = new ReadOnlyObservableCollection<ILocation>(new ObservableCollection<ILocation>(new List<ILocation>
            {
                new VpnLocation { CountryCode = "US", City = "Chicago" },
                new VpnLocation { CountryCode = "DE", City = "Frankfurst" },
                new VpnLocation { CountryCode = "AU", City = "Melbourne"},
                new VpnLocation { CountryCode = "AU", City = "Sydney" },
                new VpnLocation { CountryCode = "UK", City = "London" },
                new VpnLocation { CountryCode = "PL", City = "Warsaw" }
            }));
            _ = isdkMock.Setup(x => x.Locations).Returns(locations);

            ILocation location = defaultVpnProvider.GetLocation(server);
            Assert.IsNotNull(location);
            Assert.That(location.CountryCode == "AU");
            Assert.That(location.City == "Melbourne");
        }

        /// <summary>
        /// Test if GetLocation returns the matching SDK location if country and region are provided using Alias.
        /// </summary>
        [Test]
        public void GetLocation_Gets_By_Country_And_Region_Using_Alias()
        {
            // Both the alias and the region filter must apply together to pick Manchester over
            // London.
            SudoVpnServer server = new SudoVpnServer { Country = "GB", Region = "Manchester" };
            ReadOnlyObservableCollection<ILocation> locations = new ReadOnlyObservableCollection<ILocation>(new ObservableCollection<ILocation>(new List<ILocation>
            {
                new VpnLocation { CountryCode = "US", City = "Chicago" },
                new VpnLocation { CountryCode = "DE", City = "Frankfurst" },
                new VpnLocation { CountryCode = "AU", City = "Melbourne"},
                new VpnLocation { CountryCode = "AU", City = "Sydney" },
                new VpnLocation { CountryCode = "UK", City = "London" },
                new VpnLocation { CountryCode = "UK", City = "Manchester"},
                new VpnLocation { CountryCode = "PL", City = "Warsaw" }
            }));
            _ = isdkMock.Setup(x => x.Locations).Returns(locations);

            ILocation location = defaultVpnProvider.GetLocation(server);
            Assert.IsNotNull(location);
            Assert.That(location.CountryCode == "UK");
            Assert.That(location.City == "Manchester");
        }

        /// <summary>
        /// Test if GetLocation returns the matching SDK location if no country or region are provided.
        /// </summary>
        [Test]
        public void GetLocation_Returns_First_When_No_Country_Or_Region()
        {
            // With neither field set, the first location in list order is returned, not null.
            SudoVpnServer server = new SudoVpnServer { Country = null, Region = null };
            ReadOnlyObservableCollection<ILocation> locations = new ReadOnlyObservableCollection<ILocation>(new ObservableCollection<ILocation>(new List<ILocation>
            {
                new VpnLocation { CountryCode = "US", City = "Chicago" },
                new VpnLocation { CountryCode = "DE", City = "Frankfurst" },
                new VpnLocation { CountryCode = "AU", City = "Melbourne"},
                new VpnLocation { CountryCode = "AU", City = "Sydney" },
                new VpnLocation { CountryCode = "UK", City = "London" },
                new VpnLocation { CountryCode = "PL", City = "Warsaw" }
            }));
            _ = isdkMock.Setup(x => x.Locations).Returns(locations);

            ILocation location = defaultVpnProvider.GetLocation(server);
            Assert.IsNotNull(location);
            Assert.That(location.CountryCode == "US");
            Assert.That(location.City == "Chicago");
        }

        /// <summary>
        /// Test if Subscribe, fails, logs and returns false when subscribe command has missing parameters.
        /// </summary>
        [Test]
        public void Subscribe_Returns_False_When_Missing_Parameters()
        {
            var logMock = new Mock<ILogger>();
            logMock.Setup((x) => x.IsEnabled(LogEventLevel.Warning)).Returns(true);
            logMock.Setup((x) => x.IsEnabled(LogEventLevel.Error)).Returns(true);
            // Log.Logger is a static global, so this replacement stays in place for later tests in
            // the same run.
            Log.Logger = logMock.Object;
            Assert.IsTrue(Log.IsEnabled(LogEventLevel.Warning), "Warning level logging should be enabled for this test.");
            Assert.IsTrue(Log.IsEnabled(LogEventLevel.Error), "Error level logging should be enabled for this test.");
            // The provider is built after the logger swap so any logger it captures is the mock.
            defaultVpnProvider = new DefaultVpnProvider();
            string serverId = "<not empty>";
            string serverName = "<not empty>";
            Assert.IsFalse(defaultVpnProvider.Subscribe(string.Empty, serverName, new FakeConnectionStatusCallback()));
            Assert.IsFalse(defaultVpnProvider.Subscribe(serverId, string.Empty, new FakeConnectionStatusCallback()));
            Assert.IsFalse(defaultVpnProvider.Subscribe(string.Empty, string.Empty, new FakeConnectionStatusCallback()));
            // An empty id or name must be rejected before the callback's type is checked, so the
            // COM-object error is never logged.
            logMock.Verify(x => x.Write(LogEventLevel.Error, "callback is not a COM object"), Times.Never);
        }

        /// <summary>
        /// Test if Subscribe, fails, logs and returns false when subscribe command has null callback.
        /// </summary>
        [Test]
        public void Subscribe_Returns_False_When_Null_Callback()
        {
            var logMock = new Mock<ILogger>();
            logMock.Setup((x) => x.IsEnabled(LogEventLevel.Warning)).Returns(true);
            logMock.Setup((x) => x.IsEnabled(LogEventLevel.Error)).Returns(true);
            Log.Logger = logMock.Object;
            defaultVpnProvider = new DefaultVpnProvider();
            string serverId = "<not empty>";
            string serverName = "<not empty>";
            Assert.IsFalse(defaultVpnProvider.Subscribe(serverId, serverName, null));
            // A null callback must give exactly one warning with this exact message template;
            // changing the text breaks this check.
            logMock.Verify(x => x.Write(LogEventLevel.Warning, "Subscribe failed: callback was null."), Times.Once);
        }
    }
}
