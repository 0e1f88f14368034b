/*
 * Tests that SettingsReadController turns stored values, saved through the Settings helper, into
 * typed results. Missing or invalid values give defaults. The source environment and the
 * disable-auto-update switch count only while the data-environment flag is set. The DSA directory
 * fallback flag replaces the stored directory. Each read looks at the stored values at the time of
 * the call, so values saved after the controller is built are seen.
 */
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;
using Xunit;

namespace Tests.CommonCore
{
    public class SettingsTests : TestEnvironment
    {
        private readonly ISettingsRead _read = new SettingsReadController();

        [Fact]
        public void MissingValuesGiveTheDefaults()
        {
            // With nothing stored: system-default language, daily notifications, auto-download on,
            // -1 updates, no update ids and DateTime.MinValue ticks.
            Assert.Equal(LanguageSetting.SystemDefault, _read.GetLanguageSetting());
            Assert.Equal(NotificationFrequencyEnum.Daily, _read.GetNotificationFrequency());
            Assert.True(_read.GetAutoDownloadEnabled());
            Assert.Equal(-1, _read.GetNumberUpdatesAvailable());
            Assert.Equal(string.Empty, _read.GetAvailableUpdateIds());
            Assert.Equal(System.DateTime.MinValue.Ticks, _read.GetResultsRefreshTicks());
        }

        [Fact]
        public void SavedValuesAreReadBack()
        {
            // The language is stored as the enum's integer value.
            Settings.SaveIntSetting(SettingsReadController.LANGUAGE_SETTING_NAME, (int)LanguageSetting.Fr);
            Settings.SaveBoolSetting(SettingsReadController.AUTO_DOWNLOAD_SETTING_NAME, false);
            Settings.SaveIntSetting(SettingsReadController.NUMBER_UPDATES_AVAILABLE_SETTING_NAME, 3);
            Settings.SaveStringSetting(SettingsReadController.AVAILABLE_UPDATE_IDS_SETTING_NAME, "1;2;3");
            var when = new System.DateTime(2026, 1, 2, 3, 4, 5);
            // The date and time round-trip exactly, down to the second.
            Settings.SaveDateTimeSetting("When", when);

            Assert.Equal(LanguageSetting.Fr, _read.GetLanguageSetting());
            Assert.False(_read.GetAutoDownloadEnabled());
            Assert.Equal(3, _read.GetNumberUpdatesAvailable());
            Assert.Equal("1;2;3", _read.GetAvailableUpdateIds());
            Assert.Equal(when, Settings.ReadDateTimeSetting("When"));
            // The service log directory is derived as Logs/Service under the DSA directory.
            Assert.Equal(System.IO.Path.Combine(DsaDirectory, "Logs", "Service"), _read.GetDsaServiceLogDirectory());
        }

        [Fact]
        public void InvalidValuesFallBackToTheDefaults()
        {
            // A string under the language name makes ReadIntSetting throw, but GetLanguageSetting
            // falls back to the default. A frequency of 42 gives Daily, "maybe" gives
            // auto-download on, and -5 updates gives 0, not the -1 used when nothing is stored.
            Settings.SaveStringSetting(SettingsReadController.LANGUAGE_SETTING_NAME, "abc");
            Settings.SaveIntSetting(SettingsReadController.NOTIFICATION_FREQUENCY_SETTING_NAME, 42);
            Settings.SaveIntSetting(SettingsReadController.NUMBER_UPDATES_AVAILABLE_SETTING_NAME, -5);
            Settings.SaveStringSetting(SettingsReadController.AUTO_DOWNLOAD_SETTING_NAME, "maybe");

            Assert.Throws<System.Exception>(() => Settings.ReadIntSetting(SettingsReadController.LANGUAGE_SETTING_NAME));
            Assert.Equal(LanguageSetting.SystemDefault, _read.GetLanguageSetting());
            Assert.Equal(NotificationFrequencyEnum.Daily, _read.GetNotificationFrequency());
            Assert.Equal(0, _read.GetNumberUpdatesAvailable());
            Assert.True(_read.GetAutoDownloadEnabled());
        }

        [Fact]
        public void SourceEnvironmentCountsOnlyWhileTheDataEnvironmentFlagExists()
        {
            // Without the data-environment flag, the stored Qa2 and the stored disable switch are
            // both ignored.
            Settings.SaveIntSetting(SettingsReadController.SOURCE_ENVIRONMENT_SETTING_NAME, (int)SourceEnvironment.Qa2);
            Settings.SaveBoolSetting(SettingsReadController.DISABLE_AUTO_UPDATE_SETTING_NAME, true);
            Assert.Equal(SourceEnvironment.Production, _read.GetSourceEnvironment());
            Assert.False(_read.GetDisableAutoUpdate());

            Settings.SaveFlagSetting(SettingsReadController.DATA_ENVIRONMENT_SETTING_NAME, true);
            Assert.Equal(SourceEnvironment.Qa2, _read.GetSourceEnvironment());
            Assert.True(_read.GetDisableAutoUpdate());

            // Setting the flag to false makes Production the source environment again, even though
            // Qa2 is still stored.
            Settings.SaveFlagSetting(SettingsReadController.DATA_ENVIRONMENT_SETTING_NAME, false);
            Assert.Equal(SourceEnvironment.Production, _read.GetSourceEnvironment());
        }

        [Fact]
        public void TheFallbackFlagOverridesTheStoredDirectory()
        {
            // Deleting the whole settings key shows that saving the flag creates it from nothing.
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(SettingsKey, false);
            Settings.SaveFlagSetting(SettingsReadController.DSA_DIRECTORY_FALLBACK_SETTING_NAME, true);
            Assert.True(Settings.GetFlag(SettingsReadController.DSA_DIRECTORY_FALLBACK_SETTING_NAME));
            Settings.SaveStringSetting(SettingsReadController.DSA_DIRECTORY_SETTING_NAME, DsaDirectory);
            Settings.SaveFlagSetting(SettingsReadController.DSA_DIRECTORY_FALLBACK_SETTING_NAME, true);
            // While the fallback flag is set, GetDsaDirectory returns the fixed fallback
            // directory; GetDsaDirectoryNoFallback still returns the stored one.
            Assert.Equal(SettingsReadController.DsaDirectoryFallback, _read.GetDsaDirectory());
            Assert.Equal(DsaDirectory, _read.GetDsaDirectoryNoFallback());
        }
    }
}
