/*
 * Runs a tray application that shows a taskbar icon, hosts a named-pipe WCF endpoint, and keeps
 * polling a separate service for the last scan's details so it can update the icon state, the
 * tooltip and the user notifications. OnStartup sets the order: a single-instance check, logging,
 * icon display retried on a background task, a .NET version gate, telemetry, culture and toast
 * registration, the WCF host, command-line arguments, and a background copy of installer logs from
 * the temp folder. CheckForNewScan schedules its own next run after every poll. It decides whether
 * to notify from the configured frequency, a last-notified tick count and a list of update ids,
 * all held in fields and mirrored in the current user's registry. OnExit closes the WCF host,
 * disposes the icon and shuts down logging.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Markup;
using DSATray.ViewModels;
using DSATray.Notifications;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;
using DSATray.TrayCommunicationService;
using System.Text.RegularExpressions;
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Models;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Models.Telemetry;
using Intel.DSA.CommonCore.Interfaces;
using System.Threading;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Resources;
using System.Reflection;
using Microsoft.Win32;
using System.Configuration;
using System.Globalization;
using Microsoft.Toolkit.Uwp.Notifications;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Principal;
using Notification = Intel.DSA.CommonCore.Models.Notification;

namespace DSATray
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        /// <summary>
        /// Application user model id registered with the toast compat layer on Win10, so that toast
        /// activations come back to DsaNotificationActivator.
        /// </summary>
        private const string APP_ID = "Intel.Dsa.Tray";
        /// <summary>
        /// Delay in milliseconds before the first poll, which InitApplication starts on a
        /// thread-pool task.
        /// </summary>
        private const int SCAN_CHECK_START_DELAY_MS = 100;
        /// <summary>
        /// Used as the poll interval when the app setting is missing or not an integer, and also as
        /// the retry delay in StartShowIconTask.
        /// </summary>
        private const int DEFAULT_SCAN_CHECK_INTERVAL_MS = 1000;
        /// <summary>
        /// App settings key read by InitApplication; its value is parsed with int.TryParse, so a
        /// non-numeric value falls back to 1000 ms.
        /// </summary>
        private const string SCAN_CHECK_INTERVAL_SETTING = "ScanCheckIntervalMs";

        /// <summary>
        /// Fetched from application resources in OnStartup before the icon task starts, so the
        /// retries and later polls use the same object; OnExit disposes it.
        /// </summary>
        private NotifyIcon.Wpf.NotifyIconComponent _notifyIconComponent;

        /// <summary>
        /// Delay in milliseconds between the end of one poll and the start of the next.
        /// </summary>
        private int _scanCheckInterval;
        /// <summary>
        /// UTC tick count of the last notification as known in memory. It starts at
        /// DateTime.MinValue.Ticks (zero), only moves forward from the registry, and is used alone
        /// when the registry cannot be read.
        /// </summary>
        private long _lastNotifiedFallback;
        /// <summary>
        /// Semicolon-separated update ids last notified about, as known in memory; null until set,
        /// and replaced by any non-empty registry value on each Immediate-mode check.
        /// </summary>
        private string _updateIdsFallback;
        /// <summary>
        /// Culture name resolved by SetCulture from the language setting, or "en-US" when the
        /// setting cannot be read.
        /// </summary>
        private string _cultureSetting;
        /// <summary>
        /// Set on the first EndpointNotFoundException so the warning and telemetry are recorded
        /// once per outage; a successful poll clears it.
        /// </summary>
        private bool _pollingFailedEndpointMissing;

        /// <summary>
        /// Opened by InitTrayWcfHost; stays null if the constructor throws, and OnExit skips it in
        /// that case.
        /// </summary>
        private ServiceHost _trayCommunicationHost;

        public string CultureSetting { get; set; }
        /// <summary>
        /// Holds the UI culture name captured in SetCulture before that method changes the thread's
        /// UI culture.
        /// </summary>
        public string SystemCulture { get; private set; }
        /// <summary>
        /// When true, NotifyUser reloads the language settings before the next update notification
        /// and then clears it; InitApplication starts it at false.
        /// </summary>
        public bool LanguageChanged { get; set; }

        /// <summary>
        /// The AppDomain handler is attached in the constructor, ahead of OnStartup, so exceptions
        /// on any thread, including the polling tasks, reach CurrentDomain_UnhandledException.
        /// </summary>
        public App()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        /// <summary>
        /// Each startup step below depends on the ones before it; any exception thrown in this
        /// method ends startup at that point and is only logged by the outer catch.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                base.OnStartup(e);

                // add dispatcher unhandled exception handler first to allow us to register for all dispatcher unhandled exceptions
                // whenever we create a new thread
                Dispatcher.UnhandledException += Dispatcher_UnhandledException;

                // check for another process of DSATray
                // NOTE: multiple instances cause lots of problems (resource collision, files in use, etc.),
                // so this instance shuts down when another one is already running
                Process currentProcess = Process.GetCurrentProcess();
                // A failure to enumerate processes is ignored, and startup continues as if no
                // other instance were running.
                try
                {
                    // The result includes this process, so a length above one means another
                    // process with the same name is already running.
                    Process[] processesByName = Process.GetProcessesByName(currentProcess.ProcessName);
                    if (processesByName.Length > 1)
                    {
                        // Shutdown still raises OnExit, which copes with the WCF host and icon
                        // still being null here; return skips every later startup step.
                        Current.Shutdown();
                        return;
                    }
                }
                catch
                {
                    // not capable of checking for other process
                }

                // start logging after process check
                InitLogging();

                // get object before async to append right-click menu res successfully
                _notifyIconComponent = (NotifyIcon.Wpf.NotifyIconComponent)FindResource("NotifyIconComponent");

                // show icon async
                StartShowIconTask();

                // check required .NET version
                if (!Common.IsRequiredDotNetVersionInstalled())
                {
                    // On failure only the reboot text is put in the tooltip. Telemetry, WCF
                    // hosting and polling never start, while the icon task keeps retrying on its
                    // own.
                    NotifyUserRebootWin7();
                    // Returning here leaves Global.Telemetry unassigned, so later handlers that
                    // call it stay inside their own try/catch blocks.
                    return;
                }

                // assign common helper DSA version from this assembly
                Common.DsaVersion = Assembly.GetExecutingAssembly().GetName().Version;
                // Both version values are set before the telemetry controller is built, because
                // the controller receives the string form.
                Common.DsaVersionString = Common.DsaVersion.ToString();

                // Exception handlers that call Global.Telemetry wrap the call in try/catch, so an
                // exception raised before this assignment is still logged.
                Global.Telemetry = new TelemetryController(new DcaTelemetry(), Common.DsaVersionString);

                // setup application
                InitApplication();

                // start wcf services
                InitTrayWcfHost();

                // process passed in arguments
                ProcessCommandLineArgs(e.Args);

                // copy installer logs to dsa logs directory
                Task.Run(CopyInstallerLogs);
            }
            catch (Exception ex)
            {
                // Nested try because logging or telemetry may themselves be unavailable when
                // startup fails, and this catch must not throw.
                try
                {
                    // Logs through the common helper rather than Global.Logging, which may still
                    // be null if the failure came before InitLogging.
                    Common.SafeLogError("Unhandled exception", ex, GetType());
                    Global.Telemetry.RecordException(ex, GetType(), false, "OnStartup");
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Teardown runs in three parts: the WCF host, the tray icon and logging. Each part is
        /// guarded so that a failure still reaches base.OnExit.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                // close wcf service
                if (_trayCommunicationHost != null)
                {
                    try
                    {
                        // Close on a faulted host throws, so it is only tried when the host is not
                        // faulted.
                        if (_trayCommunicationHost.State != CommunicationState.Faulted)
                        {
                            _trayCommunicationHost.Close();
                        }
                    }
                    finally
                    {
                        // Runs even when Close throws. Any host left in a state other than Closed,
                        // faulted ones included, is aborted so the pipe is released.
                        if (_trayCommunicationHost.State != CommunicationState.Closed)
                        {
                            _trayCommunicationHost.Abort();
                        }
                    }
                }

                // dispose tray icon object
                try
                {
                    // The icon can be null when startup stopped before FindResource ran, for
                    // example on the single-instance shutdown.
                    if (_notifyIconComponent != null)
                    {
                        _notifyIconComponent.Dispose();
                    }
                    else if (Global.Logging != null && Global.Logging.IsActive)
                    {
                        Global.Logging.TraceWarning("Taskbar icon object not set", GetType(), "OnExit");
                    }
                }
                catch (Exception ex)
                {
                    if (Global.Logging != null && Global.Logging.IsActive)
                    {
                        Global.Logging.TraceError("Failed to dispose taskbar icon", ex, GetType(), "OnExit");
                    }
                }
                // Logging can still be null here when this instance shut down before InitLogging,
                // so every trace call is guarded.
                if (Global.Logging != null && Global.Logging.IsActive)
                {
                    Global.Logging.TraceInformation(string.Format("Exiting with exit code {0}", e.ApplicationExitCode), GetType(), "OnExit");
                }

                ((IDisposable)Global.Logging)?.Dispose();
                // Cleared after disposal so the null checks in this class stop tracing through a
                // disposed logger.
                Global.Logging = null;
            }
            catch
            {
            }
            finally
            {
                // In finally so WPF's own exit handling runs even when the teardown above throws.
                base.OnExit(e);
            }
        }

        /// <summary>
        /// Culture comes first so the registration and later UI work use the chosen language.
        /// Polling starts last, after the interval and fallback fields it reads are set.
        /// </summary>
        private void InitApplication()
        {
            // Also captures SystemCulture before the thread's UI culture is overwritten.
            SetCulture();

            // register handlers if Win10 - must be done on main thread, not executed async
            if (Common.IsWin10)
            {
                // Registration happens before polling starts at the end of this method, so the
                // first toast shown by NotifyUserWin10 already has an activator.
                DesktopNotificationManagerCompat.RegisterAumidAndComServer<DsaNotificationActivator>(APP_ID);
                DesktopNotificationManagerCompat.RegisterActivator<DsaNotificationActivator>();
                Global.Logging.TraceInformation("Registered notification handlers", GetType(), "InitApplication");
            }
            
            // load scan check interval
            if (!int.TryParse(ConfigurationManager.AppSettings[SCAN_CHECK_INTERVAL_SETTING], out _scanCheckInterval))
            {
               // Example: a missing setting or a value such as "abc" gives a 1000 ms interval.
               _scanCheckInterval = DEFAULT_SCAN_CHECK_INTERVAL_MS;
            }

            // MinValue ticks are zero, so the first check counts as never having notified unless
            // the registry holds a later value.
            _lastNotifiedFallback = DateTime.MinValue.Ticks;
            LanguageChanged = false;

            // assign system language for future changes (i.e. can load languages that are not currently set)
            UpdateSystemDefaultLanguage();

            // start scan check loop
            Task.Run(async () =>
            {
                // Each CheckForNewScan run schedules exactly one successor, so this single call
                // starts one chain of polls that lasts for the life of the process.
                await Task.Delay(SCAN_CHECK_START_DELAY_MS);
                CheckForNewScan();
            });
        }

        /// <summary>
        /// Retries every 1000 ms until the icon shows, with no upper limit, and logs only the first
        /// failure so a long outage writes one error.
        /// </summary>
        private void StartShowIconTask()
        {
            Task.Run(async () =>
            {
                // Cleared after the first failure is logged, so later failed attempts are silent.
                bool firstError = true;
                while (!ShowIcon())
                {
                    if (firstError)
                    { 
                        // GetLastException on the component supplies the cause of the failed
                        // attempt.
                        Global.Logging.TraceError("Failed to show taskbar icon", _notifyIconComponent.GetLastException(), GetType(), "StartShowIconTask");
                        firstError = false;
                    }
                    // Awaited on the thread pool so the UI thread is never blocked between
                    // attempts.
                    await Task.Delay(DEFAULT_SCAN_CHECK_INTERVAL_MS);
                }
            });
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so result is assigned on the UI thread before the
        /// return below reads it.
        /// </summary>
        private bool ShowIcon()
        {
            bool result = false;

            // must call on UI thread
            Current.Dispatcher.Invoke(new Action(() =>
            {
                result = _notifyIconComponent.ShowIcon();
            }));

            return result;
        }

        /// <summary>
        /// Logging must exist before anything else traces. When file logging cannot be set up,
        /// Global.Logging is replaced by NoLogging, so later calls need no null checks.
        /// </summary>
        private void InitLogging()
        {
            // Network logging is set to NoLogging outright and is not configured further here.
            Global.Logging = new LoggingController(false);
            Global.NetworkLogging = new NoLogging();

            try
            {
                ISettingsRead settingsRead = new SettingsReadController();
                string logDirectory = settingsRead.GetDsaLocalLogDirectory();
                // Writes Tray.log into the local log directory obtained from the settings reader.
                Global.Logging.Initialize(logDirectory, "Tray.log", false, true);
                // A logger that did not become active after Initialize is swapped out, just as
                // when Initialize throws.
                if (!Global.Logging.IsActive)
                {
                    Global.Logging = new NoLogging();
                }
            }
            catch
            {
                Global.Logging = new NoLogging();
            }
            // Goes to whichever logger ended up assigned, possibly NoLogging.
            Global.Logging.TraceInformation("Started version " + Assembly.GetExecutingAssembly().GetName().Version, GetType(), "InitLogging");
        }

        /// <summary>
        /// Resolves the culture name from the user's language setting and the system default
        /// language, then applies it to the localization engine, WPF element language and the UI
        /// thread.
        /// </summary>
        private void SetCulture()
        {
            // Read before the assignment further down changes CurrentUICulture.
            SystemCulture = CultureInfo.CurrentUICulture.Name;

            try
            {
                SettingsReadController settingsReadController = new SettingsReadController();
                LanguageSetting languageSetting = settingsReadController.GetLanguageSetting();
                UserLanguage systemUserLanguage = settingsReadController.GetSystemDefaultLanguage();
                // The localization helper turns the setting plus the system default into a culture
                // name such as "en-US".
                _cultureSetting = Global.Localization.GetCultureFromLanguageSetting(languageSetting, systemUserLanguage);
            }
            catch (Exception ex)
            {
                // Any failure while reading settings falls back to English before the culture is
                // applied below.
                _cultureSetting = "en-US";
                Global.Logging.TraceError("Failed to get user's language setting. Falling back to English", ex, GetType(), "SetCulture");
            }

            try
            {
                // GetCultureInfo throws CultureNotFoundException for an unknown name, which lands
                // in the catch below and leaves the earlier culture in place.
                WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture = CultureInfo.GetCultureInfo(_cultureSetting);
                // Overrides the default Language for FrameworkElement, so elements created after
                // this pick up the chosen IETF tag for formatting.
                FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture.IetfLanguageTag)));
                // Only the calling thread, the UI thread here, gets this culture; pool threads
                // used by the polling loop keep their own.
                Thread.CurrentThread.CurrentUICulture = WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture;
            }
            catch (Exception ex)
            {
                Global.Logging.TraceError("Setting language failed for " + _cultureSetting, ex, GetType(), "SetCulture");
            }
        }

        /// <summary>
        /// Hosts the Tray service behind the ITray contract on a local named pipe. Failure is
        /// logged only, and polling and the icon work without the host.
        /// </summary>
        private void InitTrayWcfHost()
        {
            try
            {
                _trayCommunicationHost = new ServiceHost(typeof(Tray));
                _trayCommunicationHost.AddServiceEndpoint(typeof(ITray), new NetNamedPipeBinding(NetNamedPipeSecurityMode.None), "net.pipe://localhost/dsatray/tray");
                // If Open throws, the field still holds the host, and OnExit then closes or aborts
                // it.
                _trayCommunicationHost.Open();
                Global.Logging.TraceInformation("Tray communication WCF service started", GetType(), "InitTrayWcfHost");
            }
            catch (Exception ex)
            {
                Global.Logging.TraceError("Failed to start tray communication WCF service", ex, GetType(), "InitTrayWcfHost");
            }
        }

        /// <summary>
        /// Only the first "openbrowser" argument, matched case-insensitively, is acted on. It opens
        /// the URL once and ignores every other argument.
        /// </summary>
        private void ProcessCommandLineArgs(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (string.Equals(args[i], "openbrowser", StringComparison.OrdinalIgnoreCase))
                {
                    // Process.Start with a URL opens it in the shell's default handler.
                    Process.Start(UrlController.GetDsaUrl());
                    return;
                }
            }
        }

        /// <summary>
        /// Builds a two-line tooltip: the title, then a count line. Example: 0 gives the up-to-date
        /// text, 1 the single-update text, 5 the plural format filled with 5.
        /// </summary>
        private string GetToolTipText(int updatesAvailable)
        {
            StringBuilder toolTip = new StringBuilder();
            toolTip.Append(DSATray.Resources.Resources.ToolTipTextTitle + Environment.NewLine);
            if (updatesAvailable == 0)
            {
                toolTip.Append(DSATray.Resources.Resources.ToolTipTextUpToDate);
            }
            else if (updatesAvailable == 1)
            {
                toolTip.Append(DSATray.Resources.Resources.ToolTipText1Update);
            }
            else
            {
                toolTip.Append(string.Format(DSATray.Resources.Resources.ToolTipTextUpdates, updatesAvailable));
            }
            return toolTip.ToString();
        }

        /// <summary>
        /// One poll cycle: fetch last scan details, update the icon on the UI thread, decide
        /// whether to notify, then schedule the next run. Whatever happens, exactly one follow-up
        /// run is queued, either on the service-error return or at the end.
        /// </summary>
        private void CheckForNewScan()
        {
            // get last check details from service
            DSACommunicationServiceProxy.AutoDetectDetails lastCheckDetails;
            // A new client is created per poll and disposed by the using block, so a broken
            // channel does not carry over to the next poll.
            try
            {
                using (DSACommunicationServiceProxy.DsaClient dsaClient = new DSACommunicationServiceProxy.DsaClient())
                {
                    lastCheckDetails = dsaClient.GetLastScanDetails();
                }
            }
            catch (Exception ex)
            {
                // Example: the service is down for ten polls. Only the first
                // EndpointNotFoundException logs a warning and records telemetry, the other nine
                // are silent, and any other exception type is logged every time.
                if (!_pollingFailedEndpointMissing && ex is EndpointNotFoundException)
                {
                    _pollingFailedEndpointMissing = true;
                    Global.Logging.TraceWarning("Failed to get last scan details because service endpoint not available", GetType(), "CheckForNewScan");
                    Global.Telemetry.RecordException(new ServiceEndpointUnavailableException(), GetType(), false, "CheckForNewScan");
                }
                else if (!(ex is EndpointNotFoundException))
                {
                    // do not log if polling failed because endpoint is not available
                    Global.Logging.TraceError("Failed to get last scan details", ex, GetType(), "CheckForNewScan");
                }

                // queue next check before returning
                Task.Run(async () =>
                {
                    // The retry keeps the same interval, so a service outage is polled once per
                    // interval without backoff.
                    await Task.Delay(_scanCheckInterval);
                    CheckForNewScan();
                });

                // Returns before the processing below, since lastCheckDetails was never assigned.
                return;
            }
            // A successful call ends the outage, so the next missing endpoint is reported again.
            _pollingFailedEndpointMissing = false;

            // A failure while updating the icon or notifying is logged, and the next check is
            // still queued below.
            try
            {
                // available updates >= 0 means a scan state is available
                if (lastCheckDetails.AvailableUpdates >= 0)
                {
                    // update icon
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // Icon and tooltip are changed inside Dispatcher.Invoke because this
                        // method runs on a thread-pool thread.
                        _notifyIconComponent.ToolTip = GetToolTipText(lastCheckDetails.AvailableUpdates);
                        if (lastCheckDetails.AvailableUpdates > 0)
                        {
                            // The state is written on every poll, but the log line is written only
                            // on a change, so the log does not grow every second.
                            if (((NotifyIconViewModel)_notifyIconComponent.DataContext).TrayIconState != TrayState.UpdatesAvailable)
                            {
                                Global.Logging.TraceInformation("Setting icon to updates available", GetType(), "CheckForNewScan");
                            }
                            ((NotifyIconViewModel)_notifyIconComponent.DataContext).TrayIconState = TrayState.UpdatesAvailable;
                        }
                        else
                        {
                            if (((NotifyIconViewModel)_notifyIconComponent.DataContext).TrayIconState != TrayState.UpToDate)
                            {
                                Global.Logging.TraceInformation("Setting icon to up to date", GetType(), "CheckForNewScan");
                            }
                            ((NotifyIconViewModel)_notifyIconComponent.DataContext).TrayIconState = TrayState.UpToDate;
                        }
                    }));
                
                    // Starts from the in-memory value and is raised only by a newer registry value
                    // below.
                    long lastNotifiedTicks = _lastNotifiedFallback;

                    // get lastNotified from registry
                    try
                    {
                        //read latest value from registry if it's there, otherwise the value we've defaulted to is what we're going to go with
                        string lastNotifiedRegValue = Global.Registry.GetStringValue(RegistryHive.CurrentUser, "Software\\Intel\\Driver and Support Assistant", "lastNotified");
                        if (!string.IsNullOrEmpty(lastNotifiedRegValue))
                        {
                            long lastNotifiedTicksReg;
                            // Only a parsable value larger than the fallback is taken, so the
                            // timestamp never moves back. Example: fallback 300 and registry "500"
                            // gives 500, while registry "200" or "abc" keeps 300.
                            if (long.TryParse(lastNotifiedRegValue, out lastNotifiedTicksReg) && lastNotifiedTicksReg > _lastNotifiedFallback)
                            {
                                lastNotifiedTicks = lastNotifiedTicksReg;
                                _lastNotifiedFallback = lastNotifiedTicksReg;
                            }
                        }
                        //else use the fallback, which was either loaded as a fallback previously or was default now
                    }
                    catch
                    {
                        // keep the fallback value
                    }

                    // Read on every poll, so a change of notification frequency applies from the
                    // next check.
                    ISettingsRead settingsReadController = new SettingsReadController();
                    NotificationFrequencyEnum notificationFrequency = settingsReadController.GetNotificationFrequency();

                    // The earliest tick at which the next notification may appear: last notified plus
                    // the frequency window. With no earlier notification it starts at
                    // DateTime.MinValue.Ticks (zero), so the first eligible scan notifies at once.
                    long nextNotificationTicks = lastNotifiedTicks;
                    // Set only for Never, which skips every notification below.
                    bool notificationsOff = false;
                    // Set only for Immediate. It enables the new-update-id check used when the
                    // time window has not yet passed.
                    bool isOnNewUpdates = false;

                    // Example: Daily with last notified at tick T gives T + 864,000,000,000 (one
                    // day of ticks), and Weekly gives T + 7 times that. Immediate also adds one
                    // day, but new update ids can notify sooner. Any other value leaves the window
                    // at T.
                    switch (notificationFrequency)
                    {
                    case NotificationFrequencyEnum.Never:
                        // do not show notification
                        notificationsOff = true;
                        break;
                    case NotificationFrequencyEnum.Immediate:
                        // add 24 hours in ticks
                        nextNotificationTicks += TimeSpan.TicksPerDay;
                        isOnNewUpdates = true;
                        break;
                    case NotificationFrequencyEnum.Daily:
                        // add 24 hours in ticks
                        nextNotificationTicks += TimeSpan.TicksPerDay;
                        break;
                    case NotificationFrequencyEnum.Weekly:
                        // add 7 days in ticks
                        nextNotificationTicks += 7 * TimeSpan.TicksPerDay;
                        break;
                    }

                    // Notifying needs at least one available update or one custom notification.
                    // Notifications must be non-null here, since its Count is read.
                    if (!notificationsOff && (lastCheckDetails.AvailableUpdates > 0 || lastCheckDetails.Notifications.Count > 0))
                    {
                        // interval check
                        if (DateTime.UtcNow.Ticks > nextNotificationTicks)
                        {
                            Global.Logging.TraceInformation(string.Format("lastCheckDetails.AvailableUpdates: {0}", lastCheckDetails.AvailableUpdates), GetType(), "CheckForNewScan");
                            Global.Logging.TraceInformation(string.Format("lastCheckDetails.Notifications: {0}", lastCheckDetails.Notifications.Count), GetType(), "CheckForNewScan");
                            Global.Logging.TraceInformation(string.Format("lastNotifiedTicks: {0} ({1})", lastNotifiedTicks, lastNotifiedTicks == DateTime.MinValue.Ticks ? "never" : string.Format("{0} (UTC)", new DateTime(lastNotifiedTicks, DateTimeKind.Utc))), GetType(), "CheckForNewScan");
                        
                            // The in-memory time is set before NotifyUser, so if showing the toast
                            // throws, the window still restarts and the next poll does not retry
                            // at once.
                            _lastNotifiedFallback = DateTime.UtcNow.Ticks;

                            // Both update and custom notifications go out together once the window
                            // has passed.
                            NotifyUser(lastCheckDetails.AvailableUpdates, lastCheckDetails.Notifications);
                        
                            try
                            {
                                // update lastNotified* regardless of whether we will display notification or not
                                SetLastNotified(_lastNotifiedFallback.ToString());
                                // The registry receives AllUpdateIds, while the Immediate branch
                                // below compares current ids against whatever the registry or
                                // fallback holds.
                                SetUpdateIds(lastCheckDetails.AllUpdateIds);
                            }
                            catch
                            {
                                // unable to update registry
                            }
                        }
                        else if (isOnNewUpdates)
                        {
                            // read update ids from fallback, and then reg (so we're using either previous fallback or latest reg state)
                            string lastUpdateIds = _updateIdsFallback;
                            // The registry value takes over from the fallback only when non-empty;
                            // read errors keep the fallback.
                            try
                            {
                                string updateIds = Global.Registry.GetStringValue(RegistryHive.CurrentUser, "Software\\Intel\\Driver and Support Assistant", "updateIds");
                                if (!string.IsNullOrEmpty(updateIds))
                                {
                                    lastUpdateIds = updateIds;
                                    _updateIdsFallback = updateIds;
                                }
                            }
                            catch
                            {
                                // unable to get updateIds value from registry
                            }

                            // check for new updates
                            bool hasNewUpdates = true;
                            // With no cached ids at all, hasNewUpdates stays true and the user is
                            // notified.
                            if (!string.IsNullOrEmpty(lastUpdateIds))
                            {
                                // A trailing separator is trimmed first so it does not produce an
                                // empty final id. Example: "a;b;" becomes ["a", "b"].
                                string[] currentUpdateIds = lastCheckDetails.NotHiddenUpdateIds.TrimEnd(new char[] { ';' }).Split(new char[] { ';' });
                                string[] cachedUpdateIds = lastUpdateIds.TrimEnd(new char[] { ';' }).Split(new char[] { ';' });

                                // Example: current "a;c" against cached "a;b" finds that "c" is
                                // not cached and notifies. Current "a" against cached "a;b" finds
                                // nothing new. Matching is exact and case-sensitive.
                                hasNewUpdates = false;
                                foreach (string currentUpdateId in currentUpdateIds)
                                {
                                    bool isCached = false;
                                    foreach (string cachedUpdateId in cachedUpdateIds)
                                    {
                                        if (currentUpdateId == cachedUpdateId)
                                        {
                                            isCached = true;
                                        }
                                    }
                                    if (!isCached)
                                    {
                                        hasNewUpdates = true;
                                        // One uncached id is enough to decide, so the outer loop
                                        // stops early.
                                        break;
                                    }
                                }
                            }


                            if (hasNewUpdates)
                            {
                                Global.Logging.TraceInformation(string.Format("lastCheckDetails.AvailableUpdates: {0}", lastCheckDetails.AvailableUpdates), GetType(), "CheckForNewScan");
                                Global.Logging.TraceInformation(string.Format("lastNotifiedTicks: {0} ({1})", lastNotifiedTicks, lastNotifiedTicks == DateTime.MinValue.Ticks ? "never" : string.Format("{0} (UTC)", new DateTime(lastNotifiedTicks, DateTimeKind.Utc))), GetType(), "CheckForNewScan");

                                _lastNotifiedFallback = DateTime.UtcNow.Ticks;
                                // In memory this stores NotHiddenUpdateIds, while the registry
                                // write below stores AllUpdateIds; the registry value wins on the
                                // next read when non-empty.
                                _updateIdsFallback = lastCheckDetails.NotHiddenUpdateIds;

                                NotifyUser(lastCheckDetails.AvailableUpdates, lastCheckDetails.Notifications);
                            
                                try
                                {
                                    // update lastNotified* regardless of whether we will display notification or not
                                    SetLastNotified(_lastNotifiedFallback.ToString());
                                    SetUpdateIds(lastCheckDetails.AllUpdateIds);
                                }
                                catch
                                {
                                    // unable to update registry
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A negative AvailableUpdates means the service has no scan state, so the
                    // tooltip is cleared and the icon shows no state.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        _notifyIconComponent.ToolTip = null;
                        if (((NotifyIconViewModel)_notifyIconComponent.DataContext).TrayIconState != TrayState.NoState)
                        {
                            Global.Logging.TraceInformation("Setting icon to no state", GetType(), "CheckForNewScan");
                        }
                        ((NotifyIconViewModel)_notifyIconComponent.DataContext).TrayIconState = TrayState.NoState;
                    }));
                }
            }
            catch (Exception ex)
            {
                // Catches failures in icon updates, frequency lookup and notifying. The registry
                // writes have their own catches, and the next poll is still queued below.
                Global.Logging.TraceError("Failed to process last scan details", ex, GetType(), "CheckForNewScan");
            }

            // always queue next check
            Task.Run(async () =>
            {
                await Task.Delay(_scanCheckInterval);
                CheckForNewScan();
            });
        }

        /// <summary>
        /// Update notifications are shown first, then each custom notification. On Win10 these are
        /// toasts, and otherwise they are tooltip changes on the icon.
        /// </summary>
        private void NotifyUser(int updatesAvailable, List<Notification> notifications)
        {
            if (updatesAvailable > 0)
            {
                // if the language was changed, apply the configured language before notifying
                if (LanguageChanged == true)
                {
                    // The settings are read again because LanguageChanged means the chosen
                    // language may differ from the one applied at startup.
                    ISettingsRead settingsReadController = new SettingsReadController();
                    LanguageSetting languageSetting = settingsReadController.GetLanguageSetting();
                    UserLanguage systemUserLanguage = settingsReadController.GetSystemDefaultLanguage();

                    UserLanguage userLanguage = Global.Localization.GetUserLanguageFromLanguageSetting(languageSetting, systemUserLanguage);
                    // Applied to the thread running this call before the resource strings for the
                    // toast are read.
                    Global.Localization.SetThreadCulture(userLanguage);

                    // Cleared so the settings are not read again until another language change
                    // sets the flag.
                    LanguageChanged = false;
                }

                if (Common.IsWin10)
                {
                    NotifyUserWin10(updatesAvailable);
                }
                else
                {
                    NotifyUserWin7(updatesAvailable);
                }
                Global.Logging.TraceInformation(string.Format("Notified user: {0} updates", updatesAvailable), GetType(), "NotifyUser");
            }
            // Each notification produces its own toast. On the tooltip path each one overwrites
            // the previous text, so the last in the list stays visible.
            if (notifications.Count > 0)
            {
                foreach (Notification notification in notifications)
                {
                    if (Common.IsWin10)
                    {
                        NotifyUserWin10(notification);
                    }
                    else
                    {
                        NotifyUserWin7(notification);
                    }
                }
                Global.Logging.TraceInformation(string.Format("Notified user: {0} custom notifications", notifications.Count), GetType(), "NotifyUser");
            }
        }

        /// <summary>
        /// Builds a toast with the title, a count line from GetNotificationContent and one button.
        /// The button's argument is a URL picked by build type and passed to the activator
        /// registered in InitApplication.
        /// </summary>
        private void NotifyUserWin10(int updatesAvailable)
        {
            // construct the toast content
            ToastContent content = new ToastContent
            {
                Visual = new ToastVisual()
                {
                    BindingGeneric = new ToastBindingGeneric()
                    {
                        Children =
                        {
                            new AdaptiveText()
                            {
                                Text = DSATray.Resources.Resources.NotificationTitle
                            },

                            new AdaptiveText()
                            {
                                Text = GetNotificationContent(updatesAvailable)
                            }
                        }
                    }
                },

                Actions = new ToastActionsCustom()
                {
                    Buttons =
                    {
                        new ToastButton(DSATray.Resources.Resources.NotificationButtonText, Common.IsProdBuild() ? Intel.DSA.CommonCore.Resources.Resources.DsaUrl : Intel.DSA.CommonCore.Resources.Resources.DsaBetaUrl)
                    }
                }
            };

            // show the toast
            XmlDocument document = new XmlDocument();
            // The toolkit content is serialized to XML and loaded into a WinRT XmlDocument, which
            // ToastNotification requires.
            document.LoadXml(content.GetContent());
            ToastNotification toast = new ToastNotification(document);
            // The compat notifier shows the toast under the id registered in InitApplication.
            DesktopNotificationManagerCompat.CreateToastNotifier().Show(toast);
        }

        /// <summary>
        /// Same toast layout as the update toast, but title, body, button text and button argument
        /// all come from the service-supplied notification.
        /// </summary>
        private void NotifyUserWin10(Notification notification)
        {
            // construct the toast content
            ToastContent content = new ToastContent
            {
                Visual = new ToastVisual()
                {
                    BindingGeneric = new ToastBindingGeneric()
                    {
                        Children =
                        {
                            new AdaptiveText()
                            {
                                Text = notification.Title
                            },

                            new AdaptiveText()
                            {
                                Text = notification.Body
                            }
                        }
                    }
                },

                Actions = new ToastActionsCustom()
                {
                    Buttons =
                    {
                        new ToastButton(notification.ButtonText, notification.ButtonLink)
                    }
                }
            };

            // show the toast
            XmlDocument document = new XmlDocument();
            document.LoadXml(content.GetContent());
            ToastNotification toast = new ToastNotification(document);
            DesktopNotificationManagerCompat.CreateToastNotifier().Show(toast);
        }

        /// <summary>
        /// On systems other than Win10 no toast is shown; the update message replaces the icon's
        /// tooltip.
        /// </summary>
        private void NotifyUserWin7(int updatesAvailable)
        {
            if (_notifyIconComponent != null)
            {
                _notifyIconComponent.ToolTip = DSATray.Resources.Resources.NotificationTitle + "\n" + GetNotificationContent(updatesAvailable);
            }
        }

        private void NotifyUserWin7(Notification notification)
        {
            if (_notifyIconComponent != null)
            {
                _notifyIconComponent.ToolTip = notification.Title + "\n" + notification.Body;
            }
        }

        /// <summary>
        /// Used when the required .NET version is missing, on any OS. It puts the reboot title and
        /// body in the tooltip.
        /// </summary>
        private void NotifyUserRebootWin7()
        {
            if (_notifyIconComponent != null)
            {
                _notifyIconComponent.ToolTip = DSATray.Resources.Resources.NotificationRebootTitle + "\n" + DSATray.Resources.Resources.NotificationRebootBody;
            }
        }

        /// <summary>
        /// Example: 1 gives the singular text, while 0 or 3 fill the plural format with the count.
        /// </summary>
        private string GetNotificationContent(int updatesAvailable)
        {
            if (updatesAvailable == 1)
            {
                return DSATray.Resources.Resources.NotificationBodyUpdate;
            }
            return string.Format(DSATray.Resources.Resources.NotificationBodyUpdates, updatesAvailable);
        }

        /// <summary>
        /// Logs and records telemetry only; e.Handled is left as it arrived.
        /// </summary>
        private void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                Common.SafeLogError("Unhandled exception", e.Exception, GetType());
                Global.Telemetry.RecordException(e.Exception, GetType(), false, "Dispatcher_UnhandledException");
            }
            catch
            {
            }
        }

        private void SetLastNotified(string ticks)
        {
            // The key is created first so the value write has a key to go into. The tick count is
            // stored as decimal text, which CheckForNewScan reads back with long.TryParse.
            Global.Registry.CreateKeyIfNotExist(RegistryHive.CurrentUser, "Software\\Intel\\Driver and Support Assistant");
            Global.Registry.SetStringValue(RegistryHive.CurrentUser, "Software\\Intel\\Driver and Support Assistant", "lastNotified", ticks);
        }

        private void SetUpdateIds(string updateIds)
        {
            // Same key as SetLastNotified. The stored text is later split on ';' when compared in
            // Immediate mode.
            Global.Registry.CreateKeyIfNotExist(RegistryHive.CurrentUser, "Software\\Intel\\Driver and Support Assistant");
            Global.Registry.SetStringValue(RegistryHive.CurrentUser, "Software\\Intel\\Driver and Support Assistant", "updateIds", updateIds);
        }

        /// <summary>
        /// Sends the current culture name to the service once at startup. A failure is logged and
        /// not retried.
        /// </summary>
        private void UpdateSystemDefaultLanguage()
        {
            try
            {
                string systemCulture = Global.Localization.GetCurrentCulture().Name;
                using (DSACommunicationServiceProxy.DsaClient dsaClient = new DSACommunicationServiceProxy.DsaClient())
                {
                    dsaClient.SetSystemDefaultLanguage(systemCulture);
                }
            }
            catch (Exception ex)
            {
                Global.Logging.TraceError(ex, GetType(), "UpdateSystemDefaultLanguage");
            }
        }

        // rebind context menu texts using a new NotifyIconViewModel
        public void UpdateContextMenu()
        {
            // A fresh view model reloads its localized menu texts. The next poll assigns
            // TrayIconState on the new model again.
            _notifyIconComponent.DataContext = new NotifyIconViewModel();
        }

        /// <summary>
        /// Runs on a thread-pool task. It copies installer logs whose names match known prefixes
        /// from the temp folder into the installs log directory.
        /// </summary>
        private void CopyInstallerLogs()
        {
            ISettingsRead settingsReadController = new SettingsReadController();
            string installsDirectory = settingsReadController.GetDsaInstallsLogDirectory();
            string[] oldInfos;
            try
            {
                // If the temp folder cannot be listed, nothing is copied.
                oldInfos = Directory.GetFiles(Path.GetTempPath());
            }
            catch
            {
                return;
            }
            // Each file is tried against the prefixes in order, and only the first matching prefix
            // is copied.
            foreach (string oldInfoName in oldInfos)
            {
                // Per-file failures are ignored. For example, a destination already copied on an
                // earlier start makes File.Copy throw, so that file is skipped.
                try
                {
                    FileInfo oldInfo = new FileInfo(oldInfoName);
                    if (CopyMatchingFile(installsDirectory, oldInfo, "Intel®_Driver_&_Support_Assistant", ".log"))
                    {
                        continue;
                    }
                    if (CopyMatchingFile(installsDirectory, oldInfo, "Microsoft_.NET_Core_Runtime", ".log"))
                    {
                        continue;
                    }
                    if (CopyMatchingFile(installsDirectory, oldInfo, "dd_vcredist_amd64", ".log"))
                    {
                        continue;
                    }
                    if (CopyMatchingFile(installsDirectory, oldInfo, "dd_vcredist_x86", ".log"))
                    {
                        continue;
                    }
                    if (CopyMatchingFile(installsDirectory, oldInfo, "Microsoft .NET Framework", ".html"))
                    {
                        continue;
                    }
                    if (CopyMatchingFile(installsDirectory, oldInfo, "dd_NetFx", ".txt"))
                    {
                        continue;
                    }
                }
                catch
                {
                }
            }
        }

        // copies the file if it has the matching fileNamePrefix and filenameExtension
        // - returns true if file was copied, otherwise returns false
        private static bool CopyMatchingFile(string installsDirectory, FileInfo fileInfo, string fileNamePrefix, string filenameExtension)
        {
            // FileInfo.Extension includes the leading dot, which is why the extensions passed in
            // start with '.'. Both checks ignore case.
            if (fileInfo.Name.StartsWith(fileNamePrefix, StringComparison.OrdinalIgnoreCase) &&
                filenameExtension.Equals(fileInfo.Extension, StringComparison.OrdinalIgnoreCase))
            {
                // Each run of characters other than letters, digits, '_' and '.' becomes one '_'.
                // Example: "dd_vcredist_x86 (1).log" becomes "dd_vcredist_x86_1_.log".
                string sanitizedFilename = Regex.Replace(fileInfo.Name, "[^a-zA-Z0-9_.]+", "_");
                string destinationFile = Path.Combine(installsDirectory, sanitizedFilename);
                // Overwrite is false, so an existing destination throws, and the caller's catch
                // skips the file.
                File.Copy(fileInfo.FullName, destinationFile, false);
                return true;
            }
            return false;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // ExceptionObject need not be an Exception, in which case ex is null and is passed on
            // as is.
            Exception ex = args.ExceptionObject as Exception;
            try
            {
                Common.SafeLogError("Unhandled exception", ex, GetType());
                Global.Telemetry.RecordException(ex, GetType(), false, "CurrentDomain_UnhandledException");
            }
            catch
            {
            }
        }
    }
}
