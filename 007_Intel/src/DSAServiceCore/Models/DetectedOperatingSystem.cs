using System;
using Microsoft.Win32;

namespace DSAServiceCore.Models
{
    /// <summary>
    /// The running operating system's version as "major.minor". Windows records its real version
    /// in the registry (Environment.OSVersion reports 6.2 to programs without a compatibility
    /// manifest); without those values the runtime's version is used.
    /// </summary>
    public class DetectedOperatingSystem
    {
        private const string CURRENT_VERSION_SUBKEY = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        public DetectedOperatingSystem()
        {
            Version osVersion = Environment.OSVersion.Version;
            int major = osVersion.Major;
            int minor = osVersion.Minor;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CURRENT_VERSION_SUBKEY))
                {
                    if (key?.GetValue("CurrentMajorVersionNumber") is int registryMajor && key.GetValue("CurrentMinorVersionNumber") is int registryMinor)
                    {
                        major = registryMajor;
                        minor = registryMinor;
                    }
                }
            }
            catch (Exception)
            {
                // The runtime's version stands.
            }
            Version = $"{major}.{minor}";
        }

        public string Version { get; }
    }
}
