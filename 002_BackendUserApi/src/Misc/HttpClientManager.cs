/*
 * Sends GET and POST requests to a backend using a static list of base addresses and a current
 * base URI. SetBaseAddress adds an entry at the front and makes it current, while
 * ResolveAndSafeBackendUri adds one at the end. Each entry is resolved once by DNS, keeping only
 * the IPs that answer a ping. With UseCustomHttpClientHandler set, requests that carry a token try
 * each kept IP of the current base in turn. A timeout drops the current entry, switches
 * CurrentBaseUri to another stored address and retries with the host replaced, so these overloads
 * need the list and CurrentBaseUri set up first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Backend.UserApi.Model.Exceptions;
using Microsoft.Extensions.Logging;
using static System.String;

namespace Backend.UserApi.Misc {

    /// <summary>
    /// Pairs a base URI with its pinged IPs. IPAddress stays null until resolution succeeds, and an
    /// empty list means DNS answered but no IP replied to a ping.
    /// </summary>
    internal class BaseAddress {
        internal Uri Address { get; set; }
        internal List<IPAddress> IPAddress { get; set; }
    }
    internal static class HttpClientManager
    {
        /// <summary>
        /// Order matters: SetBaseAddress puts a new entry at the head, other entries are appended,
        /// and TakeNextPresetBaseAddress picks failover targets from this list.
        /// </summary>
        internal static readonly List<BaseAddress> ResolvedBaseAddressesCollection = new ();
        /// <summary>
        /// Used as HttpClient.Timeout. An expired request surfaces as TaskCanceledException, which
        /// is what starts failover in the token overloads.
        /// </summary>
        private static readonly TimeSpan WaitingTimeBeforeCancelRequest = TimeSpan.FromSeconds(25);

        private static readonly List<Uri> PresetBackendUriCollection = new ()
        {
            new Uri("https://backend-1.example/"),
            new Uri("https://backend-2.example/"),
            new Uri("https://backend-3.example/"),
            new Uri("https://api.backend.example/")
        };

        internal static bool UseCustomHttpClientHandler { get; set; }
        internal static bool UseProxy { get; set; }
        internal static Uri CurrentBaseUri { get; private set; }

        /// <summary>
        /// A new entry goes to the head of the list. An existing entry keeps its place and is not
        /// resolved again if it already has IPs.
        /// </summary>
        internal static void SetBaseAddress(Uri baseUri, ILogger logger) {
            CurrentBaseUri = baseUri;
            // get or create new
            var address = ResolvedBaseAddressesCollection.FirstOrDefault(x => x.Address.Equals(baseUri));
            if (address == null) {
                address = new BaseAddress { Address = baseUri };
                ResolvedBaseAddressesCollection.Insert(0, address);
            }
            ResolveBackendAddress(address, logger);
        }

        /// <summary>
        /// Only entries whose IPAddress is still null are looked up again, because
        /// ResolveBackendAddress assigns with ??=.
        /// </summary>
        internal static void ResolveAllStoredAddresses(ILogger logger) {
            foreach (var address in ResolvedBaseAddressesCollection) {
                ResolveBackendAddress(address, logger);
            }
        }

        /// <summary>
        /// Appends the presets in their listed order after any stored entries; presets that are
        /// already present stay where they are.
        /// </summary>
        internal static void ResolveAndSafePresetBackendUriCollection(ILogger logger)
        {
            foreach (var address in PresetBackendUriCollection)
            {
                ResolveAndSafeBackendUri(address, logger);
            }
        }

        /// <summary>
        /// Unlike SetBaseAddress, this appends a new entry at the end and leaves CurrentBaseUri
        /// unchanged.
        /// </summary>
        internal static void ResolveAndSafeBackendUri(Uri baseUri, ILogger logger) {
            var address = ResolvedBaseAddressesCollection.FirstOrDefault(x => x.Address.Equals(baseUri));
            if (address == null) {
                address = new BaseAddress { Address = baseUri };
                ResolvedBaseAddressesCollection.Add(address);
            }

            ResolveBackendAddress(address, logger);
        }

        /// <summary>
        /// Returns an empty list when the current base is not stored or not yet resolved.
        /// </summary>
        internal static List<IPAddress> GetCurrentBaseUriIps() {
            return ResolvedBaseAddressesCollection.FirstOrDefault(x => x.Address.Equals(CurrentBaseUri))?.IPAddress ?? new List<IPAddress>();
        }

        /// <summary>
        /// The entry is found by CurrentBaseUri, not by the host of uri, and this entry is the one
        /// removed on timeout.
        /// </summary>
        internal static async Task<HttpResponseMessage> PostAsync(Uri uri, string accessToken) {
            var address = ResolvedBaseAddressesCollection.FirstOrDefault(x => x.Address.Equals(CurrentBaseUri));
            try {
                if (UseCustomHttpClientHandler) {
                    // if host was not resolved in a previous request
                    if (address.IPAddress == null) {
                        // BackendAddressBlockedException is not a TaskCanceledException, so it
                        // passes the catch below and no failover happens.
                        throw new BackendAddressBlockedException($"The host {address.Address} have not resolved IP addresses.");
                    }
                    // Any error on one IP moves on to the next IP. A timeout on the last IP
                    // reaches the failover handler.
                    foreach (var ip in address.IPAddress) {
                        try {
                            // response will return only if we find available ip
                            return await PostAsyncInternal(uri, accessToken, ip).ConfigureAwait(false);
                        }
                        catch (TaskCanceledException) when (ip.Equals(address.IPAddress.Last())) {
                            throw;
                        }
                        catch {
                            // ignored
                        }
                    }
                    // if no one of IPs is available
                    throw new BackendAddressBlockedException($"The host {address.Address} have not available IP addresses.");
                }
                // Without the custom handler, the default handler resolves the host itself, and
                // only a timeout leads to failover.
                return await PostAsyncInternal(uri, accessToken).ConfigureAwait(false);
            }
            catch (TaskCanceledException) {
                // Computed before Remove, while the timed-out entry is still in the list. The
                // entry is then removed before the retry, so it cannot be picked again.
                var newUri = TakeNextPresetBaseAddress(uri);
                // exclude current address from the list
                ResolvedBaseAddressesCollection.Remove(address);
                // try to get a next preset address
                return newUri != null ? await PostAsync(newUri, accessToken).ConfigureAwait(false) : throw new TaskCanceledException("All available backend addresses was blocked.");
            }
        }

        /// <summary>
        /// Same flow as the token PostAsync: one attempt per IP under the custom handler, then
        /// failover on timeout.
        /// </summary>
        internal static async Task<HttpResponseMessage> GetAsync(Uri uri, string accessToken) {
            var address = ResolvedBaseAddressesCollection.FirstOrDefault(x => x.Address.Equals(CurrentBaseUri));
            try {
                if (UseCustomHttpClientHandler) {
                    // if host was not resolved in a previous request
                    if (address.IPAddress == null) {
                        throw new BackendAddressBlockedException($"The host {address.Address} have not resolved IP addresses.");
                    }
                    foreach (var ip in address.IPAddress) {
                        try {
                            // response will return only if we find available ip
                            return await GetAsyncInternal(uri, accessToken, ip).ConfigureAwait(false);
                        }
                        catch (TaskCanceledException) when (ip.Equals(address.IPAddress.Last())) {
                            throw;
                        }
                        catch {
                            // ignored
                        }
                    }
                    // if no one of IPs is available
                    throw new BackendAddressBlockedException($"The host {address.Address} have not available IP addresses.");
                }
                return await GetAsyncInternal(uri, accessToken).ConfigureAwait(false);
            }
            catch (TaskCanceledException) {
                var newUri = TakeNextPresetBaseAddress(uri);
                // exclude current address from the list
                ResolvedBaseAddressesCollection.Remove(address);
                // try to get a next preset address
                return newUri != null ? await GetAsync(newUri, accessToken).ConfigureAwait(false) : throw new TaskCanceledException("All available backend addresses was blocked.");
            }
        }

        /// <summary>
        /// These three overloads send no token and have no failover; PostCustomAsync pins the
        /// connection to the given IP.
        /// </summary>
        internal static async Task<HttpResponseMessage> GetAsync(Uri uri) => await GetAsyncInternal(uri, null).ConfigureAwait(false);
        internal static async Task<HttpResponseMessage> PostCustomAsync(Uri uri, HttpContent content, IPAddress address) 
            => await PostAsyncInternal(uri, null, address, content).ConfigureAwait(false);
        internal static async Task<HttpResponseMessage> PostAsync(Uri uri, HttpContent content)
            => await PostAsyncInternal(uri, null, null, content).ConfigureAwait(false);

        /// <summary>
        /// Runs only while IPAddress is null. Every address from DNS is pinged in parallel and kept
        /// only if the ping succeeds. Any exception is logged when a logger is given and leaves
        /// IPAddress null, so a later call tries again.
        /// </summary>
        private static void ResolveBackendAddress(BaseAddress baseAddress, ILogger logger) {
            try {
                baseAddress.IPAddress ??= Dns.GetHostEntry(baseAddress.Address.Host).AddressList
                    .AsParallel()
                    .Where(x => IsIpAddressAvailable(x))
                    .ToList();
            }
            catch (Exception e) {
                logger?.LogError("Base URI host resolving error. Host: {Host}, error: {Message}", baseAddress.Address.Host, e.Message);
            }
        }

        /// <summary>
        /// Each request builds and disposes its own handler and client, and the response is handed
        /// back to the caller.
        /// </summary>
        private static async Task<HttpResponseMessage> PostAsyncInternal(Uri uri, string accessToken, IPAddress address = default, HttpContent content = default)
        {
            using var handler = CreateHandler(address);
            using var httpClient = CreateHttpClient(handler, accessToken);
            return await httpClient.PostAsync(uri, content).ConfigureAwait(false);
        }

        private static async Task<HttpResponseMessage> GetAsyncInternal(Uri uri, string accessToken, IPAddress address = default)
        {
            using var handler = CreateHandler(address);
            using var httpClient = CreateHttpClient(handler, accessToken);
            return await httpClient.GetAsync(uri).ConfigureAwait(false);
        }

        /// <summary>
        /// A non-null address gives a CustomHttpClientHandler whose callback returns that address
        /// for any host, which pins the connection to one IP.
        /// </summary>
        private static HttpClientHandler CreateHandler(IPAddress address)
        {
            var handler = address == null
                ? new HttpClientHandler()
                : new CustomHttpClientHandler(host => address);
            handler.UseProxy = UseProxy;
            return handler;
        }

        private static HttpClient CreateHttpClient(HttpClientHandler handler, string accessToken)
        {
            var client = new HttpClient(handler);
            if (!IsNullOrEmpty(accessToken))
            {
                client.AddAuthHeader(accessToken);
            }
            // Each attempt waits up to 25 seconds, so with three IPs that all time out, a token
            // request spends up to 75 seconds before failing over.
            client.Timeout = WaitingTimeBeforeCancelRequest;
            return client;
        }

        /// <summary>
        /// Extension on HttpClient that adds an Authorization header with the Bearer scheme; a null
        /// or empty token adds nothing.
        /// </summary>
        private static void AddAuthHeader(this HttpClient httpClient, string accessToken)
        {
            if (IsNullOrEmpty(accessToken))
            {
                return;
            }

            httpClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {accessToken}");
        }

        /// <summary>
        /// Skips only the leading entries equal to the current base and takes the first one left.
        /// With [A, B, C] and current A it returns B, but with current B it returns A. Null means
        /// nothing is left, which ends failover.
        /// </summary>
        private static Uri TakeNextPresetBaseAddress(Uri oldUri) {
            // get the next backend address from the list
            var baseAddress = ResolvedBaseAddressesCollection
                .SkipWhile(x => x.Address.Equals(CurrentBaseUri))
                .FirstOrDefault();
            // if the next address not found
            if (baseAddress == null) {
                return null;
            }

            // switch host in new uri
            var newBuilder = new UriBuilder(oldUri) {Host = baseAddress.Address.Host};
            // Set here so the retried call finds the new entry. The returned URI keeps the scheme,
            // port, path and query of oldUri, and only the host changes.
            CurrentBaseUri = baseAddress.Address;
            return newBuilder.Uri;
        }

        /// <summary>
        /// Waits up to 1000 ms for a ping reply, and any exception from Ping counts as unreachable.
        /// </summary>
        private static bool IsIpAddressAvailable(IPAddress address) {
            try {
                using var pingSender = new Ping();
                // wait response not more than 1000 ms 
                return pingSender.Send(address, 1000).Status == IPStatus.Success;
            }
            catch {
                return false;
            }
        }
    }
}
