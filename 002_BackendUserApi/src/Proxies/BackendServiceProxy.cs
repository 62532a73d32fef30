/*
 * Builds the requests the user API makes to the backend and to individual VPN servers, and turns
 * each response into a typed result through a mapper. Most backend calls take one path:
 * GetObjectParams reads the properties marked with ParamNameAttribute into query pairs, fixed
 * pairs such as a "nocache" tick count are appended, the path constant is resolved against
 * HttpClientManager.CurrentBaseUri, and the task from HttpClientManager's GetAsync or PostAsync is
 * passed to Execute with a response mapper. The remote-file and WireGuard calls build their URIs
 * through PathHelper instead. They await the response themselves and turn connection errors,
 * timeouts and ArgumentException into an empty-string mapping or false. The class holds no state
 * of its own; the base address is read from HttpClientManager on every call.
 */
namespace Backend.UserApi.Proxies
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Reflection;
    using System.Text;
    using System.Threading.Tasks;
    using Attributes;
    using Extensions;
    using Mappers;
    using Microsoft.Extensions.Logging;
    using Misc;
    using Parameters;
    using RemoteFiles;
    using Responses;

    /// <summary>
    /// API proxy for Backend server API.
    /// </summary>
    internal static class BackendServiceProxy
    {
        /// <summary>
        /// These relative paths are joined to CurrentBaseUri with new Uri(base, relative), which
        /// follows standard URI resolution: if the base address lacks a trailing slash, its last
        /// path segment is replaced by the path rather than extended.
        /// </summary>
        private const string LoginPath = "user/login";
        private const string LogoutPath = "user/logout";
        private const string VerifyPath = "user/verify";
        private const string CredentialsPath = "user/credentials";
        private const string NodesPath = "user/countries";
        private const string CountersPath = "user/counters";
        private const string IsVpnConnectedPath = "user/isVpn";
        private const string UserConfigPath = "user/config";
        private const string RemainingTrafficPath = "user/remainingTraffic";
        private const string RemoteConfigPath = "user/remoteConfig";
        private const string PurchasePath = "user/purchase";
        private const string CurrentUserPath = "user/current";
        private const string ProvidePath = "user/provide";
        private const string FeedbackPath = "user/feedback";
        private const string LocationsPath = "user/locations";

        #region public methods

        /// <summary>
        /// Sends login request to server.
        /// </summary>
        /// <param name="parameters">Login request parameters.</param>
        /// <param name="logger">Logger to log events.</param>
        /// <returns>Login result.</returns>
        internal static Task<LoginResponse> LoginAsync(LoginParams parameters, ILogger logger)
        {
            // A null AuthenticationMethod falls back to the anonymous method, so an auth_method
            // pair is present in every login query.
            string method = parameters.AuthenticationMethod != null ? parameters.AuthenticationMethod.Method : AuthenticationMethod.Anonymous.Method;
            // The device id sent is the carrier id and device id joined by an underscore, UTF-8
            // encoded and then Base64 encoded; for example, carrier "c1" and device "d9" give the
            // text "c1_d9", which is sent as "YzFfZDk=".
            string deviceToken = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(parameters.CarrierId + "_" + parameters.DeviceId));
            // The reflected pairs come first and the three static pairs are appended after them.
            // If LoginParams also marked a property with one of these names, both pairs would
            // reach BuildUrlParameters.
            var queryParams = GetObjectParams(parameters);
            var staticParams = new[]
            {
                new QueryKeyValue("device_type", "windows"),
                new QueryKeyValue("device_id", deviceToken),
                new QueryKeyValue("auth_method", method),
            };
            queryParams.AddRange(staticParams);
            // BuildUrlParameters receives the combined list as an array, so the query holds the
            // reflected values followed by device_type, device_id and auth_method.
            Uri requestUri = new Uri(HttpClientManager.CurrentBaseUri, LoginPath).BuildUrlParameters(queryParams.ToArray());

            if (logger != null)
            {
                // GetLeftPart(UriPartial.Path) drops the query string, so reflected values stay
                // out of the trace log. That includes values such as the access_token pair that
                // CountersParams marks for the query.
                logger.LogTrace("Sending request: {Uri}", requestUri.GetLeftPart(UriPartial.Path));
            }

            // Login is the only call here that POSTs with a token and builds its device identity
            // locally. The task is returned without being awaited, and the caller awaits the
            // mapped result.
            return HttpClientManager.PostAsync(requestUri, parameters.AccessToken).Execute(LoginParams.ResponseMapper);
        }

        /// <summary>
        /// Sends logout request to server.
        /// </summary>
        /// <param name="parameters">Logout request parameters.</param>
        /// <param name="logger">Logger to log events.</param>
        /// <returns>Logout result.</returns>
        internal static Task<LogoutResponse> LogoutAsync(LogoutParams parameters, ILogger logger)
        {
            // Anti-cache.
            var queryParams = GetObjectParams(parameters);
            // DateTime.Now.Ticks counts 100-nanosecond intervals, so calls made at different
            // moments get different query strings and a cached response for an earlier URI does
            // not match.
            queryParams.Add(new QueryKeyValue("nocache", DateTime.Now.Ticks));

            Uri requestUri = new Uri(HttpClientManager.CurrentBaseUri, LogoutPath).BuildUrlParameters(queryParams.ToArray());

            if (logger != null)
            {
                logger.LogTrace("Sending request: {Uri}", requestUri.GetLeftPart(UriPartial.Path));
            }

            // Logout is a GET whose access token goes to GetAsync as well as any marked properties
            // reflected into the query.
            return HttpClientManager.GetAsync(
                requestUri,
                parameters.AccessToken).Execute(LogoutParams.ResponseMapper);
        }

        /// <summary>
        /// Sends verification request to server.
        /// </summary>
        /// <param name="parameters">Verification request parameters.</param>
        /// <param name="logger">Logger to log events.</param>
        /// <returns>Verification result.</returns>
        internal static Task<VerifyResponse> VerifyAsync(VerifyParams parameters, ILogger logger)
        {
            // Anti-cache.
            var queryParams = GetObjectParams(parameters);
            queryParams.Add(new QueryKeyValue("nocache", DateTime.Now.Ticks));

            Uri requestUri = new Uri(HttpClientManager.CurrentBaseUri, VerifyPath).BuildUrlParameters(queryParams.ToArray());

            if (logger != null)
            {
                logger.LogTrace("Sending request: {Uri}", requestUri.GetLeftPart(UriPartial.Path));
            }

            // No access token is handed to GetAsync here, only string.Empty, so the reflected
            // query pairs are all that identify this request.
            return HttpClientManager.GetAsync(
                requestUri,
                string.Empty).Execute(VerifyParams.ResponseMapper);
        }

        /// <summary>
        /// Sends credentials request to server.
        /// </summary>
        /// <param name="parameters">Credentials request parameters.</param>
        /// <param name="logger">Logger to log events.</param>
        /// <returns>Credentials result.</returns>
        internal static Task<CredentialsResponse> CredentialsAsync(CredentialsParams parameters, ILogger logger)
        {
            // Anti-cache.
            var queryParams = GetObjectParams(parameters);
            queryParams.Add(new QueryKeyValue("nocache", DateTime.Now.Ticks));

            Uri requestUri = new Uri(HttpClientManager.CurrentBaseUri, CredentialsPath).BuildUrlParameters(queryParams.ToArray());

            if (logger != null)
            {
                logger.LogTrace("Sending request: {Uri}", requestUri.GetLeftPart(UriPartial.Path));
            }

            // Credentials follows the same GET pattern as logout and differs only in path and
            // mapper.
            return HttpClientManager.GetAsync(
                requestUri,
                parameters.AccessToken).Execute(CredentialsParams.ResponseMapper);
        }

        /// <summary>
        /// Sends Nodes request to server.
        /// </summary>
        /// <param name="parameters">Nodes request parameters.</param>
        /// <param name="logger">Logger to log events.</param>
        /// <returns>Nodes result.</returns>
        internal static Task<NodesResponse> NodesAsync(NodesParams parameters, ILogger logger)
        {
            // Nodes uses the same pattern, with nocache added through a one-element array instead
            // of a single Add.
            var queryParams = GetObjectParams(parameters);

            var itemsToAdd = new[]
            {
                new QueryKeyValue("nocache", DateTime.Now.Ticks), // Anti-cache.
            };

            queryParams.AddRange(itemsToAdd);

            Uri requestUri = new Uri(HttpClientManager.CurrentBaseUri, NodesPath).BuildUrlParameters(queryParams.ToArray());

            if (logger != null)
            {
                logger.LogTrace("Sending request: {Uri}", requestUri.GetLeftPart(UriPartial.Path));
            }

            // Unlike most backend calls, the token comes from parameters.Carrier.Token and the
            // mapper is read from the parameter instance, not from a static member. A null Carrier
            // therefore throws before any request is made.
            return HttpClientManager.GetAsync(requestUri, parameters.Carrier.Token).Execute(parameters.ResponseMapper);
        }

        /// <summary>
        /// Sends traffic counters request to server.
        /// </summary>
        /// <param name="parameters">Counters request parameters.</param>
        /// <param name="logger">Logger to log events.</param>
        /// <returns>Counters result.</returns>
        internal static Task<CountersResponse> CountersAsync(CountersParams parameters, ILogger logger)
        {
            // Anti-cache.
            var queryParams = GetObjectParams(parameters);
            // For CountersParams the access token travels twice: as the access_token query pair
            // reflected from its ParamName attribute, and as the token argument to GetAsync.
            queryParams.Add(new QueryKeyValue("nocache", DateTime.Now.Ticks));

            Uri requestUri = new Uri(HttpClientManager.CurrentBaseUri, CountersPath).BuildUrlParameters(queryParams.ToArray());

            if (logger != null)
            {
                logger.LogTrace("Sending request: {Uri}", requestUri.GetLeftPart(UriPartial.Path));
            }

            return HttpClientManager.GetAsync(
                requestUri,
                parameters.AccessToken).Execute(CountersParams.ResponseMapper);
        }

        /// <summary>
        /// Sends is VPN request to server.
        /// </summary>
        /// <param name="logger">Logger to log events.</param>
        /// <returns>Is VPN result.</returns>
        internal static Task<IsVpnResponse> IsVpnAsync(ILogger logger)
        {
            // IsVpn takes no parameter object. Its only query pair is nocache, added through
            // AddParameter, and no token is sent.
            var requestUri = new Uri(HttpClientManager.CurrentBaseUri, IsVpnConnectedPath).AddParameter(
                "nocache",
                DateTime.Now.Ticks);

            if (logger != null)
            {
                // The whole URI is logged here, because its only query value is the tick count.
                logger.LogTrace("Sending request: {Uri}", requestUri);
            }

            return HttpClientManager.GetAsync(requestUri, string.Empty).Execute(new IsVpnResponseMapper());
        }

        /// <summary>
        /// Sends config request to server.
        /// </summary>
        /// <param name="logger">Logger to log events.</param>
        /// <returns>Config result.</returns>
        internal static Task<ConfigResponse> ConfigAsync(ILogger logger)
        {
            var requestUri = new Uri(HttpClientManager.CurrentBaseUri, UserConfigPath).AddParameter(
                "nocache",
                DateTime.Now.Ticks);

            if (logger != null)
            {
                logger.LogTrace("Sending request: {Uri}", requestUri);
            }

            // A new ConfigResponseMapper is created for each call, in the same way as the static
            // ResponseMapper properties of the parameter classes.
            return HttpClientManager.GetAsync(requestUri, string.Empty).Execute(new ConfigResponseMapper());
        }

        /// <summary>
        /// Sends remaining traffic request to server.
        /// </summary>
        /// <param name="parameters">Remaining traffic parameters.</param>
        /// <param name="logger">Logger to log events.</param>
        /// <returns>Remaining traffic result.</returns>
        internal static Task<RemainingTrafficResponse> RemainingTrafficAsync(RemainingTrafficParams parameters, ILogger logger)
        {
            // Anti-cache.
            var queryParams = GetObjectParams(parameters);
            queryParams.Add(new QueryKeyValue("nocache", DateTime.Now.Ticks));

            Uri requestUri = new Uri(HttpClientManager.CurrentBaseUri, RemainingTrafficPath).BuildUrlParameters(queryParams.ToArray());

            if (logger != null)
            {
                logger.LogTrace("Sending request: {Uri}", requestUri.GetLeftPart(UriPartial.Path));
            }

            // Remaining traffic repeats the GET-with-token pattern used by counters and
            // credentials.
            return HttpClientManager.GetAsync(
                requestUri,
                parameters.AccessToken).Execute(RemainingTrafficParams.ResponseMapper);
        }

        /// <summary>
        /// Sends remote config request to server.
        /// </summary>
        /// <param name="parameters">Remote config parameters.</param>
        /// <param name="logger">Logger to log events.</param>
        /// <returns>Remote config result.</returns>
        internal static Task<RemoteConfigResponse> RemoteConfigAsync(RemoteConfigParams parameters, ILogger logger)
        {
            var queryParams = GetObjectParams(parameters);

            // Remote config sends device_type "windows", as login does, followed by the nocache
            // pair.
            var itemsToAdd = new[]
            {
                new QueryKeyValue("device_type", "windows"),
                new QueryKeyValue("nocache", DateTime.Now.Ticks), // Anti-cache.
            };

            queryParams.AddRange(itemsToAdd);

            Uri requestUri = new Uri(HttpClientManager.CurrentBaseUri, RemoteConfigPath).BuildUrlParameters(queryParams.ToArray());

            if (logger != null)
            {
                logger.LogTrace("Sending request: {Uri}", requestUri.GetLeftPart(UriPartial.Path));
            }

            // The access token from the parameters goes to GetAsync; the mapper is the static
            // RemoteConfigParams.ResponseMapper.
            return HttpClientManager.GetAsync(requestUri, parameters.AccessToken).Execute(RemoteConfigParams.ResponseMapper);
        }

        /// <summary>
        /// Sends purchase request to server.
        /// </summary>
        /// <param name="parameters">Purchase request parameters.</param>
        /// <param name="logger">Logger to log events.</param>
        /// <returns>Purchase result.</returns>
        internal static Task<PurchaseResponse> PurchaseAsync(PurchaseParams parameters, ILogger logger)
        {
            // Anti-cache.
            var queryParams = GetObjectParams(parameters);
            queryParams.Add(new QueryKeyValue("nocache", DateTime.Now.Ticks));

            Uri requestUri = new Uri(HttpClientManager.CurrentBaseUri, PurchasePath).BuildUrlParameters(queryParams.ToArray());

            if (logger != null)
            {
                logger.LogTrace("Sending request: {Uri}", requestUri.GetLeftPart(UriPartial.Path));
            }

            // Purchase is a POST, like login and feedback, but its values travel only in the query
            // string; no body is passed here.
            return HttpClientManager.PostAsync(
                requestUri,
                parameters.AccessToken).Execute(PurchaseParams.ResponseMapper);
        }

        /// <summary>
        /// Sends current user request to server.
        /// </summary>
        /// <param name="parameters">Current user request parameters.</param>
        /// <param name="logger">Logger to log events.</param>
        /// <returns>Current user result.</returns>
        internal static Task<CurrentResponse> CurrentAsync(CurrentParams parameters, ILogger logger)
        {
            // Anti-cache.
            var queryParams = GetObjectParams(parameters);
            queryParams.Add(new QueryKeyValue("nocache", DateTime.Now.Ticks));

            Uri requestUri = new Uri(HttpClientManager.CurrentBaseUri, CurrentUserPath).BuildUrlParameters(queryParams.ToArray());

            if (logger != null)
            {
                logger.LogTrace("Sending request: {Uri}", requestUri.GetLeftPart(UriPartial.Path));
            }

            // Current user is a plain GET with the access token and a nocache pair.
            return HttpClientManager.GetAsync(
                requestUri,
                parameters.AccessToken).Execute(CurrentParams.ResponseMapper);
        }

        /// <summary>
        /// Sends provide request to server.
        /// </summary>
        /// <param name="parameters">Provide request parameters.</param>
        /// <param name="logger">Logger to log events.</param>
        /// <returns>Provide result.</returns>
        internal static Task<ProvideResponse> ProvideAsync(ProvideParams parameters, ILogger logger)
        {
            // Provide appends nocache first and then the node-specific pairs, all after the
            // reflected pairs.
            var queryParams = GetObjectParams(parameters);

            var itemsToAdd = new List<QueryKeyValue>
            {
                new QueryKeyValue("nocache", DateTime.Now.Ticks),
            };

            // A null VpnNode matches none of the type patterns in GetNodeExtraParams, so an empty
            // list is added and the request carries no location, group or country pair.
            itemsToAdd.AddRange(GetNodeExtraParams(parameters.VpnNode));

            queryParams.AddRange(itemsToAdd);

            Uri requestUri = new Uri(HttpClientManager.CurrentBaseUri, ProvidePath).BuildUrlParameters(queryParams.ToArray());

            if (logger != null)
            {
                logger.LogTrace("Sending request: {Uri}", requestUri.GetLeftPart(UriPartial.Path));
            }

            // The caller's access token is attached to the provide GET.
            return HttpClientManager.GetAsync(
                requestUri,
                parameters.AccessToken).Execute(ProvideParams.ResponseMapper);
        }

        /// <summary>
        /// Sends ByPass domains request to server.
        /// </summary>
        /// <param name="parameters">ByPass domains request parameters.</param>
        /// <returns>ByPass domains result.</returns>
        internal static async Task<BypassDomainsResponse> BypassDomainsAsync(BypassDomainsParams parameters)
        {
            try
            {
                // Bypass domains fetches a remote file identified by carrier, server, the "bpl"
                // tag and the request hash. The call is not logged and carries no access token. An
                // ArgumentException raised anywhere in this try block, including inside
                // FromResponse, is caught below.
                var requestUri = PathHelper.CreateRemoteFileUri(parameters.Carrier, parameters.Server, "bpl", parameters.Hash);
                // ConfigureAwait(false) lets the continuation run on any thread instead of the
                // captured context, which matters when callers block on these tasks from a UI
                // thread.
                var response = await HttpClientManager.GetAsync(requestUri).ConfigureAwait(false);
                string responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // The body is read as text and parsed by the mapper, and the parsed result is
                // returned directly.
                return BypassDomainsParams.ResponseMapper.FromResponse(responseText);
            }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
            {
                // Timeout or any other connection errors.
                // Returning empty response to use the old data.
                return BypassDomainsParams.ResponseMapper.FromResponse(string.Empty);
            }
            catch (ArgumentException)
            {
                // An ArgumentException gets the same empty-string mapping as a network failure.
                // What that empty result means is decided by BypassDomainsResponseMapper.
                return BypassDomainsParams.ResponseMapper.FromResponse(string.Empty);
            }
        }

        /// <summary>
        /// Sends WireGuard connect request to server.
        /// </summary>
        /// <param name="parameters">WireGuard connect request parameters.</param>
        /// <returns>WireGuard connect result.</returns>
        internal static async Task<WireguardConnectResponse> WireguardConnectAsync(WireguardConnectParams parameters)
        {
            try
            {
                // The WireGuard calls address a VPN server directly through its ServerAddress and
                // the "wireguard" segment, not the backend base address.
                var requestUri = PathHelper.CreateRemoteUri(parameters.ServerAddress, "wireguard", "connect");
                // StringContent built from a plain string is sent as UTF-8 text/plain. The using
                // declaration disposes it only when the method leaves scope, after the response
                // body has been read.
                using var content = new StringContent(parameters.SerializeRequest());
                // Connect is the only WireGuard call that uses PostCustomAsync and passes
                // ResolvedServerAddress along with the URI and body.
                var response = await HttpClientManager.PostCustomAsync(
                        requestUri,
                        content,
                        parameters.ResolvedServerAddress)
                    .ConfigureAwait(false);
                string responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // The connect response is parsed by WireguardConnectParams.ResponseMapper; HTTP
                // and cancellation failures are turned into the empty-string mapping below.
                return WireguardConnectParams.ResponseMapper.FromResponse(responseText);
            }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
            {
                // Timeout or any other connection errors.
                // Returning empty response to use the old data.
                return WireguardConnectParams.ResponseMapper.FromResponse(string.Empty);
            }
            catch (ArgumentException)
            {
                // An ArgumentException raised while building the URI, serializing the request or
                // mapping the reply ends in the same empty-string mapping.
                return WireguardConnectParams.ResponseMapper.FromResponse(string.Empty);
            }
        }

        /// <summary>
        /// Sends WireGuard update request to server.
        /// </summary>
        /// <param name="parameters">WireGuard update request parameters.</param>
        /// <returns>WireGuard update result.</returns>
        internal static async Task<WireguardUpdateResponse> WireguardUpdateAsync(WireguardSessionParams parameters)
        {
            try
            {
                // Update posts the same serialized session parameters as disconnect, only to the
                // "update" path.
                var requestUri = PathHelper.CreateRemoteUri(parameters.ServerAddress, "wireguard", "update");
                using var content = new StringContent(parameters.SerializeRequest());
                // Update uses the plain two-argument PostAsync overload; no resolved address is
                // passed.
                var response = await HttpClientManager.PostAsync(requestUri, content).ConfigureAwait(false);
                string responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // The update reply is parsed by UpdateResponseMapper, a separate member from the
                // ResponseMapper used by the parameter classes.
                return WireguardSessionParams.UpdateResponseMapper.FromResponse(responseText);
            }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
            {
                // Timeout or any other connection errors.
                // Returning empty response to use the old data.
                return WireguardSessionParams.UpdateResponseMapper.FromResponse(string.Empty);
            }
            catch (ArgumentException)
            {
                // An ArgumentException yields the empty-string update mapping, as the network
                // failure handler does.
                return WireguardSessionParams.UpdateResponseMapper.FromResponse(string.Empty);
            }
        }

        /// <summary>
        /// Sends WireGuard disconnect request to server.
        /// </summary>
        /// <param name="parameters">WireGuard disconnect request parameters.</param>
        /// <returns>WireGuard disconnect result.</returns>
        internal static async Task<bool> WireguardDisconnectAsync(WireguardSessionParams parameters)
        {
            try
            {
                // Disconnect shares WireguardSessionParams with update, so the same serialized
                // body goes to the "disconnect" path.
                var requestUri = PathHelper.CreateRemoteUri(parameters.ServerAddress, "wireguard", "disconnect");
                using var content = new StringContent(parameters.SerializeRequest());
                var response = await HttpClientManager.PostAsync(requestUri, content).ConfigureAwait(false);
                // The body is read and discarded. True means only that the POST and the read
                // completed without throwing; the content is never inspected.
                await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return true;
            }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
            {
                // Timeout or any other connection errors.
                return false;
            }
            catch (ArgumentException)
            {
                // An ArgumentException reports false in the same way as a connection failure; any
                // other exception type propagates to the caller.
                return false;
            }
        }

        /// <summary>
        /// Sends Network Rules request to server.
        /// </summary>
        /// <param name="parameters">Network Rules request parameters.</param>
        /// <returns>Network Rules result.</returns>
        internal static async Task<NetworkRulesResponse> NetworkRulesAsync(NetworkRulesParams parameters)
        {
            try
            {
                // Network rules uses the same remote-file scheme as bypass domains, with the "cnl"
                // tag in place of "bpl".
                var requestUri = PathHelper.CreateRemoteFileUri(parameters.Carrier, parameters.Server, "cnl", parameters.Hash);
                var response = await HttpClientManager.GetAsync(requestUri).ConfigureAwait(false);
                string responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // The result is parsed by NetworkRulesParams.ResponseMapper; failures fall back to
                // the empty-string mapping in the handlers below.
                return NetworkRulesParams.ResponseMapper.FromResponse(responseText);
            }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
            {
                // Timeout or any other connection errors.
                // Returning empty response to use the old data.
                return NetworkRulesParams.ResponseMapper.FromResponse(string.Empty);
            }
            catch (ArgumentException)
            {
                return NetworkRulesParams.ResponseMapper.FromResponse(string.Empty);
            }
        }

        /// <summary>
        /// Sends feedback request to server.
        /// </summary>
        /// <param name="parameters">Feedback request parameters.</param>
        /// <param name="logger">Logger to log events.</param>
        /// <returns>Feedback result.</returns>
        internal static Task<FeedbackResponse> FeedbackAsync(FeedbackParams parameters, ILogger logger)
        {
            // Feedback adds no nocache pair, so its query holds only the reflected properties; it
            // is sent as a POST with the access token.
            var queryParams = GetObjectParams(parameters);

            Uri requestUri = new Uri(HttpClientManager.CurrentBaseUri, FeedbackPath).BuildUrlParameters(queryParams.ToArray());

            if (logger != null)
            {
                logger.LogTrace("Sending request: {Uri}", requestUri.GetLeftPart(UriPartial.Path));
            }

            return HttpClientManager.PostAsync(
                requestUri,
                parameters.AccessToken).Execute(FeedbackParams.ResponseMapper);
        }

        /// <summary>
        /// Sends locations request to server.
        /// </summary>
        /// <param name="parameters">Locations request parameters.</param>
        /// <param name="logger">Logger to log events.</param>
        /// <returns>Locations result.</returns>
        internal static Task<LocationsResponse> LocationsAsync(LocationsParams parameters, ILogger logger)
        {
            // Locations, like nodes, takes its token from the carrier and its mapper from the
            // parameter instance, and adds no nocache pair.
            var queryParams = GetObjectParams(parameters);

            Uri requestUri = new Uri(HttpClientManager.CurrentBaseUri, LocationsPath).BuildUrlParameters(queryParams.ToArray());

            if (logger != null)
            {
                logger.LogTrace("Sending request: {Uri}", requestUri.GetLeftPart(UriPartial.Path));
            }

            return HttpClientManager.GetAsync(requestUri, parameters.Carrier.Token).Execute(parameters.ResponseMapper);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Gets the <see cref="Model.Nodes.VpnNode"/> dependent query params.
        /// </summary>
        /// <param name="vpnNode">External node.</param>
        /// <returns>Query params collection.</returns>
        private static List<QueryKeyValue> GetNodeExtraParams(Model.Nodes.VpnNode vpnNode)
        {
            // Turns the selected node into query pairs for provide. A custom location returns
            // early, so it never also receives private_group or country pairs.
            var resultParams = new List<QueryKeyValue>();

            if (vpnNode is Model.Nodes.VpnCustomLocation vpnCustomLocation)
            {
                // The location pair carries the node's ServerRepresentation, not any display
                // value.
                resultParams.Add(new QueryKeyValue("location", vpnCustomLocation.ServerRepresentation));
                // ProxyOptimal takes precedence. For example, ProxyOptimal true with ProxyLocation
                // "de" yields location and proxy_optimal only. ProxyOptimal false with an empty or
                // null ProxyLocation yields location alone.
                if (vpnCustomLocation.ProxyOptimal)
                {
                    // The pair's value is the boolean itself; its text form in the URL is decided
                    // by QueryKeyValue and BuildUrlParameters.
                    resultParams.Add(new QueryKeyValue("proxy_optimal", vpnCustomLocation.ProxyOptimal));
                }
                else if (!string.IsNullOrEmpty(vpnCustomLocation.ProxyLocation))
                {
                    resultParams.Add(new QueryKeyValue("proxy_location", vpnCustomLocation.ProxyLocation));
                }

                return resultParams;
            }

            // The private group and country checks are independent ifs, not else-if, so each check
            // that matches adds its own pair.
            if (vpnNode is Model.Nodes.VpnPrivateGroup privateGroup)
            {
                resultParams.Add(new QueryKeyValue("private_group", privateGroup.ServerRepresentation));
            }

            if (vpnNode is Model.Nodes.VpnServerCountry serverCountry)
            {
                resultParams.Add(new QueryKeyValue("country", serverCountry.ServerRepresentation));
            }

            return resultParams;
        }

        /// <summary>
        /// Gets the object query params.
        /// </summary>
        /// <param name="obj">Any object.</param>
        /// <returns>Query params list.</returns>
        private static List<QueryKeyValue> GetObjectParams(object obj)
        {
            // Only public properties carrying ParamNameAttribute are sent. StringifyIncluded alone
            // does not put a value in the query: CountersParams yields access_token and username,
            // while BypassDomainsParams yields nothing. Reflection does not guarantee property
            // order, so pair order follows whatever GetProperties returns.
            var queryParams = obj.GetType().GetProperties()
                .Where(prop => Attribute.IsDefined(prop, typeof(ParamNameAttribute)))
                .ToList();

            var resultParams = new List<QueryKeyValue>();
            foreach (var param in queryParams)
            {
                // The cast cannot see null here, because the Where filter kept only properties on
                // which the attribute is defined.
                var paramName = ((ParamNameAttribute)param.GetCustomAttribute(typeof(ParamNameAttribute)))
                    .ParamName;
                // Each value is read from the live object at call time and passed as an object,
                // nulls included. Formatting and null handling are left to QueryKeyValue and
                // BuildUrlParameters.
                resultParams.Add(new QueryKeyValue(paramName, param.GetValue(obj)));
            }

            return resultParams;
        }
        #endregion
    }
}
