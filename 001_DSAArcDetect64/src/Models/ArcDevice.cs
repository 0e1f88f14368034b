/*
 * Reports whether any hardware ID from the config's ArcDevices list matches a device. The search
 * runs on a shared AvailableDevices snapshot, which must already be enumerated.
 */
using System.Collections.Generic;

namespace DSAArcDetect64.Models
{
	public class ArcDevice
	{
        protected AvailableDevices AvailableDevices { get; set; }
        protected Config Config { get; set; }

        public ArcDevice(Config config, AvailableDevices availableDevices)
        {
            this.AvailableDevices = availableDevices;
            this.Config = config;
        }

        /// <summary>
        /// Checks for the presence of any Arc device
        /// </summary>
        public bool IsArcDevicePresent(out List<string> matchedDeviceIds)
        {
            // This calls the string overload, so only devices whose IsPresent is set can match.
            this.AvailableDevices.IsAnyDevicePresent(this.Config.ArcDevices, out matchedDeviceIds, out var _);
            return matchedDeviceIds.Count > 0;
        }
	}
}
