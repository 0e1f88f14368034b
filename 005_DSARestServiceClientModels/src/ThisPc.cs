namespace DSARestService.ClientModels
{
    using System.Collections.Generic;

    /// <summary>
    /// Detection results for the 'This PC' information.
    /// </summary>
    public class ThisPc
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ThisPc"/> class.
        /// </summary>
        public ThisPc()
        {
            // These dictionaries are get-only and created up front; the adapter adds to them, and
            // a duplicate key makes Add throw.
            this.Bios = new Dictionary<string, string>();
            this.Motherboard = new Dictionary<string, string>();
            this.OperatingSystem = new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets or sets the name of the OEM.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the BIOS details.
        /// </summary>
        public Dictionary<string, string> Bios { get; }

        /// <summary>
        /// Gets the motherboard details.
        /// </summary>
        public Dictionary<string, string> Motherboard { get; }

        /// <summary>
        /// Gets the operating system details.
        /// </summary>
        public Dictionary<string, string> OperatingSystem { get; }
    }
}
