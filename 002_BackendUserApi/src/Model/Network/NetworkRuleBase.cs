/*
 * Abstract base for network rules; its internal constructor keeps subclasses inside this assembly.
 */
namespace Backend.UserApi.Model.Network
{
    public abstract class NetworkRuleBase
    {
        internal NetworkRuleBase()
        {
        }

        public abstract NetworkType NetworkType { get; }

        public abstract bool Enabled { get; }
    }
}
