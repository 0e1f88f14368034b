/*
 * Plain record describing one driver update as sent to clients. External fills it from a matching
 * session update, or sets only Id, IsUpdate false and Is4Id true when no update matches.
 */
namespace DSAExternalService.ClientModels
{
    public class AvailableUpdate
    {
        public uint Id { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public string UnmodifiedVersion { get; set; }

        public string ReleaseDate { get; set; }

        public long FileSize { get; set; }

        public string Description { get; set; }

        public string ExtendedDescription { get; set; }

        public bool IsUpdate { get; set; }

        /// <summary>
        /// Derived: true only when the update is neither blocked nor requires the graphics opt-in.
        /// </summary>
        public bool UpdateAllowed { get; set; }

        public bool Is4Id { get; set; }

        public bool IsBlockedByDependency { get; set; }

        public bool PreviouslyDownloaded { get; set; }

        public bool ShowMessagePreInstall { get; set; }

        public string PreInstallMessage { get; set; }

        public bool RequirePreInstallOptIn { get; set; }

        public uint LearnMoreRecordId { get; set; }

        public string DownloadUrl { get; set; }

        public string DcRecordUrl { get; set; }
    }
}
