/*
 * COM-visible provider interface with a fixed GUID. It covers connecting, disconnecting, server
 * and protocol listing, configuration, status, kill switch settings, and status subscriptions.
 * Most calls take a token string. Being IUnknown-based, COM clients bind by vtable slot, so
 * reordering, inserting or removing members breaks existing callers.
 */
using System;
using System.Runtime.InteropServices;

namespace NorroFen.SudoVpnProviderExe
{
    /// <summary>
    /// Defines methods for interacting with Sudo's VPN services.
    /// </summary>
    /// <remarks>
    /// Interface ISudoVpnProvider
    /// E9AD7E8B-9E0F-4B9F-ACB2-CC96C672B5AD
    /// </remarks>
    [ComVisible(true)]
    [Guid("E9AD7E8B-9E0F-4B9F-ACB2-CC96C672B5AD")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISudoVpnProvider
    {
        // Operations
        void Connect(
            string accessToken,
            ISudoVpnConfiguration configuration = null);

        void Disconnect();

        ISudoVpnServer[] ListServers(
            string accessToken,
            IListServersOptions listServersOptions);

        SudoVpnProtocol[] ListSupportedProtocols();

        ISudoVpnConfiguration GetConfiguration(string accessToken);

        DateTime GetConnectedDate(string accessToken);

        SudoVpnConnectionStatus GetConnectionStatus(string accessToken);

        IKillSwitchOptions GetKillSwitchOptions(string token);
        void SetKillSwitchOptions(string token, IKillSwitchOptions options);

        /// <summary>
        /// The id given here is the key that Unsubscribe later takes. UnsubscribeAll drops every
        /// subscription without needing ids.
        /// </summary>
        bool Subscribe(string token, string id, IConnectionStatusCallback callback);
        void Unsubscribe(string id);
        void UnsubscribeAll();
    }
}
