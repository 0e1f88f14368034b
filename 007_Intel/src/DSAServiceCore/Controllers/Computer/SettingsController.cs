namespace DSAServiceCore.Controllers.Computer
{
    using System;
    using System.IO;

    using DSAServiceCore.Interfaces;
    using Intel.DSA.CommonCore.Controllers.Computer;
    using Intel.DSA.CommonCore.Interfaces;
    using Intel.DSA.CommonCore.Models;

    /// <summary>
    /// Saves the service settings through SettingsSourceController, under the names that
    /// SettingsReadController reads.
    /// </summary>
    public class SettingsController : ISettings
    {
        private readonly ISettingsSource _source = new SettingsSourceController();

        public void SetDsaDirectory(string directory)
        {
            if (string.IsNullOrWhiteSpace(directory) || !Path.IsPathRooted(directory))
            {
                throw new ArgumentException($"{directory} is not an absolute path", nameof(directory));
            }
            _source.SaveStringSetting(SettingsReadController.DSA_DIRECTORY_SETTING_NAME, directory);
        }

        public void SetDsaDirectoryFallback(bool value)
        {
            _source.SaveFlagSetting(SettingsReadController.DSA_DIRECTORY_FALLBACK_SETTING_NAME, value);
        }

        public void SetNumberUpdatesAvailable(int count)
        {
            _source.SaveIntSetting(SettingsReadController.NUMBER_UPDATES_AVAILABLE_SETTING_NAME, count);
        }

        public void SetAvailableUpdateIds(string updateIds)
        {
            _source.SaveStringSetting(SettingsReadController.AVAILABLE_UPDATE_IDS_SETTING_NAME, updateIds ?? string.Empty);
        }

        public void SetSystemDefaultLanguage(UserLanguage language)
        {
            _source.SaveIntSetting(SettingsReadController.SYSTEM_DEFAULT_LANGUAGE, (int)language);
        }
    }
}
