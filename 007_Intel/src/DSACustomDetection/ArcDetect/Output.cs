using System.Collections.Generic;
using System.Text.Json;
using Intel.DSA.CommonCore.Models;

namespace DSACustomDetection.ArcDetect
{
    /// <summary>
    /// Result of the resizable-BAR detection: which message to show, if any, and the facts that
    /// decided it.
    /// </summary>
    public class Output
    {
        public bool ShowMessage { get; set; }

        public MessageIds MessageId { get; set; }

        public bool ArcPresent { get; set; }

        public List<string> FoundDeviceIds { get; } = new List<string>();

        public bool IsMobileFormFactor { get; set; }

        public string ProcessorVendor { get; set; }

        public List<string> ChipsetDevices { get; set; }

        public string SerializeToJson()
        {
            return JsonSerializer.Serialize(this);
        }
    }
}
