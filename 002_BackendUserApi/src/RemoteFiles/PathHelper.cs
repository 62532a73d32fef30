/*
 * Builds HTTPS Uris by joining plain strings, without escaping any part.
 */
using System;
using Backend.UserApi.Model.Nodes;

namespace Backend.UserApi.RemoteFiles
{
    static class PathHelper
    {
        static internal Uri CreateRemoteFileUri(Carrier carrier, Model.ProvidedServer server, string fileName, string fileHash)
        {
            var subDomain = $"api-{server.Name}";
            // Example: server.Name "x1" and carrier.Id 7 give host "api-x1." on the fixed domain
            // and path /storage/project/7/files/{fileName}/{fileHash}.
            return new Uri($@"https://{subDomain}.evvato.com/storage/project/{carrier.Id}/files/{fileName}/{fileHash}");
        }

        static internal Uri CreateRemoteUri(string server, params string[] parts)
        {
            return new Uri(@"https://" + server + @"/" + string.Join(@"/", parts));
        }
    }
}
