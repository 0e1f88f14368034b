/*
 * Reads persisted settings through an ISettingsSource and turns them into typed values. Whenever a
 * value is missing, out of range or fails to read, it substitutes a fixed default and logs the bad
 * cases. Source environment, auto-update disabling and detection override are honoured only while
 * the data environment flag is set; otherwise they return their production defaults. All directory
 * getters derive from GetDsaDirectory, which switches to a temp-folder path when the fallback flag
 * is set. The constructor wires default collaborators and sets the shared static directory paths,
 * so those statics are null until an instance exists and are overwritten by each new one.
 */
namespace Intel.DSA.CommonCore.Controllers.Computer
{
    using System;
    using System.IO;
    using Intel.DSA.CommonCore.Interfaces;

    using Models;

    public class SettingsReadController : ISettingsRead
    {
        /// <summary>
        /// These are the value names looked up in the settings source. Renaming one leaves values
        /// already stored under the old name unread.
        /// </summary>
        public const string LANGUAGE_SETTING_NAME = "LanguageSetting";
        public const string SYSTEM_DEFAULT_LANGUAGE = "SystemDefaultLanguage";
        public const string SOURCE_ENVIRONMENT_SETTING_NAME = "SourceEnvironment";
        public const string OVERRIDE_INTEL_DETECTION_SETTING_NAME = "OverrideIntelDetection";
        public const string RESULTS_REFRESH_COUNT_SETTING_NAME = "ResultsRefreshCount";
        public const string RESULTS_REFRESH_TICKS_SETTING_NAME = "ResultsRefreshTicks";
        public const string NUMBER_UPDATES_AVAILABLE_SETTING_NAME = "NumberUpdatesAvailable";
        public const string AVAILABLE_UPDATE_IDS_SETTING_NAME = "AvailableUpdateIds";
        public const string NOTIFICATION_FREQUENCY_SETTING_NAME = "NotificationFrequency";
        public const string AUTO_DOWNLOAD_SETTING_NAME = "AutoDownload";
        public const string DSA_DIRECTORY_SETTING_NAME = "DsaDirectory";
        public const string DSA_DIRECTORY_FALLBACK_SETTING_NAME = "DsaDirectoryFallback";
        public const string DATA_ENVIRONMENT_SETTING_NAME = "DataEnvironment";
        public const string DISABLE_AUTO_UPDATE_SETTING_NAME = "DisableAutoUpdate";

        /// <summary>
        /// These are the subdirectory names that the path getters below join under the DSA
        /// directory.
        /// </summary>
        public const string DATA_DIR_NAME = "Data";
        public const string DOWNLOADS_DIR_NAME = "Downloads";
        public const string LOGS_DIR_NAME = "Logs";
        public const string SERVICE_LOGS_DIR_NAME = "Service";
        public const string LOCAL_LOGS_DIR_NAME = "Local";
        public const string INSTALLS_LOGS_DIR_NAME = "Installs";

        /// <summary>
        /// The setters are public so that a caller or a test can replace the defaults chosen by the
        /// constructor. The getters are protected, so they can be read only here and in subclasses.
        /// </summary>
        public ISettingsSource SettingsSourceController { protected get; set; }
        public IBuildKind BuildKind { protected get; set; }
        public ILogging Logging { protected get; set; }
        public IFileSystemSafety FileSystemSafety { protected get; set; }

        public static string DefaultDsaDirectory { get; private set; }
        public static string DsaDirectoryFallback { get; private set; }

        public SettingsReadController()
        {
            SettingsSourceController = new SettingsSourceController();
            Logging = Global.Logging;
            // One file system instance serves both the safety controller and the default directory
            // lookup below.
            IFileSystem fileSystem = new FileSystemController();
            FileSystemSafety = new FileSystemSafetyController(fileSystem);
            BuildKind = new BuildKindController();
            // This is the default root. For example, it is C:\ProgramData\Intel\DSA when the
            // common application data folder is C:\ProgramData.
            DefaultDsaDirectory = Path.Combine(fileSystem.GetCommonApplicationDataFolder(), "Intel", "DSA");
            // This is the fallback root under the Windows temp folder. For example, it is
            // C:\Windows\Temp\Intel\DSA when SystemRoot is C:\Windows.
            DsaDirectoryFallback = Path.Combine(Environment.ExpandEnvironmentVariables("%SystemRoot%"), "Temp", "Intel", "DSA");
        }

