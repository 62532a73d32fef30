/*
 * Declares the backend's asynchronous calls and the members that give and resolve the backend
 * address. Most calls take one of the Parameters objects and return a task of the matching
 * response type. IsVpnAsync and ConfigAsync take no parameters, and the two Wireguard session
 * calls share WireguardSessionParams. The address members are synchronous.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Backend.UserApi.Parameters;
using Backend.UserApi.Responses;

namespace Backend.UserApi
{
    /// <summary>
    /// The calls of the VPN account backend's HTTP API, and the backend addresses they go to.
    /// </summary>
    public interface IBackendService
    {
        /// <summary>
        /// Both flags can be set at any time through the interface; this interface does not define
        /// what each one switches.
        /// </summary>
        bool UseProxy { get; set; }
        bool UseCustomHttpClientHandler { get; set; }

        Task<LoginResponse> LoginAsync(LoginParams parameters);
        Task<LogoutResponse> LogoutAsync(LogoutParams parameters);
        Task<VerifyResponse> VerifyAsync(VerifyParams parameters);
        Task<CredentialsResponse> CredentialsAsync(CredentialsParams parameters);
        Task<NodesResponse> NodesAsync(NodesParams parameters);
        Task<CountersResponse> CountersAsync(CountersParams parameters);
        Task<IsVpnResponse> IsVpnAsync();
        Task<ConfigResponse> ConfigAsync();
        Task<RemainingTrafficResponse> RemainingTrafficAsync(RemainingTrafficParams parameters);
        Task<RemoteConfigResponse> RemoteConfigAsync(RemoteConfigParams parameters);
        Task<PurchaseResponse> PurchaseAsync(PurchaseParams parameters);
        Task<CurrentResponse> CurrentAsync(CurrentParams parameters);
        Task<ProvideResponse> ProvideAsync(ProvideParams parameters);
        Task<BypassDomainsResponse> BypassDomainsAsync(BypassDomainsParams parameters);
        Task<NetworkRulesResponse> NetworkRulesAsync(NetworkRulesParams parameters);
        Task<FeedbackResponse> FeedbackAsync(FeedbackParams parameters);
        Task<LocationsResponse> LocationsAsync(LocationsParams parameters);
        Task<WireguardConnectResponse> WireguardConnectAsync(WireguardConnectParams parameters);
        Task<WireguardUpdateResponse> WireguardUpdateAsync(WireguardSessionParams parameters);
        /// <summary>
        /// Disconnect returns a bool instead of a response object, so no result code or error text
        /// comes back with it.
        /// </summary>
        Task<bool> WireguardDisconnectAsync(WireguardSessionParams parameters);

        /// <summary>
        /// GetCurrentBackendAddressIps returns a sequence, so one backend address can stand for
        /// several IPs. ResolveAndSafeBackendAddress takes a base URI, and neither resolve member
        /// returns a value.
        /// </summary>
        Uri GetCurrentBackendAddress();
        IEnumerable<IPAddress> GetCurrentBackendAddressIps();
        void ResolveAndSafeBackendAddress(Uri baseUri);
        void ResolveAllStoredAddresses();
    }
}
