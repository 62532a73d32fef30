// Stand-in for the vendor's VPN SDK: its builders. Each keeps what it is set to; Build and Create
// hand back a new object made from it.
using System;
using VpnSDK.Common.Settings;
using VpnSDK.Enums;
using VpnSDK.Interfaces;

namespace VpnSDK
{
    public class SDKBuilder<T> where T : class
    {
        internal string ApiKey { get; private set; }
        internal string AuthenticationToken { get; private set; }
        internal string ApplicationName { get; private set; }
        internal bool RunInUserspace { get; private set; }
        internal OpenVpnConfiguration OpenVpnConfiguration { get; private set; }
        internal TimeSpan ServerListCache { get; private set; }
        internal bool TokenBasedAuthentication { get; private set; }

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

        public SDKBuilder<T> SetRunInUserspace(bool runInUserspace)
        {
            RunInUserspace = runInUserspace;
            return this;
        }

        public SDKBuilder<T> SetOpenVpnConfiguration(OpenVpnConfiguration configuration)
        {
            OpenVpnConfiguration = configuration;
            return this;
        }

        public SDKBuilder<T> SetServerListCache(TimeSpan duration)
        {
            ServerListCache = duration;
            return this;
        }

        public SDKBuilder<T> SetTokenBasedAuthentication(bool tokenBased)
        {
            TokenBasedAuthentication = tokenBased;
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
        public bool DoubleHop { get; set; }
        public ILocation DoubleHopEntry { get; set; }
        public ILocation DoubleHopExit { get; set; }
        public int Mtu { get; set; }
        public OpenVpnCipherType Cipher { get; set; }
        public bool Scramble { get; set; }
        public NetworkProtocolType NetworkProtocol { get; set; }

        internal ConnectionConfiguration Copy() => (ConnectionConfiguration)MemberwiseClone();
    }

    public class WireGuardConnectionConfigurationBuilder
    {
        readonly ConnectionConfiguration configuration = new ConnectionConfiguration { ConnectionType = NetworkConnectionType.WireGuard };

        public WireGuardConnectionConfigurationBuilder SetBlockUntunneledTraffic(bool block)
        {
            configuration.BlockUntunneledTraffic = block;
            return this;
        }

        public WireGuardConnectionConfigurationBuilder SetDoubleHopSettings(bool enabled, ILocation entry, ILocation exit)
        {
            configuration.DoubleHop = enabled;
            configuration.DoubleHopEntry = entry;
            configuration.DoubleHopExit = exit;
            return this;
        }

        public WireGuardConnectionConfigurationBuilder SetMtu(int mtu)
        {
            configuration.Mtu = mtu;
            return this;
        }

        public IConnectionConfiguration Build() => configuration.Copy();
    }

    public class OpenVpnConnectionConfigurationBuilder
    {
        readonly ConnectionConfiguration configuration = new ConnectionConfiguration { ConnectionType = NetworkConnectionType.OpenVPNTCP };

        public OpenVpnConnectionConfigurationBuilder SetCipher(OpenVpnCipherType cipher)
        {
            configuration.Cipher = cipher;
            return this;
        }

        public OpenVpnConnectionConfigurationBuilder SetScramble(bool scramble)
        {
            configuration.Scramble = scramble;
            return this;
        }

        public OpenVpnConnectionConfigurationBuilder SetNetworkProtocol(NetworkProtocolType protocol)
        {
            configuration.NetworkProtocol = protocol;
            return this;
        }

        public OpenVpnConnectionConfigurationBuilder SetDoubleHopSettings(bool enabled, ILocation entry, ILocation exit)
        {
            configuration.DoubleHop = enabled;
            configuration.DoubleHopEntry = entry;
            configuration.DoubleHopExit = exit;
            return this;
        }

        public IConnectionConfiguration Build() => configuration.Copy();
    }

    public class RasConnectionConfigurationBuilder
    {
        readonly ConnectionConfiguration configuration = new ConnectionConfiguration { ConnectionType = NetworkConnectionType.IKEv2 };

        public RasConnectionConfigurationBuilder SetConnectionType(NetworkConnectionType type)
        {
            configuration.ConnectionType = type;
            return this;
        }

        public IConnectionConfiguration Build() => configuration.Copy();
    }
}
