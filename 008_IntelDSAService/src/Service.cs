/*
 * Runs a Windows service whose startup work happens on a background task, so the service control
 * manager is not kept waiting. That task sets version globals, then the loggers, then picks and
 * verifies a primary or fallback data directory, then starts the hosts and listeners in a fixed
 * order, launches the tray in the user's session, starts the update service and schedules a
 * cleanup. Whatever happens, a reader that forwards installer events from the Application event
 * log is scheduled ten minutes later. The fields set during startup are read by OnStop, which
 * tears everything down step by step, ignoring errors. The loggers are disposed last.
 */
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Interop;
using Intel.DSA.CommonCore.Models;
using Intel.DSA.CommonCore.Models.Telemetry;
using DSACommunicationService;
using DSAExternalService;
using DSARestService;
using DSAServiceCore;
using DSAServiceCore.Controllers;
using DSAServiceCore.Controllers.Computer;
using DSAServiceCore.Controllers.DsaWebClient;
using DSAServiceCore.Controllers.Session;
using DSAServiceCore.Interfaces;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading.Tasks;
using ISettings = DSAServiceCore.Interfaces.ISettings;

namespace Intel.DSA.Service
{
    public class Service : ServiceBase
    {
        /// <summary>
        /// Registry value name holding the time of the newest installer event already forwarded.
        /// StartInstallEventReader reads it and writes it back as a string.
        /// </summary>
        private const string INSTALL_EVENT_REGISTRY_NAME = "installEvent";
        /// <summary>
        /// Wait between StartTray retries while there is no active user session or no completed
        /// first scan, so the check runs about twice a second.
        /// </summary>
        private const int TRAY_START_DELAY_MS = 500;
        /// <summary>
        /// 600000 ms is ten minutes after startup before the install cleanup runs.
        /// </summary>
        private const int INSTALL_CLEANUP_DELAY_MS = 600000;
        /// <summary>
        /// Also ten minutes. The delay is started from the finally block of OnStartTask, so the
        /// reader runs even after a failed or cut-short startup.
        /// </summary>
        private const int INSTALL_EVENT_READER_DELAY_MS = 600000;

        /// <summary>
        /// Host for the Dsa contract. It is set in StartDsaCommunicationService, and OnStop closes
        /// it or, failing that, aborts it.
        /// </summary>
        private ServiceHost _host;
        /// <summary>
        /// May stay null if construction fails in StartExternalService. If only Open fails, it
        /// holds a host that is not open, and OnStop then aborts it.
        /// </summary>
        private ServiceHost _externalHost;
        /// <summary>
        /// Null until StartRestService runs. OnStop uses a null-conditional call because startup
        /// may have stopped before it.
        /// </summary>
        private RestHttpListener _restListener;

        public static void Main()
        {
            try
            {
                // Set this in Main even though it's also set in OnStart.
                // The issue is that OnStart is executed on a background
                // thread which is prone to its own unhandled exceptions
                // that fire between unhandled exceptions within OnStart.
                AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;

                // ServiceBase.Run blocks while the service runs. The service control manager then
                // calls OnStart, OnStop and the other overrides on this instance.
                Run(new Service());
            }
            catch
            {
                // Nothing we can do
            }
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // The task is not awaited. Faults inside OnStartTask are caught there, so this
                // catch only covers a failure to queue the task.
                Task.Run(OnStartTask);
            }
            catch
            {
                // Nothing we can do
            }
        }

