/*
 * Treats the OS as compatible only when it is 64-bit and the detected version string is exactly
 * "10.0".
 */
using System;
using DSAServiceCore.Models;

namespace DSAArcDetect64.Models
{
    public class Os
    {
        public bool IsCompatible()
        {
            return Is64BitOs() && IsWin10OrLater();
        }

        protected bool Is64BitOs()
        {
            return Environment.Is64BitOperatingSystem;
        }

        protected bool IsWin10OrLater()
        {
            var os = new DetectedOperatingSystem();
            return os.Version == "10.0";
        }
    }
}
