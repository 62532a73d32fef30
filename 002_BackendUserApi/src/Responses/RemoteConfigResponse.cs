/*
 * Remote configuration reply in which only disable_optimal_location, application and files come
 * from JSON. Application and Files are internal. The other public properties are plain settable
 * values that the serializer never fills.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using RemoteConfigApplication = Backend.UserApi.Model.RemoteConfig.Application;
using RemoteConfigFiles = Backend.UserApi.Model.RemoteConfig.Files;

namespace Backend.UserApi.Responses
{
    [DataContract]
    public class RemoteConfigResponse : BaseResponse
    {
        internal RemoteConfigResponse() { }

        public IList<string> SupportEmails { get; internal set; }

        public IList<string> TorrentIpAddresses { get; internal set; }

        public IList<string> BackendAddresses { get; internal set; }

        public string ByPassHash { get; internal set; }

        public string PatchData { get; set; }

        public string ClientNetworksListHash { get; internal set; }

        [DataMember(Name = "disable_optimal_location")]
        public bool DisableOptimalLocation { get; internal set; }

        [DataMember(Name = "application")]
        internal RemoteConfigApplication Application { get; set; }

        [DataMember(Name = "files")]
        internal RemoteConfigFiles Files { get; set; }

        public string CurrentVersion { get; set; }

        public string DownloadAddress { get; set; }

        public string CurrentVersionDebug { get; set; }

        public string DownloadAddressDebug { get; set; }

        public string PurchasePageAddress { get;  set; }

        /// <summary>
        /// Runs before members are read. RawResult defaults to "OK", and SupportEmails and
        /// TorrentIpAddresses start as empty lists. BackendAddresses gets no default, so it stays
        /// null after parsing.
        /// </summary>
        [OnDeserializing]
        internal void Initialize(StreamingContext ctx)
        {
            RawResult = "OK";

            SupportEmails = new List<string>();
            TorrentIpAddresses = new List<string>();
        }
    }
}
