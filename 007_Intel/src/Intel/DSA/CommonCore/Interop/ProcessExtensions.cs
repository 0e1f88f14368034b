/*
 * Launches a program inside the active console session from a process that is not running in it.
 * Both public methods start from TryGetUserToken, which finds the console session and asks for its
 * user's token. StartProcessAsLoggedInUser then duplicates that token into a primary token, builds
 * the user's environment block, and calls CreateProcessAsUser on the interactive desktop. Every
 * handle and block acquired is released before returning, on success or failure.
 */
using System;
using System.Runtime.InteropServices;

namespace Intel.DSA.CommonCore.Interop
{
    /// <summary>
    /// Starts a program in the signed-in user's Windows session from a service (WTS user token,
    /// CreateProcessAsUser). Other systems have no such session, so none exists there.
    /// </summary>
    public static class ProcessExtensions
    {
        /// <summary>
        /// WTSGetActiveConsoleSessionId returns this value when no session is attached to the
        /// console.
        /// </summary>
        private const uint INVALID_SESSION_ID = 0xFFFFFFFF;
        private const uint MAXIMUM_ALLOWED = 0x02000000;
        private const int SECURITY_IMPERSONATION = 2;
        private const int TOKEN_PRIMARY = 1;
        private const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;
        private const uint CREATE_NEW_CONSOLE = 0x00000010;
        private const int STARTF_USESHOWWINDOW = 0x00000001;
        private const short SW_HIDE = 0;
        private const short SW_SHOW = 5;

        public static bool ActiveUserSessionExists()
        {
            if (!Kernel32Wrapper.IsWindows || !TryGetUserToken(out IntPtr token))
            {
                return false;
            }
            // The token is wanted only as proof that a user is signed in, so it is closed at once.
            CloseHandle(token);
            return true;
        }

        /// <summary>
        /// Starts appPath with cmdLine as the active console user; false when no user is signed
        /// in or the start fails.
        /// </summary>
        public static bool StartProcessAsLoggedInUser(string appPath, string cmdLine, string workDir, bool visible)
        {
            if (!Kernel32Wrapper.IsWindows || !TryGetUserToken(out IntPtr userToken))
            {
                return false;
            }
            IntPtr primaryToken = IntPtr.Zero;
            IntPtr environment = IntPtr.Zero;
            try
            {
                // CreateProcessAsUser needs a primary token, so the session's token is duplicated
                // as one. The environment block then gives the new process that user's variables
                // instead of the caller's.
                if (!DuplicateTokenEx(userToken, MAXIMUM_ALLOWED, IntPtr.Zero, SECURITY_IMPERSONATION, TOKEN_PRIMARY, out primaryToken)
                    || !CreateEnvironmentBlock(out environment, primaryToken, false))
                {
                    return false;
                }
                // cb carries the struct size as the native call requires, and lpDesktop places the
                // window on the interactive desktop. The USESHOWWINDOW flag makes wShowWindow take
                // effect.
                var startup = new STARTUPINFO
                {
                    cb = Marshal.SizeOf(typeof(STARTUPINFO)),
                    lpDesktop = "winsta0\\default",
                    dwFlags = STARTF_USESHOWWINDOW,
                    wShowWindow = visible ? SW_SHOW : SW_HIDE
                };
                // appPath is quoted so a path with spaces stays one argument. C:\Apps\My Tool.exe
                // with cmdLine /s gives "C:\Apps\My Tool.exe" /s, and an empty cmdLine leaves just
                // the quoted path.
                string commandLine = $"\"{appPath}\"" + (string.IsNullOrEmpty(cmdLine) ? string.Empty : " " + cmdLine);
                // The environment block is Unicode, hence the Unicode flag. A visible start also
                // gets its own console window.
                if (!CreateProcessAsUser(primaryToken, appPath, commandLine, IntPtr.Zero, IntPtr.Zero, false,
                    CREATE_UNICODE_ENVIRONMENT | (visible ? CREATE_NEW_CONSOLE : 0), environment, workDir, ref startup, out PROCESS_INFORMATION process))
                {
                    return false;
                }
                // The started process is not waited on, so its thread and process handles are
                // closed straight away; closing them does not end the process.
                CloseHandle(process.hThread);
                CloseHandle(process.hProcess);
                return true;
            }
            finally
            {
                // Cleanup runs in reverse order of acquisition, also after the early returns. The
                // zero checks skip what was never created, while userToken always exists at this
                // point.
                if (environment != IntPtr.Zero) DestroyEnvironmentBlock(environment);
                if (primaryToken != IntPtr.Zero) CloseHandle(primaryToken);
                CloseHandle(userToken);
            }
        }

        private static bool TryGetUserToken(out IntPtr token)
        {
            token = IntPtr.Zero;
            uint sessionId = WTSGetActiveConsoleSessionId();
            // The token query is skipped when no console session exists, which leaves token at
            // zero.
            return sessionId != INVALID_SESSION_ID && WTSQueryUserToken(sessionId, out token);
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr existingToken, uint desiredAccess, IntPtr tokenAttributes, int impersonationLevel, int tokenType, out IntPtr newToken);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr environment);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine, IntPtr processAttributes, IntPtr threadAttributes,
            bool inheritHandles, uint creationFlags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
