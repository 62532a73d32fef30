/*
 * Exposes a VPN SDK provider to COM clients and turns SDK state and errors into the Sudo* types
 * and exceptions. DefaultVpnProvider gets each token-bearing call, obtains the shared SDK provider
 * through SudoVpnProvider.EnsuredProvider, and records the connection start time on
 * SudoVpnProvider.Instance.ConnectedDate. AccessTokenParser turns a token of the form
 * version:product:json into an AccessToken. It splits the token with a regex, checks the version
 * and product fields, and deserialises the JSON. Status changes go from the SDK's
 * VpnConnectionStatusChanged event through AnnounceStatusUpdate to the COM callbacks that
 * Subscribe stored, in a list that every user locks. ComApartmentScope brackets COM initialisation
 * on the creating thread.
 */
using System.Linq;

namespace NorroFen.SudoVpnProviderExe
{
    /// <summary>
    /// Target of DeserializeToken; the JSON property names are given explicitly, and
    /// DeserializeToken rejects the token unless all four values are non-blank.
    /// </summary>
    public class AccessToken
    {
        [System.Text.Json.Serialization.JsonPropertyNameAttribute("username")]
        public string Username { get; set; }

        [System.Text.Json.Serialization.JsonPropertyNameAttribute("password")]
        public string Password { get; set; }

        [System.Text.Json.Serialization.JsonPropertyNameAttribute("clientApiKey")]
        public string ClientApiKey { get; set; }

