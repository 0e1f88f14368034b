namespace DSARestService.ClientModels
{
    using System.Collections.Generic;

    /// <summary>
    /// Represents the details for a storage drive.
    /// </summary>
    public class DriveDetails
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DriveDetails"/> class.
        /// </summary>
        public DriveDetails()
        {
            // Properties has no setter and no JSON constructor here, so this list is created up
            // front for callers to add to.
            this.Properties = new List<Dictionary<string, string>>();
        }

        /// <summary>
        /// Gets or sets the name of the drive.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets the drive details.
        /// </summary>
        public List<Dictionary<string, string>> Properties { get; }
    }
}
