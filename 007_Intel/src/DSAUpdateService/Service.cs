/*
 * Runs a Windows service that hosts a WCF update-communication endpoint and periodically checks
 * whether a newer release should be installed. OnStart hands the work to a background task. That
 * task detects the installed bundle in the registry, sets up logging, telemetry and the host, then
 * schedules the first poll 30 minutes out. Each poll reads the latest version from cached
 * configuration data, falling back to a throttled network download while that data is bad. If
 * DsaVersionController reports the local version out of date, the poll downloads and validates an
 * installer and passes it to Update.SelfUpdate. A finished poll queues the next one an hour later.
 */
using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;
using System.ServiceModel;
using System.Threading.Tasks;
using DSAUpdateCommunicationService;
using static DSAServiceCore.DsaApp;
using DSAServiceCore.Controllers;
using DSAServiceCore.Controllers.Network;
using DSAServiceCore.Controllers.SelfUpdate;
using DSAServiceCore.Controllers.Configuration;
using DSAServiceCore.Models;
using DSAServiceCore.Interfaces;
using Microsoft.Win32;
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Models;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Telemetry;
using static Intel.DSA.CommonCore.Global;
using Update = DSAUpdateCommunicationService.Update;

namespace DSAUpdateService
{
    public class Service : ServiceBase
    {
        private ServiceHost _updateCommunicationHost;
        /// <summary>
        /// Starts at default(DateTime), year 1, so the first poll that finds bad cached data may
        /// pull from the network at once. It is updated only after a download returns, not when the
        /// download throws.
        /// </summary>
        private DateTime _lastNetworkPull;
        /// <summary>
        /// Every poll that finds the bundle installed sets this in the cache section before reading
        /// it, so a value left by an earlier poll never gates the network pull.
        /// </summary>
        private bool _configurationDataError;

        /// <summary>
        /// 30 minutes: the wait between startup and the first poll.
        /// </summary>
        private const int UPDATE_CHECK_POLL_START_DELAY_MS = 30 * 60 * 1000;
        /// <summary>
        /// 60 minutes, counted from the end of one poll to the start of the next, so poll times
        /// drift by each poll's own duration.
        /// </summary>
        private const int UPDATE_CHECK_POLL_INTERVAL_MS = 60 * 60 * 1000;

        /// <summary>
        /// While configuration data is bad, a network pull is tried only if the last returned
        /// download is more than this many days old.
        /// </summary>
        private const int DATA_ERROR_RETRY_DAYS = 1;

        /// <summary>
        /// Cached configuration data is used only if it was retrieved less than this many days ago.
        /// </summary>
        private const int OLD_DATA_THRESHOLD_DAYS = 2;

        public static void Main()
        {
            try
            {
                // The handler is attached before Run so that failures after startup are logged.
                // Run blocks until the service stops.
                AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
                Run(new Service());
            }
            catch
            {
                // Drop all errors as nothing can be done
            }
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // Returns to the service control manager right away. Failures inside the task are
                // handled by OnStartTask's own catch, not by this one, because a faulted task does
                // not throw here.
                Task.Run(OnStartTask);
            }
            catch
            {
                // Drop all errors as nothing can be done
            }
        }

