/*
 * Shapes of a scan result. UiData bundles the computer component, the device components, the
 * applicable updates and the messages. The computer and devices share SystemComponent with its
 * ComponentAttribute facts, and a device's UpdateId ties it to an Update in the result's list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using DSACustomDetection.Models;
using Intel.DSA.CommonCore.Models;

namespace DSAServiceCore.Models
{
    /// <summary>
    /// The scan sets NotApplicable when no catalog entry matched, UpToDate when one matched but the
    /// driver is not older, and UpdateAvailable otherwise.
    /// </summary>
    public enum UpdateStatus
    {
        NotApplicable,
        UpToDate,
        UpdateAvailable
    }

    /// <summary>
    /// None is the default and stays on unmatched devices; every matched device gets Driver.
    /// </summary>
    public enum UpdateType
    {
        None,
        Driver
    }

    /// <summary>
    /// One fact about a component: Category groups it (DriverDetails, DeviceDetails, BIOS,
    /// OperatingSystem...), Name and Value are what is shown.
    /// </summary>
    public class ComponentAttribute
    {
        public ComponentAttribute(string category, string name, string value)
        {
            Category = category;
            Name = name;
            Value = value;
        }

        public string Category { get; }
        public string Name { get; }
        public string Value { get; }
    }

    public class SystemComponent
    {
        public string Name { get; set; }
        /// <summary>
        /// Stays 0, the int default, unless an update was found for the component.
        /// </summary>
        public int UpdateId { get; set; }
        public UpdateStatus UpdateStatus { get; set; }
        /// <summary>
        /// Get-only and created with the object, so it is never null and callers add to it
        /// directly.
        /// </summary>
        public List<ComponentAttribute> Attributes { get; } = new List<ComponentAttribute>();
    }

    public class DeviceComponent : SystemComponent
    {
        public string Category { get; set; }
        public UpdateType UpdateType { get; set; }
        public bool ShowGraphicsOemCustomizedMessage { get; set; }
        /// <summary>
        /// Null unless assigned; the scan builds a flat list and leaves it unset.
        /// </summary>
        public List<DeviceComponent> Children { get; set; }
    }

    /// <summary>
    /// An update from the catalog that applies to a device of this computer.
    /// </summary>
    public class Update
    {
        /// <summary>
        /// The catalog entry id, which is also the key that keeps a single Update per entry within
        /// one scan.
        /// </summary>
        public int Id { get; set; }
        public string GroupId { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// The scan fills this with the same value as Version.
        /// </summary>
        public string VersionNoMask { get; set; }
        public string ReleaseDate { get; set; }
        public long Size { get; set; }
        public string Description { get; set; }
        public string ExtendedDetails { get; set; }
        public string DownloadUrl { get; set; }
        public string PackageUrl { get; set; }
        public string FileHash { get; set; }
        public string InstallOptions { get; set; }
        /// <summary>
        /// The first hardware id of the first device that matched the entry.
        /// </summary>
        public string FirstHardwareId { get; set; }
        public bool IsBlocked { get; set; }
        /// <summary>
        /// Set only after all devices have been matched.
        /// </summary>
        public bool IsDownloaded { get; set; }
        /// <summary>
        /// Hidden updates do not count toward opening the browser at startup.
        /// </summary>
        public bool IsHidden { get; set; }
        public bool IsIgccUpdate { get; set; }
        public bool IsSsdFirmwareUpdate { get; set; }
        public bool ShowGraphicsOptIn { get; set; }
        public bool ShowMessagePreDownload { get; set; }
        public string EncodedPreDownloadMessageContent { get; set; }
        public bool ShowMessagePreInstall { get; set; }
        public string PreInstallMessage { get; set; }
        public bool RequirePreInstallOptIn { get; set; }
        public string LaunchMessage { get; set; }
        public string HiddenDuration { get; set; }
        public string HiddenUntil { get; set; }
    }

    /// <summary>
    /// The result of one scan.
    /// </summary>
    public class UiData
    {
        /// <summary>
        /// DateTime.MinValue when no configuration metadata could be read.
        /// </summary>
        public DateTime LastUpdatedDate { get; set; }
        public SystemComponent ComputerComponent { get; set; }
        /// <summary>
        /// This, Updates and Messages default to empty lists, so a result built only to carry a
        /// message, like the not-started one, has none of these three null.
        /// </summary>
        public IReadOnlyCollection<DeviceComponent> DeviceComponents { get; set; } = new List<DeviceComponent>();
        /// <summary>
        /// Has no default, so it is null unless assigned.
        /// </summary>
        public IReadOnlyCollection<SystemComponent> SoftwareComponents { get; set; }
        public IReadOnlyCollection<Update> Updates { get; set; } = new List<Update>();
        public IReadOnlyCollection<Message> Messages { get; set; } = new List<Message>();
        public string Manufacturer { get; set; }
        public Uri ManufacturerSupportUri { get; set; }
        public Uri ManufacturerSoftwareUri { get; set; }
        public bool AnyApplicableSoftware { get; set; }
        public bool AutoStartInstall { get; set; }
        public IEnumerable<int> AutoStartUpdateIds { get; set; }
        public bool IsSelfUpdating { get; set; }
        public bool IsWaitingForReboot { get; set; }
    }

    /// <summary>
    /// A node of the system inventory; not filled by this service.
    /// </summary>
    [DataContract]
    public class SystemInventoryNode
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public List<SystemInventoryNode> Children { get; set; }
    }

    public class DownloadStatus
    {
        public DownloadState Status { get; set; }
        public ulong Size { get; set; }
        public ulong BytesDownloaded { get; set; }
    }

    public class InstallStatus
    {
        public InstallationStatus Status { get; set; }
    }
}
