using Backend.UserApi.Model.Nodes;
using Backend.UserApi.Responses;

namespace Backend.UserApi.Mappers
{
    /// <summary>
    /// Gives each country and private group the carrier they were asked for with, and lists them
    /// all as nodes.
    /// </summary>
    internal class NodesResponseMapper : ParsedResponseMapper<NodesResponse>
    {
        readonly Carrier carrier;

        internal NodesResponseMapper(Carrier carrier)
        {
            this.carrier = carrier;
        }

        protected override void Fill(NodesResponse result, string response)
        {
            if (result.VpnNodes == null)
            {
                return;
            }
            foreach (var node in result.VpnCountries)
            {
                node.Carrier = carrier;
                result.VpnNodes.Add(node);
            }
            foreach (var node in result.VpnPrivateGroups)
            {
                node.Carrier = carrier;
                result.VpnNodes.Add(node);
            }
        }
    }
}