        /// <summary>
        /// Order matters here. Install detection runs before logging exists, so its exception is
        /// held and logged later. Common.DsaVersion, Logging and Telemetry are all set before
        /// InitializeUpdateCheck, because every poll reads them.
        /// </summary>
        private void OnStartTask()
        {
            try
            {
                #region Determine if DSA is installed
                // Null with no exception means no matching uninstall entry was found, which later
                // code treats as not installed.
                string installedDsaVersion = null;
                Exception getInstalledDsaVersionException = null;
                try
                {
                    installedDsaVersion = GetInstalledDsaVersion();
                }
                catch (Exception exception)
                {
                    getInstalledDsaVersionException = exception;
                }
                #endregion

                #region Logging Setup
                // Publishes this assembly's version as the shared version and user agent.
                // UpdateCheckPoll later uses Common.DsaVersion as the local version when the
                // bundle is found.
                Common.DsaVersion = SelfVersion.DsaUpdateServiceVersion;
                Common.DsaVersionString = SelfVersion.DsaUpdateServiceVersionString;
                Download.DsaUserAgent = SelfVersion.DsaUpdateServiceVersionString;
                ISettingsRead settings = new SettingsReadController();
                string logDirectory = settings.GetDsaServiceLogDirectory();
                try
                {
                    Logging.Initialize(logDirectory, "UpdateService.log", false, true);
                }
                catch (Exception exception)
                {
                    // A logging failure can only be reported to the event log, whose source
                    // InitializeEventLog registered in the constructor.
                    Logging.WriteErrorToEventLog($"Initialize logging failed: {exception}");
                }
                try
                {
                    NetworkLogging.Initialize(logDirectory, "Network.log", true, true);
                }
                catch (Exception exception)
                {
                    Common.SafeLogError("OnStart Exception initializing network logging", exception, GetType());
                    // Replaces the failed network logger with a NoLogging instance, so
                    // NetworkLogging still refers to an object after the failure.
                    NetworkLogging = new NoLogging();
                }
                Logging.TraceInformation($"Starting version {SelfVersion.DsaUpdateServiceVersion}", GetType(), nameof(OnStartTask));
                // Reports the detection outcome held from the start of this method, now that
                // logging is available.
                if (getInstalledDsaVersionException != null)
                {
                    Common.SafeLogError("Exception determining if DSA is installed", getInstalledDsaVersionException, GetType());
                }
                else if (installedDsaVersion != null)
                {
                    Logging.TraceInformation("DSA is installed", GetType(), nameof(OnStartTask));
                }
                else
                {
                    Logging.TraceInformation("DSA is not installed", GetType(), nameof(OnStartTask));
                }
                #endregion

                #region Initialize Telemetry
                Telemetry = new TelemetryController(new DcaTelemetry(), Common.DsaVersionString);
                #endregion

                LogSettings(logDirectory);

                #region Initialize Update Communication Service
                try
                {
                    // A failure to create or open the host is logged and startup continues. OnStop
                    // checks for a null host and aborts any host that is not Closed.
                    _updateCommunicationHost = new ServiceHost(typeof(Update));
                    _updateCommunicationHost.Open();
                    Logging.TraceInformation("Update communication WCF service started", GetType(), nameof(OnStartTask));
                }
                catch (Exception exception)
                {
                    Common.SafeLogError("Failed to start update communication WCF service listener", exception, GetType());
                }
                #endregion

                // Runs only after telemetry and logging are set, since the poll uses both.
                InitializeUpdateCheck();

                Logging.TraceInformation("Successful startup", GetType(), nameof(OnStartTask));
            }
            catch (Exception exception)
            {
                Common.SafeLogError("OnStart exception", exception, GetType());
            }
        }

        protected override void OnPause()
        {
            Common.SafeLogInfo("Service paused", GetType());
        }

        protected override void OnContinue()
        {
            Common.SafeLogInfo("Service continued", GetType());
        }


        protected override void OnStop()
        {
            try
            {
                if (_updateCommunicationHost != null)
                {
                    try
                    {
                        // Close is skipped on a faulted host, since WCF will not close a faulted
                        // communication object gracefully. The finally block then aborts anything
                        // not Closed, covering both that case and a Close that threw.
                        if (_updateCommunicationHost.State != CommunicationState.Faulted)
                        {
                            _updateCommunicationHost.Close();
                        }
                    }
                    catch
                    {
                        // Faulted channel could have been created due to other ones not being shut down correctly (or being terminated/hanged).
                        // Ignore this error, then double-check the host state and abort if needed it.
                    }
                    finally
                    {
                        if (_updateCommunicationHost.State != CommunicationState.Closed)
                        {
                            _updateCommunicationHost.Abort();
                        }
                    }
                }
                Logging?.Dispose();
                Logging = null;
                NetworkLogging?.Dispose();
                NetworkLogging = null;
            }
            catch
            {
                // Drop all errors as nothing can be done
            }
        }

        public Service()
        {
            // Runs before OnStart, so the event log source exists by the time OnStartTask may need
            // to report a logging failure.
            InitializeComponent();
            InitializeEventLog();
        }

        #region Initialization
        /// <summary>
        /// The ServiceName here must match the name ProjectInstaller registers.
        /// </summary>
        private void InitializeComponent()
        {
            this.CanHandleSessionChangeEvent = true;
            this.CanPauseAndContinue = true;
            this.CanShutdown = true;
            this.ServiceName = "DSAUpdateService";
        }

        /// <summary>
        /// Creates the event source if it is missing, then names it in Global.EventLogSource. If
        /// the check or the creation throws, EventLogSource is left unset and the error is dropped.
        /// </summary>
        private void InitializeEventLog()
        {
            try
            {
                using (var eventLog = new EventLog())
                {
                    const string source = "DSAUpdateService";
                    if (!EventLog.SourceExists(source))
                    {
                        EventLog.CreateEventSource(source, null);
                    }
                }

                Global.EventLogSource = "DSAUpdateService";
            }
            catch
            {
                // Drop all errors as nothing can be done
            }
        }

