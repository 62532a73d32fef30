/*
 * COM-visible interface with a fixed GUID. Callers pair RegisterPlatformCallbacks, which takes a
 * log directory path, with DeregisterPlatformCallbacks.
 */
using System.Runtime.InteropServices;

namespace NorroFen.SudoVpnProviderExe
{
    /// <summary>
    /// Provides logging for the COM interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("2CEC6823-E1FE-43DC-B38B-739C7C0E8CD5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISudoLogger
    {
        void RegisterPlatformCallbacks(string logDirPath);
        void DeregisterPlatformCallbacks();
    }
}