        /// <summary>
        /// Must be a separate function since it has to be run as an async task
        /// </summary>
        private void OnStartTask()
        {
            // The outermost catch swallows anything, including errors raised while logging itself
            // is broken. The finally still schedules the event reader.
            try
            {
                ISettingsRead settingsRead = new SettingsReadController();
                ISettings settings = new SettingsController();
                // Becomes true only when the primary or the fallback directory has been created or
                // verified. It decides whether file logging is initialized or replaced with
                // NoLogging.
                bool loggingSuccessfullyInitialized = false;

                try
                {
                    // The version globals are set first, because the download user agent and the
                    // telemetry controller below take the version string.
                    Common.DsaVersion = SelfVersion.DsaVersion;
                    Common.DsaVersionString = SelfVersion.DsaVersionString;
                    DSAServiceCore.DsaApp.Download.DsaUserAgent = Common.DsaVersionString;
                    // The logger is created before the directory checks so that
                    // WriteErrorToEventLog can report their failures. Its log directory is
                    // attached later by Initialize.
                    Global.Logging = new LoggingController(true);
                    Global.Telemetry = new TelemetryController(new DcaTelemetry(), Common.DsaVersionString);
                    // Only non-production builds get a real network log. Production builds get
                    // NoLogging.
                    if (!Common.IsProdBuild())
                    {
                        Global.NetworkLogging = new LoggingController(true);
                    }
                    else
                    {
                        Global.NetworkLogging = new NoLogging();
                    }
                    bool useFallbackDsaDirectory = false;

                    // Clears the fallback flag saved by an earlier run, so that each start tries
                    // the primary directory first.
                    settings.SetDsaDirectoryFallback(false);
                    string primaryDsaDirectory = settingsRead.GetDsaDirectoryNoFallback();
                    try
                    {
                        // If this throws, the fallback is used, but the unadjusted path read above
                        // is still saved as the primary directory.
                        primaryDsaDirectory = Common.AddDsaToPathIfNeeded(primaryDsaDirectory);
                    }
                    catch
                    {
                        // DSA should always try to use the fallback directory if something goes wrong with this code
                        useFallbackDsaDirectory = true;
                    }
                    // Saved even when the fallback will be used, so the settings keep the primary
                    // path.
                    settings.SetDsaDirectory(primaryDsaDirectory);

                    IFileSystemSafety fileSystemSafety = new FileSystemSafetyController(new FileSystemController());
                    if (!useFallbackDsaDirectory)
                    {
                        // Try to create/verify the primary DSA directory
                        try
                        {
                            // A false return and an exception both switch to the fallback. Only
                            // success marks logging as usable.
                            if (!fileSystemSafety.CreateOrVerifyDsaDirectoriesAndFiles(settingsRead))
                            {
                                useFallbackDsaDirectory = true;
                                Global.Logging.WriteErrorToEventLog("Create DSA directory failed");
                            }
                            else
                            {
                                settings.SetDsaDirectoryFallback(false);
                                loggingSuccessfullyInitialized = true;
                            }
                        }
                        catch (Exception e)
                        {
                            useFallbackDsaDirectory = true;
                            Global.Logging.WriteErrorToEventLog($"Create DSA directory failed: {e}");
                        }
                    }

                    // Use fallback DSA directory
                    if (useFallbackDsaDirectory)
                    {
                        try
                        {
                            // If the fallback also fails, loggingSuccessfullyInitialized stays
                            // false and both loggers become NoLogging.
                            if (!fileSystemSafety.CreateOrVerifyFallbackDsaDirectoriesAndFiles())
                            {
                                Global.Logging.WriteErrorToEventLog("Create Fallback DSA directory failed");
                            }
                            else
                            {
                                settings.SetDsaDirectoryFallback(true);
                                loggingSuccessfullyInitialized = true;
                            }
                        }
                        catch (Exception e)
                        {
                            Global.Logging.WriteErrorToEventLog($"Create Fallback DSA directory failed: {e}");
                        }
                    }
                }
                catch (Exception e)
                {
                    // Catches errors from the version, logger and directory steps. Startup goes on
                    // with whatever loggingSuccessfullyInitialized holds at that point.
                    Global.Logging.WriteErrorToEventLog($"OnStart Exception: {e}");
                }

                if (loggingSuccessfullyInitialized)
                {
                    try
                    {
                        // If this fails, Logging is swapped for NoLogging before network logging
                        // is tried. A later network logging failure is then traced to the no-op
                        // logger.
                        Global.Logging.Initialize(settingsRead.GetDsaServiceLogDirectory(), null, false, true);
                    }
                    catch (Exception e)
                    {
                        Global.Logging.WriteErrorToEventLog($"Initialize logging failed: {e}");
                        Global.Logging = new NoLogging();
                    }
                    try
                    {
                        // The network log goes to the same service log directory, as a separate
                        // Network.log file.
                        Global.NetworkLogging.Initialize(settingsRead.GetDsaServiceLogDirectory(), "Network.log", true, true);
                    }
                    catch (Exception e)
                    {
                        Global.Logging.TraceError("OnStart Exception initializing network logging", e, GetType(), nameof(OnStartTask));
                        Global.NetworkLogging = new NoLogging();
                    }
                }
                else
                {
                    // No logging available, so user no-op logging
                    Global.Logging = new NoLogging();
                    Global.NetworkLogging = new NoLogging();
                }

                try
                {
                    Global.Logging.TraceInformation("Starting version " + SelfVersion.DsaVersionString, GetType(), nameof(OnStartTask));
                    settingsRead.LogSettings(Global.Logging);

                    // Without the required .NET version, only the tray is started. Every other
                    // service is skipped, though the finally still schedules the event reader.
                    if (!Common.IsRequiredDotNetVersionInstalled())
                    {
                        Global.Logging.TraceWarning("Required .NET framework version is not installed.", GetType(), nameof(OnStartTask));
                        StartTrayTask();
                        return;
                    }

                    // Each start resets the stored update count to -1 before any service runs.
                    settings.SetNumberUpdatesAvailable(-1);

                    // If Open throws here, the exception reaches the catch below, and every later
                    // step, including the tray, is skipped.
                    StartDsaCommunicationService();

                    // Runs on its own task and is not awaited, so the listeners start while the
                    // session is still starting. StartTray waits on IsFirstScanCompleted for this
                    // reason.
                    StartPersistentSession(settings, SelfVersion.DsaVersion, Global.Localization, Global.Logging);

                    StartWebSocketService();

                    // A REST failure throws, which skips the external service, the shortcut, the
                    // tray, the update service and the cleanup. A WebSocket failure only logs.
                    StartRestService();

                    StartExternalService();

                    ConfigureTrayShortcutForNotifications();

                    StartTrayTask();
                    StartUpdateService();

                    InitializeInstallCleanup();

                    Global.Logging.TraceInformation("Successful startup", GetType(), nameof(OnStartTask));
                }
                catch (Exception e)
                {
                    Global.Logging.TraceError("OnStart Exception", e, GetType(), nameof(OnStartTask));
                }
            }
            catch
            {
                // Nothing we can do
            }
            finally
            {
                // Sits in finally so the reader is scheduled after normal completion, after the
                // early .NET return and after any exception.
                StartInstallEventReaderTask();
            }
        }

