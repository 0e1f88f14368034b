/*
 * Translates one UiData snapshot into a new ScanResults graph of client model objects. GetResponse
 * copies the scalar fields and hands each collection to a static helper, and no state is shared
 * between calls. Updates go through the same helper twice with opposite hidden flags. Messages go
 * through two helpers whose tests are exact opposites, so each message ends up in exactly one
 * list. Devices are grouped by category string and their attributes are routed by category label
 * into property lists, drives and child devices. Null update, device, software or computer inputs
 * give null result properties, while null auto-start ids give an empty list.
 */
namespace DSARestService
{
    using System.Collections.Generic;
    using System.Linq;
    using ClientModels;
    using DSACustomDetection.Models;
    using DSAServiceCore.Models;

    /// <summary>
    /// Responsible for translating internal data classes into outward facing Rest service results.
    /// </summary>
    public class ResponseAdapter
    {
        /// <summary>
        /// Gets the response.
        /// </summary>
        /// <param name="uiData">The user interface data.</param>
        /// <returns>ScanResults UI data object.</returns>
        public ScanResults GetResponse(UiData uiData)
        {
            // LastUpdatedDate uses the "o" round-trip format, an ISO 8601 string with fractional
            // seconds. A null Uri gives a null link through the null-conditional operator. Each
            // update lands in AvailableUpdates or HiddenUpdates according to its IsHidden flag,
            // never in both.
            ScanResults scanResults = new ScanResults()
            {
                AutoStartInstall = uiData.AutoStartInstall,
                AutoStartAvailableUpdateIds = uiData.AutoStartUpdateIds?.ToList() ?? new List<int>(),
                AnyApplicableSoftware = uiData.AnyApplicableSoftware,
                ManufacturerName = uiData.Manufacturer,
                ManufacturerSupportLink = uiData.ManufacturerSupportUri?.AbsoluteUri,
                ManufacturerSoftwareLink = uiData.ManufacturerSoftwareUri?.AbsoluteUri,
                LastUpdatedDate = uiData.LastUpdatedDate.ToString("o"),
                AvailableUpdates = GetUpdates(uiData.Updates, false),
                HiddenUpdates = GetUpdates(uiData.Updates, true),
                Messages = GetVisibleMessages(uiData.Messages),
                HiddenMessages = GetHiddenMessages(uiData.Messages),
                ThisPc = GetThisPc(uiData.ComputerComponent),
                DevicesAndDrivers = GetDevicesAndDrivers(uiData.DeviceComponents),
                IntelSoftware = GetIntelSoftware(uiData.SoftwareComponents),
                IsSelfUpdating = uiData.IsSelfUpdating,
                IsWaitingForReboot = uiData.IsWaitingForReboot
            };

            return scanResults;
        }

        private static List<IntelSoftware> GetIntelSoftware(IReadOnlyCollection<SystemComponent> softwareComponents)
        {
            // A null collection gives null rather than an empty list, so callers can tell "no
            // data" apart from "no software found".
            if (softwareComponents == null)
            {
                return null;
            }

            var intelSoftwares = new List<IntelSoftware>();
            foreach (SystemComponent component in softwareComponents)
            {
                // UpdateApplicable is true for every status except NotApplicable, so UpToDate
                // being true always implies UpdateApplicable. Version comes from the first
                // attribute named "Version" in any category, or null if there is none.
                var intelSoftware = new IntelSoftware
                {
                    Name = component.Name,
                    UpdateApplicable = component.UpdateStatus != UpdateStatus.NotApplicable,
                    UpToDate = component.UpdateStatus == UpdateStatus.UpToDate,
                    Version = component.Attributes.FirstOrDefault(a => a.Name == "Version")?.Value
                };

                // Only a positive id is an update, as for devices.
                if (component.UpdateId > 0)
                {
                    intelSoftware.UpdateIds.Add(component.UpdateId);
                }
                intelSoftwares.Add(intelSoftware);
            }

            return intelSoftwares;
        }

        private static DevicesAndDrivers GetDevicesAndDrivers(IReadOnlyCollection<DeviceComponent> deviceComponents)
        {
            if (deviceComponents == null)
            {
                return null;
            }

            var devicesAndDrivers = new DevicesAndDrivers();

            // Groups devices by their category string, keeping input order within each group. For
            // example, components in "Storage", "Display" and "Storage" give two categories, and
            // "Storage" holds two devices.
            var categories = new Dictionary<string, Category>();

            foreach (DeviceComponent deviceComponent in deviceComponents)
            {
                Category category;
                if (categories.ContainsKey(deviceComponent.Category))
                {
                    category = categories[deviceComponent.Category];
                }
                else
                {
                    category = new Category()
                    {
                        Name = deviceComponent.Category
                    };

                    categories.Add(category.Name, category);
                }

                category.Devices.Add(GetDeviceDetails(deviceComponent));
            }

            // This replaces the empty dictionary that the DevicesAndDrivers constructor created.
            devicesAndDrivers.Categories = categories;

            return devicesAndDrivers;
        }

