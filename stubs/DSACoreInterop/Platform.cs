// STAND-IN for the native device layer: processor, battery, firmware and graphics-driver facts
// from procfs and sysfs (see DeviceTree.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DSACoreInterop
{
    public class ProcessorDetails
    {
        public string Vendor { get; internal set; }
        public string Brand { get; internal set; }
        public int Family { get; internal set; }
        public int Model { get; internal set; }
    }

    public class Processor
    {
        /// <summary>
        /// The first processor's CPUID facts from /proc/cpuinfo.
        /// </summary>
        public ProcessorDetails GetProcessorDetails()
        {
            var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in File.ReadLines(DeviceTree.Path("proc/cpuinfo")))
            {
                if (line.Trim().Length == 0 && fields.Count > 0) break;
                int colon = line.IndexOf(':');
                if (colon > 0 && !fields.ContainsKey(line.Substring(0, colon).Trim()))
                {
                    fields[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
            }
            fields.TryGetValue("vendor_id", out string vendor);
            fields.TryGetValue("model name", out string brand);
            fields.TryGetValue("cpu family", out string family);
            fields.TryGetValue("model", out string model);
            return new ProcessorDetails
            {
                Vendor = vendor,
                Brand = brand,
                Family = int.TryParse(family, out int f) ? f : 0,
                Model = int.TryParse(model, out int m) ? m : 0
            };
        }
    }

    public class Battery
    {
        public bool DoesSystemHaveBattery()
        {
            string supplies = DeviceTree.Path("sys/class/power_supply");
            return Directory.Exists(supplies) && Directory.GetDirectories(supplies)
                .Any(s => string.Equals(DeviceTree.Read(Path.Combine(s, "type")), "Battery", StringComparison.OrdinalIgnoreCase));
        }
    }

    public class Firmware
    {
        public bool IsRunningInUefiMode()
        {
            return Directory.Exists(DeviceTree.Path("sys/firmware/efi"));
        }

        public uint GetPcieSlotCount()
        {
            string slots = DeviceTree.Path("sys/bus/pci/slots");
            return Directory.Exists(slots) ? (uint)Directory.GetDirectories(slots).Length : 0;
        }
    }

    public class ResizableBarDetails
    {
        public bool Success { get; internal set; }
        public int ErrorCode { get; internal set; }
        public bool IsResizableBarSupported { get; internal set; }
        public bool IsResizableBarEnabled { get; internal set; }
    }

    public class IntelGraphicsDriver
    {
        /// <summary>
        /// Windows' ERROR_NOT_FOUND: there is no Intel display device.
        /// </summary>
        public const int ERROR_NOT_FOUND = 0x490;

        /// <summary>
        /// Windows' ERROR_GEN_FAILURE: the device's BARs cannot be read.
        /// </summary>
        public const int ERROR_GEN_FAILURE = 0x1F;

        private const long INTEL_VENDOR_ID = 0x8086;

        /// <summary>
        /// Resizable BAR is supported when the Intel display device offers a resizable BAR
        /// (resourceN_resize), and enabled when that BAR is open at the largest size it offers.
        /// </summary>
        public ResizableBarDetails CheckResizableBarStatus()
        {
            Device display = new DeviceEnumerator().EnumerateDevices()
                .FirstOrDefault(d => d.Vendor == INTEL_VENDOR_ID && d.ClassCode >> 16 == 0x03);
            if (display == null)
            {
                return new ResizableBarDetails { ErrorCode = ERROR_NOT_FOUND };
            }

            string[] resources = DeviceTree.Read(Path.Combine(display.SysfsPath, "resource"))?.Split('\n');
            if (resources == null)
            {
                return new ResizableBarDetails { ErrorCode = ERROR_GEN_FAILURE };
            }

            var details = new ResizableBarDetails { Success = true };
            foreach (string resize in Directory.GetFiles(display.SysfsPath, "resource*_resize"))
            {
                string name = Path.GetFileName(resize);
                int bar = int.Parse(name.Substring("resource".Length, name.Length - "resource_resize".Length));
                long sizes = DeviceTree.ReadHex(resize);
                if (sizes <= 0 || bar >= resources.Length) continue;

                details.IsResizableBarSupported = true;
                // Bit n of the mask offers a BAR of 2^n MiB.
                int top = 62;
                while (((sizes >> top) & 1) == 0) top--;
                long largest = 1L << (top + 20);
                string[] range = resources[bar].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                long size = Convert.ToInt64(range[1], 16) - Convert.ToInt64(range[0], 16) + 1;
                details.IsResizableBarEnabled |= size >= largest;
            }
            return details;
        }
    }
}
