using System.Runtime.Serialization;

namespace DSAServiceCore.WcfModels
{
    /// <summary>
    /// What an installer needs to know about a downloaded update; the data contract that the
    /// DSACommunicationServiceProxy client reads.
    /// </summary>
    [DataContract]
    public class InstallDetail
    {
        [DataMember]
        public string FileHash { get; set; }

        [DataMember]
        public string FileHashSha1 { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public long FileSize { get; set; }

        [DataMember]
        public string FileUrl { get; set; }

        [DataMember]
        public string FirstHardwareId { get; set; }

        [DataMember]
        public string InstallOptions { get; set; }

        [DataMember]
        public bool FromIntegrationBridge { get; set; }
    }
}