        public LanguageSetting GetLanguageSetting()
        {
            try
            {
                // With SettingsSourceController, an absent value comes back as null, while a
                // non-numeric one throws. The throw lands in the catch below, so both cases end as
                // SystemDefault.
                int? languageSettingValue = SettingsSourceController.ReadIntSetting(LANGUAGE_SETTING_NAME);
                if (languageSettingValue is null) return LanguageSetting.SystemDefault;  // default value

                // Enum.IsDefined rejects numbers that have no named member, such as 99. Such a
                // number would otherwise cast to an unnamed LanguageSetting.
                if (!Enum.IsDefined(typeof(LanguageSetting), languageSettingValue.Value))
                {
                    Global.Logging.TraceError(string.Format("{0} is not a valid {1} setting", languageSettingValue.Value, LANGUAGE_SETTING_NAME), GetType(), nameof(GetLanguageSetting));
                    return LanguageSetting.SystemDefault;  // default value
                }

                return (LanguageSetting)languageSettingValue.Value;
            }
            catch (Exception exc)
            {
                Global.Logging.TraceError("Unable to get LanguageSetting setting", exc, GetType(), nameof(GetLanguageSetting));
                return LanguageSetting.SystemDefault;  // default value
            }
        }

        public UserLanguage GetSystemDefaultLanguage()
        {
            try
            {
                // The controller is created before the read, so both the missing case and the
                // undefined case can fall back to the language derived from the system default.
                LocalizationController localizationController = new LocalizationController();

                int? languageSettingValue = SettingsSourceController.ReadIntSetting(SYSTEM_DEFAULT_LANGUAGE);
                if (languageSettingValue is null) return localizationController.GetUserLanguageFromSystemDefault();  // default value

                if (!Enum.IsDefined(typeof(UserLanguage), languageSettingValue.Value))
                {
                    Global.Logging.TraceError(string.Format("{0} is not a valid {1} setting", languageSettingValue.Value, SYSTEM_DEFAULT_LANGUAGE), GetType(), nameof(GetSystemDefaultLanguage));
                    return localizationController.GetUserLanguageFromSystemDefault();  // default value
                }

                return (UserLanguage)languageSettingValue.Value;
            }
            catch (Exception exc)
            {
                Global.Logging.TraceError("Unable to get SystemDefaultLanguage setting", exc, GetType(), nameof(GetSystemDefaultLanguage));
                // Unlike the fallbacks above, any failure yields English rather than the
                // system-derived language. This includes a failure thrown by
                // LocalizationController itself.
                return UserLanguage.En;  // default value
            }
        }

        /// <summary>
        /// The flag is on by the value's presence alone. It gates the environment-dependent getters
        /// below, and a read failure counts as off.
        /// </summary>
        public bool GetDataEnvironmentFlag()
        {
            try
            {
                return SettingsSourceController.GetFlag(DATA_ENVIRONMENT_SETTING_NAME);
            }
            catch (Exception exc)
            {
                Global.Logging.TraceError("Unable to get DataEnvironment setting", exc, GetType(), nameof(GetDataEnvironmentFlag));
                return false;
            }
        }

        public SourceEnvironment GetSourceEnvironment()
        { 
            // Without the data environment flag, a stored SourceEnvironment is ignored and
            // Production is returned, even if the stored value is valid.
            if (!GetDataEnvironmentFlag()) return SourceEnvironment.Production;  // default value

            try
            {
                int? sourceEnvironmentValue = SettingsSourceController.ReadIntSetting(SOURCE_ENVIRONMENT_SETTING_NAME);
                if (sourceEnvironmentValue is null) return SourceEnvironment.Production;  // default value

                if (!Enum.IsDefined(typeof(SourceEnvironment), sourceEnvironmentValue.Value))
                {
                    Global.Logging.TraceError(string.Format("{0} is not a valid {1} setting", sourceEnvironmentValue.Value, SOURCE_ENVIRONMENT_SETTING_NAME), GetType(), nameof(GetSourceEnvironment));
                    return SourceEnvironment.Production;  // default value
                }

                return (SourceEnvironment)sourceEnvironmentValue.Value;
            }
            catch (Exception exc)
            {
                Global.Logging.TraceError("Unable to get SourceEnvironment setting", exc, GetType(), nameof(GetSourceEnvironment));
                return SourceEnvironment.Production;  // default value
            }
        }

