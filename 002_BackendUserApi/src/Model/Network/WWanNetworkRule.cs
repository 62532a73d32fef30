namespace Backend.UserApi.Model.Network
{
    /// <summary>
    /// Network rule for type <see cref="NetworkType.WWan"/>
    /// </summary>
    public sealed class WWanNetworkRule : NetworkRuleBase
    {
        /// <summary>
        /// Holds only the enabled flag for mobile networks.
        /// </summary>
        public WWanNetworkRule(bool enabled)
        {
            Enabled = enabled;
        }

        public override NetworkType NetworkType => NetworkType.WWan; 

        public override bool Enabled { get; }
    }
}
