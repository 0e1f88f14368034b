/*
 * Gathers process-wide helpers that other code calls statically. The build checks forward to one
 * BuildKindController, the OS checks read Environment.OSVersion, and the service helpers go
 * through the registry's Services key or ServiceController. The registry and service helpers catch
 * their failures and return a default name, false, or an error string instead of throwing. The
 * registry helpers log through the SafeLog methods, which reach Global.Logging only after
 * IsLoggingActive confirms it exists and is not disposed. That lets them log before logging is set
 * up or after it is torn down.
 */
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Interop;
using Microsoft.Win32;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace Intel.DSA.CommonCore.Helpers
{
    /// <summary>
    /// Process-wide helpers: the running DSA version and build kind, the Windows version, service
    /// control, and logging that is safe before logging exists or after it was disposed.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Release value of .NET Framework 4.8 under the NDP\v4\Full registry key.
        /// </summary>
        private const int DOT_NET_48_RELEASE = 528040;
        /// <summary>
        /// Each subkey under this key is one registered service, and its ImagePath value holds the
        /// executable path that GetServiceName matches on.
        /// </summary>
        private const string SERVICES_SUBKEY = @"SYSTEM\CurrentControlSet\Services";

        public static Version DsaVersion { get; set; }

        public static string DsaVersionString { get; set; }

        public static IBuildKind BuildKind { get; } = new BuildKindController();

        public static bool IsWin10 => Kernel32Wrapper.IsWindows && Environment.OSVersion.Version.Major >= 10;

        /// <summary>
        /// Windows 7 is NT 6.1; Windows 8 is 6.2.
        /// </summary>
        public static bool IsWin7OrOlder => Kernel32Wrapper.IsWindows && Environment.OSVersion.Version < new Version(6, 2);

        /// <summary>
        /// The native Program Files folder, also from a 32-bit process.
        /// </summary>
        public static string ProgramFilesDir => Environment.GetEnvironmentVariable("ProgramW6432") ?? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

        /// <summary>
        /// The three build checks forward to the single BuildKind instance, so all of them follow
        /// its logic.
        /// </summary>
        public static bool IsProdBuild() => BuildKind.IsProdBuild();

        public static bool IsBetaBuild() => BuildKind.IsBetaBuild();

        public static bool IsDevBuild() => BuildKind.IsDevBuild();

        /// <summary>
        /// Appends Intel\DSA unless the path already ends with it. Throws ArgumentException for a
        /// path that is empty or not absolute.
        /// </summary>
        public static string AddDsaToPathIfNeeded(string path)
        {
            // IsNullOrWhiteSpace is checked first, so null and blank input throw ArgumentException
            // before reaching IsPathRooted. A relative path such as Data\Logs throws too.
            if (string.IsNullOrWhiteSpace(path) || !Path.IsPathRooted(path))
            {
                throw new ArgumentException($"{path} is not an absolute path", nameof(path));
            }
            string dsaPart = Path.Combine("Intel", "DSA");
            // Trailing separators of either kind are removed so the suffix test and the combine
            // see the same form. For example, C:\Program Files\ becomes C:\Program Files.
            string trimmed = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // The leading separator makes the match cover whole folder names, compared without
            // regard to case. C:\Tools\intel\dsa is returned as it stands, but C:\MyIntel\DSA does
            // not match and becomes C:\MyIntel\DSA\Intel\DSA.
            if (trimmed.EndsWith(Path.DirectorySeparatorChar + dsaPart, StringComparison.OrdinalIgnoreCase))
            {
                return trimmed;
            }
            return Path.Combine(trimmed, dsaPart);
        }

        /// <summary>
        /// Finds the registered name of the service whose image is targetExe, other than the
        /// calling service; the default name when none is registered.
        /// </summary>
        public static string GetServiceName(string ownServiceName, string targetServiceName, string targetExe, string defaultName)
        {
            try
            {
                using (RegistryKey services = Registry.LocalMachine.OpenSubKey(SERVICES_SUBKEY))
                {
                    // A missing Services key yields an empty list, so the loop is skipped and
                    // defaultName is returned.
                    foreach (string name in services?.GetSubKeyNames() ?? new string[0])
                    {
                        using (RegistryKey service = services.OpenSubKey(name))
                        {
                            string imagePath = service?.GetValue("ImagePath") as string;
                            // The first service in subkey order wins if it is not ownServiceName
                            // and its ImagePath, with surrounding quotes removed, ends with
                            // targetExe. For example, "C:\Apps\x.exe" matches targetExe x.exe.
                            if (!string.Equals(name, ownServiceName, StringComparison.OrdinalIgnoreCase) && imagePath != null
                                && imagePath.Trim('"').EndsWith(targetExe, StringComparison.OrdinalIgnoreCase))
                            {
                                return name;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading the registry is logged as a warning, and the default
                // name is used instead of the exception propagating.
                SafeLogWarning($"Failed to look up the {targetServiceName} service", ex, typeof(Common));
            }
            return defaultName;
        }

        public static bool StartService(string serviceName, out string error)
        {
            return ControlService(serviceName, true, out error);
        }

        public static bool StopService(string serviceName, out string error)
        {
            return ControlService(serviceName, false, out error);
        }

        /// <summary>
        /// The .NET Framework records its release under the NDP key; a runtime without that key
        /// (Mono) provides the framework itself, so its CLR version decides.
        /// </summary>
        public static bool IsRequiredDotNetVersionInstalled()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(BaseRegistryController.DOT_NET_FRAMEWORK_VERSIONS_SUBKEY + @"v4\Full"))
                {
                    // Release is read only when it is stored as an int. A missing key, or a value
                    // of another type, falls through to the Mono check.
                    if (key?.GetValue("Release") is int release)
                    {
                        return release >= DOT_NET_48_RELEASE;
                    }
                }
                // Without an NDP release the answer is true only on the Mono runtime reporting a
                // v4 CLR; any other runtime returns false.
                return Type.GetType("Mono.Runtime") != null && RuntimeEnvironment.GetSystemVersion().StartsWith("v4.");
            }
            catch (Exception ex)
            {
                SafeLogError("Failed to read the .NET Framework version", ex, typeof(Common));
                return false;
            }
        }

        /// <summary>
        /// Each SafeLog overload checks IsLoggingActive before forwarding. CallerMemberName fills
        /// in the calling method's name unless the caller passes one.
        /// </summary>
        public static void SafeLogInfo(string message, Type type, [CallerMemberName] string callingMemberName = "")
        {
            if (IsLoggingActive()) Global.Logging.TraceInformation(message, type, callingMemberName);
        }

        public static void SafeLogWarning(string message, Type type, [CallerMemberName] string callingMemberName = "")
        {
            if (IsLoggingActive()) Global.Logging.TraceWarning(message, type, callingMemberName);
        }

        public static void SafeLogWarning(string message, Exception ex, Type type, [CallerMemberName] string callingMemberName = "")
        {
            if (IsLoggingActive()) Global.Logging.TraceWarning(message, ex, type, callingMemberName);
        }

        public static void SafeLogError(string message, Type type, [CallerMemberName] string callingMemberName = "")
        {
            if (IsLoggingActive()) Global.Logging.TraceError(message, type, callingMemberName);
        }

        public static void SafeLogError(Exception ex, Type type, [CallerMemberName] string callingMemberName = "")
        {
            if (IsLoggingActive()) Global.Logging.TraceError(ex, type, callingMemberName);
        }

        public static void SafeLogError(string message, Exception ex, Type type, [CallerMemberName] string callingMemberName = "")
        {
            if (IsLoggingActive()) Global.Logging.TraceError(message, ex, type, callingMemberName);
        }

        private static bool IsLoggingActive()
        {
            // A null logger gives false, and so does a disposed one whose IsActive throws
            // ObjectDisposedException. Any other exception from IsActive still propagates.
            try
            {
                return Global.Logging != null && Global.Logging.IsActive;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        private static bool ControlService(string serviceName, bool start, out string error)
        {
            ServiceControllerStatus wanted = start ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                {
                    // A service already in the wanted state gets no control request and counts as
                    // success.
                    if (service.Status != wanted)
                    {
                        if (start) service.Start(); else service.Stop();
                        // Waiting up to 30 seconds makes success mean the state was actually
                        // reached. If it is not reached, WaitForStatus throws and the catch
                        // reports failure.
                        service.WaitForStatus(wanted, TimeSpan.FromSeconds(30));
                    }
                }
                error = null;
                return true;
            }
            catch (Exception ex)
            {
                // Every failure, including an unknown service name or the timeout, becomes false
                // with a message built from the exception. error is null only on success.
                error = $"Failed to {(start ? "start" : "stop")} {serviceName}: {ex.Message}";
                return false;
            }
        }
    }
}
