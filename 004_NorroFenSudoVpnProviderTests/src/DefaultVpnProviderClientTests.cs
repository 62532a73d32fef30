/*
 * Tests DefaultVpnProvider through the calls a client makes: listing servers, connecting and
 * disconnecting, reading status, switching users, unsubscribing callbacks and turning SDK
 * exceptions into VPN exceptions. All of these work on the shared SudoVpnProvider.Instance, which
 * is cleared before each test, so an SDK built in one test does not carry into the next. A test
 * either puts a Moq ISDK into Instance.Provider or lets the provider build its own SDK from the
 * token. Callback holders are put directly into the private _callbackHolders list, and the status
 * handler is bound by its name AnnounceStatusUpdate, so renaming either one breaks these tests.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using Moq;
using NUnit.Framework;
using NorroFen.SudoVpnProviderExe;
using VpnSDK;
using VpnSDK.Interfaces;

namespace NorroFen.SudoVpnProviderTests
{
    /// <summary>
    /// DefaultVpnProvider's jobs as a COM client calls them. Where no mock is set, the provider
    /// creates the SDK itself (SudoVpnProvider.EnsuredProvider), which here is the VpnSDK stand-in
    /// with the accounts and locations of its VpnSDK.data.
    /// </summary>
    [TestFixture]
    public class DefaultVpnProviderClientTests
    {
        /// <summary>
        /// Both tokens share the "1:ZALNEVEL:" prefix and the same key and suffix, and differ only
        /// in their username and password. That difference is what makes EnsuredProvider treat the
        /// second token as another user.
        /// </summary>
        const string aliceToken = "1:ZALNEVEL:{\"clientApiKey\": \"key\", \"authSuffix\": \"@example\", \"username\": \"alice\", \"password\": \"alice-pass\"}";
        const string bobToken = "1:ZALNEVEL:{\"clientApiKey\": \"key\", \"authSuffix\": \"@example\", \"username\": \"bob\", \"password\": \"bob-pass\"}";

        DefaultVpnProvider provider;

        [SetUp]
        public void StartWithoutSdk()
        {
            // Instance is a process-wide singleton, so this clears the SDK and connected date that
            // an earlier test may have left behind.
            SudoVpnProvider.Instance.Provider = null;
            SudoVpnProvider.Instance.ConnectedDate = null;
            provider = new DefaultVpnProvider();
        }

        [Test]
        public void ListServers_Leaves_Out_Locations_Without_Country_Or_City_And_Gives_UK_As_GB()
        {
            var servers = provider.ListServers(aliceToken, new ListServersOptions { CachePolicy = CachePolicy.CacheOnly });

            Assert.That(servers.Select(s => s.Country + "/" + s.Region),
                Is.EqualTo(new[] { "US/New York", "DE/Frankfurt", "GB/London", "AU/Melbourne", "AU/Sydney" }));
            // Index 2 is the GB/London entry in the list above.
            Assert.That(servers[2].Coordinates.Latitude, Is.EqualTo(51.51));
        }

        [Test]
        public void ListServers_Refreshes_Server_Info_Only_For_RemoteOnly()
        {
            var user = new Mock<IUser>();
            user.Setup(x => x.VpnCredential).Returns(new NetworkCredential("alice", "alice-pass"));
            var sdk = new Mock<ISDK>();
            sdk.Setup(x => x.User).Returns(user.Object);
            SudoVpnProvider.Instance.Provider = sdk.Object;
            // An empty location list leaves ListServers nothing to map, so the test only counts
            // the RefreshServerInfo calls.
            sdk.Setup(x => x.Locations).Returns(new ReadOnlyObservableCollection<ILocation>(new ObservableCollection<ILocation>()));

            provider.ListServers(aliceToken, new ListServersOptions { CachePolicy = CachePolicy.CacheOnly });
            // CacheOnly must answer from the SDK's current data without refreshing it.
            sdk.Verify(x => x.RefreshServerInfo(), Times.Never);
            provider.ListServers(aliceToken, new ListServersOptions { CachePolicy = CachePolicy.RemoteOnly });
            sdk.Verify(x => x.RefreshServerInfo(), Times.Once);
        }

        [Test]
        public void Connect_Logs_In_And_Connects_To_The_Chosen_Country_And_City()
        {
            var configuration = new SudoVpnConfiguration
            {
                Protocol = SudoVpnProtocol.WireGuard,
                Server = new SudoVpnServer { Country = "GB", Region = "London" }
            };

            provider.Connect(aliceToken, configuration);

            Assert.That(SudoVpnProvider.Instance.Provider.User.VpnCredential.UserName, Is.EqualTo("alice"));
            var active = provider.GetConfiguration(aliceToken);
            Assert.That(active.Protocol, Is.EqualTo(SudoVpnProtocol.WireGuard));
            Assert.That(active.Server.Country, Is.EqualTo("GB"));
            Assert.That(active.Server.Region, Is.EqualTo("London"));
            Assert.That(active.Server.IpAddress, Is.EqualTo("127.0.0.5"));
            // The test only requires a date other than DateTime.MaxValue, which shows that Connect
            // recorded a connected date.
            Assert.That(provider.GetConnectedDate(aliceToken), Is.Not.EqualTo(DateTime.MaxValue));
            // Disconnects so the SDK that this test created is not left connected.
            provider.Disconnect();
        }

        [Test]
        public void GetConnectionStatus_Follows_The_Connection_And_Reports_Error_For_A_Bad_Token()
        {
            Assert.That(provider.GetConnectionStatus(aliceToken), Is.EqualTo(SudoVpnConnectionStatus.Disconnected));
            provider.Connect(aliceToken);
            Assert.That(provider.GetConnectionStatus(aliceToken), Is.EqualTo(SudoVpnConnectionStatus.Connected));
            provider.Disconnect();
            Assert.That(provider.GetConnectionStatus(aliceToken), Is.EqualTo(SudoVpnConnectionStatus.Disconnected));

            // A token whose JSON holds no account gives the Error status instead of an exception.
            Assert.That(provider.GetConnectionStatus("1:ZALNEVEL:{}"), Is.EqualTo(SudoVpnConnectionStatus.Error));
        }

        [Test]
        public void EnsuredProvider_Logs_Out_Disconnects_And_Logs_In_Again_For_Another_User()
        {
            provider.Connect(aliceToken);
            var aliceSdk = SudoVpnProvider.Instance.Provider;
            // The same user's token returns the SDK that already exists rather than building a new
            // one.
            Assert.That(SudoVpnProvider.EnsuredProvider(aliceToken), Is.SameAs(aliceSdk));

            // Bob's token must log Alice out and disconnect her SDK before a new SDK is logged in
            // as Bob.
            var bobSdk = SudoVpnProvider.EnsuredProvider(bobToken);

            Assert.That(bobSdk, Is.Not.SameAs(aliceSdk));
            Assert.That(aliceSdk.User, Is.Null);
            Assert.That(aliceSdk.IsConnected, Is.False);
            Assert.That(bobSdk.User.VpnCredential.UserName, Is.EqualTo("bob"));
        }

        [Test]
        public void Unsubscribe_Removes_One_Id_And_UnsubscribeAll_Disposes_Every_Holder()
        {
            var first = Holder("First");
            var second = Holder("Second");
            var third = Holder("Third");
            // The third holder throws from Dispose, which shows that one failing holder does not
            // stop UnsubscribeAll from disposing the rest.
            third.Setup(x => x.Dispose()).Throws(new InvalidOperationException());
            var holders = CallbackHolders();
            // The holders are added in the order first, third, second, so the assertion below also
            // checks that the remaining holders keep their order.
            holders.AddRange(new[] { first.Object, third.Object, second.Object });

            // Uses "FIRST" against the Id "First", so Id matching ignores case. The "unknown" call
            // below matches no holder and must neither throw nor remove anything.
            provider.Unsubscribe("FIRST");
            provider.Unsubscribe("unknown");

            first.Verify(x => x.Dispose(), Times.Once);
            Assert.That(holders, Is.EqualTo(new[] { third.Object, second.Object }));

            provider.UnsubscribeAll();

            // The second holder comes after the throwing third one, yet it is still disposed and
            // the list still ends up empty.
            second.Verify(x => x.Dispose(), Times.Once);
            Assert.That(holders, Is.Empty);
        }

        /// <summary>
        /// The provider's status handler is raised as the SDK's VpnConnectionStatusChanged raises it;
        /// its task is done once the dead holder has left the list.
        /// </summary>
        [Test]
        public void Status_Change_Reaches_Every_Callback_And_Drops_Only_Holders_Of_Dead_Clients()
        {
            var live = new Mock<IConnectionStatusCallback>();
            var liveHolder = Holder("Live", live.Object);
            var dead = new Mock<IConnectionStatusCallback>();
            // Only this COMException marks a client as dead; the failing holder below throws an
            // ordinary exception and must stay in the list.
            dead.Setup(x => x.OnStatusChanged(It.IsAny<SudoVpnConnectionStatus>()))
                .Throws(new System.Runtime.InteropServices.COMException("RPC server unavailable", -2147023174));
            var deadHolder = Holder("Dead", dead.Object);
            var failing = new Mock<IConnectionStatusCallback>();
            failing.Setup(x => x.OnStatusChanged(It.IsAny<SudoVpnConnectionStatus>())).Throws(new InvalidOperationException());
            var failingHolder = Holder("Failing", failing.Object);
            var holders = CallbackHolders();
            holders.AddRange(new[] { failingHolder.Object, deadHolder.Object, liveHolder.Object });
            // Binds the provider's private handler by name to the SDK's delegate type, so the test
            // can raise it the way the SDK would.
            var statusChanged = (ConnectionStatusChangedHandler)Delegate.CreateDelegate(
                typeof(ConnectionStatusChangedHandler), provider, "AnnounceStatusUpdate");

            // The SDK's CONNECTING to CONNECTED change must reach each client as
            // SudoVpnConnectionStatus.Connected.
            statusChanged(Mock.Of<ISDK>(), VpnSDK.Enums.ConnectionStatus.CONNECTING, VpnSDK.Enums.ConnectionStatus.CONNECTED);

            // Polls every 20 ms for up to 5 s, because the handler's work finishes only after it
            // returns.
            Assert.That(() => holders.Contains(deadHolder.Object), Is.False.After(5000, 20));
            live.Verify(x => x.OnStatusChanged(SudoVpnConnectionStatus.Connected), Times.Once);
            deadHolder.Verify(x => x.Dispose(), Times.Once);
            // Of the three holders, only the dead one is removed; the failing and live holders
            // remain in their original order.
            Assert.That(holders, Is.EqualTo(new[] { failingHolder.Object, liveHolder.Object }));
            failingHolder.Verify(x => x.Dispose(), Times.Never);
        }

        [Test]
        public void ToVpnException_Tells_Rate_Limiting_And_Api_Key_Errors_Apart()
        {
            // The mapping is decided by the exception's type and message text. The rate-limit and
            // API-key messages get their own exception types, and any other message falls back to
            // the general one.
            Assert.That(new AuthenticationException("API requests are currently being rate limited due to too many invalid requests.").ToVpnException(),
                Is.TypeOf<VpnRateLimitedException>());
            Assert.That(new AuthenticationException("Invalid username or password.").ToVpnException(), Is.TypeOf<VpnAuthenticationException>());
            Assert.That(new APIException("Invalid API Key.").ToVpnException(), Is.TypeOf<VpnApiKeyException>());
            Assert.That(new APIException("Server error.").ToVpnException(), Is.TypeOf<VpnException>());
        }

        /// <summary>
        /// Builds a mocked holder with a fixed Id whose Retrieve returns the given callback, or
        /// null when none is given.
        /// </summary>
        static Mock<IComCallbackHolder<IConnectionStatusCallback>> Holder(string id, IConnectionStatusCallback callback = null)
        {
            var holder = new Mock<IComCallbackHolder<IConnectionStatusCallback>>();
            holder.Setup(x => x.Id).Returns(id);
            holder.Setup(x => x.Retrieve()).Returns(callback);
            return holder;
        }

        /// <summary>
        /// Reads the provider's private list itself rather than a copy, so the holders added in a
        /// test are the ones the provider sees.
        /// </summary>
        List<IComCallbackHolder<IConnectionStatusCallback>> CallbackHolders() =>
            (List<IComCallbackHolder<IConnectionStatusCallback>>)typeof(DefaultVpnProvider)
                .GetField("_callbackHolders", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(provider);
    }
}
