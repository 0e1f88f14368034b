/*
 * Drives the persistent session end to end. Each test seeds configuration data into the download
 * cache, runs StartSession and then reads the outcome through the session, the External API or the
 * REST listener. The session singleton and DsaApp.DownloadCache keep their state from one test to
 * the next. That is why each test seeds or removes the cache entry itself before starting. Runs do
 * not overlap, because the assembly turns off parallel tests.
 */
using System;
using System.Linq;
using System.Net;
using DSAExternalService;
using DSARestService;
using DSARestService.ClientModels;
using DSAServiceCore;
using DSAServiceCore.Controllers.Session;
using DSAServiceCore.Models;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Models;
using Xunit;

namespace Tests.Service
{
    public class ScanTests : SessionTestBase
    {
        /// <summary>
        /// Asks for English results without a forced refresh and blocks on the task.
        /// </summary>
        private static UiData Results() => PersistentSession.GetInstance().GetResults(UserLanguage.En, false).Result;

        [Fact]
        public void DevicesAreMatchedToTheCatalogByHardwareIdAndDriverVersion()
        {
            SeedConfiguration(Meta, "1.2.3.4", Catalog());
            StartSession();
            UiData results = Results();

            // The graphics device matches catalog entry 101, whose version 31.0.101.5000 is newer
            // than the installed 31.0.101.4000, so an update is available. Audio matches entry 102
            // at the same version, so it is up to date with UpdateId 0. The USB device's vendor is
            // in no entry, so it is not applicable.
            DeviceComponent graphics = results.DeviceComponents.Single(d => d.Category == "Graphics");
            Assert.Equal((101, UpdateStatus.UpdateAvailable), (graphics.UpdateId, graphics.UpdateStatus));
            Assert.Contains(graphics.Attributes, a => a.Category == "DriverDetails" && a.Name == "Driver Version" && a.Value == "31.0.101.4000");
            DeviceComponent audio = results.DeviceComponents.Single(d => d.Category == "Audio");
            Assert.Equal((0, UpdateStatus.UpToDate), (audio.UpdateId, audio.UpdateStatus));
            Assert.Equal(UpdateStatus.NotApplicable, results.DeviceComponents.Single(d => d.Category == "USB").UpdateStatus);
            Assert.Equal(new[] { 101 }, results.Updates.Select(u => u.Id));
            Assert.Empty(results.Messages);
            // The date comes from the Created value in Meta.
            Assert.Equal(new DateTime(2026, 11, 1), results.LastUpdatedDate);
            Assert.Contains(results.ComputerComponent.Attributes, a => a.Category == "OperatingSystem" && a.Name == "Version");

            var settings = new SettingsReadController();
            Assert.Equal(1, settings.GetNumberUpdatesAvailable());
            Assert.Equal("101", settings.GetAvailableUpdateIds());
            Assert.True(PersistentSession.GetInstance().StartBrowserOnStartup());
        }

        [Fact]
        public void ExternalListsTheDevicesWithTheirUpdates()
        {
            // The size passed here comes back as the driver's FileSize.
            SeedConfiguration(Meta, "1.2.3.4", Catalog(size: 4242));
            StartSession();
            DetectionResult result = new External().GetProductsAndDownloads("en", "us");

            Assert.True(result.Success);
            // Only the device with an update is listed; the up-to-date and unknown devices are
            // not.
            var device = Assert.Single(result.Devices);
            Assert.Equal((101u, "Graphics", "31.0.101.4000"), (device.Id, device.Category, device.CurrentDriverVersion));
            Assert.Equal(("Graphics Driver", "31.0.101.5000", 4242L, "2026-10-01"), (device.UpdatedDriver.Name, device.UpdatedDriver.Version, device.UpdatedDriver.FileSize, device.UpdatedDriver.ReleaseDate));
            Assert.True(device.UpdatedDriver.IsUpdate && device.UpdatedDriver.UpdateAllowed);
            Assert.Equal(DownloadUrl, device.UpdatedDriver.DownloadUrl);
            Assert.Single(new External().GetDownloads("en", "us").Devices);
        }

