namespace DSARestService.ClientModels
{
    using System.Collections.Generic;

    /// <summary>
    /// Represents the details of the Devices and Drivers.
    /// </summary>
    public class DevicesAndDrivers
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DevicesAndDrivers"/> class.
        /// </summary>
        public DevicesAndDrivers()
        {
            // Starts empty so a DevicesAndDrivers object always has a usable map, even before the
            // adapter assigns its own.
            this.Categories = new Dictionary<string, Category>();
        }

        /// <summary>
        /// Gets or sets the child categories for this device. For things like storage, display adapter, etc.
        /// </summary>
        public Dictionary<string, Category> Categories { get; set; }
    }
}
