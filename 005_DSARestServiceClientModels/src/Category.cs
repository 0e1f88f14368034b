namespace DSARestService.ClientModels
{
    using System.Collections.Generic;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Represents a detected device categories.
    /// </summary>
    public class Category
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Category"/> class.
        /// </summary>
        public Category()
        {
            // Devices has no setter, so the list must exist before callers add to it.
            this.Devices = new List<DeviceDetails>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Category"/> class.
        /// </summary>
        /// <param name="name">The name of the category.</param>
        /// <param name="devices">The devices in the category.</param>
        [JsonConstructor]
        public Category(string name, List<DeviceDetails> devices)
        {
            this.Name = name;
            this.Devices = devices ?? new List<DeviceDetails>();
        }

        /// <summary>
        /// Gets or sets the name of the category.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the collection of devices in the category.
        /// </summary>
        public List<DeviceDetails> Devices { get; }
    }
}
