/*
 * Answers yes-or-no questions about paths: whether they exist, whether they are links or reparse
 * points, whether they are UNC or rooted, and whether they can be read or written. Reparse and
 * link checks run only after an existence check, because reading the attributes of a missing path
 * throws. Access probes report the exception message through the out parameter instead of
 * throwing.
 */
namespace Intel.DSA.CommonCore.Controllers.Computer
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    using Intel.DSA.CommonCore.Interfaces;
    using Intel.DSA.CommonCore.Interop;

    /// <summary>
    /// File system checks. Reparse tags and link counts come from kernel32 on Windows; on Unix
    /// they come from Mono's POSIX layer, where a symbolic link is the only reparse point and
    /// junctions do not exist.
    /// </summary>
    public class FileSystemController : IFileSystem
    {
        /// <summary>
        /// Looked up once by assembly-qualified name and used only on the non-Windows branches of
        /// IsSymbolicLink and FileHasHardLinks.
        /// </summary>
        private static readonly Type _unixEntryType = Type.GetType("Mono.Unix.UnixFileSystemInfo, Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");

        public bool JunctionPointExists(string path)
        {
            // Existence is tested before the platform, and the platform before the attributes and
            // tag, so on non-Windows systems the answer is false without reading either.
            return Directory.Exists(path) && Kernel32Wrapper.IsWindows && HasReparseAttribute(path)
                && Kernel32Wrapper.GetReparseTag(path) == Kernel32Wrapper.IO_REPARSE_TAG_MOUNT_POINT;
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public bool DirectoryIsSymbolicLink(string path)
        {
            return Directory.Exists(path) && IsSymbolicLink(path);
        }

        public bool DirectoryIsAbsolutePath(string directory)
        {
            return Path.IsPathRooted(directory) && Directory.Exists(directory);
        }

        public bool DirectoryIsUnc(string directory)
        {
            // For example \\server\share parses as an absolute URI with IsUnc true, C:\Data parses
            // but is not UNC, and a relative path fails to parse; existence is not checked.
            return Uri.TryCreate(directory, UriKind.Absolute, out Uri uri) && uri.IsUnc;
        }

        public bool DirectoryHasReparsePoint(string path)
        {
            return Directory.Exists(path) && HasReparseAttribute(path);
        }

        /// <summary>
        /// A directory can be monitored when a watcher can be set on it.
        /// </summary>
        public bool DirectoryHasValidHandle(string directory)
        {
            try
            {
                // The watcher constructor throws for a missing or invalid directory; the watcher
                // is disposed at once because only its creation matters.
                using (new FileSystemWatcher(directory)) { }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public string GetCommonApplicationDataFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public bool FileIsSymbolicLink(string path)
        {
            return File.Exists(path) && IsSymbolicLink(path);
        }

        public bool FileHasReparsePoint(string path)
        {
            return File.Exists(path) && HasReparseAttribute(path);
        }

        public bool FileHasHardLinks(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            if (Kernel32Wrapper.IsWindows)
            {
                // Sharing read, write and delete lets the check open a file that other processes
                // hold; a count above one means the same file has another name.
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    return Kernel32Wrapper.GetNumberOfLinks(stream.SafeFileHandle) > 1;
                }
            }
            // The reflected LinkCount is converted to long before the comparison.
            return Convert.ToInt64(GetUnixEntryProperty(path, "LinkCount")) > 1;
        }

        public bool FileDelete(string path)
        {
            try
            {
                File.Delete(path);
                // File.Delete does not throw for a missing file, so a missing path also yields
                // true; the existence check confirms the removal.
                return !File.Exists(path);
            }
            catch
            {
                return false;
            }
        }

        public bool HasReadAccess(string directory, out string error)
        {
            try
            {
                // Enumeration is lazy, so Any forces the first read, where a denied listing
                // throws; an empty directory still counts as readable.
                Directory.EnumerateFileSystemEntries(directory).Any();
                error = null;
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Write access is proven by creating and removing a file in the directory.
        /// </summary>
        public bool HasWriteAccess(string directory, out string error)
        {
            try
            {
                string probe = Path.Combine(directory, Path.GetRandomFileName());
                // A random name with CreateNew never opens an existing file, and DeleteOnClose
                // removes the probe on dispose, leaving the directory as it was.
                using (new FileStream(probe, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose)) { }
                error = null;
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        public bool NetworkShareHasWriteAccess(string networkShare, out string error)
        {
            return HasWriteAccess(networkShare, out error);
        }

        private static bool HasReparseAttribute(string path)
        {
            return (File.GetAttributes(path) & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
        }

        private static bool IsSymbolicLink(string path)
        {
            if (Kernel32Wrapper.IsWindows)
            {
                return HasReparseAttribute(path) && Kernel32Wrapper.GetReparseTag(path) == Kernel32Wrapper.IO_REPARSE_TAG_SYMLINK;
            }
            return (bool)GetUnixEntryProperty(path, "IsSymbolicLink");
        }

        private static object GetUnixEntryProperty(string path, string property)
        {
            // Calls the static GetFileSystemEntry with the path, then reads the named property
            // from the entry it returns.
            object entry = _unixEntryType.GetMethod("GetFileSystemEntry", BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { path });
            return _unixEntryType.GetProperty(property).GetValue(entry);
        }
    }
}