        private void InitializeUpdateCheck()
        {
            // Fire-and-forget: this method returns at once, and the first poll runs 30 minutes
            // later on a pool thread, after which each finished poll schedules the next.
            Task.Run( async () =>
            {
                await Task.Delay(UPDATE_CHECK_POLL_START_DELAY_MS);
                await UpdateCheckPoll();
            });
            Logging.TraceInformation("Update Check poll started", GetType(), nameof(InitializeUpdateCheck));
        }
        #endregion

        #region Update

        /// <summary>
        /// Runs one update check. It resolves the local version, gets the latest version from
        /// configuration data, and if out of date downloads, checks and hands over an installer.
        /// Failures inside the try are logged and recorded to telemetry.
        /// </summary>
        private async Task UpdateCheckPoll()
        {
            LoggingBaseClass.TraceMethodStart(GetType(), "", nameof(UpdateCheckPoll));
            try
            {
                bool shouldSelfUpdate = false;

                #region Determine local DSA version
                string installedDsaVersion = null;
                Exception getInstalledDsaVersionException = null;
                try
                {
                    installedDsaVersion = GetInstalledDsaVersion();
                }
                catch (Exception exception)
                {
                    getInstalledDsaVersionException = exception;
                }

                bool isDsaInstalled = true;
                Version localDsaVersion;
                // A registry read error is logged but still treated as installed, so the check
                // goes on using Common.DsaVersion as the local version.
                if (getInstalledDsaVersionException != null)
                {
                    localDsaVersion = Common.DsaVersion;
                    Common.SafeLogError("Failed to get local DSA Version", getInstalledDsaVersionException, GetType());
                    Telemetry.RecordException(getInstalledDsaVersionException, GetType(), false, nameof(UpdateCheckPoll));
                }
                else if (installedDsaVersion != null)
                {
                    localDsaVersion = Common.DsaVersion;
                }
                else
                {
                    localDsaVersion = new Version(0, 0, 0, 0);
                    isDsaInstalled = false;
                }
                #endregion

                SourceEnvironment sourceEnvironment = SourceEnvironment.Production;
                Version configurationDataLatestDsaVersion = null;
                ISettingsRead settings = new SettingsReadController();
                Uri downloadURI = null;

                if (isDsaInstalled)
                {
                    // The source environment and the resolved language choose the configuration
                    // data URI used for both the cache lookup and the network pull.
                    sourceEnvironment = settings.GetSourceEnvironment();

                    var languageController = new LocalizationController();
                    var lang = languageController.GetUserLanguageFromLanguageSetting(settings.GetLanguageSetting(), settings.GetSystemDefaultLanguage());

                    downloadURI = ConfigurationDataSourceController.GetConfigurationDataUri(settings.GetSourceEnvironment(), lang);

                    #region Try use the download cache if its newer than 2 days
                    DownloadCache cache = null;
                    try
                    {

                        cache = new DownloadCacheController().GetBytes(downloadURI);
                        // Fresh means retrieved within two days. Retrieved 36 hours ago, the
                        // cut-off is 12 hours ahead, so the cache is used; retrieved 50 hours ago,
                        // the cut-off passed 2 hours ago, so it is stale. A null cache makes the
                        // lifted comparison false and falls to the else branch.
                        if (cache?.LastRetrieved.DateTime.AddDays(OLD_DATA_THRESHOLD_DAYS) > DateTime.UtcNow)
                        {
                            configurationDataLatestDsaVersion = await ((IConfigurationDataSource)new ConfigurationDataSourceController(new ZipController(new System.IO.MemoryStream(cache.Contents)), downloadURI)).GetCurrentDsaClientVersion();
                            // The cache parsed but gave no version, so it is flagged as an error,
                            // letting the network fallback below run.
                            if (configurationDataLatestDsaVersion == null)
                            {
                                Common.SafeLogWarning("Download cache is invalid. Unable to acquire the latest version of DSA", GetType());
                                Telemetry.RecordException(new NoVersionFromConfigurationDataException(), GetType(), false, nameof(UpdateCheckPoll));
                                _configurationDataError = true;
                            }
                            else
                            {
                                _configurationDataError = false;
                            }
                        }
                        else
                        {
                            if (cache == null)
                            {
                                Common.SafeLogWarning("Download cache is invalid. No data", GetType());
                                Telemetry.RecordException(new NoDataFromDownloadCacheException(), GetType(), false, nameof(UpdateCheckPoll));
                            }
                            else
                            {
                                Common.SafeLogWarning($"Download cache is invalid LastRetrieved date: {cache.LastRetrieved}", GetType());
                                Telemetry.RecordException(new StaleDataFromDownloadCacheException($"{cache.LastRetrieved}"), GetType(), false, nameof(UpdateCheckPoll));
                            }
                            _configurationDataError = true;
                        }
                    }
                    catch (Exception exception)
                    {
                        Common.SafeLogError("Error accessing the download cache", exception, GetType());
                        Telemetry.RecordException(new ErrorAccessingDownloadCacheException(exception.Message), GetType(), false, nameof(UpdateCheckPoll));
                        _configurationDataError = true;
                    }
                    #endregion

                    #region If cache was invalid pull data from network
                    // The network fallback is throttled. With _lastNetworkPull at 09:00 yesterday,
                    // a poll at 08:00 today skips it and one at 10:00 today tries. If the download
                    // throws, _lastNetworkPull is unchanged and the next hourly poll retries; if
                    // the download succeeds but parsing fails, the retry waits a full day.
                    if (_configurationDataError && _lastNetworkPull.AddDays(DATA_ERROR_RETRY_DAYS) < DateTime.UtcNow)
                    {
                        try
                        {
                            Logging.TraceInformation("Cached data is invalid, attempting to pull from network", GetType(), nameof(UpdateCheckPoll));
                            byte[] networkBytes = await Download.DownloadBinary(downloadURI);
                            // Stamped right after the download returns and before parsing, which
                            // is what makes a parse failure count against the daily limit.
                            _lastNetworkPull = DateTime.UtcNow;
                            configurationDataLatestDsaVersion = await ((IConfigurationDataSource)new ConfigurationDataSourceController(new ZipController(new System.IO.MemoryStream(networkBytes)), downloadURI)).GetCurrentDsaClientVersion();
                            if (configurationDataLatestDsaVersion == null)
                            {
                                // Thrown so the shared catch logs it, records telemetry and keeps
                                // _configurationDataError set.
                                throw new Exception("Null version from network pull");
                            }
                            else
                            {
                                _configurationDataError = false;
                            }
                        }
                        catch (Exception exception)
                        {
                            Common.SafeLogError("Failed to get latest DSA version from network", exception, GetType());
                            Telemetry.RecordException(new NetworkPullFailedException(exception.Message), GetType(), false, nameof(UpdateCheckPoll));
                            _configurationDataError = true;
                        }
                    }
                    #endregion
                    downloadURI = null;
                }
                else
                {

                    configurationDataLatestDsaVersion = new Version(1,0,0,0);

                }
                // The latest version is null when neither cache nor network produced one,
                // including when the network pull was throttled; in that case no update is
                // attempted.
                if (configurationDataLatestDsaVersion != null &&
                    !DsaVersionController.IsUpToDate(configurationDataLatestDsaVersion, localDsaVersion, settings))
                {
                    Common.SafeLogInfo($"IDSA is out-of-date. Current version: {localDsaVersion}, Latest version: {configurationDataLatestDsaVersion}", GetType());

                    var downloadedInstallerFileName = Update.GetDownloadedInstallerFilename();
                    var update = new Update();
                    // Passes the source environment and local version to the download. A false
                    // return skips validation and leaves shouldSelfUpdate false, so the file is
                    // deleted below.
                    if (await update.DownloadInstaller(sourceEnvironment, localDsaVersion, downloadedInstallerFileName))
                    {
                        SelfUpdateResult result;
                        // The downloaded file is checked against Common.DsaVersion first. On a
                        // mismatch the result is WrongInstallerVersion and SelfUpdate is not
                        // called.
                        if (!DsaVersionController.IsDownloadedInstallerValidUpdate(downloadedInstallerFileName, Common.DsaVersion))
                        {
                            result = SelfUpdateResult.WrongInstallerVersion;
                        }
                        else
                        {
                            result = update.SelfUpdate(downloadedInstallerFileName, configurationDataLatestDsaVersion);
                        }
                        if (result == SelfUpdateResult.Success)
                        {
                            // Only a Success result keeps the downloaded installer on disk.
                            shouldSelfUpdate = true;
                        }
                    }
                    downloadedInstallerFileName = null;
                    update = null;
                }

                if (!shouldSelfUpdate)
                {
                    // Runs whenever no self-update succeeded, including when up to date or when no
                    // latest version was found, removing any installer left by an earlier poll.
                    DeleteDownloadedInstaller();
                }

                //clean up
                localDsaVersion = null;
                configurationDataLatestDsaVersion = null;
                settings = null;
            }
            catch (Exception exception)
            {
                Common.SafeLogError("Exception in UpdateCheckPoll", exception, GetType());
                Telemetry.RecordException(exception, GetType(), false, nameof(UpdateCheckPoll));
            }

            // Placed after the try/catch, so a poll that fails inside the try still schedules the
            // next one. This poll returns without awaiting the queued task.
            _ = Task.Run(WaitAndStartUpdateCheckPoll);
            LoggingBaseClass.TraceMethodEnd(GetType(), "", nameof(UpdateCheckPoll));
        }