        public bool GetDisableAutoUpdate()
        {
            // This uses the same gate as GetSourceEnvironment: a stored DisableAutoUpdate counts
            // only while the data environment flag is set.
            if (!GetDataEnvironmentFlag()) return false;  // default value

            try
            {
                bool? disableAutoUpdateValue = SettingsSourceController.ReadBoolSetting(DISABLE_AUTO_UPDATE_SETTING_NAME);
                if (disableAutoUpdateValue is null) return false;  // default value

                return disableAutoUpdateValue.Value;
            }
            catch (Exception exc)
            {
                Global.Logging.TraceError("Unable to get DisableAutoUpdate setting", exc, GetType(), nameof(GetDisableAutoUpdate));
                return false;
            }
        }

        public bool GetOverrideIntelDetection()
        {
            // A stored true still reads as false unless the data environment flag is also present.
            if (!GetDataEnvironmentFlag()) return false;  // default value

            try
            {
                bool? overrideValue = SettingsSourceController.ReadBoolSetting(OVERRIDE_INTEL_DETECTION_SETTING_NAME);
                if (overrideValue is null) return false;  // default value

                return overrideValue.Value;
            }
            catch (Exception exc)
            {
                Global.Logging.TraceError("Unable to get OverrideIntelDetection setting", exc, GetType(), nameof(GetOverrideIntelDetection));
                return false;
            }
        }

        public int GetResultsRefreshCount()
        {
            try
            {
                int? resultsRefreshValue = SettingsSourceController.ReadIntSetting(RESULTS_REFRESH_COUNT_SETTING_NAME);
                // Missing or unreadable values read as 0. Any int, including a negative one, is
                // returned as stored.
                if (resultsRefreshValue is null) return default(int);  // default value

                return resultsRefreshValue.Value;
            }
            catch (Exception exc)
            {
                Global.Logging.TraceError("Unable to get ResultsRefreshCount setting", exc, GetType(), nameof(GetResultsRefreshCount));
                return default(int);  // default value
            }
        }

        public long GetResultsRefreshTicks()
        {
            try
            {
                // The tick count is read as text and parsed to a long here. For example,
                // "638000000000000000" returns that number, while "abc" or "" is logged and
                // returns DateTime.MinValue.Ticks, which is 0.
                string resultsRefreshValue = SettingsSourceController.ReadStringSetting(RESULTS_REFRESH_TICKS_SETTING_NAME);
                if (resultsRefreshValue is null) return DateTime.MinValue.Ticks;  // default value

                bool success = long.TryParse(resultsRefreshValue, out long result);
                if (!success)
                {
                    Global.Logging.TraceError(string.Format("{0} is not a valid {1} setting", resultsRefreshValue, RESULTS_REFRESH_TICKS_SETTING_NAME), GetType(), nameof(GetResultsRefreshTicks));
                    return DateTime.MinValue.Ticks;  // default value
                }

                return result;
            }
            catch (Exception exc)
            {
                Global.Logging.TraceError("Unable to get ResultsRefreshTicks setting", exc, GetType(), nameof(GetResultsRefreshTicks));
                return DateTime.MinValue.Ticks;  // default value
            }
        }

        public int GetNumberUpdatesAvailable()
        {
            try
            {
                int? updateAvailableValue = SettingsSourceController.ReadIntSetting(NUMBER_UPDATES_AVAILABLE_SETTING_NAME);
                // A missing value or a failed read returns -1. A stored number below -1, such as
                // -5, is logged and returned as 0. The value -1 itself and every value from 0
                // upward are returned as stored.
                if (updateAvailableValue is null) return -1;  // default value

                if (updateAvailableValue.Value < -1)
                {
                    Global.Logging.TraceError(string.Format("{0} is not a valid {1} setting", updateAvailableValue.Value, NUMBER_UPDATES_AVAILABLE_SETTING_NAME), GetType(), nameof(GetNumberUpdatesAvailable));
                    return 0;
                }

                return updateAvailableValue.Value;
            }
            catch (Exception exc)
            {
                Global.Logging.TraceError("Unable to get NumberUpdatesAvailable setting", exc, GetType(), nameof(GetNumberUpdatesAvailable));
                return -1;
            }
        }

