/*
 * After ResponseParser parses the reply, sets the carrier this mapper was built with on each
 * custom location in it.
 */
using Backend.UserApi.Model.Nodes;
using Backend.UserApi.Responses;

namespace Backend.UserApi.Mappers
{
    /// <summary>
    /// Gives each custom location the carrier it was asked for with.
    /// </summary>
    internal class LocationsResponseMapper : ParsedResponseMapper<LocationsResponse>
    {
        readonly Carrier carrier;

        internal LocationsResponseMapper(Carrier carrier)
        {
            this.carrier = carrier;
        }

        protected override void Fill(LocationsResponse result, string response)
        {
            // A null list counts as empty, so a reply without custom locations is returned as
            // parsed.
            foreach (var location in result.VpnCustomLocations ?? new VpnCustomLocation[0])
            {
                location.Carrier = carrier;
            }
        }
    }
}
