/*
 * Stores settings as string values under a single registry key in the local machine hive. Values
 * are parsed into ints, bools and DateTimes on read and formatted back to strings on write. Typed
 * reads return null when a value is absent and throw when it is present but unparsable, which
 * leaves defaulting to the caller. Flags work differently: a flag is on when its value exists at
 * all, and turning it off deletes the value.
 */
namespace Intel.DSA.CommonCore.Controllers.Computer
{
    using System;
    using Microsoft.Win32;

    using Interfaces;

    public class SettingsSourceController : ISettingsSource
    {
        private const string SETTINGS_SUB_KEY = "Software\\Intel\\Driver and Support Assistant\\Settings";

        public int? ReadIntSetting(string key)
        {
            string value = GetSettingValue(key);
            if (value is null) return null;

            bool parsed = int.TryParse(value, out int result);
            if (parsed) return result;

            // Throwing instead of returning null lets a caller tell a corrupt value, such as
            // "abc", apart from a missing one.
            throw new Exception($"Failed to parse an int from {value}");
        }

        public string ReadStringSetting(string key)
        {
            string value = GetSettingValue(key);
            return value;
        }

        public bool? ReadBoolSetting(string key)
        {
            string value = GetSettingValue(key);
            if (value is null) return null;

            bool parsed = bool.TryParse(value, out bool result);
            if (parsed) return result;

            throw new Exception($"Failed to parse a bool from {value}");
        }

        public DateTime? ReadDateTimeSetting(string key)
        {
            string value = GetSettingValue(key);
            if (value is null) return null;

            // Dates are stored as tick counts, matching SaveDateTimeSetting, so "0" reads back as
            // DateTime.MinValue. A negative count makes the DateTime constructor throw.
            bool parsed = long.TryParse(value, out long result);
            if (parsed) return new DateTime(result);

            throw new Exception($"Failed to parse a DateTime from {value}");
        }

        public void SaveIntSetting(string key, int value)
        {
            SetSettingValue(key, value.ToString());
        }

        public void SaveStringSetting(string key, string value)
        {
            SetSettingValue(key, value);
        }

        public void SaveBoolSetting(string key, bool value)
        {
            SetSettingValue(key, value.ToString());
        }

        public void SaveDateTimeSetting(string key, DateTime value)
        {
            SetSettingValue(key, value.Ticks.ToString());
        }

        public void SaveFlagSetting(string key, bool value)
        {
            SetFlag(key, value);
        }

        private void SetSettingValue(string key, string value)
        {
            // A null key or value is rejected before any registry call, so a bad call changes
            // nothing.
            if (key is null) throw new ArgumentNullException(nameof(key));
            if (value is null) throw new ArgumentNullException(nameof(value));

            // The key is created first so that the value write succeeds on a machine where no
            // setting has been saved yet.
            Global.Registry.CreateKeyIfNotExist(RegistryHive.LocalMachine, SETTINGS_SUB_KEY);
            Global.Registry.SetStringValue(RegistryHive.LocalMachine, SETTINGS_SUB_KEY, key, value);
        }

        private void SetFlag(string key, bool value)
        {
            if (value) CreateFlag(key);
            else DeleteFlag(key);
        }

        private void CreateFlag(string key)
        {
            Global.Registry.CreateKeyIfNotExist(RegistryHive.LocalMachine, SETTINGS_SUB_KEY);
            // The text "True" is only a marker, because GetFlag checks existence and not content.
            Global.Registry.SetStringValue(RegistryHive.LocalMachine, SETTINGS_SUB_KEY, key, "True");
        }

        private void DeleteFlag(string key)
        {
            Global.Registry.DeleteValue(RegistryHive.LocalMachine, SETTINGS_SUB_KEY, key);
        }

        public string GetSettingValue(string key)
        {
            return Global.Registry.GetStringValue(RegistryHive.LocalMachine, SETTINGS_SUB_KEY, key);
        }

        public bool GetFlag(string key)
        {
            // A value with any content, even "False", counts as set. So SaveBoolSetting(key,
            // false) under a flag name would still read as true here.
            return Global.Registry.DoesValueExist(RegistryHive.LocalMachine, SETTINGS_SUB_KEY, key, out _);
        }
    }
}
