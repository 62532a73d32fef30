/*
 * Flattens a remote config reply after parsing: the Application section's fields and the Files
 * section's two hashes are copied onto the response's top-level properties.
 */
using Backend.UserApi.Responses;

namespace Backend.UserApi.Mappers
{
    /// <summary>
    /// Unpacks the application and files sections into the response's own fields.
    /// </summary>
    internal class RemoteConfigResponseMapper : ParsedResponseMapper<RemoteConfigResponse>
    {
        protected override void Fill(RemoteConfigResponse result, string response)
        {
            var application = result.Application;
            // Without an application section, every application-derived field keeps what parsing
            // left in it.
            if (application != null)
            {
                result.CurrentVersion = application.CurrentVersion;
                result.DownloadAddress = application.DownloadAddress;
                result.CurrentVersionDebug = application.CurrentVersionDebug;
                result.DownloadAddressDebug = application.DownloadAddressDebug;
                result.PurchasePageAddress = application.PurchasePageAddress;
                // The two lists fall back to the response's existing value when the section leaves
                // them out. BackendAddresses below is overwritten even with null.
                result.SupportEmails = application.SupportEmails ?? result.SupportEmails;
                result.TorrentIpAddresses = application.TorrentIpAddresses ?? result.TorrentIpAddresses;
                result.BackendAddresses = application.BackendAddresses;
            }
            // The null-conditional leaves both hashes null when the reply has no files section.
            result.ByPassHash = result.Files?.ByPassHash;
            result.ClientNetworksListHash = result.Files?.ClientNetworksListHash;
        }
    }
}
