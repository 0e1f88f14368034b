using System.Collections.Generic;
using System.Runtime.Serialization;
using Intel.DSA.CommonCore.Models;

namespace DSAServiceCore.WcfModels
{
    /// <summary>
    /// The last scan as the tray sees it: the number of available updates (-1 before the first
    /// scan), their ids separated by ';', and custom notifications.
    /// </summary>
    [DataContract]
    public class AutoDetectDetails
    {
        [DataMember]
        public string AllUpdateIds { get; set; }

        [DataMember]
        public int AvailableUpdates { get; set; }

        [DataMember]
        public string NotHiddenUpdateIds { get; set; }

        [DataMember]
        public List<Notification> Notifications { get; set; } = new List<Notification>();
    }
}
