using System.Runtime.Serialization;

namespace Backend.UserApi.Model.RemoteConfig
{
    /// <summary>
    /// The hashes of the remote files: the bypass list and the client networks list.
    /// </summary>
    [DataContract]
    internal class Files
    {
        [DataMember(Name = "bpl")]
        internal string ByPassHash { get; set; }

        [DataMember(Name = "cnl")]
        internal string ClientNetworksListHash { get; set; }
    }
}