        private async Task WaitAndStartUpdateCheckPoll()
        {
            await Task.Delay(UPDATE_CHECK_POLL_INTERVAL_MS);
            await UpdateCheckPoll();
        }
        #endregion

        #region Helpers
        private void LogSettings(string logDirectory)
        {
            // Dev and beta flags are logged only for non-production builds; the log directory is
            // logged always.
            if (!Common.IsProdBuild())
            {
                Logging.TraceInformation($"IsDevBuild: {Common.IsDevBuild()}", GetType(), nameof(LogSettings));
                Logging.TraceInformation($"IsBetaBuild: {Common.IsBetaBuild()}", GetType(), nameof(LogSettings));
            }
            Logging.TraceInformation($"LogDirectory: " + logDirectory, GetType(), nameof(LogSettings));
        }

        /// <summary>
        /// Deletes whatever is at the fixed downloaded-installer path. A false result from
        /// SafeFileDelete passes silently, while an exception is logged as a warning.
        /// </summary>
        private void DeleteDownloadedInstaller()
        {
            var filePath = Update.GetDownloadedInstallerFilename();
            try
            {
                var fileSystemSafety = new FileSystemSafetyController(new FileSystemController());
                if (fileSystemSafety.SafeFileDelete(filePath))
                {
                    Logging.TraceInformation("Deleted " + filePath, GetType(), nameof(DeleteDownloadedInstaller));
                }
            }
            catch (Exception exception)
            {
                Common.SafeLogWarning("Failed to delete " + filePath, exception, GetType());
            }
        }

