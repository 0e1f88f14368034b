/*
 * Tests the ArcDetect program. Two tests start DSAArcDetect64.exe under mono, with a fresh working
 * folder holding a copy of Rebar.json, and read its standard output lines. The third runs
 * VerboseOutput in process and captures Console.Out. The fake device tree adds one PCI device with
 * the Intel vendor ID 0x8086, so detection has a chipset to find.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using DSAArcDetect64.Output;
using DSAServiceCore;
using Tests.CommonCore;
using Xunit;

namespace Tests.ArcDetect
{
    public class ProgramTests : TestEnvironment, IDisposable
    {
        private readonly string _folder = NewFolder();
        private readonly string _previousDirectory = Directory.GetCurrentDirectory();

        public ProgramTests()
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Rebar.json"), Path.Combine(_folder, "Rebar.json"));
            new FakeDeviceTree().Pci("0000:00:1f.0", 0x8086, 0x7A04);
        }

        public void Dispose()
        {
            // The cache test makes the test folder the current directory for the whole process, so
            // it is put back after each test.
            Directory.SetCurrentDirectory(_previousDirectory);
        }

        private string[] RunProgram(string arguments)
        {
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DSAArcDetect64.exe")}\" {arguments}")
            {
                WorkingDirectory = _folder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // MONO_IOMAP=all makes mono ignore case and backslashes when it maps file paths.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Empty entries are dropped, so the trailing newline does not add a blank last
                // line.
                return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        [Fact]
        public void JsonPrintsTheDetectionAfterABadUriMessage()
        {
            // An invalid URI is reported on the first line, and detection still runs. It prints
            // one JSON line with the chipset taken from the local Rebar.json.
            string[] lines = RunProgram("json ::bad ExampleOEM");
            Assert.Equal("::bad is not a valid URI.", lines[0]);
            using (JsonDocument json = JsonDocument.Parse(lines[1]))
            {
                Assert.Equal(2009, json.RootElement.GetProperty("MessageId").GetInt32());
                Assert.Equal("Intel Z790 Chipset", json.RootElement.GetProperty("ChipsetDevices")[0].GetString());
            }
        }

        [Fact]
        public void NoOrAnUnknownModeGivesTheUsage()
        {
            // An empty command line and a mode other than verbose or json both print only the
            // usage line.
            Assert.Equal(new[] { "Usage [verbose|json] [data uri]" }, RunProgram(""));
            Assert.Equal(new[] { "Usage [verbose|json] [data uri]" }, RunProgram("xml"));
        }

        [Fact]
        public void VerboseReadsRebarJsonFromTheCachedConfigurationZip()
        {
            // A random URI keeps this cache entry apart from other runs.
            var cached = new Uri("https://config.example/data/" + Guid.NewGuid().ToString("N"));
            // The cached copy renames the chipset, so the first assertion proves that Rebar.json
            // came from the cached zip.
            string rebar = File.ReadAllText(Path.Combine(_folder, "Rebar.json")).Replace("Intel Z790 Chipset", "Cached Z790 Chipset");
            DsaApp.DownloadCache.UpdateCache(cached, ConfigurationDataTests.Zip(new Dictionary<string, string> { { "Rebar.json", rebar } }), DateTimeOffset.UtcNow);
            Directory.SetCurrentDirectory(_folder);

            Assert.Contains("Supported Chipset: True (Cached Z790 Chipset) - Desktop: True", Verbose(cached));
            // This URI has no cache entry, so the program falls back to the Rebar.json in the
            // current folder. That is why the folder is made current.
            Assert.Contains("Supported Chipset: True (Intel Z790 Chipset) - Desktop: True", Verbose(new Uri("https://config.example/data/none")));
        }

        private static string Verbose(Uri dataUri)
        {
            TextWriter console = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                new VerboseOutput(dataUri, "ExampleOEM").RunDetection();
            }
            finally
            {
                // Restored in finally, so a failing detection does not leave later code writing
                // into this writer.
                Console.SetOut(console);
            }
            return writer.ToString();
        }
    }
}
