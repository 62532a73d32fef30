using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Backend.UserApi.Misc
{
    /// <summary>
    /// Sends each request to the IP that its resolver gives for the URI's host, and keeps that
    /// host name in the request's Host header.
    /// </summary>
    internal class CustomHttpClientHandler : HttpClientHandler
    {
        readonly Func<string, IPAddress> resolver;

        internal CustomHttpClientHandler(Func<string, IPAddress> resolver)
        {
            this.resolver = resolver;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var uri = request.RequestUri;
            request.Headers.Host = uri.IsDefaultPort ? uri.Host : uri.Host + ":" + uri.Port;
            var address = resolver(uri.Host);
            var host = address.AddressFamily == AddressFamily.InterNetworkV6 ? $"[{address}]" : address.ToString();
            request.RequestUri = new UriBuilder(uri) { Host = host }.Uri;
            return base.SendAsync(request, cancellationToken);
        }
    }
}
