namespace DSARestService.ClientModels
{
    using System.Collections.Generic;

    /// <summary>
    /// The Intel software detection details.
    /// </summary>
    public class IntelSoftware
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IntelSoftware"/> class.
        /// </summary>
        public IntelSoftware()
        {
            // UpdateIds is get-only and created here; the adapter appends to it rather than
            // assigning it.
            this.UpdateIds = new List<int>();
        }

        /// <summary>
        /// Gets or sets the name of the software.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the available update id.
        /// </summary>
        public List<int> UpdateIds { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the device an update is available for the device.
        /// </summary>
        public bool UpdateApplicable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the device is updated.
        /// </summary>
        public bool UpToDate { get; set; }

        /// <summary>
        /// Gets or sets the installed version.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the file size.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Gets or sets the installation date.
        /// </summary>
        public string InstallDate { get; set; }
    }
}
