using System.Collections.Generic;

namespace DSAServiceCore.Controllers.Session
{
    /// <summary>
    /// One update of the catalog (catalog.json in the configuration data): it applies to a device
    /// when one of its hardware-id fragments is part of one of the device's hardware ids.
    /// </summary>
    public class CatalogEntry
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string ReleaseDate { get; set; }
        public long Size { get; set; }
        public string Description { get; set; }
        public List<string> HardwareIds { get; set; } = new List<string>();
        public string DownloadUrl { get; set; }
        public string FileHash { get; set; }
        public string InstallOptions { get; set; }
        public string Category { get; set; }
    }
}
