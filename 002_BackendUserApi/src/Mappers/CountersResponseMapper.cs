/*
 * Maps a counters reply with the base parsing alone and fills nothing further.
 */
using Backend.UserApi.Responses;

namespace Backend.UserApi.Mappers
{
    internal class CountersResponseMapper : ParsedResponseMapper<CountersResponse>
    {
    }
}
