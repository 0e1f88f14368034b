// STAND-IN: this assembly replaces the native device layer (DSACoreInterop.dll), which is not
// available here. It reads the machine's Linux sysfs and procfs under a root folder, "/" unless the
// environment variable DSA_DEVICE_ROOT names another (a test builds a small fake tree there).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DSACoreInterop
{
    internal static class DeviceTree
    {
        public const string RootVariable = "DSA_DEVICE_ROOT";

        public static string Path(string relativePath)
        {
            string root = Environment.GetEnvironmentVariable(RootVariable);
            return System.IO.Path.Combine(string.IsNullOrEmpty(root) ? "/" : root, relativePath);
        }

        public static IEnumerable<string> PciDevices()
        {
            string devices = Path("sys/bus/pci/devices");
            return Directory.Exists(devices) ? Directory.GetDirectories(devices).OrderBy(d => d, StringComparer.Ordinal) : Enumerable.Empty<string>();
        }

        /// <summary>
        /// The trimmed content of a file, or null when it cannot be read.
        /// </summary>
        public static string Read(string path)
        {
            try
            {
                return File.ReadAllText(path).Trim();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A sysfs hex value such as "0x8086"; -1 when missing.
        /// </summary>
        public static long ReadHex(string path)
        {
            string text = Read(path);
            if (text == null) return -1;
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) text = text.Substring(2);
            return long.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long value) ? value : -1;
        }
    }
}
