using System;
using System.IO;
using System.Linq;
using DSAServiceCore;
using SelfUpdateResult = DSAServiceCore.Models.SelfUpdateResult;
using DSAUpdateCommunicationService;
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Helpers;
using Xunit;

namespace Tests.Service
{
    /// <summary>
    /// The update service's WCF operations, as its host runs them.
    /// </summary>
    public class UpdateServiceTests : SessionTestBase
    {
        public UpdateServiceTests()
        {
            Common.DsaVersion = new Version(1, 2, 3, 4);
        }

        [Fact]
        public void SelfUpdateComparesTheRunningVersionWithTheCachedConfigurationData()
        {
            DsaApp.DownloadCache.RemoveEntry(DataUri);
            // With no cached configuration data, there is no server version to compare with.
            Assert.Equal(SelfUpdateResult.FailedToGetServerVersion, new Update().SelfUpdate());

            SeedConfiguration(Meta, "1.2.3.4", Catalog());
            // An equal version needs no update.
            Assert.Equal(SelfUpdateResult.NoUpdateNeeded, new Update().SelfUpdate());

            // The installer comes from the configuration host, which no download accepts here.
            SeedConfiguration(Meta, "1.3.0.0", Catalog());
            Assert.Equal(SelfUpdateResult.FailedToDownloadFile, new Update().SelfUpdate());
        }

        [Fact]
        public void RestartLoggingLogsInTheConfiguredFolder()
        {
            var previous = Global.Logging;
            // Global.Logging is shared static state, so it is swapped here and put back in
            // finally.
            Global.Logging = new LoggingController(true);
            try
            {
                new Update().RestartLogging();
                Assert.True(Global.Logging.IsActive);
                Global.Logging.TraceInformation("after restart", GetType());
                // The logger is disposed before the file is read.
                Global.Logging.Dispose();
                // Single requires exactly one UpdateService log in this test's Logs/Service
                // folder.
                string log = Directory.GetFiles(Path.Combine(DsaDirectory, "Logs", "Service"), "UpdateService*.log").Single();
                Assert.Contains("after restart", File.ReadAllText(log));
            }
            finally
            {
                Global.Logging = previous;
            }
        }
    }
}
