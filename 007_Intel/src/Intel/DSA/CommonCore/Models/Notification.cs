using System.Runtime.Serialization;

namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// A custom notification that the service hands to the tray.
    /// </summary>
    [DataContract]
    public class Notification
    {
        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Body { get; set; }

        [DataMember]
        public string ButtonText { get; set; }

        [DataMember]
        public string ButtonLink { get; set; }
    }
}
