/*
 * Detection reply that adds a session id, an inventory node and the device list to the base
 * success and exception fields.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using DSARestService.ClientModels;

namespace DSAExternalService
{
    [DataContract]
    public class DetectionResult : BaseResponse
    {
        [DataMember]
        public ulong SessionId { get; set; }

        [DataMember]
        public DSAServiceCore.Models.SystemInventoryNode Inventory { get; set; }

        [DataMember]
        public List<ClientModels.Device> Devices { get; set; }
    }
}
