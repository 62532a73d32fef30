// Stand-in for the vendor's VPN SDK: its builders. Each keeps what it is set to; Build and Create
// hand back a new object made from it.
using VpnSDK.Enums;
using VpnSDK.Interfaces;

namespace VpnSDK
{
    public class SDKBuilder<T> where T : class
    {
        internal string ApiKey { get; private set; }
        internal string AuthenticationToken { get; private set; }
        internal string ApplicationName { get; private set; }

        public SDKBuilder<T> SetApiKey(string apiKey)
        {
            ApiKey = apiKey;
            return this;
        }

        public SDKBuilder<T> SetAuthenticationToken(string authenticationToken)
        {
            AuthenticationToken = authenticationToken;
            return this;
        }

        public SDKBuilder<T> SetApplicationName(string applicationName)
        {
            ApplicationName = applicationName;
            return this;
        }

        public T Create()
        {
            return (T)(object)new Sdk();
        }
    }

    internal class ConnectionConfiguration : IConnectionConfiguration
    {
        public NetworkConnectionType ConnectionType { get; set; }
        public bool BlockUntunneledTraffic { get; set; }
    }

    public class WireGuardConnectionConfigurationBuilder
    {
        readonly ConnectionConfiguration configuration = new ConnectionConfiguration { ConnectionType = NetworkConnectionType.WireGuard };

        public WireGuardConnectionConfigurationBuilder SetBlockUntunneledTraffic(bool block)
        {
            configuration.BlockUntunneledTraffic = block;
            return this;
        }

        public IConnectionConfiguration Build()
        {
            return new ConnectionConfiguration { ConnectionType = configuration.ConnectionType, BlockUntunneledTraffic = configuration.BlockUntunneledTraffic };
        }
    }

    public class RasConnectionConfigurationBuilder
    {
        NetworkConnectionType connectionType = NetworkConnectionType.IKEv2;

        public RasConnectionConfigurationBuilder SetConnectionType(NetworkConnectionType type)
        {
            connectionType = type;
            return this;
        }

        public IConnectionConfiguration Build()
        {
            return new ConnectionConfiguration { ConnectionType = connectionType };
        }
    }
}
