/*
 * Holds one snapshot of system devices and tests it against lists of known IDs. EnumerateDevices
 * fills the snapshot and must run before either IsAnyDevicePresent overload, because Devices is
 * only assigned there. Later queries reuse the same snapshot until it is enumerated again. Both
 * overloads scan devices in parallel. A known ID matches when it occurs anywhere inside a device's
 * hardware ID, ignoring case. Distinct matches are collected under one shared lock.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DSACoreInterop;

namespace DSAArcDetect64.Models
{
    public class AvailableDevices
    {
        protected DeviceEnumerator DeviceEnumerator { get; set; }
        protected List<Device> Devices { get; set; }

        /// <summary>
        /// Guards the result lists that parallel iterations append to, and is shared by both
        /// overloads.
        /// </summary>
        private object _lock = new object();

        public AvailableDevices()
        {
            this.DeviceEnumerator = new DeviceEnumerator();
        }

        /// <summary>
        /// Replaces the whole snapshot, so every holder of this instance sees the new list on its
        /// next query.
        /// </summary>
        public void EnumerateDevices()
        {
            this.Devices = this.DeviceEnumerator.EnumerateDevices();
        }

        /// <summary>
        /// Returns true when any device in the list of known Ids is found
        /// to be present on the system.
        /// </summary>
        public bool IsAnyDevicePresent(List<Config.ChipsetDeviceConfig> knownDevices,
            out List<Config.ChipsetDeviceConfig> matchedChipsetDevices, out List<Device> matchedDevices)
        {
            // The order of results follows parallel scheduling and can differ between runs. Unlike
            // the string overload, this one does not check the device's IsPresent flag.
            var _matchedChipsetDevices = new List<Config.ChipsetDeviceConfig>();
            var _matchedDevices = new List<Device>();

            Parallel.ForEach(this.Devices, device =>
            {
                foreach (var hardwareId in device.HardwareIds)
                {
                    foreach (var knownDevice in knownDevices)
                    {
                        // This is a substring test, so a known ID "abc" matches a hardware ID
                        // "X\ABC&Y".
                        if (hardwareId.IndexOf(knownDevice.DeviceId, System.StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            lock (_lock)
                            {
                                // ChipsetDeviceConfig has no equality override, so Contains
                                // compares references and deduplicates per config entry, not per
                                // DeviceId text.
                                if (!_matchedChipsetDevices.Contains(knownDevice))
                                {
                                    _matchedChipsetDevices.Add(knownDevice);
                                }

                                if (!_matchedDevices.Contains(device))
                                {
                                    _matchedDevices.Add(device);
                                }
                            }
                        }
                    }
                }
            });

            matchedChipsetDevices = _matchedChipsetDevices;
            matchedDevices = _matchedDevices;
            return _matchedChipsetDevices.Count > 0;
        }

        public bool IsAnyDevicePresent(List<string> knownDevices, out List<string> matchedDeviceIds,
            out List<Device> matchedDevices)
        {
            var _matchedDeviceIds = new List<string>();
            var _matchedDevices = new List<Device>();

            Parallel.ForEach(this.Devices, device =>
            {
                foreach (var hardwareId in device.HardwareIds)
                {
                    foreach (var knownDevice in knownDevices)
                    {
                        // Both conditions must hold, so a matching device whose IsPresent is false
                        // is skipped.
                        if (hardwareId.IndexOf(knownDevice, System.StringComparison.OrdinalIgnoreCase) != -1
                            && device.IsPresent
                            )
                        {
                            lock (_lock)
                            {
                                if (!_matchedDeviceIds.Contains(knownDevice))
                                {
                                    _matchedDeviceIds.Add(knownDevice);
                                }

                                if (!_matchedDevices.Contains(device))
                                {
                                    _matchedDevices.Add(device);
                                }
                            }
                        }
                    }
                }
            });

            // Both out lists are always new, non-null lists, and they are empty when nothing
            // matched.
            matchedDeviceIds = _matchedDeviceIds;
            matchedDevices = _matchedDevices;

            return matchedDeviceIds.Count > 0;
        }
    }
}
