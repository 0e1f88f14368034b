using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;
using Intel.DSA.CommonCore.Models.Telemetry;
using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using SelfUpdateResult = DSAServiceCore.Models.SelfUpdateResult;
using DsaVersionController = DSAServiceCore.Controllers.SelfUpdate.DsaVersionController;
using static Intel.DSA.CommonCore.Helpers.Common;
using System.ServiceModel;
using Intel.DSA.CommonCore.Controllers;

namespace DSAUpdateCommunicationService
{
    /// <summary>
    /// Self-update: it downloads an installer, stops DSAService and DSATray, runs the installer,
    /// and restarts DSAService if this process outlives the install.
    /// </summary>
    public class Update : LoggingBaseClass, IUpdate, ISelfUpdate, ISettingsSupport
    {
        /// <summary>
        /// If the installation has not completed after this period, then presume it failed and restart DSAService
        /// </summary>
        private const int SELF_UPDATE_INSTALL_TIMEOUT = 10 * 60 * 1000; // 10 minutes in milliseconds

        /// <summary>
        /// Guards _isUpdating. Only the two-argument SelfUpdate sets the flag, so this overload can
        /// only see an update already in flight.
        /// </summary>
        private readonly object _selfUpdateLock = new object();
        private bool _isUpdating = false;

        /// <summary>
        /// Determine if IDSA is up-to-date and install and restart if not
        /// </summary>
        /// <returns>An error if the update encounters a problem.</returns>
        public SelfUpdateResult SelfUpdate()
        {
            this.TraceMethodStart();
            // Returns early when an update is running. The flag is not claimed here but in the
            // overload the background task calls.
            lock (_selfUpdateLock)
            {
                if (_isUpdating)
                {
                    Global.Logging.TraceInformation($"A self update is already in progress. Returning success", GetType());
                    this.TraceMethodEnd(SelfUpdateResult.Success);
                    return SelfUpdateResult.Success;
                }
            }

            // Get version info
            SourceEnvironment env = SourceEnvironment.Production;
            // Stays null when there is no cached data or reading it fails. Both cases end as
            // FailedToGetServerVersion.
            Version latestDsaVersion = null;
            ISettingsRead settings = new SettingsReadController();
            try
            {
                env = settings.GetSourceEnvironment();
                LocalizationController localization = new LocalizationController();
                UserLanguage language = localization.GetUserLanguageFromLanguageSetting(settings.GetLanguageSetting(), settings.GetSystemDefaultLanguage());
                var uri = DSAServiceCore.Controllers.Configuration.ConfigurationDataSourceController.GetConfigurationDataUri(settings.GetSourceEnvironment(), language);
                DSAServiceCore.Controllers.Network.DownloadCacheController downloadCache = new DSAServiceCore.Controllers.Network.DownloadCacheController();
                // Only the cached copy is read here. When it is null, no version is obtained.
                DSAServiceCore.Models.DownloadCache cachedData = downloadCache.GetBytes(uri);
                if (cachedData != null)
                {
                    // The cached bytes are opened as a ZIP archive in memory.
                    DSAServiceCore.Interfaces.IConfigurationDataSource configSource = new DSAServiceCore.Controllers.Configuration.ConfigurationDataSourceController(new DSAServiceCore.Controllers.ZipController(new MemoryStream(cachedData.Contents)), uri);
                    // Blocks on the task. Its failure arrives as an exception caught below.
                    latestDsaVersion = configSource.GetCurrentDsaClientVersion().Result;
                }
            }
            catch (Exception ex)
            {
                SafeLogError("Failed to get latest DSA version", ex, GetType());
                Global.Telemetry.RecordException(new NoVersionFromConfigurationDataException(ex.Message), GetType());
            }

            if (latestDsaVersion == null)
            {
                this.TraceMethodEnd(SelfUpdateResult.FailedToGetServerVersion);
                return SelfUpdateResult.FailedToGetServerVersion;
            }

            // Check if IDSA is up-to-date
            if (!DsaVersionController.IsUpToDate(latestDsaVersion, DsaVersion, settings))
            {
                // Get newer installer
                SafeLogInfo($"IDSA is out-of-date. Current version: {DsaVersion}, Latest version: {latestDsaVersion}", GetType());

                var downloadFilename = GetDownloadedInstallerFilename();

                // Blocks until the download ends. DownloadInstaller catches its own errors and
                // returns false instead.
                if (!DownloadInstaller(env, DsaVersion, downloadFilename).GetAwaiter().GetResult())
                {
                    this.TraceMethodEnd(SelfUpdateResult.FailedToDownloadFile);
                    return SelfUpdateResult.FailedToDownloadFile;
                }

                // Make sure downloaded installer is a newer version than the installed version
                if (!DsaVersionController.IsDownloadedInstallerValidUpdate(downloadFilename, DsaVersion))
                {
                    this.TraceMethodEnd(SelfUpdateResult.WrongInstallerVersion);
                    return SelfUpdateResult.WrongInstallerVersion;
                }

                // This task will execute asynchronously. We are creating an asynchronous task to ensure that the client gets a response for this method call
                // NOTE: This is NOT awaited on purpose. Normally, this should not be done because it can cause unintended side effects. When the task
                // throws it will crash the process (default CLR behavior), which can be confusing to troubleshooting. This mitigation should be as safe as we need it to be.
                Task.Run(async () =>
                {
                    // Wait for a quarter of a second to ensure that the client has the response.
                    await Task.Delay(250);
                    // Runs after this method has returned. latestDsaVersion is used only in
                    // telemetry if the install fails.
                    SelfUpdate(downloadFilename, latestDsaVersion);
                });

                // Return success to the client so that the client is aware that the service has received
                // the request. Notably, this is an out-of-band message that is outside the regular message
                // flow. The client can HOPEFULLY understand this message in case the service crashes, at which
                // point the request is not going to fulfill anyway. This mitigation works in happy case scenario
                // only and not in the unhappy (service crash) scenario.
                this.TraceMethodEnd(SelfUpdateResult.Success);
                return SelfUpdateResult.Success;
            }

            // No need to update
            this.TraceMethodEnd(SelfUpdateResult.NoUpdateNeeded);
            return SelfUpdateResult.NoUpdateNeeded;
        }

