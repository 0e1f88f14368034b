/*
 * Reads and writes registry values under a hive's base key. OpenBaseKey opens one base key per
 * hive, in the 64-bit view on a 64-bit OS and the 32-bit view otherwise, and caches it in a static
 * dictionary, so every instance and every hive-based method shares it. GetRegistryKey instead
 * opens fresh base keys and tries the 64-bit view before the 32-bit one. Readers return null for a
 * missing value and throw InvalidCastException when the stored kind is not the one asked for;
 * writers do nothing when the subkey is missing.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    public class BaseRegistryController
    {
        #region Private Fields
        /// <summary>
        /// Shared by all instances and never closed here; a caller that disposes a key returned by
        /// OpenBaseKey would leave later calls holding a closed key.
        /// </summary>
        private static readonly Dictionary<RegistryHive, RegistryKey> _baseKeys = new Dictionary<RegistryHive, RegistryKey>();
        #endregion

        #region Constants
        public const string DOT_NET_FRAMEWORK_VERSIONS_SUBKEY = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\";
        public const string INTERNET_BROWSERS_SUBKEY = @"SOFTWARE\Clients\StartMenuInternet\";
        public const string INTERNET_EXPLORE_VERSION_SUBKEY = @"SOFTWARE\Microsoft\Internet Explorer" ;
        #endregion

        #region Public Methods
        /// <summary>
        /// Opens the subkey for writing; a missing subkey returns without writing, while a missing
        /// value is created. A string argument is stored as REG_SZ.
        /// </summary>
        public void SetStringValue(RegistryHive hive, string subkey, string valueName, string valueData)
        {
            using (var key = OpenBaseKey(hive)?.OpenSubKey(subkey, true))
            {
                if (key == null)
                {
                    return;
                }

                key.SetValue(valueName, valueData);
            }
        }


        /// <summary>
        /// The int is stored as REG_DWORD, and a missing subkey is handled as in SetStringValue.
        /// </summary>
        public void SetIntvalue(RegistryHive hive, string subkey, string valueName, int valueData)
        {
            using (var key = OpenBaseKey(hive)?.OpenSubKey(subkey, true))
            {
                if (key == null)
                {
                    return;
                }

                key.SetValue(valueName, valueData);
            }
        }


        public string GetStringValue(RegistryHive hive, string subkey, string valueName)
        {
            using (var key = OpenBaseKey(hive).OpenSubKey(subkey))
            {
                object value = key?.GetValue(valueName);

                if (value == null)
                {
                    return null;
                }

                // The kind is checked only once a value exists, so a REG_EXPAND_SZ or REG_DWORD
                // value under this name throws rather than being converted.
                RegistryValueKind kind = key.GetValueKind(valueName);
                if (kind != RegistryValueKind.String)
                {
                    throw new InvalidCastException($"{key}\\{valueName} is {kind} not String");
                }

                return value as string;
            }
        }


        /// <summary>
        /// Same rules as the hive overload, but on a key the caller opened and still owns; it is
        /// not disposed here.
        /// </summary>
        public string GetStringValue(RegistryKey key, string valueName)
        {
            object value = key.GetValue(valueName);

            if (value == null)
            {
                return null;
            }

            RegistryValueKind kind = key.GetValueKind(valueName);
            if (kind != RegistryValueKind.String)
            {
                throw new InvalidCastException($"{key}\\{valueName} is {kind} not String");
            }

            return value as string;
        }


        /// <summary>
        /// A REG_MULTI_SZ value comes back as its string array; null when absent, and any other
        /// kind throws.
        /// </summary>
        public string[] GetMultiStringValue(RegistryKey key, string valueName)
        {
            object value = key.GetValue(valueName);

            if (value == null)
            {
                return null;
            }

            RegistryValueKind kind = key.GetValueKind(valueName);
            if (kind != RegistryValueKind.MultiString)
            {
                throw new InvalidCastException($"ValueKind is {kind} not MultiString for: {key}\\{valueName}");
            }

            return value as string[];
        }


        /// <summary>
        /// Specifically puts you one level into the registry on 64 bit machines.
        /// Needed because HKCU on the 32 bit level is a virtual location that points to current user on 64 bit.
        /// </summary>
        public RegistryKey GetRegistryKeyNo32BitOn64Bit(RegistryHive hive, string subkey)
        {
            // Uses the cached base key, so there is no fallback to the 32-bit view as in
            // GetRegistryKey; null when the subkey is missing.
            var rootHive = OpenBaseKey(hive);
            return rootHive.OpenSubKey(subkey);
        }

        /// <summary>
        /// Get the registry key.
        /// if Environment.Is64BitOperatingSystem, get the 64 bit view, and if the key is not found there, use the 32 bit view.
        /// if Force32Bit is true, only look at the 32bit view.
        /// </summary>
        public RegistryKey GetRegistryKey(RegistryHive hive, string key, bool force32Bit = false, bool writeAccess = false)
        {
            // On a 64-bit OS without force32Bit the 64-bit view is tried first: a key present only
            // in the 32-bit view is found on the second pass, and one present in both comes from
            // the 64-bit view. The returned key is the caller's to dispose.
            foreach (var currentKey in this.OpenBaseKeyList(hive, force32Bit))
            {
                var children = currentKey.OpenSubKey(key, writeAccess);
                if (children != null)
                {
                    return children;
                }
            }

            return null;
        }


        public RegistryKey OpenBaseKey(RegistryHive hive)
        {
            if (_baseKeys.ContainsKey(hive))
            {
                return _baseKeys[hive];
            }

            RegistryKey key;

            if (Environment.Is64BitOperatingSystem)
            {
                key = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
            }
            else
            {
                key = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32);
            }

            _baseKeys.Add(hive, key);
            return key;
        }
        #endregion


        #region Private Methods
        /// <summary>
        /// Opened fresh on each call and not cached, unlike OpenBaseKey; a 32-bit OS or force32Bit
        /// yields only the 32-bit view.
        /// </summary>
        private List<RegistryKey> OpenBaseKeyList(RegistryHive hive, bool force32Bit = false)
        {
            List<RegistryKey> baseKeys = new List<RegistryKey>();

            if (Environment.Is64BitOperatingSystem && !force32Bit)
            {
                RegistryKey key64 = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
                baseKeys.Add(key64);
            }

            var key32 = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32);
            baseKeys.Add(key32);

            return baseKeys;
        }
        #endregion
    }
}
