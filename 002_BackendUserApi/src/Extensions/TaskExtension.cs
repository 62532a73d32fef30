using System.Net.Http;
using System.Threading.Tasks;
using Backend.UserApi.Mappers;

namespace Backend.UserApi.Extensions
{
    internal static class TaskExtension
    {
        /// <summary>
        /// Waits for the response, reads its body as text and hands it to the mapper. Transport
        /// errors are not caught here, so they fault the returned task.
        /// </summary>
        internal static async Task<T> Execute<T>(this Task<HttpResponseMessage> request, IResponseMapper<T> mapper)
        {
            using var response = await request.ConfigureAwait(false);
            var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return mapper.FromResponse(text);
        }
    }
}
