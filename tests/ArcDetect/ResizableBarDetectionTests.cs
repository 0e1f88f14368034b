/*
 * Checks which message the resizable-BAR detection picks from a faked PCI and firmware tree, the
 * Windows version values in the registry and an optional OEM name. The constructor copies the
 * shipped Rebar.json into a fresh folder and makes that folder the current directory. It also
 * deletes the Windows version key, so each test starts with no version until Windows10 writes one.
 * Dispose restores the earlier directory. Each test builds a FakeDeviceTree before calling Detect,
 * because building the tree points DSA_DEVICE_ROOT at its files.
 */
using System;
using System.IO;
using DSAArcDetect64;
using DSACustomDetection.ArcDetect;
using Intel.DSA.CommonCore.Models;
using Microsoft.Win32;
using Xunit;

namespace Tests.ArcDetect
{
    /// <summary>
    /// Runs the detection in a working folder that holds the shipped Rebar.json.
    /// </summary>
    public class ResizableBarDetectionTests : TestEnvironment, IDisposable
    {
        private const int Intel = 0x8086;
        private const string WindowsVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the directory from
        /// before the constructor switches it.
        /// </summary>
        private readonly string _previousDirectory = Directory.GetCurrentDirectory();

        public ResizableBarDetectionTests()
        {
            string folder = NewFolder();
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Rebar.json"), Path.Combine(folder, "Rebar.json"));
            Directory.SetCurrentDirectory(folder);
            // Passing false makes a missing key no error, so the first test run on a clean machine
            // does not throw.
            Registry.LocalMachine.DeleteSubKeyTree(WindowsVersionKey, false);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_previousDirectory);
        }

        /// <summary>
        /// Detect hands back its result through an out parameter; this helper returns it so tests
        /// can chain on it. A null OEM is the same as passing no OEM name.
        /// </summary>
        private static Output Detect(string oem = null)
        {
            new ResizableBarDetection().Detect(out Output output, oem);
            return output;
        }

        /// <summary>
        /// Writes major 10 and minor 0 as DWORDs, the only Windows version the tests set up.
        /// </summary>
        private static void Windows10()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(WindowsVersionKey))
            {
                key.SetValue("CurrentMajorVersionNumber", 10, RegistryValueKind.DWord);
                key.SetValue("CurrentMinorVersionNumber", 0, RegistryValueKind.DWord);
            }
        }

        [Fact]
        public void AFailedDriverQueryOnArcGivesTheFirmwareModeMessage()
        {
            // The Arc device has no class, resource or resize files. The test moves through three
            // states on the same tree: with no Windows version the OS is not compatible, with
            // Windows 10 but no efi folder it is not UEFI, and adding that folder gives the plain
            // not-enabled message.
            var tree = new FakeDeviceTree().Pci("0000:03:00.0", Intel, 0x56A0);
            Output output = Detect();
            Assert.True(output.ArcPresent);
            Assert.Equal(new[] { "VEN_8086&DEV_56A0" }, output.FoundDeviceIds);
            Assert.Equal(MessageIds.ArcOsNotCompatible, output.MessageId);

            Windows10();
            Assert.Equal(MessageIds.ArcNotRunningInUefiMode, Detect().MessageId);
            tree.Uefi();
            Assert.Equal(MessageIds.ArcResizableBarNotEnabled, Detect().MessageId);
        }

        [Fact]
        public void TheDriverAnswerDecidesTheArcMessage()
        {
            Windows10();
            // The first resource line runs from 0x0 to 0x0fffffff, a 256 MiB region. The later
            // call on the same address rewrites the files with a range ending at 0x1fffffff (512
            // MiB) and another resize value, which turns the message off.
            var tree = new FakeDeviceTree().Pci("0000:03:00.0", Intel, 0x56A0, 0x030000, "0x00000000 0x0fffffff 0x0\n", "0x0000000000000f00");
            Output output = Detect();
            Assert.True(output.ShowMessage);
            Assert.Equal(MessageIds.ArcDriverResizableBarNotEnabled, output.MessageId);

            tree.Pci("0000:03:00.0", Intel, 0x56A0, 0x030000, "0x00000000 0x1fffffff 0x0\n", "0x0000000000000001");
            Assert.False(Detect().ShowMessage);
        }

        [Fact]
        public void A600SeriesChipsetIsNotSupported()
        {
            // The test expects only chipset 0x7A84 at 00:1f.0 to be named "Intel Z690 Chipset" and
            // marked unsupported, with no Arc device present.
            new FakeDeviceTree().Pci("0000:00:1f.0", Intel, 0x7A84);
            Output output = Detect();
            Assert.False(output.ArcPresent);
            Assert.Equal(MessageIds.ArcResizableBarNotSupported_12thGenChipset, output.MessageId);
            Assert.Equal(new[] { "Intel Z690 Chipset" }, output.ChipsetDevices);
        }

        [Fact]
        public void TheOemEntryDecidesTheChipsetMessage()
        {
            // With the same chipset, only the OEM "exampleoem" gives the partial-support message.
            // Another name, or no name, falls back to the required message.
            new FakeDeviceTree().Pci("0000:00:1f.0", Intel, 0x7A04);
            Assert.Equal(MessageIds.ArcResizableBarPartiallySupported, Detect("exampleoem").MessageId);
            Assert.Equal(MessageIds.ArcResizableBarRequired, Detect("OtherOEM").MessageId);
            Assert.Equal(MessageIds.ArcResizableBarRequired, Detect().MessageId);
        }

        [Fact]
        public void AnotherProcessorVendorIsRecorded()
        {
            // The faked cpuinfo lists this vendor for processor 0 and "Other" for processor 1, so
            // the recorded vendor must come from the first entry. It must also appear in the
            // serialized JSON.
            new FakeDeviceTree("AuthenticAMD").Pci("0000:00:1f.0", Intel, 0x7A04);
            Output output = Detect();
            Assert.Equal(MessageIds.AlternateIntelProcessorRequired, output.MessageId);
            Assert.Equal("AuthenticAMD", output.ProcessorVendor);
            Assert.Contains("\"ProcessorVendor\":\"AuthenticAMD\"", output.SerializeToJson());
        }

        [Fact]
        public void AMobileSystemGetsNoMessage()
        {
            // A battery entry marks the system as mobile. That suppresses the message even with
            // the chipset that otherwise reports as unsupported.
            new FakeDeviceTree().Battery().Pci("0000:00:1f.0", Intel, 0x7A84);
            Output output = Detect();
            Assert.True(output.IsMobileFormFactor);
            Assert.False(output.ShowMessage);
        }
    }
}