        private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            // Only logs. Whether the process ends is up to the runtime, and args.IsTerminating is
            // recorded in the message.
            Common.SafeLogError($"Unhandled exception: IsTerminating {args.IsTerminating}", (Exception)args.ExceptionObject, typeof(Service));
        }

        /// <summary>
        /// Scans the HKLM uninstall entries for the first whose BundleUpgradeCode list starts with
        /// the hard-coded upgrade code and returns its BundleVersion. Returns null when no entry
        /// matches and none failed. Throws if the uninstall key cannot be opened.
        /// </summary>
        private static string GetInstalledDsaVersion()
        {
            Exception lastException = null;
            var registry = Global.Registry;
            const string uninstallRegistryKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            using (RegistryKey uninstallPath = registry.GetRegistryKey(Microsoft.Win32.RegistryHive.LocalMachine, uninstallRegistryKeyPath, true, false))
            {
                if (uninstallPath == null)
                {
                    throw new Exception("Failed to open " + uninstallRegistryKeyPath);
                }

                foreach (string registrySubKeyName in uninstallPath.GetSubKeyNames())
                {
                    try
                    {
                        var consoleSubKeyPath = uninstallRegistryKeyPath + @"\" + registrySubKeyName;
                        using (RegistryKey consolePath = registry.GetRegistryKey(Microsoft.Win32.RegistryHive.LocalMachine, consoleSubKeyPath, true, false))
                        {

                            // A subkey that opens as null is skipped without counting as an error.
                            if (consolePath == null)
                            {
                                continue;
                            }

                            string[] upgradeCodes = registry.GetMultiStringValue(consolePath, "BundleUpgradeCode");
                            // Only the first upgrade code is compared, ignoring case, so an entry
                            // matches only if the wanted code comes first in its list.
                            if (upgradeCodes != null &&
                                upgradeCodes.Length > 0 &&
                                upgradeCodes[0].Equals("{E220B4DB-8AE5-49E2-90EA-BF47D7E813D0}", StringComparison.OrdinalIgnoreCase))
                            {
                                return registry.GetStringValue(consolePath, "BundleVersion");
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // A failing entry does not stop the scan; a later match still returns
                        // normally and discards the failure.
                        lastException = exception;
                    }
                }
            }

            // Only the last failure is rethrown, and only when no entry matched. Callers treat a
            // throw as failed detection, not as absence.
            if (lastException != null)
            {
                throw lastException;
            }
            return null;
        }
        #endregion
    }
}
