/*
 * Keeps one scan result for the whole process. OnStart stores the settings and logging objects,
 * marks the session started and runs a first scan in the user's language. GetResults then returns
 * the stored result or scans again. Scan fetches the configuration zip through the download cache,
 * falling back to the cached copy when the download fails, checks the data version and reads the
 * catalog JSON. It then matches every enumerated device against the catalog, collecting each
 * applicable update once by id. Scans run one at a time under a semaphore, and download, zip and
 * catalog problems become messages in the result rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using DSACoreInterop;
using DSACustomDetection.Models;
using DSAServiceCore.Controllers.Computer;
using DSAServiceCore.Controllers.Configuration;
using DSAServiceCore.Interfaces;
using DSAServiceCore.Models;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;

namespace DSAServiceCore.Controllers.Session
{
    /// <summary>
    /// The service's one scanning session. A scan reads the configuration data (downloaded, else
    /// cached), matches this computer's devices against its catalog and keeps the result until the
    /// next scan; the count and ids of the available updates are stored in the settings.
    /// </summary>
    public partial class PersistentSession
    {
        public const string CATALOG_FILENAME = "catalog.json";

        /// <summary>
        /// Created eagerly with the type, and GetInstance always returns this same object, so every
        /// caller shares one stored result and one scan lock.
        /// </summary>
        private static readonly PersistentSession _instance = new PersistentSession();

        /// <summary>
        /// Has a count of one, so at most one Scan runs at a time; a second caller waits
        /// asynchronously instead of blocking a thread.
        /// </summary>
        private readonly SemaphoreSlim _scanLock = new SemaphoreSlim(1, 1);
        private ISettings _settings;
        private ILogging _logging;
        /// <summary>
        /// Null until the first scan finishes. It is volatile so that readers on other threads see
        /// the newest reference, and each scan replaces it with a whole new object.
        /// </summary>
        private volatile UiData _results;
        /// <summary>
        /// The language the stored result was built for; GetResults compares it with the requested
        /// language to decide whether to scan again.
        /// </summary>
        private UserLanguage _resultsLanguage;
        /// <summary>
        /// While false, GetResults returns only a not-started message and never scans.
        /// </summary>
        private bool _started;

        public static PersistentSession GetInstance()
        {
            return _instance;
        }

        public async Task OnStart(ISettings settings, Version currentDsaVersion, ILocalization localization, ILogging logging)
        {
            _settings = settings;
            _logging = logging;
            // Clearing the result here means that after a restart IsFirstScanCompleted stays false
            // until the new first scan completes.
            _results = null;
            _started = true;
            ClearDownloadsAndInstalls();
            ISettingsRead read = new SettingsReadController();
            // The stored language setting is resolved against the system default language to pick
            // the scan language.
            UserLanguage language = localization.GetUserLanguageFromLanguageSetting(read.GetLanguageSetting(), read.GetSystemDefaultLanguage());
            _logging.TraceInformation($"Session started for version {currentDsaVersion}", GetType());
            // Not a forced refresh, so any problems are reported with the startup message ids
            // rather than the forced-refresh ones.
            await Scan(language, false);
        }

        public void OnStop()
        {
            // Cleared before stopping downloads and installs, so GetResults stops starting scans
            // from this point.
            _started = false;
            StopDownloadsAndInstalls();
            // Null-conditional because OnStop can run before OnStart has set the logger.
            _logging?.TraceInformation("Session stopped", GetType());
        }

        public bool IsFirstScanCompleted()
        {
            // True once any scan has published a result, even a result that holds only error
            // messages.
            return _results != null;
        }

        /// <summary>
        /// The browser opens at startup when the first scan found updates to show.
        /// </summary>
        public bool StartBrowserOnStartup()
        {
            // Comparing with true turns a missing result into false; a single update that is not
            // hidden is enough to return true.
            return _results?.Updates.Any(u => !u.IsHidden) == true;
        }

        /// <summary>
        /// The last scan's result, scanning again when asked to, when none exists yet or when it
        /// was made for another language.
        /// </summary>
        public async Task<UiData> GetResults(UserLanguage userLanguage, bool forceRefresh)
        {
            if (!_started)
            {
                // The collections the caller sees stay empty, because UiData gives them empty
                // lists by default.
                return new UiData { Messages = new List<Message> { CreateMessage(MessageIds.SessionStartupPersistentSessionNotStarted) } };
            }
            // Read into a local once so that the check and the return use the same reference, even
            // if a concurrent scan replaces the field.
            UiData results = _results;
            if (forceRefresh || results == null || _resultsLanguage != userLanguage)
            {
                // Waits for any scan already running and then runs a new scan itself, rather than
                // reusing the result that scan produced.
                results = await Scan(userLanguage, forceRefresh);
            }
            return results;
        }

        private async Task<UiData> Scan(UserLanguage language, bool forceRefresh)
        {
            // The wait sits outside the try so that Release in the finally block runs only after
            // the lock is actually held.
            await _scanLock.WaitAsync();
            try
            {
                var messages = new List<Message>();
                ISettingsRead read = new SettingsReadController();
                // The address depends on both the source environment and the language, so each
                // language has its own download and its own cache entry.
                Uri dataUri = ConfigurationDataSourceController.GetConfigurationDataUri(read.GetSourceEnvironment(), language);
                // LastUpdatedDate stays MinValue when no metadata is read. The messages list is
                // shared with the result, so messages added later in the scan appear in it.
                var results = new UiData { LastUpdatedDate = DateTime.MinValue, Messages = messages };

                // Starts empty so that, when the data is missing or invalid, devices are still
                // enumerated and all of them come out as not applicable.
                List<CatalogEntry> catalog = new List<CatalogEntry>();
                ConfigurationDataSourceController data = await GetConfigurationData(dataUri, forceRefresh, messages);
                if (data != null && !await data.DoesClientSupportDataVersion())
                {
                    messages.Add(CreateMessage(forceRefresh ? MessageIds.SessionForceRefreshInvalidConfigData : MessageIds.SessionStartupInvalidConfigData));
                }
                else if (data != null)
                {
                    try
                    {
                        // Property names match regardless of case. If the catalog parses but the
                        // metadata read throws, the parsed catalog is kept and only the date stays
                        // MinValue.
                        catalog = JsonSerializer.Deserialize<List<CatalogEntry>>(data.GetFile(CATALOG_FILENAME), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                        results.LastUpdatedDate = (await data.GetConfigurationMetadata()).Created;
                    }
                    catch (Exception ex)
                    {
                        _logging.TraceError("Reading the catalog failed", ex, GetType());
                        messages.Add(CreateMessage(forceRefresh ? MessageIds.SessionForceRefreshPopulateException : MessageIds.SessionStartupPopulateException));
                    }
                }

                // Keyed by catalog entry id, so an update that matches several devices is listed
                // only once.
                var updates = new Dictionary<int, Update>();
                // ToList runs the selector immediately, which fills the updates dictionary before
                // the loop below reads it.
                results.DeviceComponents = new DeviceEnumerator().EnumerateDevices().Select(d => GetDeviceComponent(d, catalog, updates)).ToList();
                results.ComputerComponent = GetComputerComponent();
                foreach (Update update in updates.Values)
                {
                    update.IsDownloaded = IsDownloaded(update.Id);
                }
                results.Updates = updates.Values.ToList();
                // True when any tracked installation is awaiting a reboot at the time of the scan.
                results.IsWaitingForReboot = _installs.Values.Any(i => i.Status == InstallationStatus.AwaitingReboot);

                // Published only after the result is fully built, so readers of _results never see
                // a half-filled result.
                _results = results;
                _resultsLanguage = language;
                _settings.SetNumberUpdatesAvailable(updates.Count);
                // Ids are joined in the dictionary's key order, for example "12;40"; when there
                // are no updates, the count is 0 and the string is empty.
                _settings.SetAvailableUpdateIds(string.Join(";", updates.Keys));
                _logging.TraceInformation($"Scan found {results.DeviceComponents.Count} devices and {updates.Count} updates", GetType());
                return results;
            }
            finally
            {
                // Released in finally so that a scan that throws does not block every later scan.
                _scanLock.Release();
            }
        }

        /// <summary>
        /// The configuration data from the network, else from the download cache; messages say
        /// when the data is missing, old or could not be refreshed.
        /// </summary>
        private async Task<ConfigurationDataSourceController> GetConfigurationData(Uri dataUri, bool forceRefresh, List<Message> messages)
        {
            byte[] contents = null;
            try
            {
                contents = (await DsaApp.Download.DownloadBinaryUsingCache(dataUri)).Contents;
            }
            catch (Exception ex)
            {
                // Whether the internet was unreachable only decides which message id is reported.
                bool noInternet = ex is NoInternetException;
                _logging.TraceWarning($"Downloading {dataUri} failed", ex, GetType());
                DownloadCache cached = DsaApp.DownloadCache.GetBytes(dataUri);
                // With no cached copy there is no data at all: one error message is added, and
                // null makes Scan continue with an empty catalog.
                if (cached == null)
                {
                    messages.Add(CreateMessage(forceRefresh
                        ? (noInternet ? MessageIds.SessionForceRefreshNoConfigDataNoInternet : MessageIds.SessionForceRefreshNoConfigDataNetworkError)
                        : (noInternet ? MessageIds.SessionStartupNoConfigDataNoInternet : MessageIds.SessionStartupNoConfigDataNetworkError)));
                    return null;
                }

                contents = cached.Contents;
                // A forced refresh always warns that older data is in use; a startup scan warns
                // only when the cache marks the entry as stale.
                if (forceRefresh)
                {
                    messages.Add(CreateMessage(noInternet ? MessageIds.SessionForceRefreshNoInternetFallbackData : MessageIds.SessionForceRefreshNetworkErrorFallbackData, MessageTypes.Warning));
                }
                else if (DsaApp.DownloadCache.IsEntryStale(dataUri.ToString(), cached.LastRetrieved))
                {
                    messages.Add(CreateMessage(noInternet ? MessageIds.SessionStartupStaleConfigDataNoInternet : MessageIds.SessionStartupStaleConfigDataNetworkError, MessageTypes.Warning));
                }
            }

            try
            {
                // Both downloaded and cached bytes pass through here; bytes that do not open as a
                // zip make the data count as invalid.
                return new ConfigurationDataSourceController(new ZipController(new MemoryStream(contents)), dataUri);
            }
            catch (Exception ex)
            {
                _logging.TraceError("The configuration data is not a zip", ex, GetType());
                messages.Add(CreateMessage(forceRefresh ? MessageIds.SessionForceRefreshInvalidConfigData : MessageIds.SessionStartupInvalidConfigData));
                return null;
            }
        }

        /// <summary>
        /// A device that a catalog entry matches gets its update when its driver is older (or of
        /// unknown version), and is up to date otherwise; other devices are not applicable.
        /// </summary>
        private static DeviceComponent GetDeviceComponent(Device device, List<CatalogEntry> catalog, Dictionary<int, Update> updates)
        {
            // The first hardware id, or null when the device has none. It is also stored as the
            // update's FirstHardwareId.
            string hardwareId = device.HardwareIds.FirstOrDefault();
            // When the device has a driver name, the last hardware id is appended: driver name
            // "Net" with ids A and B gives "Net (B)".
            var component = new DeviceComponent
            {
                Name = device.DriverName == null ? hardwareId : $"{device.DriverName} ({device.HardwareIds.Last()})",
                Category = GetCategory(device.ClassCode),
                UpdateStatus = UpdateStatus.NotApplicable
            };
            component.Attributes.Add(new ComponentAttribute("DeviceDetails", SystemGatherController.ExecuteResourcesQuery("HardwareId"), hardwareId));
            if (device.DriverName != null)
            {
                component.Attributes.Add(new ComponentAttribute("DriverDetails", SystemGatherController.ExecuteResourcesQuery("DriverName"), device.DriverName));
            }
            if (device.DriverVersion != null)
            {
                component.Attributes.Add(new ComponentAttribute("DriverDetails", SystemGatherController.ExecuteResourcesQuery("DriverVersion"), device.DriverVersion));
            }

            // An entry matches when any of its fragments occurs, ignoring case, inside any of the
            // device's ids; the first matching entry in catalog order wins. For example, fragment
            // "DEV_12" matches id "PCI\VEN_1&DEV_1234".
            CatalogEntry entry = catalog.FirstOrDefault(e => e.HardwareIds.Any(fragment =>
                device.HardwareIds.Any(id => id.IndexOf(fragment, StringComparison.OrdinalIgnoreCase) >= 0)));
            if (entry == null)
            {
                return component;
            }

            // The catalog entry's category, when set, replaces the category derived from the class
            // code.
            component.Category = entry.Category ?? component.Category;
            component.UpdateType = UpdateType.Driver;
            // Example: installed 1.2.0 against catalog 1.10.0 compares as versions rather than
            // text, so an update is offered.
            if (!IsOlder(device.DriverVersion, entry.Version))
            {
                component.UpdateStatus = UpdateStatus.UpToDate;
                return component;
            }

            component.UpdateStatus = UpdateStatus.UpdateAvailable;
            component.UpdateId = entry.Id;
            // Only the first device that matches an entry creates its update, so FirstHardwareId
            // comes from that device.
            if (!updates.ContainsKey(entry.Id))
            {
                updates[entry.Id] = new Update
                {
                    Id = entry.Id,
                    Name = entry.Name,
                    Version = entry.Version,
                    VersionNoMask = entry.Version,
                    ReleaseDate = entry.ReleaseDate,
                    Size = entry.Size,
                    Description = entry.Description,
                    DownloadUrl = entry.DownloadUrl,
                    FileHash = entry.FileHash,
                    InstallOptions = entry.InstallOptions,
                    FirstHardwareId = hardwareId
                };
            }
            return component;
        }

        /// <summary>
        /// A missing or unparseable installed version counts as older, so the update is offered. An
        /// unparseable catalog version never counts as older. Version.TryParse needs two to four
        /// numeric parts, so "1" alone fails to parse.
        /// </summary>
        private static bool IsOlder(string installedVersion, string availableVersion)
        {
            if (!Version.TryParse(availableVersion, out Version available))
            {
                return false;
            }
            return !Version.TryParse(installedVersion, out Version installed) || installed < available;
        }

        /// <summary>
        /// The component category of a PCI class code.
        /// </summary>
        private static string GetCategory(long classCode)
        {
            ComponentCategory category;
            // The PCI class code holds the class in bits 16-23, the subclass in bits 8-15 and the
            // interface in bits 0-7. For example, 0x0C0330 >> 8 is 0x0C03, which maps to USB.
            // Codes not listed fall back to the class alone: 0x030000 >> 16 is 0x03, which maps to
            // Graphics.
            switch (classCode >> 8)
            {
                case 0x0280: category = ComponentCategory.Wireless; break;
                case 0x0401:
                case 0x0403: category = ComponentCategory.Audio; break;
                case 0x0c03: category = ComponentCategory.USB; break;
                case 0x0d11: category = ComponentCategory.Bluetooth; break;
                default:
                    switch (classCode >> 16)
                    {
                        case 0x01: category = ComponentCategory.RAID; break;
                        case 0x02: category = ComponentCategory.LAN; break;
                        case 0x03: category = ComponentCategory.Graphics; break;
                        case 0x06: category = ComponentCategory.Chipset; break;
                        default: category = ComponentCategory.OtherDrivers; break;
                    }
                    break;
            }
            // The text shown is the enum member's Description attribute, or the member name when
            // it has none.
            FieldInfo field = typeof(ComponentCategory).GetField(category.ToString());
            return field.GetCustomAttribute<DescriptionAttribute>()?.Description ?? category.ToString();
        }

        /// <summary>
        /// This computer: its operating system and firmware.
        /// </summary>
        private static SystemComponent GetComputerComponent()
        {
            var firmware = new Firmware();
            var computer = new SystemComponent { Name = Environment.MachineName, UpdateStatus = UpdateStatus.NotApplicable };
            computer.Attributes.Add(new ComponentAttribute("OperatingSystem", "Name", Environment.OSVersion.VersionString));
            // Comes from the registry where possible, so it can differ from the version inside
            // OSVersion.VersionString above.
            computer.Attributes.Add(new ComponentAttribute("OperatingSystem", "Version", new DetectedOperatingSystem().Version));
            computer.Attributes.Add(new ComponentAttribute("OperatingSystem", "Architecture", Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit"));
            computer.Attributes.Add(new ComponentAttribute("BIOS", "Mode", firmware.IsRunningInUefiMode() ? "UEFI" : "Legacy"));
            computer.Attributes.Add(new ComponentAttribute("Motherboard", "PCIe Slots", firmware.GetPcieSlotCount().ToString()));
            return computer;
        }

        /// <summary>
        /// Messages are errors unless a type is passed; only the fallback-data and stale-data
        /// notices pass Warning.
        /// </summary>
        private static Message CreateMessage(MessageIds id, MessageTypes type = MessageTypes.Error)
        {
            return new Message { Id = id, Type = type };
        }
    }
}
