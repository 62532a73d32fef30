/*
 * Small COM option interfaces passed into and returned from ISudoVpnProvider. Each has a fixed
 * GUID and IUnknown layout, so its properties must keep their order.
 */
using System.Runtime.InteropServices;

namespace NorroFen.SudoVpnProviderExe
{
    /// <summary>
    /// Options for the <see cref="ISudoVpnProvider.Connect"/> method.
    /// </summary>
    [ComVisible(true)]
    [Guid("85BDBEC0-6ABA-4400-A3E1-E3C64DA6BFD6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISudoVpnConfiguration
    {
        /// <summary>
        /// Both properties have setters, so either side of the COM boundary can fill them in before
        /// Connect.
        /// </summary>
        ISudoVpnServer Server { get; set; }

        SudoVpnProtocol Protocol { get; set; }
    }

    /// <summary>
    /// Read and written through GetKillSwitchOptions and SetKillSwitchOptions.
    /// </summary>
    [ComVisible(true)]
    [Guid("82E68492-576E-49D1-ABDC-D97679BDC212")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IKillSwitchOptions
    {
        KillSwitchPolicy KillSwitchPolicy { get; set; }
    }

    /// <summary>
    /// Passed to ListServers to choose between cached and remote results.
    /// </summary>
    [ComVisible(true)]
    [Guid("A69A494E-B342-4E7F-8F98-6130152248FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IListServersOptions
    {
        CachePolicy CachePolicy { get; set; }
    }
}
