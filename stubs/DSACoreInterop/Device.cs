// STAND-IN for the native device layer: PCI devices from sysfs (see DeviceTree.cs).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DSACoreInterop
{
    /// <summary>
    /// A PCI device with its Windows-style hardware ids, longest first.
    /// </summary>
    public class Device
    {
        public List<string> HardwareIds { get; } = new List<string>();

        /// <summary>
        /// Every device sysfs lists is present.
        /// </summary>
        public bool IsPresent { get; private set; }

        /// <summary>
        /// PCIe generation of the maximum link speed; 0 when unknown.
        /// </summary>
        public int PciExpressMaxLinkSpeed { get; private set; }

        /// <summary>
        /// The PCI class code, such as 0x030000 for a VGA controller; -1 when unknown.
        /// </summary>
        public long ClassCode { get; private set; }

        /// <summary>
        /// The bound driver's module name; null when no driver is bound.
        /// </summary>
        public string DriverName { get; private set; }

        /// <summary>
        /// The bound driver's module version; null when the module states none.
        /// </summary>
        public string DriverVersion { get; private set; }

        internal long Vendor { get; private set; }
        internal string SysfsPath { get; private set; }

        internal static Device FromSysfs(string path)
        {
            long vendor = DeviceTree.ReadHex(Path.Combine(path, "vendor"));
            long device = DeviceTree.ReadHex(Path.Combine(path, "device"));
            if (vendor < 0 || device < 0)
            {
                return null;
            }
            long subsystemVendor = DeviceTree.ReadHex(Path.Combine(path, "subsystem_vendor"));
            long subsystemDevice = DeviceTree.ReadHex(Path.Combine(path, "subsystem_device"));
            long revision = DeviceTree.ReadHex(Path.Combine(path, "revision"));

            var result = new Device
            {
                Vendor = vendor,
                ClassCode = DeviceTree.ReadHex(Path.Combine(path, "class")),
                SysfsPath = path,
                IsPresent = true,
                PciExpressMaxLinkSpeed = Generation(DeviceTree.Read(Path.Combine(path, "max_link_speed"))),
                DriverVersion = DeviceTree.Read(Path.Combine(path, "driver", "module", "version"))
            };
            // uevent names the bound driver as DRIVER=<module>.
            string uevent = DeviceTree.Read(Path.Combine(path, "uevent")) ?? string.Empty;
            result.DriverName = uevent.Split('\n').Where(l => l.StartsWith("DRIVER=")).Select(l => l.Substring("DRIVER=".Length).Trim()).FirstOrDefault();
            string baseId = $"PCI\\VEN_{vendor:X4}&DEV_{device:X4}";
            string subsys = subsystemVendor >= 0 && subsystemDevice >= 0 ? $"&SUBSYS_{subsystemDevice:X4}{subsystemVendor:X4}" : null;
            string rev = revision >= 0 ? $"&REV_{revision:X2}" : null;
            if (subsys != null && rev != null) result.HardwareIds.Add(baseId + subsys + rev);
            if (subsys != null) result.HardwareIds.Add(baseId + subsys);
            if (rev != null) result.HardwareIds.Add(baseId + rev);
            result.HardwareIds.Add(baseId);
            return result;
        }

        /// <summary>
        /// "16.0 GT/s PCIe" is generation 4: each generation from the third doubles the rate.
        /// </summary>
        private static int Generation(string maxLinkSpeed)
        {
            if (maxLinkSpeed == null || !double.TryParse(maxLinkSpeed.Split(' ')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double rate))
            {
                return 0;
            }
            if (rate < 5) return 1;
            if (rate < 8) return 2;
            int generation = 3;
            for (double r = 8; r * 2 <= rate; r *= 2) generation++;
            return generation;
        }
    }

    public class DeviceEnumerator
    {
        public List<Device> EnumerateDevices()
        {
            return DeviceTree.PciDevices().Select(Device.FromSysfs).Where(d => d != null).ToList();
        }
    }
}