        /// <summary>
        /// Returns Success on every path, including a failed install. Failures show only in logs
        /// and telemetry.
        /// </summary>
        public SelfUpdateResult SelfUpdate(string downloadFilename, Version latestDsaVersion)
        {
            this.TraceMethodStart();

            // Drop requests if self update process is already running
            lock (_selfUpdateLock)
            {
                if (_isUpdating)
                {
                    Global.Logging.TraceInformation($"A self update is already in progress. Returning success", GetType());
                    this.TraceMethodEnd(SelfUpdateResult.Success);
                    return SelfUpdateResult.Success;
                }
                else
                {
                    // Claimed under the lock, so a second caller arriving now is turned away.
                    _isUpdating = true;
                }
            }

            try
            {
                // Stop DSAService
                StopService();
                // DSATray is killed once the service has stopped, and both happen before the
                // installer starts.
                KillTray();

                // Launch installer
                var installReturnValue = Install(downloadFilename);
                // Install reports only whether the process started, not how it exited.
                if (installReturnValue != SelfUpdateResult.Success)
                {
                    // Installation has failed. Restart DSAService and report it.
                    StartService();
                    Global.Telemetry.RecordException(new DsaVersionOutOfDateException($"{installReturnValue} {latestDsaVersion}"), GetType());
                }
                else
                {
                    // Blocks this thread for the full 600,000 ms, since nothing waits on the
                    // installer process. Getting past this line means this process survived the
                    // install.
                    Thread.Sleep(SELF_UPDATE_INSTALL_TIMEOUT);

                    // Restart DSAService if this process hasn't exited, likely because self-update failed
                    SafeLogWarning($"Still running after {SELF_UPDATE_INSTALL_TIMEOUT}ms. Assuming self-update install failed and restarting DSAService", GetType());
                    StartService();
                }
            }
            finally
            {
                // Cleared even if a step throws, so a later request can run again.
                _isUpdating = false;
            }

            this.TraceMethodEnd(SelfUpdateResult.Success);
            return SelfUpdateResult.Success;
        }

        public static string GetDownloadedInstallerFilename()
        {
            // Always the same path: IDSAUpdate.exe in the download directory.
            return Path.Combine(new SettingsReadController().GetDsaDownloadDirectory(), "IDSAUpdate.exe");
        }

