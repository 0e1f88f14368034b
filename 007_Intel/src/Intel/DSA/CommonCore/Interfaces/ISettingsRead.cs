/*
 * Declares read access to application settings: language, source environment, update counts and
 * refresh data, notification and auto-download choices, the directories the application uses, and
 * flags. LogSettings takes an ILogging so the settings can be written out.
 */
using Intel.DSA.CommonCore.Models;
using Intel.DSA.CommonCore.Models.Telemetry;

namespace Intel.DSA.CommonCore.Interfaces
{
  public interface ISettingsRead
  {
    LanguageSetting GetLanguageSetting();
    /// <summary>
    /// The second overload of ILocalization's GetUserLanguageFromLanguageSetting accepts this value
    /// as its system default.
    /// </summary>
    UserLanguage GetSystemDefaultLanguage();
    SourceEnvironment GetSourceEnvironment();
    bool GetOverrideIntelDetection();
    int GetResultsRefreshCount();
    long GetResultsRefreshTicks();
    int GetNumberUpdatesAvailable();
    string GetAvailableUpdateIds();

    NotificationFrequencyEnum GetNotificationFrequency();
    bool GetAutoDownloadEnabled();

    string GetDsaDirectory();
    string GetDsaDirectoryNoFallback();
    bool GetDsaDirectoryFallback();

    string GetDsaDataDirectory();
    string GetDsaDownloadDirectory();
    string GetDsaLogDirectory();
    string GetDsaServiceLogDirectory();
    string GetDsaLocalLogDirectory();
    string GetDsaInstallsLogDirectory();

    bool GetDataEnvironmentFlag();
    bool GetDisableAutoUpdate();

    void LogSettings(ILogging logging);
  }
}
