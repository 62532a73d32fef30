/*
 * Node for automatic server choice: IsAutomatic is true and the server representation is empty.
 * Unlike other nodes, its carrier can be swapped later through UpdateCarrier.
 */
namespace Backend.UserApi.Model.Nodes
{
    public class OptimalLocationNode : VpnNode
    {
        public OptimalLocationNode() 
        {
        }

        public OptimalLocationNode(Carrier carrier) : base(carrier) 
        {
        }

        public override bool IsAutomatic => true;

        public override string ServerRepresentation => string.Empty;

        public void UpdateCarrier(Carrier carrier)
        {
            this.Carrier = carrier;
        }
    }
}
