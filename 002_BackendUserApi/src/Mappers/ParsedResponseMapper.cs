using Backend.UserApi.Responses;

namespace Backend.UserApi.Mappers
{
    /// <summary>
    /// Parses a reply through ResponseParser, then lets a derived mapper fill what the JSON does
    /// not give directly.
    /// </summary>
    internal class ParsedResponseMapper<T> : IResponseMapper<T> where T : BaseResponse
    {
        public T FromResponse(string response)
        {
            var result = ResponseParser.Parse<T>(response);
            Fill(result, response);
            return result;
        }

        protected virtual void Fill(T result, string response)
        {
        }
    }
}