        private void StartInstallEventReaderTask()
        {
            // The task is not awaited. StartInstallEventReader catches its own exceptions.
            Task.Run(async () => {
                await Task.Delay(INSTALL_EVENT_READER_DELAY_MS);
                StartInstallEventReader();
            });
        }

        /// <summary>
        /// Read the Application Event Log every so often to grab any install events.  If there are new events,
        /// send them and update the saved timestamp.
        /// </summary>
        private void StartInstallEventReader()
        {
            try
            {
                var collector = new DcaTelemetry();
                // MinValue when nothing is stored, so every entry from the installer source
                // qualifies on first use.
                DateTime timestamp = DateTime.MinValue;

                // Get the timestamp of the last event that was sent
                var registry = new RegistryController();
                var timestampString = registry.GetStringValue(RegistryHive.LocalMachine, @"Software\Intel\Driver and Support Assistant", INSTALL_EVENT_REGISTRY_NAME);
                if (!string.IsNullOrEmpty(timestampString))
                {
                    // Parsed with the current culture, which is the same culture ToString uses
                    // when the value is saved below.
                    timestamp = Convert.ToDateTime(timestampString);
                }

                using var appLog = new EventLog("Application");
                // The strict greater-than skips the entry whose time equals the saved one. Sorting
                // ascending makes the last selected entry the newest.
                var events =
                    from
                        x in appLog.Entries.Cast<EventLogEntry>()
                    where
                        x.Source == "DSAInstaller" &&
                        x.TimeGenerated > timestamp
                    orderby
                        x.TimeGenerated
                    select
                         x;
                // Materialized before the loop, so the event log is enumerated once, in time
                // order.
                var eventsList = events.ToList();
                var maximumTimestamp = timestamp;

                // Example: with 10:00 stored and entries at 10:05 and 10:07, both are sent and
                // 10:07 is saved. With no entries, the old value is written back unchanged, or
                // MinValue when none was stored.
                foreach (var entry in eventsList)
                {
                    maximumTimestamp = entry.TimeGenerated;
                    // The entry's InstanceId is cast straight to TelemetryEventIds, and its
                    // message text is sent as the event body.
                    collector.WriteEvent(entry.Message, (TelemetryEventIds)entry.InstanceId);
                    Global.Logging.TraceInformation($"Wrote event: {entry.InstanceId}, generated at {entry.TimeGenerated}", GetType(), nameof(StartInstallEventReader));
                }

                // Save the timestamp
                registry.SetStringValue(RegistryHive.LocalMachine, @"Software\Intel\Driver and Support Assistant", INSTALL_EVENT_REGISTRY_NAME, maximumTimestamp.ToString());
            }
            catch (Exception e)
            {
                // A failure anywhere, including midway through the loop, skips saving the
                // timestamp. Entries already sent are then selected again on the next start.
                Global.Logging.TraceError("InstallEventReader Exception", e, GetType(), nameof(StartInstallEventReader));
            }
        }

