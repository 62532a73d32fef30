/*
 * Public entry point to the backend API. The constructor sets the process-wide TLS protocol, gives
 * HttpClientManager the base address, resolves the preset backend addresses and switches the proxy
 * on. Each request method checks its parameters for null and hands them to the static
 * BackendServiceProxy, which returns the Task. Connection settings are applied through static
 * HttpClientManager members, not stored per instance. The address helpers at the end read and
 * update that same HttpClientManager state.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Backend.UserApi.Misc;
using Backend.UserApi.Model.Enums;
using Backend.UserApi.Parameters;
using Backend.UserApi.Proxies;
using Backend.UserApi.Responses;
using Microsoft.Extensions.Logging;

namespace Backend.UserApi
{
    public class BackendService : IBackendService
    {
        /// <summary>
        /// Null when the one-argument constructor is used. It is passed unchanged to every proxy
        /// call that accepts a logger.
        /// </summary>
        readonly ILogger logger;

        /// <summary>
        /// The property getters return these fields, not the value HttpClientManager currently
        /// holds.
        /// </summary>
        bool useProxy;
        bool useCustomHttpClientHandler;

        /// <summary>
        /// Delegates to the main constructor with a null logger.
        /// </summary>
        public BackendService(Uri baseUri) : this(baseUri, null)
        {

        }

        public BackendService(Uri baseUri, ILogger logger)
        {
            this.logger = logger;

            // Enables the use of TLSv1.2, required for normal HTTPS Backend communication
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // HttpClientManager is reached through static members, so a second BackendService
            // instance also changes the base address the first one uses.
            Misc.HttpClientManager.SetBaseAddress(baseUri, logger);

            // Contains the cached list of Backend domains and IPs that have been resolved
            Misc.HttpClientManager.ResolveAndSafePresetBackendUriCollection(logger);

            // Assigned through the property rather than the field, so HttpClientManager.UseProxy
            // is switched on as well. UseCustomHttpClientHandler is not pushed here, so
            // HttpClientManager keeps its own value for it until that setter runs.
            UseProxy = true;
        }

        public bool UseProxy
        {
            get => useProxy;
            set
            {
                useProxy = value;
                Misc.HttpClientManager.UseProxy = value;
            }
        }

        public bool UseCustomHttpClientHandler
        {
            get => useCustomHttpClientHandler;
            set
            {
                useCustomHttpClientHandler = value;
                Misc.HttpClientManager.UseCustomHttpClientHandler = value;
            }
        }

        /// <summary>
        /// These methods are not async, so a null argument throws ArgumentNullException naming
        /// "parameters" right away. The caller gets that exception directly, not a faulted Task,
        /// and no request starts.
        /// </summary>
        public Task<LoginResponse> LoginAsync(LoginParams parameters)
        {
            Check.NotNull(parameters, "parameters");

            return BackendServiceProxy.LoginAsync(parameters, logger);
        }

        public Task<LogoutResponse> LogoutAsync(LogoutParams parameters)
        {
            Check.NotNull(parameters, "parameters");

            return BackendServiceProxy.LogoutAsync(parameters, logger);
        }

        public Task<VerifyResponse> VerifyAsync(VerifyParams parameters)
        {
            Check.NotNull(parameters, "parameters");

            return BackendServiceProxy.VerifyAsync(parameters, logger);
        }

        public Task<CredentialsResponse> CredentialsAsync(CredentialsParams parameters)
        {
            Check.NotNull(parameters, "parameters");

            return BackendServiceProxy.CredentialsAsync(parameters, logger);
        }

        public Task<NodesResponse> NodesAsync(NodesParams parameters)
        {
            Check.NotNull(parameters, "parameters");

            return BackendServiceProxy.NodesAsync(parameters, logger);
        }

        public Task<CountersResponse> CountersAsync(CountersParams parameters)
        {
            Check.NotNull(parameters, "parameters");

            return BackendServiceProxy.CountersAsync(parameters, logger);
        }

        /// <summary>
        /// Takes no parameters, so there is nothing to check before forwarding.
        /// </summary>
        public Task<IsVpnResponse> IsVpnAsync()
        {
            return BackendServiceProxy.IsVpnAsync(logger);
        }

        public Task<ConfigResponse> ConfigAsync()
        {
            return BackendServiceProxy.ConfigAsync(logger);
        }

        public Task<RemainingTrafficResponse> RemainingTrafficAsync(RemainingTrafficParams parameters)
        {
            Check.NotNull(parameters, "parameters");

            return BackendServiceProxy.RemainingTrafficAsync(parameters, logger);
        }

        public Task<RemoteConfigResponse> RemoteConfigAsync(RemoteConfigParams parameters)
        {
            Check.NotNull(parameters, "parameters");

            return BackendServiceProxy.RemoteConfigAsync(parameters, logger);
        }

        public Task<PurchaseResponse> PurchaseAsync(PurchaseParams parameters)
        {
            Check.NotNull(parameters, "parameters");

            return BackendServiceProxy.PurchaseAsync(parameters, logger);
        }

        public Task<CurrentResponse> CurrentAsync(CurrentParams parameters)
        {
            Check.NotNull(parameters, "parameters");

            return BackendServiceProxy.CurrentAsync(parameters, logger);
        }

        public Task<ProvideResponse> ProvideAsync(ProvideParams parameters)
        {
            Check.NotNull(parameters, "parameters");

            return BackendServiceProxy.ProvideAsync(parameters, logger);
        }

        /// <summary>
        /// This call passes no logger to the proxy. The same holds for NetworkRulesAsync and the
        /// three Wireguard methods.
        /// </summary>
        public Task<BypassDomainsResponse> BypassDomainsAsync(BypassDomainsParams parameters)
        {
            Check.NotNull(parameters, "parameters");

            return BackendServiceProxy.BypassDomainsAsync(parameters);
        }

        public Task<NetworkRulesResponse> NetworkRulesAsync(NetworkRulesParams parameters)
        {
            Check.NotNull(parameters, "parameters");

            return BackendServiceProxy.NetworkRulesAsync(parameters);
        }

        public Task<FeedbackResponse> FeedbackAsync(FeedbackParams parameters)
        {
            Check.NotNull(parameters, "parameters");

            return BackendServiceProxy.FeedbackAsync(parameters, logger);
        }

        public Task<LocationsResponse> LocationsAsync(LocationsParams parameters)
        {
            Check.NotNull(parameters, "parameters");

            return BackendServiceProxy.LocationsAsync(parameters, logger);
        }

        /// <summary>
        /// WireguardConnectResponse does not derive from BaseResponse, so the result carries no
        /// IsSuccess or Error.
        /// </summary>
        public Task<WireguardConnectResponse> WireguardConnectAsync(WireguardConnectParams parameters)
        {
            Check.NotNull(parameters, "parameters");

            return BackendServiceProxy.WireguardConnectAsync(parameters);
        }

        public Task<WireguardUpdateResponse> WireguardUpdateAsync(WireguardSessionParams parameters)
        {
            Check.NotNull(parameters, "parameters");

            return BackendServiceProxy.WireguardUpdateAsync(parameters);
        }

        /// <summary>
        /// Returns a plain bool, so the caller gets no Error or Result details.
        /// </summary>
        public Task<bool> WireguardDisconnectAsync(WireguardSessionParams parameters)
        {
            Check.NotNull(parameters, "parameters");

            return BackendServiceProxy.WireguardDisconnectAsync(parameters);
        }

        /// <summary>
        /// Reads the value from HttpClientManager, not the baseUri that was given to the
        /// constructor.
        /// </summary>
        public Uri GetCurrentBackendAddress()
        {
            return Misc.HttpClientManager.CurrentBaseUri;
        }

        public IEnumerable<IPAddress> GetCurrentBackendAddressIps()
        {
            return Misc.HttpClientManager.GetCurrentBaseUriIps();
        }

        /// <summary>
        /// Forwards to HttpClientManager.ResolveAndSafeBackendUri with this instance's logger.
        /// </summary>
        public void ResolveAndSafeBackendAddress(Uri baseUri)
        {
            Misc.HttpClientManager.ResolveAndSafeBackendUri(baseUri, logger);
        }

        public void ResolveAllStoredAddresses()
        {
            Misc.HttpClientManager.ResolveAllStoredAddresses(logger);
        }
    }
}