        [Fact]
        public void MissingOrStaleConfigurationDataGivesItsMessage()
        {
            // With no cached entry, startup has no configuration data at all.
            DsaApp.DownloadCache.RemoveEntry(DataUri);
            StartSession();
            UiData results = Results();
            Assert.Equal(MessageIds.SessionStartupNoConfigDataNetworkError, results.Messages.Single().Id);
            // The results are serialized through ResponseAdapter and read back with
            // ScanResults.FromJson. The message survives the round trip, and the operating-system
            // data is still filled.
            ScanResults readBack = ScanResults.FromJson(new ResponseAdapter().GetResponse(results).ToString());
            Assert.Equal(MessageIds.SessionStartupNoConfigDataNetworkError, readBack.Messages.Single().Id);
            Assert.NotEmpty(readBack.ThisPc.OperatingSystem);
            Assert.Empty(results.Updates);
            Assert.Equal(0, new SettingsReadController().GetNumberUpdatesAvailable());

            SeedConfiguration(Meta, "1.2.3.4", Catalog());
            var time = new Time();
            // Moving the cache clock eight days ahead makes the just-seeded data stale. The
            // session still uses that data, so one update remains, and a stale-data message is
            // added.
            time.SetDateTime(DateTime.UtcNow.AddDays(8));
            DsaApp.DownloadCache.Time = time;
            try
            {
                StartSession();
            }
            finally
            {
                // The clock is restored even if startup throws, so later tests see the real time.
                DsaApp.DownloadCache.Time = new Time();
            }
            Assert.Equal(MessageIds.SessionStartupStaleConfigDataNetworkError, Results().Messages.Single().Id);
            Assert.Single(Results().Updates);
            // A forced refresh that cannot reach the network falls back to the cached data with
            // its own message.
            Assert.Equal(MessageIds.SessionForceRefreshNetworkErrorFallbackData, PersistentSession.GetInstance().GetResults(UserLanguage.En, true).Result.Messages.Single().Id);

            PersistentSession.GetInstance().OnStop();
            // After OnStop, results only report that the session is not started.
            Assert.Equal(MessageIds.SessionStartupPersistentSessionNotStarted, Results().Messages.Single().Id);
        }

        [Fact]
        public void UnsupportedConfigurationDataIsRefused()
        {
            // A DataVersion of 2.0 is refused and yields no updates. A catalog that is not JSON
            // instead fails while the session populates its data.
            SeedConfiguration("{\"DataVersion\":\"2.0\"}", "1.2.3.4", Catalog());
            StartSession();
            Assert.Equal(MessageIds.SessionStartupInvalidConfigData, Results().Messages.Single().Id);
            Assert.Empty(Results().Updates);

            SeedConfiguration(Meta, "1.2.3.4", "not json");
            StartSession();
            Assert.Equal(MessageIds.SessionStartupPopulateException, Results().Messages.Single().Id);
        }

        [Fact]
        public void IsLatestComparesTheInstalledVersionWithTheConfigurationData()
        {
            Common.BuildKind.SetAssembly(typeof(Assert).Assembly);
            Common.DsaVersion = new Version(1, 2, 3, 4);
            Common.DsaVersionString = "1.2.3.4";

            SeedConfiguration(Meta, "1.2.3.4", Catalog());
            IsLatestResult latest = new External().IsLatest();
            Assert.True(latest.IsLatest);
            Assert.Equal("1.2.3.4", latest.InstalledVersion);

            SeedConfiguration(Meta, "1.3.0.0", Catalog());
            Assert.False(new External().IsLatest().IsLatest);
        }

        [Fact]
        public void TheRestListenerServesTheScanResults()
        {
            SeedConfiguration(Meta, "1.2.3.4", Catalog());
            StartSession();
            var listener = new RestHttpListener();
            Assert.True(listener.StartListening());
            try
            {
                using (var client = new WebClient())
                {
                    ScanResults results = ScanResults.FromJson(client.DownloadString("http://127.0.0.1:28461/scanresults"));
                    Assert.Equal(101, results.AvailableUpdates.Single().Id);
                    Assert.Equal(new[] { "Audio", "Graphics", "USB" }, results.DevicesAndDrivers.Categories.Keys.OrderBy(k => k));
                    Assert.Contains("\"IsLatest\"", client.DownloadString("http://127.0.0.1:28461/islatest"));
                    // An unknown path gives 404. Starting a download for id 999, which is not an
                    // available update, gives 400.
                    var missing = Assert.Throws<WebException>(() => client.DownloadString("http://127.0.0.1:28461/nothing"));
                    Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);
                    var bad = Assert.Throws<WebException>(() => client.UploadString("http://127.0.0.1:28461/download/start", "[999]"));
                    Assert.Equal(HttpStatusCode.BadRequest, ((HttpWebResponse)bad.Response).StatusCode);
                }
            }
            finally
            {
                // Stopping in finally frees the port even when an assertion fails.
                listener.StopListening();
            }
        }
    }
}