        private void StartDsaCommunicationService()
        {
            // The endpoints come from configuration for the Dsa type. An exception here propagates
            // to OnStartTask and ends the startup sequence.
            _host = new ServiceHost(typeof(Dsa));
            _host.Open();
            Global.Logging.TraceInformation("WCF service started", GetType(), nameof(StartDsaCommunicationService));
        }

        private void StartWebSocketService()
        {
            // Windows 7 and older get a separate listener class. Either one is stored in DsaApp,
            // where OnStop finds it.
            if (Common.IsWin7OrOlder)
            {
                DsaApp.WebSocketHttpListener = new Win7WebSocketHttpListener();
            }
            else
            {
                DsaApp.WebSocketHttpListener = new WebSocketHttpListener();
            }
            // A failure is only logged and startup continues. OnStop still calls StopListening on
            // the stored instance.
            if (!DsaApp.WebSocketHttpListener.StartListening())
            {
                Global.Logging.TraceError("Failed to start WebSocket service", GetType(), nameof(StartWebSocketService));
                return;
            }
            Global.Logging.TraceInformation("WebSocket service started", GetType(), nameof(StartWebSocketService));
        }

        private void StartRestService()
        {
            _restListener = new RestHttpListener();
            // Unlike the WebSocket listener, a failure here throws, ending the startup sequence in
            // OnStartTask.
            if (!_restListener.StartListening())
            {
                throw new Exception("Failed to start REST service");
            }
            Global.Logging.TraceInformation("REST service started", GetType(), nameof(StartRestService));
        }

        private void StartExternalService()
        {
            // Failures are logged as warnings and swallowed, so the rest of startup still runs
            // without the external host.
            try
            {
                _externalHost = new ServiceHost(typeof(External));
                _externalHost.Open();
                Global.Logging.TraceInformation("WCF external service started", GetType(), nameof(StartExternalService));
            }
            catch (Exception e)
            {
                Global.Logging.TraceWarning("WCF external service failed to start", e, GetType(), nameof(StartExternalService));
            }
        }

        protected override void OnPause()
        {
            // Nothing is paused. The hosts and listeners keep running, and only a log line is
            // written.
            Common.SafeLogInfo("Service paused", GetType());
        }

        protected override void OnContinue()
        {
            Common.SafeLogInfo("Service continued", GetType());
        }

        /// <summary>
        /// Windows sends a 30 second timeout after an OnStop is sent to the service.  If this timeout
        /// expires, the service is force-killed.  So teardowns need to happen fast.
        /// </summary>
        protected override void OnStop()
        {
            // The order is WebSocket, REST, external host, tray, main host, persistent session,
            // then loggers. Each step is wrapped so that one failure does not skip the rest.
            try
            {
                try
                {
                    DsaApp.WebSocketHttpListener?.StopListening();
                }
                catch {
                    // Ignore - nothing we can do about this exception
                }
                try
                {
                    _restListener?.StopListening();
                }
                catch {
                    // Ignore - nothing we can do about this exception
                }

                if (_externalHost != null)
                {
                    try {
                        try {
                            // Close is skipped for a faulted host, since WCF throws when closing
                            // one. The finally then aborts any host that is not Closed, whether it
                            // faulted or its Close threw.
                            if (_externalHost.State != CommunicationState.Faulted) {
                                _externalHost.Close();
                            }
                        }
                        catch {
                            // Ignore - nothing we can do about this exception
                        }
                    } finally {
                        if (_externalHost.State != CommunicationState.Closed) {
                            _externalHost.Abort();
                        }
                    }
                }
                // The tray is stopped while the main host is still open. StopTray logs its own
                // failures.
                StopTray();

                if (_host != null) {
                    try {
                        try {
                            if (_host.State != CommunicationState.Faulted) {
                                _host.Close();
                            }
                        }
                        catch {
                            // Ignore - nothing we can do about this exception
                        }
                    } finally {
                        if (_host.State != CommunicationState.Closed) {
                            _host.Abort();
                        }
                    }
                }

                try
                {
                    PersistentSession.GetInstance().OnStop();
                }
                catch {
                    // Ignore - nothing we can do about this exception
                }

                // The loggers are disposed last so the earlier steps can still log. They are then
                // set to null, and later callers go through null checks or the Safe helpers.
                Global.Logging?.Dispose();
                Global.Logging = null;

                Global.NetworkLogging?.Dispose();
                Global.NetworkLogging = null;
            }
            catch {
                // Nothing else we can do
            }
        }

