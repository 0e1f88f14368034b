/*
 * Plain data model for the Rebar.json settings, filled by System.Text.Json from a UTF-8 stream
 * with case-insensitive property names. The nested classes describe chipset families, their device
 * IDs and per-OEM resizable BAR support by chipset series.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace DSAArcDetect64.Models
{
    public class Config
    {
        public List<string> ArcDevices { get; set; }

        public List<ChipsetConfig> IntelChipsets { get; set; }

        public List<OemCompatibilityConfig> OemCompatibility { get; set; }

        public static Config LoadFromJsonStream(Stream utf8Stream)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, };
            // Blocks the calling thread until deserialization finishes. A JSON null literal yields
            // a null Config.
            var config = JsonSerializer.DeserializeAsync<Config>(utf8Stream, options).Result;
            return config;
        }

        /// <summary>
        /// How the OEM reports Resizable Bar support
        /// </summary>
        public enum ReBarSupported
        {
            Never,
            No,
            Partial,
            Yes
        }

        public class OemCompatibilityConfig
        {
            public string Name { get; set; }
            public List<OemChipsetCompatibilityConfig> ChipsetCompatibility { get; set; }
        }

        public class OemChipsetCompatibilityConfig
        {
            public string Series { get; set; }
            public ReBarSupported ReBarSupported { get; set; }
        }

        public class ChipsetConfig
        {
            public string Name { get; set; }
            public List<ChipsetDeviceConfig> Devices { get; set; }
        }

        public class ChipsetDeviceConfig
        {
            public string Description { get; set; }
            public string DeviceId { get; set; }
            public bool Desktop { get; set; }
        }
    }
}
