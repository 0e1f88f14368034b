/*
 * Prepares and runs a local HTTPS download mirror for the tests. A bash setup script runs first
 * and is waited on; a Python mirror is then started over the Files folder and port. The
 * constructor blocks until the mirror prints its first line. It then compiles a small installer
 * executable into the served folder. Dispose kills the mirror process, and Url builds addresses
 * under the name that setup mapped.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Tests.Service
{
    /// <summary>
    /// Runs the download mirror stand-in on 127.0.0.1:28462 over a folder of test files, after its
    /// setup script has made and trusted its certificate and mapped its name.
    /// </summary>
    public class MirrorFixture : IDisposable
    {
        public const int Port = 28462;
        /// <summary>
        /// Files sits under TestEnvironment.Root, and reading that static field runs
        /// TestEnvironment's static constructor first.
        /// </summary>
        public readonly string Files = Path.Combine(TestEnvironment.Root, "mirror", "files");
        private readonly Process _mirror;

        public MirrorFixture()
        {
            Directory.CreateDirectory(Files);
            string stubs = FindStubs();
            // The certificate folder lies in the system temp folder, outside the per-run root.
            string certs = Path.Combine(Path.GetTempPath(), "dsa-download-mirror-certs");
            var start = new ProcessStartInfo("bash", $"\"{Path.Combine(stubs, "setup.sh")}\" \"{certs}\"") { UseShellExecute = false };
            // Mono reads the user's certificate store under the home it started with.
            start.EnvironmentVariables["HOME"] = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            using (Process setup = Process.Start(start))
            {
                // Setup must finish before the mirror starts; its exit code is not checked.
                setup.WaitForExit();
            }
            _mirror = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(stubs, "mirror.py")}\" --root \"{Files}\" --port {Port} --certs \"{certs}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // This read only waits until the mirror is ready; the line itself is discarded.
            _mirror.StandardOutput.ReadLine();
            // The installer exits with its first argument parsed as an integer, so running it with
            // "3" exits with 3.
            Compile("installer.exe", "class Installer { static int Main(string[] args) { return int.Parse(args[0]); } }");
        }

        public void Dispose()
        {
            _mirror.Kill();
        }

        public string Url(string file) => $"https://downloadmirror.intel.com:{Port}/{file}";

        private void Compile(string name, string source)
        {
            var parameters = new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(Files, name) };
            CompilerResults results = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(parameters, source);
            if (results.Errors.HasErrors)
            {
                // Only the first compiler error is reported.
                throw new InvalidOperationException(results.Errors[0].ToString());
            }
        }

        private static string FindStubs()
        {
            // Walks up from the test binaries' folder toward the filesystem root and stops at the
            // first folder holding stubs/DownloadMirror.
            for (var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); folder != null; folder = folder.Parent)
            {
                string stubs = Path.Combine(folder.FullName, "stubs", "DownloadMirror");
                if (Directory.Exists(stubs)) return stubs;
            }
            throw new DirectoryNotFoundException("stubs/DownloadMirror");
        }
    }
}