        #region Setup

        /// <summary>
        /// ServiceName has to match the name the service is installed under. The flags let the
        /// service control manager send session change, pause, continue and shutdown notifications.
        /// </summary>
        private void InitializeComponent()
        {
            CanHandleSessionChangeEvent = true;
            CanPauseAndContinue = true;
            CanShutdown = true;
            ServiceName = "DSAService";
        }

        public Service()
        {
            // Runs in Main before Run, so the event log source is in place before OnStart.
            InitializeComponent();
            InitializeEventLog();
        }

        private void InitializeEventLog()
        {
            try
            {
                using (EventLog eventLog = new EventLog())
                {
                    if (!EventLog.SourceExists("DSAService"))
                    {
                        // A null log name registers the source in the Application log. Creating a
                        // source needs administrative rights, and any failure is swallowed.
                        EventLog.CreateEventSource("DSAService", null);
                    }
                }

                // Reached only when the check and creation did not throw. Otherwise EventLogSource
                // keeps its previous value.
                Global.EventLogSource = "DSAService";
            }
            catch
            {
                // Do nothing
            }
        }
        #endregion

        private void StartPersistentSession(ISettings settings, Version currentDsaVersion, ILocalization localization, ILogging logging)
        {
            // Not awaited. Failures are logged here because nothing else observes this task.
            Task.Run(async () => {
                try
                {
                    await PersistentSession.GetInstance().OnStart(settings, currentDsaVersion, localization, logging);
                } catch(Exception e)
                {
                    Global.Logging.TraceError("PersistentSession.OnStart failed", e, GetType(), nameof(StartPersistentSession));
                }
            });
        }

        private void StartTrayTask()
        {
            Task.Run(StartTray);
        }

        private void StartTray()
        {
            // Retries by queueing a new task after each delay rather than looping, so the stack
            // does not grow. There is no retry limit, and polling continues until both conditions
            // hold.
            if (!ProcessExtensions.ActiveUserSessionExists() || !PersistentSession.GetInstance().IsFirstScanCompleted())
            {
                Task.Run(async () => {
                    await Task.Delay(TRAY_START_DELAY_MS);
                    StartTray();
                });
            }
            else
            {
                Global.Logging.TraceInformation("Found active user session to start tray in and there's been at least one scan completed", GetType(), nameof(StartTray));
                var path = GetTrayPath();
                // Stays null unless the session asks to open the browser, in which case the tray
                // gets the "openbrowser" argument.
                string arguments = null;
                try
                {
                    if (PersistentSession.GetInstance().StartBrowserOnStartup())
                    {
                        arguments = "openbrowser";
                    }

                    // Launched in the logged-in user's session rather than in the service's own
                    // session.
                    ProcessExtensions.StartProcessAsLoggedInUser(path, arguments, null, true);
                    Global.Logging.TraceInformation($"Started tray ({path} {arguments})", GetType(), nameof(StartTray));
                }
                catch (Exception e)
                {
                    Global.Logging.TraceError($"Failed to start tray ({path} {arguments})", e, GetType(), nameof(StartTray));
                }
            }
        }

