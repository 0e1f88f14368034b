/*
 * Runs record 101 through download and install, both through External with session id 1 and
 * directly on the PersistentSession singleton. The files come from a mirror that MirrorFixture
 * shares across the class. StartWith points the download URL at a mirror file, seeds configuration
 * with a catalog built from the file's size, a hash and install options, and starts the session.
 * Work continues in the background, so tests poll with WaitFor until a status settles. Downloads
 * land in Downloads under the DSA directory as "101_" plus the mirror file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DSAExternalService;
using DSAServiceCore.Controllers.Session;
using DSAServiceCore.Models;
using DSAServiceCore.WcfModels;
using Intel.DSA.CommonCore.Models;
using Xunit;
using RestDownloadStatus = DSARestService.ClientModels.DownloadStatus;

namespace Tests.Service
{
    public class DownloadInstallTests : SessionTestBase, IClassFixture<MirrorFixture>
    {
        private readonly MirrorFixture _mirror;
        private readonly External _external = new External();
        /// <summary>
        /// The session is always taken from GetInstance, so the direct calls and External act on
        /// the same state.
        /// </summary>
        private static PersistentSession Session => PersistentSession.GetInstance();

        public DownloadInstallTests(MirrorFixture mirror)
        {
            _mirror = mirror;
        }

        private void StartWith(string file, string installOptions = "0", string hash = "HASH")
        {
            DownloadUrl = _mirror.Url(file);
            // A file missing from the mirror gets size 0 in the catalog.
            long size = File.Exists(Path.Combine(_mirror.Files, file)) ? new FileInfo(Path.Combine(_mirror.Files, file)).Length : 0;
            SeedConfiguration(Meta, "1.2.3.4", Catalog(size, hash, installOptions));
            StartSession();
        }

        /// <summary>
        /// Polls up to 300 times, 100 ms apart, about 30 seconds in all. It returns the last value
        /// even when not done, so the assertions that follow fail and show the stuck status.
        /// </summary>
        private static T WaitFor<T>(Func<T> read, Func<T, bool> done)
        {
            T value = read();
            for (int i = 0; i < 300 && !done(value); i++)
            {
                Thread.Sleep(100);
                value = read();
            }
            return value;
        }

        /// <summary>
        /// The download is taken as settled once it is neither queued nor downloading. Single
        /// requires exactly one record in session 1's progress.
        /// </summary>
        private RestDownloadStatus Download() => WaitFor(() => _external.DownloadProgress(1).Single(), s => s.Status != (int)DownloadState.Queued && s.Status != (int)DownloadState.Downloading);

        private string DownloadedFile(string file) => Path.Combine(DsaDirectory, "Downloads", "101_" + file);

        [Fact]
        public void AnUpdateIsDownloadedAndInstalledThroughExternal()
        {
            StartWith("installer.exe", hash: "CATALOGHASH");
            _external.StartDownload(1, new List<uint> { 101 });
            RestDownloadStatus download = Download();

            byte[] served = File.ReadAllBytes(Path.Combine(_mirror.Files, "installer.exe"));
            // Comparing tuples checks the id, the final state and the byte count in one assertion;
            // the count must equal the served file's length.
            Assert.Equal((101u, (int)DownloadState.Downloaded, (ulong)served.Length), (download.Id, download.Status, download.BytesDownloaded));
            Assert.Equal(served, File.ReadAllBytes(DownloadedFile("installer.exe")));

            InstallDetail detail = Session.GetInstallDetail(101);
            // FileHash is the value from the catalog, while FileHashSha1 below is computed from
            // the bytes actually served.
            Assert.Equal((DownloadedFile("installer.exe"), "CATALOGHASH", (long)served.Length, "0"), (detail.FileName, detail.FileHash, detail.FileSize, detail.InstallOptions));
            Assert.Equal(Intel.DSA.CommonCore.Controllers.Network.SecurityController.CalculateDsaHash(served), detail.FileHashSha1);
            // The hardware id is built from the subsystem device (5678) followed by the subsystem
            // vendor (1234) and the revision (08), as FakeDeviceTree writes them.
            Assert.Equal("PCI\\VEN_8086&DEV_56A0&SUBSYS_56781234&REV_08", detail.FirstHardwareId);

            _external.StartInstall(1, new List<uint> { 101 });
            // The install is taken as settled once its status leaves Unstarted and Installing.
            var install = WaitFor(() => _external.InstallProgress(1).Single(), s => s.Status == (int)InstallationStatus.Unstarted || s.Status == (int)InstallationStatus.Installing ? false : true);
            Assert.Equal((101u, (int)InstallationStatus.Success), (install.Id, install.Status));
        }

        [Fact]
        public void AFailingInstallerEndsFailed()
        {
            // The test expects install options "5" to end the installer run as Failed. It drives
            // the session directly, with int ids, instead of going through External.
            StartWith("installer.exe", installOptions: "5");
            Session.StartDownloads(new List<int> { 101 }, false);
            Download();
            Session.StartInstalls(new List<int> { 101 }, InstallMode.Default, false);
            Assert.Equal(InstallationStatus.Failed, WaitFor(() => Session.GetInstallProgressExternalApi().Result[101].Status, s => s == InstallationStatus.Failed || s == InstallationStatus.Success));
        }

        [Fact]
        public void AHashMismatchFailsAndLeavesNoFile()
        {
            File.WriteAllText(Path.Combine(_mirror.Files, "tampered.exe"), "tampered content");
            // The sidecar digest does not match the content, so the download must fail. No file is
            // left behind, and the record has no install detail.
            File.WriteAllText(Path.Combine(_mirror.Files, "tampered.exe.sha1"), "0000000000000000000000000000000000000000");
            StartWith("tampered.exe");
            _external.StartDownload(1, new List<uint> { 101 });

            Assert.Equal((int)DownloadState.Failed, Download().Status);
            Assert.False(File.Exists(DownloadedFile("tampered.exe")));
            Assert.Throws<ArgumentException>(() => Session.GetInstallDetail(101));
        }

        [Fact]
        public void ACancelledDownloadLeavesNoFile()
        {
            using (var big = File.Create(Path.Combine(_mirror.Files, "big.exe")))
            {
                // SetLength makes a 64 MiB file without writing data. Its size lets the cancel
                // arrive before the download can finish.
                big.SetLength(64L * 1024 * 1024);
            }
            StartWith("big.exe");
            _external.StartDownload(1, new List<uint> { 101 });
            _external.CancelDownload(1, 101);

            Assert.Equal((int)DownloadState.Cancelled, Download().Status);
            Assert.False(File.Exists(DownloadedFile("big.exe")));
        }

        [Fact]
        public void UnknownOrNotDownloadedIdsAreRefusedWithTheirParameter()
        {
            StartWith("installer.exe");
            // ParamName separates the list calls ("recordIds") from the single-record calls
            // ("recordId"). An unknown id 999 is refused, and installing or cancelling the install
            // of 101 is refused while it is not yet downloaded.
            Assert.Equal("recordIds", Assert.Throws<ArgumentException>(() => _external.StartDownload(1, new List<uint> { 999 })).ParamName);
            Assert.Equal("recordId", Assert.Throws<ArgumentException>(() => _external.CancelDownload(1, 999)).ParamName);
            Assert.Equal("recordIds", Assert.Throws<ArgumentException>(() => _external.StartInstall(1, new List<uint> { 101 })).ParamName);
            Assert.Equal("recordId", Assert.Throws<ArgumentException>(() => _external.CancelInstall(1, 101)).ParamName);
        }
    }
}
