using System.Runtime.InteropServices;

namespace NorroFen.SudoVpnProviderExe
{
    /// <summary>
    /// Receives notifications when the state of the VPN connection changes.
    /// </summary>
    /// <remarks>
    /// Interface IConnectionStatusCallback
    /// 4D9A438F-604B-4C4A-84A7-8C5F17F12EE4
    /// </remarks>
    [ComVisible(true)]
    [Guid("4D9A438F-604B-4C4A-84A7-8C5F17F12EE4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IConnectionStatusCallback
    {
        /// <summary>
        /// Implemented on the client side and handed to ISudoVpnProvider.Subscribe; receives each
        /// new SudoVpnConnectionStatus.
        /// </summary>
        void OnStatusChanged(SudoVpnConnectionStatus status);
    }
}
