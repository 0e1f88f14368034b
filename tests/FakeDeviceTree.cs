/*
 * Writes a small tree of sysfs- and procfs-style files under a unique folder and points
 * DSA_DEVICE_ROOT at it. Pci, Battery and Uefi add entries and return the same tree, so calls can
 * be chained. The environment variable is process-wide, so the most recently built tree is the one
 * that is read.
 */
using System;
using System.IO;

namespace Tests
{
    /// <summary>
    /// A small sysfs/procfs tree for the device-layer stand-in, which reads it through
    /// DSA_DEVICE_ROOT.
    /// </summary>
    public class FakeDeviceTree
    {
        /// <summary>
        /// A GUID in "N" form (32 hex digits) gives each tree its own folder, so trees from
        /// different tests share no files.
        /// </summary>
        public readonly string Root = Path.Combine(TestEnvironment.Root, "devices-" + Guid.NewGuid().ToString("N"));

        public FakeDeviceTree(string cpuVendor = "GenuineIntel")
        {
            // Two processor entries: the first carries the given vendor and the second "Other".
            // This lets tests check which entry is used.
            Write("proc/cpuinfo", $"processor\t: 0\nvendor_id\t: {cpuVendor}\ncpu family\t: 6\nmodel\t\t: 151\nmodel name\t: Test CPU\n\nprocessor\t: 1\nvendor_id\t: Other\n");
            Directory.CreateDirectory(Path.Combine(Root, "sys/bus/pci/devices"));
            // Set after the files exist; the most recently built tree wins for the whole process.
            Environment.SetEnvironmentVariable("DSA_DEVICE_ROOT", Root);
        }

        public FakeDeviceTree Pci(string address, int vendor, int device, int? classCode = null, string resource = null, string resize = null, string driver = null, string driverVersion = null)
        {
            string folder = $"sys/bus/pci/devices/{address}/";
            // Writes the ID as 0x plus four lowercase hex digits: 0x8086 stays "0x8086" and 0x56A0
            // becomes "0x56a0". The class code uses six digits, so 0x030000 becomes "0x030000".
            Write(folder + "vendor", $"0x{vendor:x4}");
            Write(folder + "device", $"0x{device:x4}");
            // Fixed subsystem IDs and revision; DownloadInstallTests expects the hardware id
            // SUBSYS_56781234&REV_08 built from them.
            Write(folder + "subsystem_vendor", "0x1234");
            Write(folder + "subsystem_device", "0x5678");
            Write(folder + "revision", "0x08");
            Write(folder + "max_link_speed", "16.0 GT/s PCIe");
            // Optional files are written only when given. Calling Pci again for the same address
            // rewrites the common files and any given optional ones, and leaves earlier optional
            // files in place.
            if (classCode != null) Write(folder + "class", $"0x{classCode:x6}");
            if (resource != null) Write(folder + "resource", resource);
            if (resize != null) Write(folder + "resource0_resize", resize);
            if (driver != null) Write(folder + "uevent", $"DRIVER={driver}\nPCI_SLOT_NAME={address}");
            if (driverVersion != null) Write(folder + "driver/module/version", driverVersion);
            return this;
        }

        public FakeDeviceTree Battery()
        {
            Write("sys/class/power_supply/BAT0/type", "Battery");
            return this;
        }

        public FakeDeviceTree Uefi()
        {
            // Only the presence of the efi folder is created; it has no contents.
            Directory.CreateDirectory(Path.Combine(Root, "sys/firmware/efi"));
            return this;
        }

        private void Write(string relativePath, string content)
        {
            string path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Each file ends with a newline, as sysfs files do. A value that already ends in one
            // gets a second.
            File.WriteAllText(path, content + "\n");
        }
    }
}
