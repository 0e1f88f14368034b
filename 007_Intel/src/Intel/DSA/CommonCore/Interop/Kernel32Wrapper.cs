/*
 * Wraps a few kernel32 calls behind managed methods through a private NativeMethods class. The
 * redirection pair is meant as a bracket: Disable stores the previous state in oldValue, and
 * Revert must later be given that same value. GetReparseTag and GetNumberOfLinks turn native
 * failures into fixed answers, 0 and 1, instead of errors.
 */
using System;
using System.Runtime.InteropServices;

namespace Intel.DSA.CommonCore.Interop
{
    /// <summary>
    /// kernel32 calls for WOW64 file-system redirection and reparse-point tags. Where the
    /// operating system has no kernel32 there is no redirection to switch, so the calls report
    /// success and change nothing.
    /// </summary>
    public static class Kernel32Wrapper
    {
        /// <summary>
        /// Tags to compare with the result of GetReparseTag.
        /// </summary>
        public const uint IO_REPARSE_TAG_MOUNT_POINT = 0xA0000003;
        public const uint IO_REPARSE_TAG_SYMLINK = 0xA000000C;

        public static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        public static bool Wow64DisableWow64FsRedirection(ref IntPtr oldValue)
        {
            // Off Windows this returns true without calling kernel32 and leaves oldValue as
            // passed.
            return !IsWindows || NativeMethods.Wow64DisableWow64FsRedirection(ref oldValue);
        }

        public static bool Wow64RevertWow64FsRedirection(ref IntPtr oldValue)
        {
            return !IsWindows || NativeMethods.Wow64RevertWow64FsRedirection(oldValue);
        }

        /// <summary>
        /// The reparse tag of a Windows path, or 0 when the path has none.
        /// </summary>
        public static uint GetReparseTag(string path)
        {
            // Trailing backslashes are trimmed so that a directory such as C:\Data\ is queried as
            // the entry C:\Data rather than as a listing of its contents.
            IntPtr handle = NativeMethods.FindFirstFileW(path.TrimEnd('\\'), out WIN32_FIND_DATA data);
            // The failure handle -1 means the path could not be found or opened, and this is
            // reported as 0, the same as a path without a tag.
            if (handle == new IntPtr(-1))
            {
                return 0;
            }
            // The search handle is closed at once, since the data has already been copied into the
            // struct.
            NativeMethods.FindClose(handle);
            // dwReserved0 is returned only when the tested attribute bit is set; otherwise the
            // field is not treated as a tag.
            return (data.dwFileAttributes & 0x400) != 0 ? data.dwReserved0 : 0;
        }

        /// <summary>
        /// The number of hard links of a Windows file.
        /// </summary>
        public static uint GetNumberOfLinks(Microsoft.Win32.SafeHandles.SafeFileHandle handle)
        {
            // A failed query returns 1, so a caller cannot tell it apart from a file with a single
            // link.
            return NativeMethods.GetFileInformationByHandle(handle, out BY_HANDLE_FILE_INFORMATION info) ? info.nNumberOfLinks : 1;
        }

        /// <summary>
        /// The field order and fixed string sizes follow the native layout that the marshaller
        /// copies field by field. Reordering fields would misread every later value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WIN32_FIND_DATA
        {
            public uint dwFileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime, ftLastAccessTime, ftLastWriteTime;
            public uint nFileSizeHigh, nFileSizeLow, dwReserved0, dwReserved1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)] public string cAlternateFileName;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct BY_HANDLE_FILE_INFORMATION
        {
            public uint dwFileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime, ftLastAccessTime, ftLastWriteTime;
            public uint dwVolumeSerialNumber, nFileSizeHigh, nFileSizeLow, nNumberOfLinks, nFileIndexHigh, nFileIndexLow;
        }

        private static class NativeMethods
        {
            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr oldValue);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool Wow64RevertWow64FsRedirection(IntPtr oldValue);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr FindFirstFileW(string fileName, out WIN32_FIND_DATA data);

            [DllImport("kernel32.dll")]
            public static extern bool FindClose(IntPtr handle);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool GetFileInformationByHandle(Microsoft.Win32.SafeHandles.SafeFileHandle handle, out BY_HANDLE_FILE_INFORMATION info);
        }
    }
}
