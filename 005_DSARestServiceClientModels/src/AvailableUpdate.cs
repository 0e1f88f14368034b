namespace DSARestService.ClientModels
{
    /// <summary>
    /// Describes an available driver update.
    /// </summary>
    public class AvailableUpdate
    {
        /// <summary>
        /// Gets or sets the Id of the update.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the Group Id of the update.
        /// </summary>
        public string GroupId { get; set; }

        /// <summary>
        /// Gets or sets the name of the driver.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the version of the update.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the release date of the update.
        /// </summary>
        public string ReleaseDate { get; set; }

        /// <summary>
        /// Gets or sets the update file size.
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// Gets or sets the update description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the long update description.
        /// </summary>
        public string LongDescription { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the update is blocked by dependencies.
        /// </summary>
        public bool IsBlockedByDependency { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the update was previously downloaded.
        /// </summary>
        public bool PreviouslyDownloaded { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a message should be displayed before install operation.
        /// </summary>
        public bool ShowMessagePreInstall { get; set; }

        /// <summary>
        /// Gets or sets the pre-install message.
        /// </summary>
        public string PreInstallMessage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether it requires to check custom pre-install message value before installing driver or not.
        /// </summary>
        public bool RequirePreInstallOptIn { get; set; }

        /// <summary>
        /// Gets or sets the Url to download the binary.
        /// </summary>
        public string DownloadUrl { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the graphics opt in checkbox is required or not.
        /// </summary>
        public bool ShowGraphicsOptIn { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the update is an SSD firmware update.
        /// </summary>
        public bool IsSsdFirmwareUpdate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the update is an IGCC update.
        /// </summary>
        public bool IsIgccUpdate { get; set; }

        /// <summary>
        /// Gets or sets the Url if this driver uses Delta Capsule.
        /// </summary>
        public string DcRecordUrl { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a message should be displayed before download operation.
        /// </summary>
        public bool ShowMessagePreDownload { get; set; }

        /// <summary>
        /// Gets or sets the pre-download message content.
        /// </summary>
        public string PreDownloadMessageContent { get; set; }

        /// <summary>
        /// Gets or sets the launch message.
        /// </summary>
        public string LaunchMessage { get; set; }

        /// <summary>
        /// Gets or sets hidden duration of an update.
        /// </summary>
        public string HiddenDuration { get; set; }

        /// <summary>
        /// Gets or sets hidden until time for an update.
        /// </summary>
        public string HiddenUntil { get; set; }
    }
}
