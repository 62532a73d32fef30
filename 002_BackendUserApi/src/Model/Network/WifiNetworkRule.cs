/*
 * Network rule for Wi-Fi that also carries the SSID and BSSID lists it applies to.
 */
using System.Collections.Generic;

namespace Backend.UserApi.Model.Network
{
    /// <summary>
    /// Network rule for type <see cref="NetworkType.Wifi"/>
    /// </summary>
    public sealed class WifiNetworkRule : NetworkRuleBase
    {
        /// <summary>
        /// The lists are stored as given, with no copy or null check, so later changes by the
        /// caller show through SsIds and BssIds.
        /// </summary>
        public WifiNetworkRule(IList<string> ssids, IList<string> bssIds, bool enabled)
        {
            SsIds = ssids;
            BssIds = bssIds;
            Enabled = enabled;
        }

        public IList<string> SsIds { get; }

        public IList<string> BssIds { get; }

        public override NetworkType NetworkType => NetworkType.Wifi;

        public override bool Enabled { get; }
    }
}