        /// <summary>
        /// Builds one device and then recurses into its children. Each attribute is placed by its
        /// Category label: the three known labels fill the three property lists, and every other
        /// label becomes a drive.
        /// </summary>
        private static DeviceDetails GetDeviceDetails(DeviceComponent deviceComponent)
        {
            var deviceDetails = new DeviceDetails
            {
                Name = deviceComponent.Name,
                UpdateType = (int)deviceComponent.UpdateType,
                UpdateApplicable = deviceComponent.UpdateStatus != UpdateStatus.NotApplicable,
                UpToDate = deviceComponent.UpdateStatus == UpdateStatus.UpToDate,
                ShowGraphicsOemCustomizedMessage = deviceComponent.ShowGraphicsOemCustomizedMessage
            };

            // Zero or a negative id means no update, so UpdateIds holds at most one entry.
            if (deviceComponent.UpdateId > 0)
            {
                deviceDetails.UpdateIds.Add(deviceComponent.UpdateId);
            }

            // Add driver properties
            foreach (ComponentAttribute attribute in deviceComponent.Attributes.Where(a => a.Category == "DriverDetails"))
            {
                deviceDetails.DriverProperties.Add(CreateNameValuePair(attribute));
            }

            // Add firmware properties
            foreach (ComponentAttribute attribute in deviceComponent.Attributes.Where(a => a.Category == "FirmwareDetails"))
            {
                deviceDetails.FirmwareProperties.Add(CreateNameValuePair(attribute));
            }

            // Add device details
            foreach (ComponentAttribute attribute in deviceComponent.Attributes.Where(a => a.Category == "DeviceDetails"))
            {
                deviceDetails.Properties.Add(CreateNameValuePair(attribute));
            }

            // Any attribute whose category is none of the three known labels counts as a drive
            // property, and the category string becomes the drive caption. For example, attributes
            // in "Disk 0", "Disk 0" and "Disk 1" give two drives, with two properties and one
            // property.
            var drives = new Dictionary<string, DriveDetails>();

            // Add drive properties
            foreach (ComponentAttribute driveProperty in deviceComponent.Attributes.Where(a => a.Category != "DeviceDetails" && a.Category != "DriverDetails" && a.Category != "FirmwareDetails"))
            {
                DriveDetails drive;
                if (drives.ContainsKey(driveProperty.Category))
                {
                    drive = drives[driveProperty.Category];
                }
                else
                {
                    drive = new DriveDetails()
                    {
                        Caption = driveProperty.Category
                    };

                    drives.Add(drive.Caption, drive);
                }

                drive.Properties.Add(CreateNameValuePair(driveProperty));
            }

            // Add drives
            foreach (DriveDetails drive in drives.Values)
            {
                // Drives are appended only after grouping is finished, so each caption appears
                // once in Drives.
                deviceDetails.Drives.Add(drive);
            }

            // Add child devices
            if (deviceComponent.Children != null)
            {
                // Recursion depth follows the Children tree. A null Children collection is
                // skipped, which leaves the list empty.
                foreach (DeviceComponent child in deviceComponent.Children)
                {
                    deviceDetails.Children.Add(GetDeviceDetails(child));
                }
            }

            return deviceDetails;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key. Attribute names must therefore be unique
        /// within each category, and no BIOS attribute may be named "UpdateSupported" or
        /// "UpToDate", because those two keys are added afterwards.
        /// </summary>
        private static ThisPc GetThisPc(SystemComponent computerComponent)
        {
            if (computerComponent == null)
            {
                return null;
            }

            var thisPc = new ThisPc()
            {
                Name = computerComponent.Name
            };

            // Add BIOS attributes
            foreach (ComponentAttribute biosAttribute in computerComponent.Attributes.Where(a => a.Category == "BIOS"))
            {
                thisPc.Bios.Add(biosAttribute.Name, biosAttribute.Value);
            }

            // These booleans are stored as the strings "true" and "false" because Bios maps
            // strings to strings. They follow the same status rules as the device and software
            // flags.
            thisPc.Bios.Add("UpdateSupported", computerComponent.UpdateStatus != UpdateStatus.NotApplicable ? "true" : "false");
            thisPc.Bios.Add("UpToDate", computerComponent.UpdateStatus == UpdateStatus.UpToDate ? "true" : "false");

            // Add Motherboard attributes
            foreach (ComponentAttribute motherboardAttribute in computerComponent.Attributes.Where(a => a.Category == "Motherboard"))
            {
                thisPc.Motherboard.Add(motherboardAttribute.Name, motherboardAttribute.Value);
            }

            // Add OperatingSystem attributes
            foreach (ComponentAttribute operatingSystemAttribute in computerComponent.Attributes.Where(a => a.Category == "OperatingSystem"))
            {
                thisPc.OperatingSystem.Add(operatingSystemAttribute.Name, operatingSystemAttribute.Value);
            }

            return thisPc;
        }

        /// <summary>
        /// Keeps only the updates whose IsHidden equals hiddenStatus. Several fields are renamed on
        /// the way out: Size becomes FileSize, ExtendedDetails becomes LongDescription, IsBlocked
        /// becomes IsBlockedByDependency, IsDownloaded becomes PreviouslyDownloaded, PackageUrl
        /// becomes DcRecordUrl, and the encoded pre-download content becomes
        /// PreDownloadMessageContent.
        /// </summary>
        private static List<AvailableUpdate> GetUpdates(IReadOnlyCollection<Update> updates, bool hiddenStatus)
        {
            if (updates == null)
            {
                return null;
            }

            var availableUpdates = new List<AvailableUpdate>();
            foreach (Update update in updates)
            {
                if (update.IsHidden == hiddenStatus)
                {
                    AvailableUpdate availableUpdate = new AvailableUpdate()
                    {
                        Id = update.Id,
                        GroupId = update.GroupId,
                        Name = update.Name,
                        Version = update.Version,
                        ReleaseDate = update.ReleaseDate,
                        FileSize = update.Size,
                        Description = update.Description,
                        LongDescription = update.ExtendedDetails,
                        IsBlockedByDependency = update.IsBlocked,
                        PreviouslyDownloaded = update.IsDownloaded,
                        ShowGraphicsOptIn = update.ShowGraphicsOptIn,
                        IsSsdFirmwareUpdate = update.IsSsdFirmwareUpdate,
                        IsIgccUpdate = update.IsIgccUpdate,
                        DownloadUrl = update.DownloadUrl,
                        DcRecordUrl = update.PackageUrl,
                        ShowMessagePreInstall = update.ShowMessagePreInstall,
                        PreInstallMessage = update.PreInstallMessage,
                        ShowMessagePreDownload = update.ShowMessagePreDownload,
                        PreDownloadMessageContent = update.EncodedPreDownloadMessageContent,
                        RequirePreInstallOptIn = update.RequirePreInstallOptIn,
                        LaunchMessage = update.LaunchMessage,
                        HiddenDuration = update.HiddenDuration,
                        HiddenUntil = update.HiddenUntil
                    };

                    availableUpdates.Add(availableUpdate);
                }
            }

            return availableUpdates;
        }

        /// <summary>
        /// A message is visible unless it is both hideable and hidden, so a message marked hidden
        /// but not hideable still shows. Unlike the other inputs, messages has no null check, and a
        /// foreach over null throws.
        /// </summary>
        private static List<UiMessage> GetVisibleMessages(IReadOnlyCollection<Message> messages)
        {
            var scanMessages = new List<UiMessage>();
            foreach (Message message in messages)
            {
                if (!message.CanBeHidden || !message.IsHidden)
                {
                    scanMessages.Add(new UiMessage(message));
                }
            }

            return scanMessages;
        }

        /// <summary>
        /// This test is the exact negation of the visible test, so the two lists together hold
        /// every message once.
        /// </summary>
        private static List<UiMessage> GetHiddenMessages(IReadOnlyCollection<Message> messages)
        {
            var scanMessages = new List<UiMessage>();
            foreach (Message message in messages)
            {
                if (message.CanBeHidden && message.IsHidden)
                {
                    scanMessages.Add(new UiMessage(message));
                }
            }

            return scanMessages;
        }

        /// <summary>
        /// Each attribute becomes its own two-entry dictionary, for example { "Name": attribute
        /// name, "Value": attribute value }. These dictionaries fill the property lists of devices
        /// and drives.
        /// </summary>
        private static Dictionary<string, string> CreateNameValuePair(ComponentAttribute attribute)
        {
            // Note, changing the key names could impact the user interface.
            return new Dictionary<string, string>()
                    {
                        { "Name", attribute.Name },
                        { "Value", attribute.Value }
                    };
        }
    }
}
