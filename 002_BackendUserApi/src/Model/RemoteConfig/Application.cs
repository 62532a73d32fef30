/*
 * Data contract for the application section of the remote config JSON, whose properties
 * RemoteConfigResponseMapper copies onto RemoteConfigResponse. The members are internal, and the
 * serializer matches the DataMember names, not the property names, against the reply's keys.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Backend.UserApi.Model.RemoteConfig
{
    /// <summary>
    /// The application section of the remote config, unpacked into RemoteConfigResponse.
    /// </summary>
    [DataContract]
    internal class Application
    {
        [DataMember(Name = "current_version")]
        internal string CurrentVersion { get; set; }

        [DataMember(Name = "download_address")]
        internal string DownloadAddress { get; set; }

        [DataMember(Name = "current_version_debug")]
        internal string CurrentVersionDebug { get; set; }

        [DataMember(Name = "download_address_debug")]
        internal string DownloadAddressDebug { get; set; }

        /// <summary>
        /// The JSON key is purchase_page, without the property's Address suffix.
        /// </summary>
        [DataMember(Name = "purchase_page")]
        internal string PurchasePageAddress { get; set; }

        [DataMember(Name = "support_emails")]
        internal List<string> SupportEmails { get; set; }

        [DataMember(Name = "torrent_ips")]
        internal List<string> TorrentIpAddresses { get; set; }

        /// <summary>
        /// This is null when the key is absent, and the mapper copies it as it is, unlike the two
        /// lists above, which fall back to the response's value.
        /// </summary>
        [DataMember(Name = "backend_addresses")]
        internal List<string> BackendAddresses { get; set; }
    }
}