        public NotificationFrequencyEnum GetNotificationFrequency()
        {
            try
            {
                int? notificationFrequencyValue = SettingsSourceController.ReadIntSetting(NOTIFICATION_FREQUENCY_SETTING_NAME);
                if (notificationFrequencyValue is null) return NotificationFrequencyEnum.Daily;  // default value

                if (!Enum.IsDefined(typeof(NotificationFrequencyEnum), notificationFrequencyValue.Value))
                {
                    // An undefined value is thrown rather than logged directly, so the catch below
                    // logs it together with the exception and returns Daily. The result is the
                    // same default as for a missing value.
                    throw new Exception(string.Format("{0} is not a valid {1} setting", notificationFrequencyValue.Value, NOTIFICATION_FREQUENCY_SETTING_NAME));
                }

                return (NotificationFrequencyEnum)notificationFrequencyValue.Value;
            }
            catch (Exception exc)
            {
                Global.Logging.TraceError("Unable to get NotificationFrequency setting", exc, GetType(), nameof(GetNotificationFrequency));
                return NotificationFrequencyEnum.Daily;  // default value
            }
        }

        public bool GetAutoDownloadEnabled()
        {
            try
            {
                bool? automatedDownloadValue = SettingsSourceController.ReadBoolSetting(AUTO_DOWNLOAD_SETTING_NAME);
                // Auto download defaults to on: a missing or unreadable value gives true, so only
                // a stored value that parses as false turns it off.
                if (automatedDownloadValue is null) return true;  // default value

                return automatedDownloadValue.Value;
            }
            catch (Exception exc)
            {
                Global.Logging.TraceError("Unable to get AutoDownload setting", exc, GetType(), nameof(GetAutoDownloadEnabled));
                return true;  // default value
            }
        }

        public string GetAvailableUpdateIds()
        {
            try
            {
                string availableUpdateIds = SettingsSourceController.ReadStringSetting(AVAILABLE_UPDATE_IDS_SETTING_NAME);
                // The stored text is returned without splitting. A missing or unreadable value
                // gives an empty string, so the result is never null.
                if (availableUpdateIds is null) return string.Empty;  // default value

                return availableUpdateIds;
            }
            catch (Exception exc)
            {
                Global.Logging.TraceError("Unable to get AvailableUpdateIds setting", exc, GetType(), nameof(GetAvailableUpdateIds));
                return string.Empty;  // default value
            }
        }

        public string GetDsaDirectory()
        {
            // The fallback flag takes precedence over any stored DsaDirectory, so the temp-folder
            // path is used even when a custom directory has been set.
            if (GetDsaDirectoryFallback())
            {
                return DsaDirectoryFallback;
            }

            try
            {
                string dsaDirectoryValue = SettingsSourceController.ReadStringSetting(DSA_DIRECTORY_SETTING_NAME);
                // A stored value is returned as is, with no check that it exists or is a usable
                // path.
                if (dsaDirectoryValue is null) return DefaultDsaDirectory;  // default value

                return dsaDirectoryValue;
            }
            catch (Exception exc)
            {
                // The null and IsActive check lets this catch run without throwing again when
                // Global.Logging is unset or inactive.
                if (Global.Logging != null && Global.Logging.IsActive) 
                    Global.Logging.TraceError("Unable to get DsaDirectory setting", exc, GetType(), nameof(GetDsaDirectory));

                return DefaultDsaDirectory;  // default value
            }
        }

        /// <summary>
        /// This performs the same read as GetDsaDirectory but ignores the fallback flag. It
        /// therefore reports the configured or default directory even while the fallback path is in
        /// use.
        /// </summary>
        public string GetDsaDirectoryNoFallback()
        {
            try
            {
                string dsaDirectoryValue = SettingsSourceController.ReadStringSetting(DSA_DIRECTORY_SETTING_NAME);
                if (dsaDirectoryValue is null) return DefaultDsaDirectory;  // default value  

                return dsaDirectoryValue;
            }
            catch (Exception exc)
            {
                if (Global.Logging != null && Global.Logging.IsActive) 
                    Global.Logging.TraceError("Unable to get DsaDirectory setting", exc, GetType(), nameof(GetDsaDirectoryNoFallback));

                return DefaultDsaDirectory;  // default value
            }
        }

