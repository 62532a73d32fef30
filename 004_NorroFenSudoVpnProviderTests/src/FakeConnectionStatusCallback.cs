using NorroFen.SudoVpnProviderExe;

namespace NorroFen.SudoVpnProviderTests
{
    /// <summary>
    /// A client's callback for the tests; it does nothing with the statuses it is given.
    /// </summary>
    public class FakeConnectionStatusCallback : IConnectionStatusCallback
    {
        public void OnStatusChanged(SudoVpnConnectionStatus status)
        {
        }
    }
}
