/*
 * Tests that LoggingController writes into a given directory and refuses a linked one. Also tests
 * that FileSystemSafetyController builds the DSA folder tree and classifies symbolic and hard
 * links. Links are made by running the ln tool, so these tests need a system that provides it.
 */
using System;
using System.IO;
using System.Linq;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Models;
using Xunit;

namespace Tests.CommonCore
{
    public class LoggingAndFileSystemTests : TestEnvironment
    {
        /// <summary>
        /// xunit builds a new test class instance for each test, so each test gets its own
        /// controller.
        /// </summary>
        private readonly FileSystemSafetyController _safety = new FileSystemSafetyController(new FileSystemController());

        [Fact]
        public void TheLogIsWrittenInTheGivenDirectory()
        {
            string directory = NewFolder();
            var logging = new LoggingController(true);
            logging.Initialize(directory, "Test.log");
            Assert.True(logging.IsActive);
            // The test expects tab-separated fields in the log: the caller's full type name, the
            // caller name, "()" and the message. The tab inside the message becomes a pipe, so the
            // fields stay separable.
            logging.TraceInformation("hello\tworld", GetType(), "Caller");
            logging.Dispose();

            // The pattern allows the controller to extend the base name "Test"; Single requires
            // exactly one matching log.
            string log = Directory.GetFiles(directory, "Test*.log").Single();
            Assert.Contains("Tests.CommonCore.LoggingAndFileSystemTests\tCaller\t()\thello|world", File.ReadAllText(log));
        }

        [Fact]
        public void ALinkedLogDirectoryIsRefused()
        {
            string link = Path.Combine(NewFolder(), "link");
            // The link points at a real folder, yet Initialize refuses it. The log stays inactive,
            // and the reason goes to LogFailure.log under Logs/Service in the DSA directory.
            Run("ln", $"-s \"{NewFolder()}\" \"{link}\"");

            var logging = new LoggingController(true);
            logging.Initialize(link);
            Assert.False(logging.IsActive);
            Assert.Contains("is not safe", File.ReadAllText(Path.Combine(DsaDirectory, "Logs", "Service", "LogFailure.log")));
        }

        [Fact]
        public void TheDsaTreeIsCreatedUnderANewFolder()
        {
            string dsa = Path.Combine(NewFolder(), "Intel", "DSA");
            // Creates Data, Downloads, Logs/Service and Logs/Local/Installs. A second call on the
            // existing tree still succeeds, and a relative path is refused.
            Assert.True(_safety.CreateOrVerifyDsaDirectoriesAndFiles(dsa));
            foreach (string sub in new[] { "Data", "Downloads", "Logs/Service", "Logs/Local/Installs" })
            {
                Assert.True(Directory.Exists(Path.Combine(dsa, sub)), sub);
            }
            Assert.True(_safety.CreateOrVerifyDsaDirectoriesAndFiles(dsa));
            Assert.False(_safety.CreateOrVerifyDsaDirectoriesAndFiles("relative/DSA"));
        }

        [Fact]
        public void LinksAreUnsafe()
        {
            string folder = NewFolder();
            string file = Path.Combine(folder, "file");
            File.WriteAllText(file, "x");
            Run("ln", $"-s \"{file}\" \"{folder}/symlink\"");
            // A hard link gives the original file a second link, which is why the original file
            // itself is reported as FileHardLink below.
            Run("ln", $"\"{file}\" \"{folder}/hardlink\"");
            Run("ln", $"-s \"{folder}\" \"{folder}/dirlink\"");

            Assert.Equal(PathSafetyEnum.FileSymbolicLink, _safety.IsFileSafe(Path.Combine(folder, "symlink")));
            Assert.Equal(PathSafetyEnum.FileHardLink, _safety.IsFileSafe(file));
            Assert.Equal(PathSafetyEnum.DirectorySymbolicLink, _safety.IsDirectorySafe(Path.Combine(folder, "dirlink")));
            Assert.Equal(PathSafetyEnum.DirectoryIsFile, _safety.IsDirectorySafe(file));
            Assert.False(_safety.CreateOrVerifyDsaDirectoriesAndFiles(Path.Combine(folder, "dirlink", "DSA")));
            // Deletion is refused for the hard-linked file; a plain file with one link is deleted.
            Assert.False(_safety.SafeFileDelete(file));
            string plain = Path.Combine(NewFolder(), "plain");
            File.WriteAllText(plain, "x");
            Assert.True(_safety.SafeFileDelete(plain));
            Assert.False(File.Exists(plain));
        }
    }
}
