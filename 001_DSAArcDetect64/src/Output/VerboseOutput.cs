/*
 * Prints a readable line for each check in turn, from OEM name and OS compatibility through the
 * driver's resizable BAR status. Config is loaded first. Devices are enumerated once, and that
 * snapshot is shared by Chipset and ArcDevice. Unlike ResizableBarDetection, this class applies no
 * decision rules and only prints raw results.
 */
using DSAArcDetect64.Models;
using System;
using System.Linq;

namespace DSAArcDetect64.Output
{
    public class VerboseOutput : OutputBase
    {
        public VerboseOutput(Uri dataUri, string oemName) : base(dataUri, oemName)
        {
        }

        public override void RunDetection()
        {
            // This must run first, because Chipset, Processor and ArcDevice all read the Config it
            // sets.
            LoadConfig();

            Console.WriteLine($"OEM: {OemName}");

            var os = new Os();
            Console.WriteLine($"OS Compatibility: {os.IsCompatible()}");

            var firmware = new Firmware();
            Console.WriteLine($"UEFI Boot Mode: {firmware.IsRunningInUefiMode()}");

            var formFactor = new FormFactor();
            Console.WriteLine($"Is Mobile Form Factor: {formFactor.IsMobile()}");

            Console.WriteLine($"PCIe Slots: {firmware.GetPcieSlotCount()}");

            var availableDevices = new AvailableDevices();
            // ArcDevice reuses this snapshot below; enumerating again would replace it.
            availableDevices.EnumerateDevices();

            var chipset = new Chipset(Config, availableDevices);
            var isSupportedChipset = chipset.IsSupportedChipset(
                out var chipsetDevices,
                out var chipsetSeries,
                out var isDesktop);
            // When no family matches, the list printed is the empty one left from the last family
            // tried.
            Console.WriteLine($"Supported Chipset: {isSupportedChipset} ({string.Join(", ", chipsetDevices.Select(o => o.Description))}) - Desktop: {isDesktop}");

            var processor = new Processor(Config);
            var isSupportedProcessor =
                processor.IsIntelProcessor(out var vendor, out var brand, out var family, out var model);
            // Family and model print as hex, so a family of 6 appears as 0x6.
            Console.WriteLine($"Supported Processor: {isSupportedProcessor} ({vendor}: {brand} [0x{family:X} 0x{model:X}])");

            var arcDevice = new ArcDevice(Config, availableDevices);
            Console.WriteLine($"Arc Device Present: {arcDevice.IsArcDevicePresent(out var matchedDevices)} ({string.Join(", ", matchedDevices)})");

            var intelGraphicsDriver = new IntelGraphicsDriver();
            if (intelGraphicsDriver.CheckResizableBarStatus(
                out var isSupported,
                out var isEnabled,
                out var errorCode))
            {
                Console.WriteLine($"Resizable bar supported: {isSupported}");
                Console.WriteLine($"Resizable bar enabled: {isEnabled}");
            }
            else
            {
                // X8 pads the code to eight hex digits, so an error of 5 prints as 0x00000005.
                Console.WriteLine($"Failed to check graphics driver for resizable bar status. Error 0x{errorCode:X8}");
            }

            Console.WriteLine("----------------------------------------");
        }
    }
}
