/*
 * Holds one process-wide SDK builder and the last SDK instance it created. EnsuredProvider parses
 * an access token and reuses the current provider when the logged-in user has the same name and
 * password. Otherwise it logs the old provider out and disconnects it, configures the builder from
 * the token, creates a new provider and logs in synchronously. SDK errors leave as the service's
 * exceptions that carry HRESULTs.
 */
using System;
using System.Linq;
using VpnSDK;
using VpnSDK.Interfaces;

namespace NorroFen.SudoVpnProviderExe
{
    public sealed class SudoVpnProvider
    {
        /// <summary>
        /// Created in the static constructor, so it exists before any caller reads Instance.
        /// </summary>
        private static readonly SudoVpnProvider instance;
        private readonly SDKBuilder<ISDK> sdkBuilder;
        private readonly IAccessTokenParser _accessTokenParser;

        static SudoVpnProvider()
        {
            instance = new SudoVpnProvider();
        }

        private SudoVpnProvider()
        {
            sdkBuilder = new SDKBuilder<ISDK>();
            _accessTokenParser = new AccessTokenParser();
        }

        public static SudoVpnProvider Instance
        {
            get
            {
                return instance;
            }
        }

        public static ISDK EnsuredProvider(string token)
        {
            try
            {
                ISDK provider = Instance.Provider;
                AccessToken accessToken = Instance.ParseToken(token);
                if (provider != null && provider.User != null)
                {
                    // Only the lower-cased part before any @ is compared. For example, Name@Domain
                    // becomes name, so the token's username must be lower-case to match.
                    string username = provider.User.VpnCredential.UserName.ToLower();
                    if (username.Contains("@"))
                    {
                        username = username.Substring(0, username.IndexOf("@"));
                    }
                    if (username == accessToken.Username && provider.User.VpnCredential.Password == accessToken.Password)
                    {
                        return provider;
                    }
                    // Waits for the async logout to finish, then disconnects only if still
                    // connected, before a new provider replaces this one.
                    provider.Logout().GetAwaiter().GetResult();
                    if (provider.IsConnected)
                    {
                        provider.Disconnect().GetAwaiter().GetResult();
                    }
                }
                // The fluent setters change the shared builder, so their values carry over into
                // later Create calls.
                provider = Instance.SetApiKey(accessToken.ClientApiKey)
                    .SetAuthenticationToken(accessToken.AuthSuffix)
                    .SetApplicationName("Vpn Service")
                    .Create();

                provider.Login(accessToken.Username, accessToken.Password).GetAwaiter().GetResult();
                if (provider == null)
                {
                    Serilog.Log.Error("Provider not initialized.");
                    throw new ProviderNotInitializedException();
                }
                return provider;
            }
            catch (BaseSDKException e)
            {
                throw ExceptionHelper.ToVpnException(e);
            }
            catch (Exception e)
            {
                Serilog.Log.Error("Error Initialising Vpn Provider. " + e.Message);
                throw;
            }
        }

        public ISDK Provider { get; set; }

        public SudoVpnProvider SetApiKey(string apiKey)
        {
            sdkBuilder.SetApiKey(apiKey);
            // Returns the singleton, which is this same object because the private constructor
            // runs only once.
            return Instance;
        }

        public SudoVpnProvider SetAuthenticationToken(string authToken)
        {
            sdkBuilder.SetAuthenticationToken(authToken);
            return Instance;
        }

        public SudoVpnProvider SetApplicationName(string applicationName)
        {
            sdkBuilder.SetApplicationName(applicationName);
            return Instance;
        }

        public ISDK Create()
        {
            // Replaces Provider, which EnsuredProvider checks on its next call.
            Provider = sdkBuilder.Create();
            return Provider;
        }

        private AccessToken ParseToken(string token)
        {
            return _accessTokenParser.ParseToken(token);
        }

        public DateTime? ConnectedDate { get; set; }
    }
}