        [System.Text.Json.Serialization.JsonPropertyNameAttribute("authSuffix")]
        public string AuthSuffix { get; set; }
    }


    
    /// <summary>
    /// Stateless apart from the shared pattern string, so one instance can parse any number of
    /// tokens; the private helpers run in order unpack, validate, deserialise.
    /// </summary>
    public class AccessTokenParser : NorroFen.SudoVpnProviderExe.IAccessTokenParser
    {
        /// <summary>
        /// The version must be exactly 1 and the product field must equal the fixed literal,
        /// checked in that order. Each failure is logged here and thrown as AccessTokenException.
        /// The outer catch logs every exception again, including JSON errors from DeserializeToken,
        /// and rethrows it unchanged, so callers see the original exception type.
        /// </summary>
        public AccessToken ParseToken(string token)
        {
            try
            {
                var (version, ein, data) = UnpackToken(token);

                if (version != 1)
                {
                    var message = $"Token version not supported: {version}, expected version 1.";
                    Serilog.Log.Error(message);
                    throw new AccessTokenException(message);
                }

                if (ein != "ZALNEVEL")
                {
                    var message = "Invalid token - contact support.";
                    Serilog.Log.Error(message);
                    throw new AccessTokenException(message);
                }

                var accessToken = DeserializeToken(data);

                return accessToken;
            }
            catch (System.Exception ex)
            {
                Serilog.Log.Error($"Error parsing accessToken. {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// A malformed JSON payload throws from JsonSerializer and reaches the catch in ParseToken.
        /// A payload that parses but lacks any of the four fields, or has only whitespace in one,
        /// ends here with AccessTokenException.
        /// </summary>
        private AccessToken DeserializeToken(string data)
        {
            var accessToken = System.Text.Json.JsonSerializer.Deserialize<NorroFen.SudoVpnProviderExe.AccessToken>(data);

            if (string.IsNullOrWhiteSpace(accessToken.AuthSuffix) ||
                string.IsNullOrWhiteSpace(accessToken.ClientApiKey) ||
                string.IsNullOrWhiteSpace(accessToken.Password) ||
                string.IsNullOrWhiteSpace(accessToken.Username))
            {
                throw new AccessTokenException("Could not deserialise token.");
            }

            return accessToken;
        }

        /// <summary>
        /// The version group allows no leading zero, the product group takes only word characters,
        /// so it cannot contain a colon, and the data group takes the rest of the line after the
        /// second colon.
        /// </summary>
        private static readonly System.String tokenRegex = @"^([1-9]\d*):(\w+):(.*)";
        /// <summary>
        /// Returns the numeric version, the product field and the raw payload; every rejection is
        /// logged and thrown as AccessTokenException before anything is returned.
        /// </summary>
        private System.ValueTuple<int, string, string> UnpackToken(string token)
        {
            var regex = new System.Text.RegularExpressions.Regex(tokenRegex);
            // Regex.Split with capture groups returns the captured texts between empty outer
            // pieces. For example "1:ABC:{...}" gives "", "1", "ABC", "{...}", "", and the filter
            // leaves three. A token that does not match returns itself as one piece.
            var tokenComponents = regex.Split(token).Where(s => s != string.Empty).ToArray();

            // The count catches three cases. A non-matching token leaves one piece. An empty
            // payload such as "1:ABC:" leaves two, because its empty capture is filtered out. A
            // newline in the payload leaves four, because the dot stops at the newline and the
            // remainder is split off as an extra piece.
            if (tokenComponents.Length != 3)
            {
                var message = "Invalid Token.";
                Serilog.Log.Error(message);
                throw new AccessTokenException(message);
            }

            // The regex already guarantees digits, so this fails only when the value overflows
            // int, for example "99999999999:ABC:{}".
            if (!int.TryParse(tokenComponents[0], out var version))
            {
                var message = "Invalid Token - version not correct.";
                Serilog.Log.Error(message);
                throw new AccessTokenException(message);
            }

            var productId = tokenComponents[1];
            var tokenData = tokenComponents[2];

            // The product capture cannot be whitespace, so in practice this catches a payload made
            // only of spaces, such as "1:ABC:   ", which survives the empty-string filter.
            if (string.IsNullOrWhiteSpace(productId) || string.IsNullOrWhiteSpace(tokenData))
            {
                var message = "Invalid token - contact support.";
                Serilog.Log.Error(message);
                throw new AccessTokenException(message);
            }

            return (version, productId, tokenData);
        }
    }

    /// <summary>
    /// Wraps CoInitializeEx and CoUninitialize in a using scope. CoUninitialize is called on
    /// Dispose only when this scope's own CoInitializeEx returned S_OK or S_FALSE.
    /// </summary>
    public sealed class ComApartmentScope : System.IDisposable
    {
        /// <summary>
        /// The numeric values are the COINIT flags themselves, so the constructor casts the chosen
        /// member straight to the dwCoInit argument.
        /// </summary>
        public enum ApartmentState
        {
            MultiThreaded = Ole32Constants.COINIT_MULTITHREADED,
            SingleThreaded = Ole32Constants.COINIT_APARTMENTTHREADED
        }

        [System.Runtime.InteropServices.DllImport("ole32.dll")]
        static extern int CoInitializeEx(System.IntPtr pvReserved, uint dwCoInit);

        [System.Runtime.InteropServices.DllImport("ole32.dll")]
        static extern void CoUninitialize();

        public ComApartmentScope()
          : this(ApartmentState.MultiThreaded)
        {
        }

        /// <summary>
        /// Initialises COM for the calling thread only. CoUninitialize also acts on the calling
        /// thread, so Dispose belongs on the same thread that ran this constructor.
        /// </summary>
        public ComApartmentScope(ApartmentState preferredModel)
        {
            // The HRESULT decides whether this scope owns a reference; only S_OK and S_FALSE set
            // _initialized, which is the flag Dispose later checks.
            var hr = CoInitializeEx(System.IntPtr.Zero, (uint)preferredModel);

            // If you don't initialize COM, you don't care if it is already initialized with a different threading model, 
            // so handle and report those cases accordingly.

            switch ((uint)hr)
            {
                case Ole32Constants.S_OK:
                    _initialized = true;
                    break;

                // S_FALSE means the thread was already initialized in the same model. It still
                // takes a reference, so Dispose calls CoUninitialize for this scope too.
                case Ole32Constants.S_FALSE:
                    _initialized = true;
                    break;

                case Ole32Constants.RPC_E_CHANGED_MODE:
                    System.Console.WriteLine("COM apartment already initialized in a different mode. Skipping reinitialization.");
                    _initialized = false;
                    break;

                // ThrowExceptionForHR throws only for failure codes; any other success code passes
                // through with _initialized still false, so Dispose will not uninitialise.
                default:
                    System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(hr);
                    break;
            }
        }

        bool _initialized = false;

        /// <summary>
        /// Clearing the flag makes a second Dispose do nothing, so CoUninitialize runs at most once
        /// per scope.
        /// </summary>
        public void Dispose()
        {
            if (_initialized)
            {
                CoUninitialize();
                _initialized = false;
            }
        }
    }


    /// <summary>
    /// COM-visible entry point. Each method logs, validates its token, and converts
    /// VpnSDK.BaseSDKException into the Sudo exception type via ToVpnException, while other
    /// exceptions are logged and rethrown. GetConnectionStatus and Subscribe instead return a
    /// status or false.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("EC329959-E5E9-4F9D-8EDF-D185F815BAA7")]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(NorroFen.SudoVpnProviderExe.ISudoVpnProvider))]
    public class DefaultVpnProvider : ISudoVpnProvider
    {
        /// <summary>
        /// This one list is shared by the COM entry points and by the status task, which reads it
        /// and removes entries from it; each of them locks it.
        /// </summary>
        private readonly System.Collections.Generic.List<IComCallbackHolder<IConnectionStatusCallback>> _callbackHolders = new System.Collections.Generic.List<IComCallbackHolder<IConnectionStatusCallback>>();

        /// <summary>
        /// Handler for the SDK's VpnConnectionStatusChanged event. It starts the callback work on a
        /// pool task and returns without waiting, so the SDK thread that raised the event is not
        /// held up by slow or dead COM clients.
        /// </summary>
        private void AnnounceStatusUpdate(VpnSDK.Interfaces.ISDK sender, VpnSDK.Enums.ConnectionStatus old, VpnSDK.Enums.ConnectionStatus @new)
        {
            // The scope lives only until this method returns, which is as soon as the task has
            // been queued.
            using var com = new ComApartmentScope();
            var task = System.Threading.Tasks.Task.Run(() =>
            {
                var badCallbacks = new System.Collections.Generic.List<IComCallbackHolder<IConnectionStatusCallback>>();
                IComCallbackHolder<IConnectionStatusCallback>[] holders;
                // The snapshot lets the COM calls below run without holding the lock, so Subscribe
                // and Unsubscribe are not blocked by a slow callback; holders added after the copy
                // miss this update.
                lock (_callbackHolders)
                {
                    holders = _callbackHolders.ToArray();
                }
                Serilog.Log.Debug($"VPN Status Update: {@new}. Sending to {holders.Length} subscribers.");

                // Each holder is called in its own try block, so one failing subscriber does not
                // stop delivery to the rest.
                foreach (var holder in holders)
                {
                    try
                    {
                        Serilog.Log.Debug("Sending status update to subscriber with id: " + holder.Id);

                        var sudoStatus = MapConnectionStatus(@new);

                        // Retrieve hands back the stored callback, and the SDK status is mapped to
                        // SudoVpnConnectionStatus; any value the map does not list arrives as
                        // Unknown.
                        holder.Retrieve().OnStatusChanged(sudoStatus);
                    }
                    catch (System.Runtime.InteropServices.COMException e)
                    {
                        // If we detected that our sink is dead (RPC server unavailable), we will remove it from our list.
                        if (new[] { -2147023174 }.Contains(e.ErrorCode))
                        {
                            badCallbacks.Add(holder);
                        }
                    }
                    catch (System.Exception e)
                    {
                        Serilog.Log.Error(e, $"Error notifying client about status - {@new}");
                    }
                }

                // Dead sinks are pruned under the lock after the loop, because the snapshot array
                // could not be changed while it was being walked. Each one is disposed before it
                // is removed.
                lock (_callbackHolders)
                {
                    foreach (var badCallback in badCallbacks)
                    {
                        badCallback?.Dispose();
                        _callbackHolders.Remove(badCallback);
                    }
                }
            });
        }

        /// <summary>
        /// Checks run in this order: token, protocol support, provider state, configuration build,
        /// location lookup, connect. A null configuration means an automatic connection type and
        /// the default location. The SDK call is blocked on with GetAwaiter().GetResult(), so the
        /// COM caller returns only after Connect finishes and sees the SDK's own exception rather
        /// than an AggregateException.
        /// </summary>
        public void Connect(string token, NorroFen.SudoVpnProviderExe.ISudoVpnConfiguration configuration = null)
        {
            Serilog.Log.Debug("Calling Connect");

            try
            {
                if (string.IsNullOrWhiteSpace(token))
                {
                    Serilog.Log.Information("token not provided.");
                    throw new System.ArgumentNullException(token);
                }

                // Only protocols returned by ListSupportedProtocols pass; the thrown
                // ProtocolNotSupportedException falls to the general catch below, where it is
                // logged and rethrown.
                if (configuration != null && !IsSupportedProtocol(configuration.Protocol))
                {
                    Serilog.Log.Error($"Protocol not supported. {configuration.Protocol}");
                    throw new NorroFen.SudoVpnProviderExe.ProtocolNotSupportedException();
                }

                Serilog.Log.Debug($"Making a VPN connection. Configuration: {configuration}");
                
                var connectionType = configuration != null
                    ? configuration.Protocol.ToNetworkConnectionType()
                    : VpnSDK.Enums.NetworkConnectionType.AUTOMATIC;

                // A second Connect while the SDK reports connected or connecting is refused with
                // the two exceptions below, which also pass through the general catch.
                var provider = SudoVpnProvider.EnsuredProvider(token);

                if (provider.IsConnected)
                {
                    throw new NorroFen.SudoVpnProviderExe.VpnAlreadyConnectedException();
                }
                    
                if (provider.IsConnecting)
                {
                    throw new NorroFen.SudoVpnProviderExe.VpnAlreadyConnectingException();
                }
                
                // The list order sets priority: a WireGuard configuration first, then a RAS one
                // built with the AUTOMATIC connection type.
                var connectionConfigurationList = new System.Collections.Generic.List<VpnSDK.Interfaces.IConnectionConfiguration>();

                VpnSDK.Interfaces.IConnectionConfiguration connectionConfiguration;
                try
                {
                    connectionConfigurationList.Add(new VpnSDK.WireGuardConnectionConfigurationBuilder()
                        .SetBlockUntunneledTraffic(false) // Do not lock traffic to only the WireGuard interface. We use it as just the VPN connect/disconnect mechanism.
                        .Build());

                    connectionConfigurationList.Add(new VpnSDK.RasConnectionConfigurationBuilder()
                        .SetConnectionType(VpnSDK.Enums.NetworkConnectionType.AUTOMATIC)
                        .Build());

                    // Picks the first entry whose ConnectionType equals the requested type,
                    // otherwise the last entry, the RAS one. A BaseSDKException from either
                    // builder is logged here, then rethrown into the outer catch, which converts
                    // it with ToVpnException.
                    connectionConfiguration = connectionConfigurationList.FirstOrDefault(c => c.ConnectionType == connectionType) ?? connectionConfigurationList.Last();
                }
                catch (VpnSDK.BaseSDKException e)
                {
                    Serilog.Log.Error("Error occurred while attempting to set configuration: " + e.Message);
                    throw;
                }

                // A null server selects the first SDK location inside GetLocation; if the SDK
                // provider instance is null, the location is null as well.
                var location = GetLocation(configuration?.Server);

                Serilog.Log.Debug("Connecting to location: " + System.Text.Json.JsonSerializer.Serialize(location));

                // ConnectedDate is written only after this call returns, and in local time;
                // GetConnectedDate converts it to UTC when reading it.
                provider.Connect(location, connectionConfiguration).GetAwaiter().GetResult();

                // if connection was instigated, keep a copy of when it was initiated, even if there was an error. (we will try again,
                // and maybe the connection remains open by the OS even when an error was returned)
                SudoVpnProvider.Instance.ConnectedDate = System.DateTime.Now; // Convert local time to UTC before return

                Serilog.Log.Debug("Connected/Connecting to VPN");
            }
            catch (VpnSDK.BaseSDKException ex)
            {
                // SDK errors are replaced by their Sudo equivalents, so COM clients see one
                // exception family no matter which VpnSDK call failed.
                var sudoEx = ex.ToVpnException();
                Serilog.Log.Error(sudoEx.Message);
                throw sudoEx;
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
                Serilog.Log.Error("Error making a connection to Vpn. If another VPN is trying to establish a connection, please try again. " + ex.Message + " " + ex.StackTrace);
                throw;
            }
            catch (System.Exception ex)
            {
                Serilog.Log.Error("Error connecting to Vpn. " + ex.Message + " " + ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Takes no token, so it works only on a provider that an earlier token-bearing call has
        /// already created.
        /// </summary>
        public void Disconnect()
        {
            Serilog.Log.Information("Calling Disconnect");

            try
            { 
                // Uses Instance.Provider rather than EnsuredProvider because no token is available
                // to create one.
                var provider = SudoVpnProvider.Instance.Provider;
                if (provider == null)
                {
                    throw new NorroFen.SudoVpnProviderExe.ProviderNotInitializedException();
                }

                // Checks run in this order, so a disconnect already in progress is reported first.
                // A connection that is still connecting can be cancelled; only the state that is
                // neither connected nor connecting counts as already disconnected.
                if (provider.IsDisconnecting)
                {
                    throw new NorroFen.SudoVpnProviderExe.VpnAlreadyDisconnectingException();
                }

                if (!provider.IsConnected && !provider.IsConnecting)
                {
                    throw new NorroFen.SudoVpnProviderExe.VpnAlreadyDisconnectedException();
                }

                Serilog.Log.Debug("Disconnecting from Vpn provider");

                provider.Disconnect().GetAwaiter().GetResult();

                // Cleared only after the SDK disconnect returns; if it throws, the old date
                // remains.
                SudoVpnProvider.Instance.ConnectedDate = null;
            }
            catch (VpnSDK.BaseSDKException e)
            {
                var sudoEx = e.ToVpnException();
                Serilog.Log.Error(sudoEx.Message);
                throw sudoEx;
            }
            catch (System.Exception e)
            {
                Serilog.Log.Error("Error disconnecting from Vpn provider. " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns only locations that have both a country code and a city, converted with
        /// ToSudoVpnServer. A null options object means the SDK's cached data is used as it is.
        /// </summary>
        public NorroFen.SudoVpnProviderExe.ISudoVpnServer[] ListServers(string token, NorroFen.SudoVpnProviderExe.IListServersOptions listServersOptions)
        {
            Serilog.Log.Information("Calling ListServers");

            if (string.IsNullOrWhiteSpace(token))
            {
                Serilog.Log.Error("token not provided.");
                throw new System.ArgumentNullException(token);
            }

            var provider = SudoVpnProvider.EnsuredProvider(token);

            // The following works around the Sudo client behaviour of requesting the server information once
            // and caching it for the life of the application. The SDK caches by default on disk, not in memory. Passing
            // the RemoteOnly cache policy will update the cached server info and retrieve the updated info.
            if (listServersOptions != null && listServersOptions.CachePolicy == CachePolicy.RemoteOnly)
            {
                // Blocks until the refresh finishes, so the Locations read next already reflects
                // the new data.
                provider.RefreshServerInfo().GetAwaiter().GetResult();
            }
            
            // The filter keeps ListServers consistent with GetLocation, which matches a selected
            // server by country and city.
            var server = provider.Locations
                .Where(l => !string.IsNullOrEmpty(l.CountryCode) && !string.IsNullOrEmpty(l.City))
                .Select(x => x.ToSudoVpnServer())
                .ToArray();

            return server;
        }

        /// <summary>
        /// A fresh array on every call; IsSupportedProtocol reads it too, so adding a protocol here
        /// also lets Connect accept it.
        /// </summary>
        public SudoVpnProtocol[] ListSupportedProtocols()
        {
            return new [] { SudoVpnProtocol.IKEv2, SudoVpnProtocol.WireGuard };
        }

        /// <summary>
        /// Returns null when the SDK is not connected or has no active connection information, so
        /// callers must null-check. Connecting counts as not connected here.
        /// </summary>
        public ISudoVpnConfiguration GetConfiguration(string token)
        {
            Serilog.Log.Information("Calling GetConfiguration");

            if (string.IsNullOrWhiteSpace(token))
            {
                Serilog.Log.Information("token not provided.");
                throw new System.ArgumentNullException(token);
            }

            try
            {
                var provider = SudoVpnProvider.EnsuredProvider(token);

                if (!provider.IsConnected)
                {
                    return null;
                }

                var activeConnectionInfo = provider.ActiveConnectionInformation;

                if (activeConnectionInfo == null)
                {
                    return null;
                }

                var location = activeConnectionInfo.Location;
                var connectedServer = location as VpnSDK.Interfaces.IServer;

                var currentNetworkGeolocation = provider.CurrentNetworkGeolocation;

                // The geolocated address is preferred; when the geolocation or its IP is null, the
                // connected server's IP is used, and if both are missing the value is null.
                var ipAddress = currentNetworkGeolocation?.IPAddress?.ToString() ?? activeConnectionInfo.ServerIp?.ToString();

                // Coordinates stay null without a geolocation. Load is -1 when the active location
                // is not an IServer, for example a plain location with no load figure.
                var configuration = new SudoVpnConfiguration
                {
                    Protocol = activeConnectionInfo.Protocol.ToSudoVpnProtocol(),
                    Server = new SudoVpnServer
                    {
                        IpAddress = ipAddress,
                        Country = location.CountryCode.ToIsoCountryCode(),
                        Region = location.City,
                        Coordinates = currentNetworkGeolocation != null ?
                            new SudoVpnServerCoordinates
                            {
                                Latitude = System.Convert.ToDouble( currentNetworkGeolocation.Latitude),
                                Longitude = System.Convert.ToDouble(currentNetworkGeolocation.Longitude)
                            } : null,
                        Load = connectedServer?.Load ?? -1
                    }
                };

                return configuration;
            }
            catch (VpnSDK.BaseSDKException e)
            {
                var sudoEx = e.ToVpnException();
                Serilog.Log.Error(sudoEx.Message);
                throw sudoEx;
            }
            catch (System.Exception e)
            {
                Serilog.Log.Error("Error retrieving configuration: " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns DateTime.MaxValue as the not-connected value, including when GetConnectionStatus
        /// reports Error or when no start time was recorded.
        /// </summary>
        public System.DateTime GetConnectedDate(string token)
        {
            Serilog.Log.Information("Calling GetConnectedDate");

            if (string.IsNullOrWhiteSpace(token))
            {
                Serilog.Log.Error("token not provided.");
                throw new System.ArgumentNullException(token);
            }

            var connectionStatus = GetConnectionStatus(token);

            // The local ConnectedDate is converted to UTC here, so a date stored by Connect at
            // local 10:00 in a UTC+2 zone is returned as 08:00 UTC.
            return connectionStatus is SudoVpnConnectionStatus.Connecting or SudoVpnConnectionStatus.Connected ?
                     SudoVpnProvider.Instance.ConnectedDate?.ToUniversalTime() ?? System.DateTime.MaxValue :
                     System.DateTime.MaxValue;
        }

        /// <summary>
        /// Unlike the other calls, non-SDK failures are not rethrown but returned as
        /// SudoVpnConnectionStatus.Error; SDK failures are still converted and thrown.
        /// </summary>
        public SudoVpnConnectionStatus GetConnectionStatus(string token)
        {
            Serilog.Log.Information("Calling GetConnectionStatus");

            if (string.IsNullOrWhiteSpace(token))
            {
                Serilog.Log.Information("token not provided.");
                throw new System.ArgumentNullException(token);
            }

            try
            {
                var provider = SudoVpnProvider.EnsuredProvider(token);

                if (provider == null)
                {
                    return SudoVpnConnectionStatus.Disconnected;
                }

                // The order settles overlapping flags: connecting wins over disconnecting, and
                // both win over connected.
                if (provider.IsConnecting)
                {
                    return SudoVpnConnectionStatus.Connecting;
                }

                if (provider.IsDisconnecting)
                {
                    return SudoVpnConnectionStatus.Disconnecting;
                }

                if (provider.IsConnected)
                {
                    return SudoVpnConnectionStatus.Connected;
                }

                return SudoVpnConnectionStatus.Disconnected;
            }
            catch (VpnSDK.BaseSDKException e)
            {
                var sudoEx = e.ToVpnException();
                Serilog.Log.Error(sudoEx.Message);
                throw sudoEx;
            }
            catch (System.Exception e)
            {
                Serilog.Log.Error("Error retrieving Vpn connection status: " + e.Message);
                return SudoVpnConnectionStatus.Error;
            }
        }

        /// <summary>
        /// Maps the policy onto the two SDK flags: AllowVpnConnectedOnly sets VPN-only,
        /// AllowVpnOrLanConnected sets VPN-only and LAN, and AllowAllConnected or any other value
        /// clears VPN-only. Every failure, including a null options object, is wrapped in a plain
        /// System.Exception with the original as inner exception.
        /// </summary>
        public void SetKillSwitchOptions(string token, NorroFen.SudoVpnProviderExe.IKillSwitchOptions options)
        {
            try
            {
                var provider = SudoVpnProvider.EnsuredProvider(token);

                var allowOnlyVPNConnectivity = false;
                var allowLanTraffic = false;

                switch (options.KillSwitchPolicy)
                {
                    case KillSwitchPolicy.AllowVpnConnectedOnly:
                        allowOnlyVPNConnectivity = true;
                        break;

                    case KillSwitchPolicy.AllowVpnOrLanConnected:
                        allowOnlyVPNConnectivity = true;
                        allowLanTraffic = true;
                        break;

                    case KillSwitchPolicy.AllowAllConnected:
                        break;
                }
                
                // AllowLANTraffic is written only when VPN-only is being turned on, and before
                // that flag; turning the kill switch off leaves the last LAN setting in place.
                if (allowOnlyVPNConnectivity)
                {
                    provider.AllowLANTraffic = allowLanTraffic;
                }

                provider.AllowOnlyVPNConnectivity = allowOnlyVPNConnectivity;
            }
            catch (System.Exception e)
            {
                Serilog.Log.Error("Error setting kill switch settings: " + e.Message);
                throw new System.Exception("Error setting kill switch settings", e);
            }
        }

        /// <summary>
        /// Reverses SetKillSwitchOptions: the LAN flag counts only while VPN-only is on. For
        /// example, after setting AllowVpnOrLanConnected both flags are true and that same policy
        /// comes back.
        /// </summary>
        public NorroFen.SudoVpnProviderExe.IKillSwitchOptions GetKillSwitchOptions(string token)
        {
            try
            {
                var provider = SudoVpnProvider.EnsuredProvider(token);

                var vpnConnectivityOnly = provider.AllowOnlyVPNConnectivity;
                // A LAN flag left true from an earlier call is ignored when VPN-only is off,
                // matching the write order in SetKillSwitchOptions.
                var allowLan = provider.AllowOnlyVPNConnectivity ? provider.AllowLANTraffic : false;

                var killSwitchPolicy = vpnConnectivityOnly ? KillSwitchPolicy.AllowVpnConnectedOnly : KillSwitchPolicy.AllowAllConnected;

                if (vpnConnectivityOnly && allowLan)
                {
                    killSwitchPolicy = KillSwitchPolicy.AllowVpnOrLanConnected;
                }

                return new KillSwitchOptions { KillSwitchPolicy = killSwitchPolicy };
            }
            catch (System.Exception e)
            {
                Serilog.Log.Error("Error getting kill switch settings: " + e.Message);
                throw new System.Exception("Error getting kill switch settings", e);
            }
        }

        /// <summary>
        /// Registers a COM callback under a case-insensitive id and reports the outcome as a bool
        /// instead of throwing. It rejects a blank token or id, a null callback, and a callback
        /// that is not a COM object. An id already present returns true and keeps the earlier
        /// callback.
        /// </summary>
        public bool Subscribe(string token, string id, IConnectionStatusCallback callback)
        {
            Serilog.Log.Information("Adding new subscriber with id: " + id);

            if (string.IsNullOrWhiteSpace(token) || string.IsNullOrWhiteSpace(id))
            {
                Serilog.Log.Information("Subscribe failed: invalid parameters.");
                return false;
            }

            if (callback == null)
            {
                Serilog.Log.Warning("Subscribe failed: callback was null.");
                return false;
            }

            if (!System.Runtime.InteropServices.Marshal.IsComObject(callback))
            {
                Serilog.Log.Error("callback is not a COM object");
                return false;
            }

            lock (_callbackHolders)
            {
                // The duplicate check compares ids ignoring case, so "Client" and "client" are
                // treated as the same subscriber.
                if (_callbackHolders.Any(x => x.Id.Equals(id, System.StringComparison.InvariantCultureIgnoreCase)))
                {
                    Serilog.Log.Information("Already subscribed for id: " + id);
                    return true;
                }
            }

            try
            {
                var holder = new ComCallbackHolder<IConnectionStatusCallback>(id);
                holder.Store(callback);

                try
                {
                    var provider = NorroFen.SudoVpnProviderExe.SudoVpnProvider.EnsuredProvider(token);

                    if (provider == null)
                    {
                        Serilog.Log.Warning("Subscribe failed: no provider found for provided access token.");
                        return false;
                    }
                    // Removing before adding keeps exactly one AnnounceStatusUpdate handler on the
                    // provider, however many subscribers call Subscribe; one event then reaches
                    // every holder.
                    provider.VpnConnectionStatusChanged -= AnnounceStatusUpdate;
                    provider.VpnConnectionStatusChanged += AnnounceStatusUpdate;
                }
                catch (System.Exception e)
                {
                    Serilog.Log.Error(e, "Error getting VPN Provider");
                    return false;
                }

                // The holder is added only after the provider lookup, so a failed Subscribe
                // leaves no holder behind and a retry with the same id attaches the handler.
                lock (_callbackHolders)
                {
                    _callbackHolders.Add(holder);
                }
                return true;
            }
            catch (VpnSDK.BaseSDKException e)
            {
                var sudoEx = e.ToVpnException();
                Serilog.Log.Error("SDK error in Subscribe: " + sudoEx.Message);
                return false;
            }
            catch (System.Exception e)
            {
                Serilog.Log.Error("Unexpected error in Subscribe: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Ids are matched ignoring case; an unknown id changes nothing but still logs as
        /// unsubscribed. The provider event handler stays attached, so later updates simply go to
        /// the remaining holders.
        /// </summary>
        public void Unsubscribe(string id)
        {
            try
            {
                lock (_callbackHolders)
                {
                    // Find the holder for this id
                    var holder = _callbackHolders.FirstOrDefault(x => x.Id.Equals(id, System.StringComparison.InvariantCultureIgnoreCase));
                    // The holder is removed and disposed while the lock is held, so
                    // AnnounceStatusUpdate's pruning step cannot interleave with it.
                    if (holder != null)
                    {
                        // Remove and dispose
                        _callbackHolders.Remove(holder);
                        holder?.Dispose();
                    }
                }

                Serilog.Log.Debug($"Unsubscribed handler and callback for ID '{id}'.");
            }
            catch (System.Exception e)
            {
                Serilog.Log.Error("Error unsubscribing from Vpn provider. " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Empties the list in one locked step, then disposes the removed holders outside the lock.
        /// </summary>
        public void UnsubscribeAll()
        {
            try
            {
                Serilog.Log.Debug("Unsubscribing all VPN status change listeners...");

                System.Collections.Generic.List<IComCallbackHolder<IConnectionStatusCallback>> snapshot;
                // Copying and clearing together means any update task that takes its snapshot
                // afterwards sees no holders.
                lock (_callbackHolders)
                {
                    snapshot = _callbackHolders.ToList();

                    _callbackHolders.Clear();
                }

                // Each Dispose has its own try block, so one failure is logged as a warning and
                // the rest are still disposed.
                foreach (var holder in snapshot)
                {
                    try { holder?.Dispose(); }
                    catch (System.Exception ex)
                    {
                        Serilog.Log.Warning(ex, "Dispose failed for subscription " + holder.Id);
                    }
                }

                Serilog.Log.Debug("All VPN connection status handlers and callbacks unsubscribed.");
            }
            catch (System.Exception e)
            {
                Serilog.Log.Error("Error unsubscribing from Vpn provider. " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Relies on ListSupportedProtocols, so the two lists cannot drift apart.
        /// </summary>
        private bool IsSupportedProtocol(SudoVpnProtocol protocol)
        {
            return ListSupportedProtocols().Contains(protocol);
        }

        /// <summary>
        /// Resolves a selected server to an SDK location in four tiers: country and city, then
        /// country only, then city only, then the first location. If SDK locations are null, the
        /// result is null. An empty location list makes First throw, and that exception is logged
        /// and rethrown.
        /// </summary>
        public VpnSDK.Interfaces.ILocation GetLocation(ISudoVpnServer selectedServer)
        {
            Serilog.Log.Debug("Finding location from selectedServer: " + System.Text.Json.JsonSerializer.Serialize(selectedServer));

            try
            {
                var provider = SudoVpnProvider.Instance.Provider;

                // Reads the instance directly instead of calling EnsuredProvider, so a null here
                // leads Connect to pass a null location to the SDK.
                if (provider == null)
                {
                    Serilog.Log.Information("Provider not initialised.");
                    return null;
                }

                if (selectedServer == null)
                {
                    // The following condition should only occur if Sudo has not called ListServers first.
                    return provider.Locations?.First();
                }
                
                // Match on city name and country code, irrespective of region/state
                var selectedVpnCountryCode = selectedServer.Country != null ? selectedServer.Country.ToVpnCountryCode() : null;

                // The country is converted with ToVpnCountryCode before comparing, and all
                // comparisons ignore case. For example, a server whose city is not in the list but
                // whose country is falls to the second tier and gets that country's first
                // location.
                var location =
                    provider.Locations?.Where(l => selectedServer.Country != null && selectedServer.Region != null &&
                                                   string.Compare(l.CountryCode, selectedVpnCountryCode, System.StringComparison.OrdinalIgnoreCase) == 0 &&
                                                   string.Compare(l.City, selectedServer.Region, System.StringComparison.OrdinalIgnoreCase) == 0).FirstOrDefault() ??
                    provider.Locations?.Where(l =>
                                                   selectedServer.Country != null &&
                                                   string.Compare(l.CountryCode, selectedVpnCountryCode, System.StringComparison.OrdinalIgnoreCase) == 0).FirstOrDefault() ??
                    provider.Locations?.Where(l =>
                                                   selectedServer.Region != null &&
                                                   string.Compare(l.City, selectedServer.Region, System.StringComparison.OrdinalIgnoreCase) == 0).FirstOrDefault() ??
                    provider.Locations?.First();

                return location;
            }
            catch (System.Exception e)
            {
                Serilog.Log.Error("Error finding location. " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Only the four listed SDK states have Sudo equivalents; any other value becomes Unknown
        /// instead of throwing.
        /// </summary>
        private SudoVpnConnectionStatus MapConnectionStatus(VpnSDK.Enums.ConnectionStatus status)
        {
            return status switch
            {
                VpnSDK.Enums.ConnectionStatus.CONNECTED => SudoVpnConnectionStatus.Connected,
                VpnSDK.Enums.ConnectionStatus.CONNECTING => SudoVpnConnectionStatus.Connecting,
                VpnSDK.Enums.ConnectionStatus.DISCONNECTING => SudoVpnConnectionStatus.Disconnecting,
                VpnSDK.Enums.ConnectionStatus.DISCONNECTED => SudoVpnConnectionStatus.Disconnected,
                _ => SudoVpnConnectionStatus.Unknown
            };
        }
    }

    /// <summary>
    /// COM-visible ISudoLogger; both registration methods return without doing anything.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("1FB3644B-869F-4E1E-BEC7-C6A4B2AB9A30")]
    public class DefaultSudoLogger : NorroFen.SudoVpnProviderExe.ISudoLogger
    {
        public void DeregisterPlatformCallbacks()
        {
        }

        public void RegisterPlatformCallbacks(string logDirPath)
        {
        }
    }

    /// <summary>
    /// COM-visible carrier that GetKillSwitchOptions returns and SetKillSwitchOptions reads through
    /// its interface.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("F851B437-636D-4921-A7B3-633552231D9A")]
    public class KillSwitchOptions : NorroFen.SudoVpnProviderExe.IKillSwitchOptions
    {
        public KillSwitchPolicy KillSwitchPolicy { get; set; }
    }

    /// <summary>
    /// COM-visible carrier for ListServers; only CachePolicy.RemoteOnly causes a refresh before
    /// servers are listed.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("2B0F2D11-629C-41AA-B25A-2C34E4995130")]
    public class ListServersOptions : NorroFen.SudoVpnProviderExe.IListServersOptions
    {
        public CachePolicy CachePolicy { get; set; }
    }
}
