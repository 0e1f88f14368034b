namespace DSARestService.ClientModels
{
    using System.Collections.Generic;
    using System.Text.Json;

    /// <summary>
    /// Represents the model of the data returned to the user interface.
    /// </summary>
    public class ScanResults
    {
        /// <summary>
        /// Gets a value indicating whether an automatic start can take place for install.
        /// </summary>
        public bool AutoStartInstall { get; set; }

        /// <summary>
        /// Gets a value indicating which available update ids are targets for the auto start.
        /// </summary>
        public List<int> AutoStartAvailableUpdateIds { get; set; }

        /// <summary>
        /// Gets a value indicating whether there are any applicable software updates.
        /// </summary>
        public bool AnyApplicableSoftware { get; set; }

        /// <summary>
        /// Gets the manufacturer name of the OEM.
        /// </summary>
        public string ManufacturerName { get; set; }

        /// <summary>
        /// Gets the URL of the manufacturer's support page.
        /// </summary>
        public string ManufacturerSupportLink { get; set; }

        /// <summary>
        /// Gets the URL of the manufacturer's software download page.
        /// </summary>
        public string ManufacturerSoftwareLink { get; set; }

        /// <summary>
        /// Gets the last updated date for the DCM entry.
        /// </summary>
        public string LastUpdatedDate { get; set; }

        /// <summary>
        /// Gets the collection of available driver updates.
        /// </summary>
        public List<AvailableUpdate> AvailableUpdates { get; set; }

        /// <summary>
        /// Gets the collection of hidden driver updates.
        /// </summary>
        public List<AvailableUpdate> HiddenUpdates { get; set; }

        /// <summary>
        /// Gets the collection of detection messages to be displayed.
        /// </summary>
        public List<UiMessage> Messages { get; set; }

        /// <summary>
        /// Gets the collection of hidden messages.
        /// </summary>
        public List<UiMessage> HiddenMessages { get; set; }

        /// <summary>
        /// Gets the 'This PC' details.
        /// </summary>
        public ThisPc ThisPc { get; set; }

        /// <summary>
        /// Gets the detected Devices and Drivers category information.
        /// </summary>
        public DevicesAndDrivers DevicesAndDrivers { get; set; }

        /// <summary>
        /// Gets the detected Intel Software components.
        /// </summary>
        public List<IntelSoftware> IntelSoftware { get; set; }

        /// <summary>
        /// Gets a value indicating whether self update is required.
        /// </summary>
        public bool IsSelfUpdating { get; set; }

        /// <summary>
        /// Gets a value indicating whether the app needs to wait for a reboot.
        /// </summary>
        public bool IsWaitingForReboot { get; set; }

        /// <summary>
        /// Serializes with default options, so property names keep their Pascal casing.
        /// </summary>
        public override string ToString()
        {
            return JsonSerializer.Serialize(this);
        }

        /// <summary>
        /// Returns null for null, empty or whitespace input instead of throwing; malformed JSON
        /// still throws from the deserializer.
        /// </summary>
        public static ScanResults FromJson(string json)
        {
            ScanResults scanResults = null;
            if (!string.IsNullOrWhiteSpace(json))
            {
                // Case-insensitive matching lets JSON written with camelCase names, as well as the
                // output of ToString, be read back. Populate fills the get-only collections.
                var options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true,
                    PreferredObjectCreationHandling = System.Text.Json.Serialization.JsonObjectCreationHandling.Populate,
                };

                scanResults = JsonSerializer.Deserialize<ScanResults>(json, options);
            }

            return scanResults;
        }
    }
}
