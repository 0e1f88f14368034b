/*
 * Decides which single resizable BAR message, if any, to put on the Output object. The constructor
 * loads Rebar.json from the working directory. Detect enumerates devices once and branches on
 * whether a configured Arc device is present. With Arc, it checks OS compatibility, then the
 * driver's resizable BAR report, then firmware boot mode if the driver query fails. Without Arc,
 * it skips mobile systems, requires Intel, flags 600-series chipsets and maps OEM support levels
 * for desktops.
 */
using DSAArcDetect64.Models;
using DSACustomDetection.ArcDetect;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Intel.DSA.CommonCore.Models;

namespace DSAArcDetect64
{
    public class ResizableBarDetection
    {
        private Config Config { get; set; }

        public ResizableBarDetection()
        {
            // This reads from the process working directory regardless of any data URI, and it
            // throws if the file cannot be opened.
            using (var streamReader = File.OpenRead(".\\Rebar.json"))
            {
                Config = Config.LoadFromJsonStream(streamReader);
            }
        }

        public void Detect(out DSACustomDetection.ArcDetect.Output output, string oemName)
        {
            output = new DSACustomDetection.ArcDetect.Output();

            var availableDevices = new AvailableDevices();
            availableDevices.EnumerateDevices();

            var arcDevice = new ArcDevice(Config, availableDevices);
            // Only devices flagged present count here, because ArcDevice uses the
            // presence-checking overload.
            if (arcDevice.IsArcDevicePresent(out var matchedDeviceIds))
            {
                output.FoundDeviceIds.AddRange(matchedDeviceIds);
                output.ArcPresent = true;
                DetectWithArc(output, availableDevices);
            }
            else
            {
                DetectWithoutArc(output, availableDevices, oemName);
            }
        }

        /// <summary>
        /// Each branch sets MessageId at most once. When the driver reports resizable BAR as both
        /// supported and enabled, no message is set.
        /// </summary>
        private void DetectWithArc(DSACustomDetection.ArcDetect.Output output, AvailableDevices availableDevices)
        {
            var os = new Os();
            if (!os.IsCompatible())
            {
                output.ShowMessage = true;
                output.MessageId = MessageIds.ArcOsNotCompatible;
                return;
            }

            var intelGraphicsDriver = new IntelGraphicsDriver();
            // Support is tested before enablement, so a driver without support never produces the
            // NotEnabled message.
            if (intelGraphicsDriver.CheckResizableBarStatus(
                out var isSupported,
                out var isEnabled,
                out var errorCode))
            {
                if (!isSupported)
                {
                    output.ShowMessage = true;
                    output.MessageId = MessageIds.ArcDriverResizableBarNotSupported;
                }
                else if (!isEnabled)
                {
                    output.ShowMessage = true;
                    output.MessageId = MessageIds.ArcDriverResizableBarNotEnabled;
                }
            }
            else
            {
                // With no driver answer, legacy BIOS boot is reported first. In UEFI mode the
                // result falls back to resizable BAR not enabled.
                var firmware = new Firmware();
                if (!firmware.IsRunningInUefiMode())
                {
                    output.ShowMessage = true;
                    output.MessageId = MessageIds.ArcNotRunningInUefiMode;
                }
                else
                {
                    output.ShowMessage = true;
                    output.MessageId = MessageIds.ArcResizableBarNotEnabled;
                }
            }
        }

        private void DetectWithoutArc(DSACustomDetection.ArcDetect.Output output, AvailableDevices availableDevices, string oemName)
        {
            var formFactor = new FormFactor();
            // Mobile systems get only the form-factor flag, with no message and no further checks.
            if (formFactor.IsMobile())
            {
                output.IsMobileFormFactor = true;
                return;
            }

            var processor = new Processor(Config);
            var isIntelProcessor = processor.IsIntelProcessor(out var vendor, out var brand, out var family, out var model);
            // The vendor is recorded even when it is not Intel, so the output shows what was
            // found.
            output.ProcessorVendor = vendor;

            if (!isIntelProcessor)
            {
                output.ShowMessage = true;
                output.MessageId = MessageIds.AlternateIntelProcessorRequired;
                return;
            }

            var chipset = new Chipset(Config, availableDevices);
            // This runs before the general chipset lookup, so a 600-series system returns here and
            // never reaches the OEM table.
            var is12thGenChipset = chipset.Is12thGenChipset(out var matchedChipsetDevices);
            if (is12thGenChipset)
            {
                output.ChipsetDevices =
                    matchedChipsetDevices.Select(o => o.Description)
                        .ToList();
                output.ShowMessage = true;
                output.MessageId = MessageIds.ArcResizableBarNotSupported_12thGenChipset;
                return;
            }

            // Check OEM specific configuration
            Config.OemCompatibilityConfig oemCompatibilityConfig = null;
            // OEM names must be unique ignoring case, because SingleOrDefault throws when two
            // entries match. A blank or unknown name leaves this null.
            if (!string.IsNullOrWhiteSpace(oemName))
            {
                oemCompatibilityConfig =
                    Config.OemCompatibility.SingleOrDefault(o => 0 == string.Compare(o.Name, oemName, true));
            }

            // This replaces the 600-series result with the first matching family in config order.
            var isSupportedChipset = chipset.IsSupportedChipset(
                out matchedChipsetDevices,
                out var chipsetSeries,
                out var isDesktop);
            if (isSupportedChipset)
            {
                output.ChipsetDevices =
                    matchedChipsetDevices.Select(o => o.Description)
                        .ToList();
                // A non-desktop match ends with only the chipset descriptions set. When no family
                // matches, nothing further is set.
                if (isDesktop)
                {
                    Config.ReBarSupported? oemRebarSupportedSetting = null;
                    if (null != oemCompatibilityConfig &&
                        !string.IsNullOrWhiteSpace(chipsetSeries))
                    {
                        // The series match ignores case, and each OEM's series must be unique. For
                        // example, an OEM entry with series "A" set to Partial and a detected
                        // series "a" gives ArcResizableBarPartiallySupported.
                        oemRebarSupportedSetting = oemCompatibilityConfig.ChipsetCompatibility
                            .SingleOrDefault(o => 0 == string.Compare(o.Series, chipsetSeries, true))?.ReBarSupported;
                    }

                    // A missing OEM entry, a missing series entry or a blank series all end in
                    // ArcResizableBarRequired, the same message as Never.
                    if (null != oemRebarSupportedSetting)
                    {
                        switch (oemRebarSupportedSetting)
                        {
                            case Config.ReBarSupported.No:
                                output.ShowMessage = true;
                                output.MessageId = MessageIds.ArcResizableBarNotSupported;
                                break;

                            case Config.ReBarSupported.Partial:
                                output.ShowMessage = true;
                                output.MessageId = MessageIds.ArcResizableBarPartiallySupported;
                                break;

                            case Config.ReBarSupported.Yes:
                                output.ShowMessage = true;
                                output.MessageId = MessageIds.ArcResizableBarSupported;
                                break;

                            case Config.ReBarSupported.Never:
                            default:
                                output.ShowMessage = true;
                                output.MessageId = MessageIds.ArcResizableBarRequired;
                                break;
                        }
                    }
                    else
                    {
                        output.ShowMessage = true;
                        output.MessageId = MessageIds.ArcResizableBarRequired;
                    }
                }
            }
        }
    }
}
