/*
 * Tests the configuration-data source controller against an in-memory zip, so no network is used.
 * It also tests the static builders that map an environment and a language or version to a URI.
 * Zip builds the archive from name and content pairs, and Source wraps it in a ZipController. The
 * tests then check version support, the client version read from client-version.json and file
 * lookup by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using DSAServiceCore.Controllers;
using DSAServiceCore.Controllers.Configuration;
using Intel.DSA.CommonCore.Models;
using Xunit;

namespace Tests.CommonCore
{
    public class ConfigurationDataTests
    {
        /// <summary>
        /// leaveOpen is true so the MemoryStream survives disposing the archive. The archive must
        /// be disposed before ToArray, because disposal writes the zip directory. Without that, the
        /// bytes would not open as a zip.
        /// </summary>
        public static byte[] Zip(IDictionary<string, string> files)
        {
            using (var stream = new MemoryStream())
            {
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    foreach (var file in files)
                    {
                        // UTF-8 without a byte order mark keeps entry contents byte-equal to the
                        // given strings, so GetFile can be compared with "{}".
                        using (var writer = new StreamWriter(zip.CreateEntry(file.Key).Open(), new UTF8Encoding(false)))
                        {
                            writer.Write(file.Value);
                        }
                    }
                }
                return stream.ToArray();
            }
        }

        private static ConfigurationDataSourceController Source(IDictionary<string, string> files)
        {
            return new ConfigurationDataSourceController(new ZipController(new MemoryStream(Zip(files))), new Uri("https://config.example/data/en-us"));
        }

        [Fact]
        public void SupportedDataGivesTheClientVersionAndFiles()
        {
            var source = Source(new Dictionary<string, string>
            {
                { "meta.json", "{\"DataVersion\":\"1.0\"}" },
                { "client-version.json", "{\"LatestClientVersion\":\"1.2.3.4\"}" },
                { "Rebar.json", "{}" }
            });

            // DataVersion 1.0 is accepted. The lookup uses "rebar.json" while the entry is
            // "Rebar.json", so the test relies on name matching that ignores case.
            Assert.True(source.DoesClientSupportDataVersion().Result);
            Assert.Equal(new Version(1, 2, 3, 4), source.GetCurrentDsaClientVersion().Result);
            Assert.Equal("{}", source.GetFile("rebar.json"));
        }

        [Fact]
        public void OtherOrMissingDataVersionsAreUnsupported()
        {
            // Version 2.0 is refused, and a zip with no meta.json is refused rather than throwing.
            // A missing file throws a plain Exception with the name in its message. Three bytes
            // that are not a zip make the ZipController constructor throw.
            Assert.False(Source(new Dictionary<string, string> { { "meta.json", "{\"DataVersion\":\"2.0\"}" } }).DoesClientSupportDataVersion().Result);
            var empty = Source(new Dictionary<string, string>());
            Assert.False(empty.DoesClientSupportDataVersion().Result);
            Assert.Equal("missing.json does not exist", Assert.Throws<Exception>(() => empty.GetFile("missing.json")).Message);
            Assert.Throws<Exception>(() => new ZipController(new MemoryStream(new byte[] { 1, 2, 3 })));
        }

        [Fact]
        public void EachEnvironmentHasItsHost()
        {
            // Production maps to the config host, Qa2 to config-qa and Staging to config-preprod.
            // Data URIs end in a language and region, such as fr-fr; installer URIs end in the
            // full four-part version.
            Assert.Equal("https://config.example/data/en-us", ConfigurationDataSourceController.GetConfigurationDataUri(SourceEnvironment.Production, UserLanguage.En).ToString());
            Assert.Equal("https://config-qa.example/data/fr-fr", ConfigurationDataSourceController.GetConfigurationDataUri(SourceEnvironment.Qa2, UserLanguage.Fr).ToString());
            Assert.Equal("https://config-preprod.example/installer/1.2.3.4", ConfigurationDataSourceController.GetConfigurationInstallerUri(SourceEnvironment.Staging, new Version(1, 2, 3, 4)).ToString());
        }
    }
}
