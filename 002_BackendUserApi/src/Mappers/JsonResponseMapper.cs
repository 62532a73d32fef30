namespace Backend.UserApi.Mappers
{
    /// <summary>
    /// Maps a reply that has no error or result state; an empty or malformed text gives an empty
    /// response.
    /// </summary>
    internal class JsonResponseMapper<T> : IResponseMapper<T> where T : class, new()
    {
        public T FromResponse(string response) => JsonBody.Read<T>(response) ?? new T();
    }
}
