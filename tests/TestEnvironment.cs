/*
 * Once per process, the static constructor points the registry path and HOME at a fresh temporary
 * root. For each test, the constructor deletes the settings registry key, stores a new DSA
 * directory under that root in settings, and creates its folders and files. Because tests share
 * the registry and static state, the assembly attribute turns off parallel runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Intel.DSA.CommonCore.Controllers.Computer;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Points the Mono registry and HOME at a temporary folder before anything reads them, and
    /// gives each test a fresh settings key and DSA directory.
    /// </summary>
    public abstract class TestEnvironment
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "dsa-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Reads the private constant SETTINGS_SUB_KEY through reflection, so tests delete the same
        /// key the settings code uses.
        /// </summary>
        public static readonly string SettingsKey = (string)typeof(SettingsSourceController)
            .GetField("SETTINGS_SUB_KEY", BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();

        static TestEnvironment()
        {
            Directory.CreateDirectory(Path.Combine(Root, "home"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("HOME", Path.Combine(Root, "home"));
        }

        protected readonly string DsaDirectory;
        protected readonly SettingsSourceController Settings = new SettingsSourceController();

        protected TestEnvironment()
        {
            // Passing false means no error is raised when the key does not exist yet.
            Registry.LocalMachine.DeleteSubKeyTree(SettingsKey, false);
            // A new GUID folder for each test keeps files from one test out of the next.
            DsaDirectory = Path.Combine(Root, Guid.NewGuid().ToString("N"), "Intel", "DSA");
            Settings.SaveStringSetting(SettingsReadController.DSA_DIRECTORY_SETTING_NAME, DsaDirectory);
            new FileSystemSafetyController(new FileSystemController()).CreateOrVerifyDsaDirectoriesAndFiles(DsaDirectory);
        }

        protected static string NewFolder()
        {
            string folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        protected static void Run(string file, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }))
            {
                // Waits for the process to exit; its exit code is ignored.
                process.WaitForExit();
            }
        }
    }
}
