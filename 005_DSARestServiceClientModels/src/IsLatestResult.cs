namespace DSARestService.ClientModels
{
    /// <summary>
    /// Result from IsLatest endpoint.
    /// </summary>
    public class IsLatestResult
    {
        /// <summary>
        /// Gets or sets a value indicating whether the current device is up to date.
        /// </summary>
        public bool IsLatest { get; set; }

        /// <summary>
        /// Gets or sets the version of the device if available.
        /// </summary>
        public string InstalledVersion { get; set; }
    }
}
