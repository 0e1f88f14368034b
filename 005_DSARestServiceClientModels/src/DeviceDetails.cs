namespace DSARestService.ClientModels
{
    using System.Collections.Generic;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Represents the details of a detected device.
    /// </summary>
    public class DeviceDetails
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDetails"/> class.
        /// </summary>
        public DeviceDetails()
        {
            // All collection properties are get-only, so they are created here and filled in place
            // by the adapter.
            this.UpdateIds = new List<int>();
            this.DriverProperties = new List<Dictionary<string, string>>();
            this.FirmwareProperties = new List<Dictionary<string, string>>();
            this.Properties = new List<Dictionary<string, string>>();
            this.Drives = new List<DriveDetails>();
            this.Children = new List<DeviceDetails>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDetails"/> class.
        /// </summary>
        /// <param name="name">The name of the device.</param>
        /// <param name="updateIds">The available update id.</param>
        /// <param name="updateType">The type of the device update.</param>
        /// <param name="updateApplicable">A value indicating whether an update is applicable for the device.</param>
        /// <param name="upToDate">A value indicating whether the device is updated.</param>
        /// <param name="showGraphicsOemCustomizedMessage">A value indicating whether to show oem graphics customized message.</param>
        /// <param name="driverProperties">The driver properties for the device.</param>
        /// <param name="firmwareProperties">The firmware properties for the device.</param>
        /// <param name="properties">The other properties for the device.</param>
        /// <param name="drives">The storage drives attached to the device.</param>
        /// <param name="children">Any child devices attached to the device.</param>
        [JsonConstructor]
        public DeviceDetails(
            string name,
            List<int> updateIds,
            int updateType,
            bool updateApplicable,
            bool upToDate,
            bool showGraphicsOemCustomizedMessage,
            List<Dictionary<string, string>> driverProperties,
            List<Dictionary<string, string>> firmwareProperties,
            List<Dictionary<string, string>> properties,
            List<DriveDetails> drives,
            List<DeviceDetails> children)
        {
            this.Name = name;
            // Absent or null lists in the JSON become empty lists, so readers never meet null
            // collections.
            this.UpdateIds = updateIds ?? new List<int>();
            this.UpdateType = updateType;
            this.UpdateApplicable = updateApplicable;
            this.UpToDate = upToDate;
            this.ShowGraphicsOemCustomizedMessage = showGraphicsOemCustomizedMessage;
            this.DriverProperties = driverProperties ?? new List<Dictionary<string, string>>();
            this.FirmwareProperties = firmwareProperties ?? new List<Dictionary<string, string>>();
            this.Properties = properties ?? new List<Dictionary<string, string>>();
            this.Drives = drives ?? new List<DriveDetails>();
            this.Children = children ?? new List<DeviceDetails>();
        }

        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the available update id.
        /// </summary>
        public List<int> UpdateIds { get; }

        /// <summary>
        /// Gets or sets the type of update.
        /// </summary>
        public int UpdateType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the device an update is available for the device.
        /// </summary>
        public bool UpdateApplicable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the device is updated.
        /// </summary>
        public bool UpToDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to show oem graphics customized message.
        /// </summary>
        public bool ShowGraphicsOemCustomizedMessage { get; set; }

        /// <summary>
        /// Gets the driver properties for the device.
        /// </summary>
        public List<Dictionary<string, string>> DriverProperties { get; }

        /// <summary>
        /// Gets the firmware properties for the device.
        /// </summary>
        public List<Dictionary<string, string>> FirmwareProperties { get; }

        /// <summary>
        /// Gets the other properties for the device.
        /// </summary>
        public List<Dictionary<string, string>> Properties { get; }

        /// <summary>
        /// Gets the storage drives attached to the device.
        /// </summary>
        public List<DriveDetails> Drives { get; }

        /// <summary>
        /// Gets the child devices attached to the device.
        /// </summary>
        public List<DeviceDetails> Children { get; }
    }
}
