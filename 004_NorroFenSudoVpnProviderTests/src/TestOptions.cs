/*
 * Settable option holders for tests, whose policies start at their enum default values.
 */
using NorroFen.SudoVpnProviderExe;

namespace NorroFen.SudoVpnProviderTests
{
    public class TestListServerOptions : IListServersOptions
    {
        public CachePolicy CachePolicy { get; set; }
    }

    public class TestKillSwitchOptions : IKillSwitchOptions
    {
        public KillSwitchPolicy KillSwitchPolicy { get; set; }
    }
}
