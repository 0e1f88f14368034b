namespace Intel.DSA.CommonCore.Controllers.Computer
{
    using System;
    using Microsoft.Win32;

    using Intel.DSA.CommonCore.Interfaces;

    /// <summary>
    /// Adds the hive-based helpers that create keys, delete values and read DWORDs to the shared
    /// base controller.
    /// </summary>
    public class RegistryController : BaseRegistryController, IRegistry
    {
        public void CreateKeyIfNotExist(RegistryHive hive, string subkey)
        {
            using (OpenBaseKey(hive).CreateSubKey(subkey)) { }
        }

        /// <summary>
        /// A missing key or value is not an error.
        /// </summary>
        public void DeleteValue(RegistryHive hive, string subkey, string valueName)
        {
            using (var key = OpenBaseKey(hive).OpenSubKey(subkey, true))
            {
                key?.DeleteValue(valueName, false);
            }
        }

        public bool DoesValueExist(RegistryHive hive, string subkey, string valueName, out object value)
        {
            using (var key = OpenBaseKey(hive).OpenSubKey(subkey))
            {
                value = key?.GetValue(valueName);
                return value != null;
            }
        }

        /// <summary>
        /// Null for a missing key or value; any kind but REG_DWORD throws, as GetStringValue does
        /// for strings.
        /// </summary>
        public int? GetIntValue(RegistryHive hive, string subkey, string valueName)
        {
            using (var key = OpenBaseKey(hive).OpenSubKey(subkey))
            {
                object value = key?.GetValue(valueName);
                if (value == null)
                {
                    return null;
                }

                RegistryValueKind kind = key.GetValueKind(valueName);
                if (kind != RegistryValueKind.DWord)
                {
                    throw new InvalidCastException($"{key}\\{valueName} is {kind} not DWord");
                }
                return (int)value;
            }
        }
    }
}
