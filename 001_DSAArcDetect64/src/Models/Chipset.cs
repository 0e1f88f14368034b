/*
 * Matches configured Intel chipset families against the shared device snapshot. IsSupportedChipset
 * walks IntelChipsets in config order and stops at the first family with any matching device. It
 * reports that family's Name as the series and whether any matched entry is flagged Desktop.
 * Is12thGenChipset checks only the family whose Name is exactly "600". Both use the chipset
 * overload of IsAnyDevicePresent, which ignores presence flags.
 */
using System.Collections.Generic;
using System.Linq;
using DSACoreInterop;

namespace DSAArcDetect64.Models
{
    public class Chipset
    {
        protected AvailableDevices AvailableDevices { get; set; }
        protected Config Config { get; set; }

        private const string Chipset12thGen = "600";

        public Chipset(Config config, AvailableDevices availableDevices)
        {
            this.AvailableDevices = availableDevices;
            this.Config = config;
        }

        /// <summary>
        /// Any chipset from the configured list is present.
        /// </summary>
        public bool IsSupportedChipset(out List<Config.ChipsetDeviceConfig> matchedChipsetDevices,
            out string chipsetSeries, out bool isDesktop)
        {
            matchedChipsetDevices = null;
            chipsetSeries = null;
            isDesktop = false;

            // If no family matches, matchedChipsetDevices keeps the empty list from the last
            // family tried and chipsetSeries stays null. The list is null only when IntelChipsets
            // is empty.
            foreach (var intelChipset in this.Config.IntelChipsets)
            {
                if (this.AvailableDevices.IsAnyDevicePresent(
                    intelChipset.Devices, out matchedChipsetDevices, out var _))
                {
                    chipsetSeries = intelChipset.Name;
                    isDesktop = matchedChipsetDevices.Any(o => o.Desktop);
                    break;
                }
            }

            // A null list makes the lifted comparison null > 0, which evaluates to false.
            return matchedChipsetDevices?.Count > 0;
        }

        public bool Is12thGenChipset(
            out List<Config.ChipsetDeviceConfig> matchedChipsetDevices)
        {
            matchedChipsetDevices = null;

            var chipset12thGen = Config.IntelChipsets.SingleOrDefault(o => o.Name == Chipset12thGen);
            this.AvailableDevices.IsAnyDevicePresent(chipset12thGen.Devices, out matchedChipsetDevices, out var _);
            return matchedChipsetDevices?.Count > 0;
        }

        /// <summary>
        /// Returns true when any device in the list of known devices supports PCIe 4.
        /// </summary>
        private bool DoesDeviceSupportPcie4(List<Device> matchedDevices)
        {
            // Returns true if at least one device reports a maximum link speed of 4 or more. Null
            // or empty input gives false.
            if (matchedDevices?.Count > 0)
            {
                var isPcie4 = false;
                foreach (var device in matchedDevices)
                {
                    if (device.PciExpressMaxLinkSpeed >= 4)
                    {
                        isPcie4 = true;
                    }
                }

                return isPcie4;
            }

            return false;
        }
    }
}