        public bool GetDsaDirectoryFallback()
        {
            try
            {
                // Only the presence of the value turns the fallback on; its content is never read.
                return SettingsSourceController.GetFlag(DSA_DIRECTORY_FALLBACK_SETTING_NAME);
            }
            catch (Exception exc)
            {
                if (Global.Logging != null && Global.Logging.IsActive)
                    Global.Logging.TraceError("Unable to get DsaDirectoryFallback setting", exc, GetType(), nameof(GetDsaDirectoryFallback));
                return false;
            }
        }

        public string GetDsaDataDirectory()
        {
            // Each path getter calls GetDsaDirectory afresh, so a change to the fallback flag or
            // the stored directory shows up on the next call. For example, with the default root
            // the data directory is C:\ProgramData\Intel\DSA\Data.
            string dsaDirectory = GetDsaDirectory();
            return Path.Combine(dsaDirectory, DATA_DIR_NAME);
        }

        public string GetDsaDownloadDirectory()
        {
            string dsaDirectory = GetDsaDirectory();
            return Path.Combine(dsaDirectory, DOWNLOADS_DIR_NAME);
        }

        public string GetDsaLogDirectory()
        {
            string dsaDirectory = GetDsaDirectory();
            return Path.Combine(dsaDirectory, LOGS_DIR_NAME);
        }

        public string GetDsaServiceLogDirectory()
        {
            string dsaDirectory = GetDsaDirectory();
            return Path.Combine(dsaDirectory, LOGS_DIR_NAME, SERVICE_LOGS_DIR_NAME);
        }

        public string GetDsaLocalLogDirectory()
        {
            string dsaDirectory = GetDsaDirectory();
            return Path.Combine(dsaDirectory, LOGS_DIR_NAME, LOCAL_LOGS_DIR_NAME);
        }

        public string GetDsaInstallsLogDirectory()
        {
            string dsaDirectory = GetDsaDirectory();
            // Install logs sit three levels down, as <dsa>\Logs\Local\Installs.
            return Path.Combine(dsaDirectory, LOGS_DIR_NAME, LOCAL_LOGS_DIR_NAME, INSTALLS_LOGS_DIR_NAME);
        }

        public void LogSettings(ILogging logging)
        {
            // All values are read up front through the same defaulting getters. The log therefore
            // shows effective values, such as the fallback directory when its flag is set, rather
            // than raw stored text.
            LanguageSetting languageSetting = GetLanguageSetting();
            SourceEnvironment sourceEnv = GetSourceEnvironment();
            bool overrideIntelDetection = GetOverrideIntelDetection();
            NotificationFrequencyEnum frequency = GetNotificationFrequency();
            bool automatedDownload = GetAutoDownloadEnabled();
            string dsaDir = GetDsaDirectory();
            bool dataEnvironmentFlag = GetDataEnvironmentFlag();

            if (!BuildKind.IsProdBuild())
            {
                logging.TraceInformation(string.Format("IsDevBuild: {0}", BuildKind.IsDevBuild()),
                    GetType(), nameof(LogSettings));
                logging.TraceInformation(string.Format("IsBetaBuild: {0}", BuildKind.IsBetaBuild()),
                    GetType(), nameof(LogSettings));
            }

            logging.TraceInformation(string.Format("LanguageSetting: {0}", languageSetting), GetType(), nameof(LogSettings));

            if (dataEnvironmentFlag)
            {
                logging.TraceInformation("DataEnvironment: enabled", GetType(), nameof(LogSettings));
            }

            // These two settings are logged only when the build is not production or the data
            // environment flag is on. In a production build without the flag, their getters would
            // return the defaults anyway.
            if (!BuildKind.IsProdBuild() || dataEnvironmentFlag)
            {
                logging.TraceInformation(string.Format("SourceEnvironment: {0}", sourceEnv),
                    GetType(), nameof(LogSettings));
                logging.TraceInformation(string.Format("OverrideIntelDetection: {0}", overrideIntelDetection),
                    GetType(), nameof(LogSettings));
            }
            logging.TraceInformation(string.Format("NotificationFrequency: {0}", frequency),
                GetType(), nameof(LogSettings));
            logging.TraceInformation(string.Format("AutoDownload: {0}", automatedDownload),
                GetType(), nameof(LogSettings));
            logging.TraceInformation(string.Format("DsaDirectory: {0}", dsaDir),
                GetType(), nameof(LogSettings));
        }
    }
}