        /// <summary>
        /// Returns path to DSATray.exe minus " /open" and " startbrowser@xxx".  If this is a dev build, it checks the
        /// location relative to the service itself.  Falls back on the production build path.
        /// </summary>
        private static string GetTrayPath()
        {
            // Example: with the service under R\<repo folder>\DSAService\bin\..., the repository
            // root is R\<repo folder>, and the candidate is R\<repo
            // folder>\DSATray\bin\x86\Debug\DSATray.exe.
            if (!Common.IsProdBuild())
            {
                try
                {
                    // CodeBase is a file URI, so LocalPath is needed to turn it into a file-system
                    // path.
                    var currentExe = new Uri(Assembly.GetExecutingAssembly().CodeBase);
                    var currentDirectory = Path.GetDirectoryName(currentExe.LocalPath);
                    var root = Path.Combine("applications.support.os-agnostic.dsa.dsa-client", "DSAService", "bin");
                    // Case-insensitive. IndexOf returns the first match, so the shortest prefix of
                    // the path is taken as the repository root.
                    var rootIndex = currentDirectory.IndexOf(root, StringComparison.OrdinalIgnoreCase);
                    if (rootIndex > -1)
                    {
                        // Cuts the path just after the repository folder name, dropping
                        // DSAService\bin and everything below it.
                        var repositoryRoot = currentDirectory.Substring(0, rootIndex + "applications.support.os-agnostic.dsa.dsa-client".Length);
                        var projectDirectory = Path.Combine(Path.Combine(repositoryRoot, "DSATray", "bin", "x86"), "Debug");
                        var trayExeDevBuildPath = Path.Combine(projectDirectory, "DSATray.exe");
                        if (File.Exists(trayExeDevBuildPath))
                        {
                            return trayExeDevBuildPath;
                        }
                        else
                        {
                            Global.Logging.TraceWarning(trayExeDevBuildPath + " not found", typeof(Service), nameof(GetTrayPath));
                        }
                    }
                    else
                    {
                        Global.Logging.TraceWarning(currentDirectory + " doesn't have " + root, typeof(Service), nameof(GetTrayPath));
                    }
                }
                catch (Exception e)
                {
                    Global.Logging.TraceError(e, typeof(Service), nameof(GetTrayPath));
                }
            }

            // Used by production builds, and by development builds when the lookup fails, misses
            // or throws.
            return Path.Combine(Common.ProgramFilesDir, @"Intel\Driver and Support Assistant", "DSATray.exe");
        }

        private void StopTray()
        {
            try
            {
                DsaApp.ServiceHelper.StopTray();
            }
            catch (Exception e)
            {
                Global.Logging.TraceError("Failed to stop tray", e, GetType(), nameof(StopTray));
            }
        }

        private void StartUpdateService()
        {
            // The name is resolved before the try, so a failure there propagates to OnStartTask
            // and skips the install cleanup.
            var serviceName = Common.GetServiceName("DSAService", "DSAUpdateService", "DSAUpdateService.exe", "DSAUpdateService");
            try
            {
                // A false return is logged with the error text it gives back and does not end
                // startup.
                if (!Common.StartService(serviceName, out string error))
                {
                    Global.Logging.TraceError(error, GetType(), nameof(StartUpdateService));
                    return;
                }
                Global.Logging.TraceInformation($"Started {serviceName}", GetType(), nameof(StartUpdateService));
            }
            catch (Exception e)
            {
                Global.Logging.TraceError($"Failed to start {serviceName}", e, GetType(), nameof(StartUpdateService));
            }
        }

        private void ConfigureTrayShortcutForNotifications()
        {
            // Only Windows 10 configures the shortcut. Other versions return without logging.
            if (!Common.IsWin10)
            {
                return;
            }
            // The shortcut sits in the all-users Start Menu Programs folder under
            // CommonApplicationData.
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Microsoft\Windows\Start Menu\Programs", "Intel Driver & Support Assistant.lnk");
            if (!File.Exists(path))
            {
                Global.Logging.TraceError($"Couldn't find {path}. NOTIFICATIONS ARE NOT CONFIGURED.", GetType(), nameof(ConfigureTrayShortcutForNotifications));
                return;
            }
            // From https://docs.microsoft.com/en-us/windows/win32/shell/appids#system.appusermodel.toastactivatorclsid
            Guid guid = new Guid("{233525E0-5434-46EF-B464-FD7E45E2E145}");
            // Writes the toast activator property onto the shortcut. A false result is only
            // logged, and startup continues.
            var success = PropSysController.GetInstance().SetFilePropertyValue(path, "System.AppUserModel.ToastActivatorCLSID", guid);
            if (!success)
            {
                Global.Logging.TraceError("Setting System.AppUserModel.ToastActivatorCLSID failed. NOTIFICATIONS ARE NOT CONFIGURED.", GetType(), nameof(ConfigureTrayShortcutForNotifications));
            }
        }

        private void InitializeInstallCleanup()
        {
            // Runs ten minutes later on an unawaited task. The log line below is written at once,
            // before the cleanup has run.
            Task.Run(async () => {
                await Task.Delay(INSTALL_CLEANUP_DELAY_MS);
                var uninstall = new Uninstall();
                uninstall.InstallCleanup();
            });
            Global.Logging.TraceInformation("Install cleanup initialized", GetType(), nameof(InitializeInstallCleanup));
        }

        private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            // Registered in Main. It logs whether the runtime is about to terminate together with
            // the exception object.
            Common.SafeLogError($"Unhandled exception: IsTerminating {args.IsTerminating}", (Exception)args.ExceptionObject, typeof(Service));
        }
    }
}
