/*
 * Hosts the service on the net.tcp address, starts the WebSocket listener, and connects a
 * WebSocket client whose messages go into a queue, all in the constructor. Each test then calls
 * the service through the tray proxy and checks either the stored settings or the next queued
 * message. xUnit builds a new instance for each test and calls Dispose after it, so every test
 * gets its own host, listener and socket. Dispose closes them in reverse order. The second class
 * checks install cleanup against the per-test DSA directory.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.ServiceModel;
using System.Threading;
using DSACommunicationService;
using DSACommunicationServiceProxy;
using DSAServiceCore;
using DSAServiceCore.Controllers.DsaWebClient;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Models;
using Xunit;

namespace Tests.Service
{
    /// <summary>
    /// The Dsa WCF service hosted on net.tcp as the service's App.config hosts it, called through
    /// the tray's proxy, with the WebSocket listener running for the web client's messages.
    /// </summary>
    public class DsaServiceTests : SessionTestBase, IDisposable
    {
        private const string Address = "net.tcp://127.0.0.1:28464/dsa";
        private readonly ServiceHost _host = new ServiceHost(typeof(Dsa));
        private readonly WebSocketSharp.WebSocket _webClient = new WebSocketSharp.WebSocket("ws://127.0.0.1:28465/");
        /// <summary>
        /// The blocking queue hands messages from the WebSocket event thread to the test thread,
        /// which waits on it in NextMessage.
        /// </summary>
        private readonly BlockingCollection<string> _messages = new BlockingCollection<string>();

        public DsaServiceTests()
        {
            _host.AddServiceEndpoint(typeof(DSACommunicationService.IDsa), new NetTcpBinding(SecurityMode.None), Address);
            _host.Open();
            DsaApp.WebSocketHttpListener = new WebSocketHttpListener();
            // The listener must be up before the client connects, so a failed start stops the test
            // in the constructor.
            Assert.True(DsaApp.WebSocketHttpListener.StartListening());
            // The handler is attached before Connect, so no message sent right after connecting is
            // lost.
            _webClient.OnMessage += (sender, e) => _messages.Add(e.Data);
            _webClient.Connect();
        }

        public void Dispose()
        {
            _webClient.Close();
            DsaApp.WebSocketHttpListener.StopListening();
            _host.Close();
        }

        /// <summary>
        /// A new proxy is made for each use, with the same unsecured binding as the host endpoint.
        /// </summary>
        private static DsaClient Client() => new DsaClient(new NetTcpBinding(SecurityMode.None), new EndpointAddress(Address));

        private string NextMessage()
        {
            // Waits up to 5000 ms, so a message that never arrives fails the test with this text
            // instead of hanging.
            Assert.True(_messages.TryTake(out string message, 5000), "no WebSocket message");
            return message;
        }

        [Fact]
        public void TheLastScanDetailsAreThoseTheScanStored()
        {
            // Seeding the catalog and starting the session leaves update 101 as the only available
            // update, and the service reports that stored scan.
            SeedConfiguration(Meta, "1.2.3.4", Catalog());
            StartSession();
            using (DsaClient client = Client())
            {
                AutoDetectDetails details = client.GetLastScanDetails();
                Assert.Equal((1, "101", "101"), (details.AvailableUpdates, details.AllUpdateIds, details.NotHiddenUpdateIds));
                Assert.Empty(details.Notifications);
            }
        }

        [Fact]
        public void TheSystemDefaultLanguageIsStored()
        {
            using (DsaClient client = Client())
            {
                client.SetSystemDefaultLanguage("fr-FR");
                Assert.Equal(UserLanguage.Fr, new SettingsReadController().GetSystemDefaultLanguage());
                // An unknown culture leaves the stored language unchanged, so French is still read
                // back.
                client.SetSystemDefaultLanguage("xx-XX");
                Assert.Equal(UserLanguage.Fr, new SettingsReadController().GetSystemDefaultLanguage());
            }
        }

        [Fact]
        public void AChosenFolderBecomesTheDsaFolderAndTheWebClientIsTold()
        {
            string oldData = Path.Combine(DsaDirectory, "Data", "kept.txt");
            File.WriteAllText(oldData, "data");
            string chosen = NewFolder();
            using (DsaClient client = Client())
            {
                client.OpenFolderDialogResult(SelectFolderResult.InvalidFolderSelected, null);
                Assert.Equal("{\"MessageType\":1,\"ErrorCode\":1,\"Message\":\"User chose an invalid directory\"}", NextMessage());
                client.OpenFolderDialogResult(SelectFolderResult.Cancelled, null);
                Assert.Equal("{\"MessageType\":1,\"ErrorCode\":3,\"Message\":\"User cancelled dialog\"}", NextMessage());
                // A 300-character path is refused with error code 1 even though a folder was
                // selected.
                client.OpenFolderDialogResult(SelectFolderResult.FolderSelected, "/" + new string('a', 300));
                Assert.Contains("\"ErrorCode\":1", NextMessage());

                client.OpenFolderDialogResult(SelectFolderResult.FolderSelected, chosen);
            }

            // The service puts its directory two levels below the folder the user chose.
            string dsa = Path.Combine(chosen, "Intel", "DSA");
            // The expected path is serialized with the same JSON escaping the service uses, so
            // backslashes or quotes in the path still compare equal.
            Assert.Equal("{\"MessageType\":1,\"Folder\":" + System.Text.Json.JsonSerializer.Serialize(dsa) + "}", NextMessage());
            Assert.Equal(dsa, new SettingsReadController().GetDsaDirectory());
            Assert.True(Directory.Exists(Path.Combine(dsa, "Logs", "Local", "Installs")));
            string moved = Path.Combine(dsa, "Data", "kept.txt");
            // Moving the old data happens after the call returns. This polls 50 times at 100 ms,
            // about 5 s, before the read fails.
            for (int i = 0; i < 50 && !File.Exists(moved); i++) Thread.Sleep(100);
            Assert.Equal("data", File.ReadAllText(moved));
            // The file is gone from the old directory, so it was moved rather than copied.
            Assert.False(File.Exists(oldData));
        }
    }
}

namespace Tests.Service
{
    public class InstallCleanupTests : TestEnvironment
    {
        [Fact]
        public void OldDownloadsAndTheSelfUpdateInstallerAreRemoved()
        {
            string downloads = System.IO.Path.Combine(DsaDirectory, "Downloads");
            string old = System.IO.Path.Combine(downloads, "old.exe");
            string recent = System.IO.Path.Combine(downloads, "recent.exe");
            System.IO.File.WriteAllText(old, "old");
            // Eight days back puts this file past the cleanup age limit, while the recent file
            // keeps the current time.
            System.IO.File.SetLastWriteTimeUtc(old, DateTime.UtcNow.AddDays(-8));
            System.IO.File.WriteAllText(recent, "recent");
            string installer = DSAUpdateCommunicationService.Update.GetDownloadedInstallerFilename();
            // The self-update installer lives in the same Downloads folder and is removed even
            // though it was just written.
            Assert.Equal(downloads, System.IO.Path.GetDirectoryName(installer));
            System.IO.File.WriteAllText(installer, "installer");

            new DSAServiceCore.Controllers.Uninstall().InstallCleanup();

            Assert.False(System.IO.File.Exists(old));
            Assert.True(System.IO.File.Exists(recent));
            Assert.False(System.IO.File.Exists(installer));
        }
    }
}
