namespace Backend.UserApi.Model.Network
{
    /// <summary>
    /// Network rule for type <see cref="NetworkType.Lan"/>
    /// </summary>
    public sealed class LanNetworkRule : NetworkRuleBase
    {
        /// <summary>
        /// Holds only the enabled flag for wired networks.
        /// </summary>
        public LanNetworkRule(bool enabled)
        {
            Enabled = enabled;
        }

        public override NetworkType NetworkType => NetworkType.Lan;

        public override bool Enabled { get; }
    }
}
