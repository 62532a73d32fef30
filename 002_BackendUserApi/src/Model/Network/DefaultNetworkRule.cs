namespace Backend.UserApi.Model.Network
{
    /// <summary>
    /// Network rule for type <see cref="NetworkType.All"/>
    /// </summary>
    public sealed class DefaultNetworkRule : NetworkRuleBase
    {
        /// <summary>
        /// Applies to every network type, with no extra filters.
        /// </summary>
        public DefaultNetworkRule(bool enabled)
        {
            Enabled = enabled;
        }

        public override NetworkType NetworkType => NetworkType.All;

        public override bool Enabled { get; }
    }
}