        public async Task<bool> DownloadInstaller(SourceEnvironment env, Version installedVersion, string downloadFilename)
        {
            // The installer URI is built from the installed version, not the latest one.
            var downloadUri = DSAServiceCore.Controllers.Configuration.ConfigurationDataSourceController.GetConfigurationInstallerUri(env, installedVersion);
            try
            {
                // ConfigureAwait(false) keeps the caller's blocking GetResult from waiting on a
                // captured context.
                await DSAServiceCore.DsaApp.Download.DownloadToFile(downloadUri, downloadFilename, CancellationToken.None).ConfigureAwait(false);
                SafeLogInfo($"Downloaded installer from {downloadUri} to {downloadFilename}", GetType());
                return true;
            }
            catch (Exception ex)
            {
                SafeLogError($"Failed to download installer from {downloadUri}", ex, GetType());
                return false;
            }
        }

        private SelfUpdateResult Install(string installerFilename)
        {
            try
            {
                // Silent install with no reboot. This returns once the process starts, without
                // waiting for it to finish.
                var p = Process.Start(installerFilename, "-install -q -norestart");
                // Process.Start returns null when no new process is started.
                if (p == null)
                {
                    SafeLogError($"Process.Start returned null for {installerFilename}", GetType());
                    return SelfUpdateResult.FailedToStartInstaller;
                }
                SafeLogInfo($"Started {installerFilename}", GetType());
                return SelfUpdateResult.Success;
            }
            catch (Exception ex)
            {
                SafeLogError($"Failed to start {installerFilename}", ex, GetType());
                return SelfUpdateResult.FailedToStartInstaller;
            }
        }

        private void StopService()
        {
            var serviceName = GetServiceName("DSAUpdateService", "DSAService", "DSAService.exe", "DSAService");
            try
            {
                if (!Common.StopService(serviceName, out var err))
                {
                    // If service stop fails, kill it (by the process name since we don't know the pid)
                    SafeLogWarning(err, GetType());
                    // Kills every process with this name, not only the service's own.
                    KillProcess("DSAService");
                    Global.Telemetry.RecordException(new KillProcessException(err), GetType());
                }
                else
                {
                    SafeLogInfo($"Stopped {serviceName}", GetType());
                }
            }
            catch (Exception ex)
            {
                SafeLogWarning($"Failed to stop {serviceName}", ex, GetType());
                Global.Telemetry.RecordException(new StopServiceFailedException(ex.Message), GetType());
            }
        }

        private void KillTray()
        {
            KillProcess("DSATray");
        }

        private void KillProcess(string processName)
        {
            // ProcessName has no ".exe" and is matched case-insensitively. A failure to kill one
            // process does not stop the rest.
            foreach (var p in Process.GetProcesses())
            {
                if (p.ProcessName.Equals(processName, StringComparison.OrdinalIgnoreCase))
                {
                    SafeLogInfo($"Terminating {p.Id} {p.ProcessName}", GetType());
                    try
                    {
                        p.Kill();
                    }
                    catch (Exception ex)
                    {
                        SafeLogError($"Failed to terminate {p.Id} {p.ProcessName}", ex, GetType());
                    }
                }
            }
        }

        /// <summary>
        /// Failures are only logged, and callers carry on regardless.
        /// </summary>
        private void StartService()
        {
            var serviceName = GetServiceName("DSAUpdateService", "DSAService", "DSAService.exe", "DSAService");
            try
            {
                if (!Common.StartService(serviceName, out var err))
                {
                    SafeLogError(err, GetType());
                }
                else
                {
                    SafeLogInfo($"Started {serviceName}", GetType());
                }
            }
            catch (Exception ex)
            {
                SafeLogError($"Failed to start {serviceName}", ex, GetType());
            }
        }

        /// <summary>
        /// Reconfigure logging with the latest settings.
        /// Calls to read settings currently are fast. So just make all logging settings changes take effect immediately
        /// and always read from settings file.
        /// If we get too problematic a high sustained rate of setting, we an make this async.
        /// </summary>
        public void RestartLogging()
        {
            var dir = new SettingsReadController().GetDsaServiceLogDirectory();
            try
            {
                // If this fails, the error goes to the event log first, then logging becomes
                // NoLogging so later Global.Logging calls still work.
                Global.Logging.Initialize(dir, "UpdateService.log", false);
            }
            catch (Exception e)
            {
                Global.Logging.WriteErrorToEventLog($"Initialize logging failed: {e}");
                Global.Logging = new NoLogging();
            }
            try
            {
                Global.NetworkLogging.Initialize(dir, "Network.log", true);
            }
            catch (Exception ex)
            {
                // When main logging failed above, this goes to NoLogging and is dropped.
                Global.Logging.TraceError("Initializing network logging failed", ex, GetType());
                Global.NetworkLogging = new NoLogging();
            }
        }
    }
}
