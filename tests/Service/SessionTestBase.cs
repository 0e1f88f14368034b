/*
 * Builds the simulated computer and its cached configuration data for the session tests. The
 * constructor sets English as the language and registers three PCI devices. Catalog makes a JSON
 * catalog whose two entries match the first two devices by hardware ID. SeedConfiguration zips
 * metadata, client version and catalog into the download cache under the URI the session reads.
 * StartSession runs session startup and waits for it to finish.
 */
using System;
using System.Collections.Generic;
using DSAServiceCore;
using DSAServiceCore.Controllers.Computer;
using DSAServiceCore.Controllers.Configuration;
using DSAServiceCore.Controllers.Session;
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Models;
using Tests.CommonCore;

namespace Tests.Service
{
    /// <summary>
    /// A computer with an outdated graphics driver, an up-to-date audio driver and a device the
    /// catalog does not know, and cached configuration data whose catalog covers the first two.
    /// </summary>
    public abstract class SessionTestBase : TestEnvironment
    {
        /// <summary>
        /// This is the production English URI, so seeded data is what an English session loads.
        /// </summary>
        public static readonly Uri DataUri = ConfigurationDataSourceController.GetConfigurationDataUri(SourceEnvironment.Production, UserLanguage.En);
        public const string Meta = "{\"DataVersion\":\"1.0\",\"Created\":\"2026-11-01T00:00:00\"}";

        /// <summary>
        /// Catalog reads this field each time it is called, so the catalog and the tests comparing
        /// against it use the same URL.
        /// </summary>
        protected string DownloadUrl = "https://downloadmirror.intel.com/28461/graphics.exe";

        protected SessionTestBase()
        {
            Settings.SaveIntSetting(SettingsReadController.LANGUAGE_SETTING_NAME, (int)LanguageSetting.En);
            // The vendor and device numbers here are the hex values in the catalog's HardwareIds.
            // The third device's vendor appears in no entry, and it has no driver.
            new FakeDeviceTree()
                .Pci("0000:03:00.0", 0x8086, 0x56A0, 0x030000, driver: "i915", driverVersion: "31.0.101.4000")
                .Pci("0000:00:1f.3", 0x8086, 0x7A50, 0x040300, driver: "snd_hda_intel", driverVersion: "10.0.0.1")
                .Pci("0000:00:14.0", 0x1234, 0x0001, 0x0c0330);
        }

        /// <summary>
        /// Size, hash and install options go only into entry 101. Entry 102's version equals the
        /// installed audio driver version.
        /// </summary>
        protected string Catalog(long size = 1000, string hash = "HASH", string installOptions = "0") =>
            "[{\"Id\":101,\"Name\":\"Graphics Driver\",\"Version\":\"31.0.101.5000\",\"ReleaseDate\":\"2026-10-01\",\"Size\":" + size +
            ",\"Description\":\"New graphics driver\",\"HardwareIds\":[\"VEN_8086&DEV_56A0\"],\"DownloadUrl\":\"" + DownloadUrl +
            "\",\"FileHash\":\"" + hash + "\",\"InstallOptions\":\"" + installOptions + "\",\"Category\":\"Graphics\"}," +
            "{\"Id\":102,\"Name\":\"Audio Driver\",\"Version\":\"10.0.0.1\",\"HardwareIds\":[\"VEN_8086&DEV_7A50\"],\"DownloadUrl\":\"https://downloadmirror.intel.com/audio.exe\",\"Category\":\"Audio\"}]";

        protected static void SeedConfiguration(string meta, string clientVersion, string catalog)
        {
            // The current time as the cache timestamp makes the entry fresh.
            DsaApp.DownloadCache.UpdateCache(DataUri, ConfigurationDataTests.Zip(new Dictionary<string, string>
            {
                { "meta.json", meta },
                { "client-version.json", "{\"LatestClientVersion\":\"" + clientVersion + "\"}" },
                { PersistentSession.CATALOG_FILENAME, catalog }
            }), DateTimeOffset.UtcNow);
        }

        protected static void StartSession()
        {
            PersistentSession.GetInstance().OnStart(new SettingsController(), new Version(1, 2, 3, 4), Global.Localization, Global.Logging).Wait();
        }
    }
}
