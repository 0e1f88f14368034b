/*
 * Classifies a path with IsFileSafe or IsDirectorySafe, which report the first matching kind of
 * link or reparse point. Every other method gates on that result: directory creation, the access
 * checks and deletion. The DSA tree is built top-down, and each folder is created only when its
 * parent exists and classifies as SafeDirectory; on Windows its access list is then replaced, and
 * the folder is classified again. Failures come back as false or PathSafetyEnum.Exception instead
 * of as exceptions.
 */
namespace Intel.DSA.CommonCore.Controllers.Computer
{
    using System;
    using System.IO;
    using System.Security.AccessControl;
    using System.Security.Principal;

    using Intel.DSA.CommonCore.Helpers;
    using Intel.DSA.CommonCore.Interfaces;
    using Intel.DSA.CommonCore.Interop;
    using Intel.DSA.CommonCore.Models;

    /// <summary>
    /// Refuses links and reparse points for the DSA folders and files, and builds the folder tree.
    /// A path that does not exist yet is safe. Folder permissions are Windows ACLs; where the
    /// system has none, the folders keep the permissions they are created with.
    /// </summary>
    public class FileSystemSafetyController : IFileSystemSafety
    {
        private readonly IFileSystem _fileSystem;

        public FileSystemSafetyController(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        public PathSafetyEnum IsFileSafe(string path)
        {
            try
            {
                // Order matters: a directory is reported before any file check, a missing file is
                // accepted before any attribute read, and a symbolic link, which also carries the
                // reparse attribute, is named before the generic reparse case.
                if (_fileSystem.DirectoryExists(path)) return PathSafetyEnum.FileIsDirectory;
                if (!_fileSystem.FileExists(path)) return PathSafetyEnum.SafeFile;
                if (_fileSystem.FileIsSymbolicLink(path)) return PathSafetyEnum.FileSymbolicLink;
                if (_fileSystem.FileHasReparsePoint(path)) return PathSafetyEnum.FileReparsePoint;
                if (_fileSystem.FileHasHardLinks(path)) return PathSafetyEnum.FileHardLink;
                return PathSafetyEnum.SafeFile;
            }
            catch
            {
                return PathSafetyEnum.Exception;
            }
        }

        public PathSafetyEnum IsDirectorySafe(string path)
        {
            try
            {
                if (_fileSystem.FileExists(path)) return PathSafetyEnum.DirectoryIsFile;
                if (!_fileSystem.DirectoryExists(path)) return PathSafetyEnum.SafeDirectory;
                // A junction and a symbolic link both carry the reparse attribute, so they are
                // tested before the generic reparse case, which lets the specific kind be
                // reported.
                if (_fileSystem.JunctionPointExists(path)) return PathSafetyEnum.JunctionPoint;
                if (_fileSystem.DirectoryIsSymbolicLink(path)) return PathSafetyEnum.DirectorySymbolicLink;
                if (_fileSystem.DirectoryHasReparsePoint(path)) return PathSafetyEnum.DirectoryReparsePoint;
                return PathSafetyEnum.SafeDirectory;
            }
            catch
            {
                return PathSafetyEnum.Exception;
            }
        }

        /// <summary>
        /// The service folders are for SYSTEM and administrators; the local log folders, written
        /// by the user's tray, allow everyone.
        /// </summary>
        public bool CreateOrVerifyDsaDirectoriesAndFiles(string dsaDirectory)
        {
            try
            {
                // Blank and relative paths are refused before anything is created.
                if (string.IsNullOrWhiteSpace(dsaDirectory) || !Path.IsPathRooted(dsaDirectory))
                {
                    return false;
                }
                // For C:\ProgramData\Foo the parent is C:\ProgramData; it must classify as
                // SafeDirectory, and Directory.CreateDirectory then creates it and any missing
                // ancestors without setting permissions.
                string parent = Path.GetDirectoryName(Path.GetFullPath(dsaDirectory));
                if (IsDirectorySafe(parent) != PathSafetyEnum.SafeDirectory)
                {
                    return false;
                }
                Directory.CreateDirectory(parent);

                string logs = SettingsReadController.LOGS_DIR_NAME;
                string localLogs = Path.Combine(logs, SettingsReadController.LOCAL_LOGS_DIR_NAME);
                // The chain stops at the first false, and each folder is created before the
                // folders inside it, because CreateDirectory refuses a root that does not exist.
                // The order is the DSA folder under the parent, then its data, downloads and logs
                // folders, the service logs under logs, and last the local logs and their installs
                // folder with the everyone rule.
                return CreateLocalSystemDirectory(parent, Path.GetFileName(dsaDirectory.TrimEnd(Path.DirectorySeparatorChar)))
                    && CreateLocalSystemDirectory(dsaDirectory, SettingsReadController.DATA_DIR_NAME)
                    && CreateLocalSystemDirectory(dsaDirectory, SettingsReadController.DOWNLOADS_DIR_NAME)
                    && CreateLocalSystemDirectory(dsaDirectory, logs)
                    && CreateLocalSystemDirectory(dsaDirectory, Path.Combine(logs, SettingsReadController.SERVICE_LOGS_DIR_NAME))
                    && CreateAllAccessDirectory(dsaDirectory, localLogs)
                    && CreateAllAccessDirectory(dsaDirectory, Path.Combine(localLogs, SettingsReadController.INSTALLS_LOGS_DIR_NAME));
            }
            catch (Exception ex)
            {
                Common.SafeLogError($"Failed to create {dsaDirectory}", ex, GetType());
                return false;
            }
        }

        public bool CreateOrVerifyDsaDirectoriesAndFiles(ISettingsRead readOnlySettings)
        {
            return CreateOrVerifyDsaDirectoriesAndFiles(readOnlySettings.GetDsaDirectory());
        }

        public bool CreateOrVerifyFallbackDsaDirectoriesAndFiles()
        {
            // The constructor sets the static fallback path.
            new SettingsReadController();
            return CreateOrVerifyDsaDirectoriesAndFiles(SettingsReadController.DsaDirectoryFallback);
        }

        public bool CreateLocalSystemDirectory(string rootDirectory, string directory)
        {
            return CreateDirectory(rootDirectory, directory, false);
        }

        public bool CreateAllAccessDirectory(string rootDirectory, string directory)
        {
            return CreateDirectory(rootDirectory, directory, true);
        }

        public bool IsValidDirectoryWriteAccess(string directory, out string error)
        {
            // IsSafeExistingDirectory runs first; its error is replaced by the access probe's only
            // when the directory passes.
            return IsSafeExistingDirectory(directory, out error) && _fileSystem.HasWriteAccess(directory, out error);
        }

        public bool IsValidDirectoryReadAccess(string directory, out string error)
        {
            return IsSafeExistingDirectory(directory, out error) && _fileSystem.HasReadAccess(directory, out error);
        }

        private bool IsSafeExistingDirectory(string directory, out string error)
        {
            // IsDirectorySafe returns SafeDirectory for a missing path, so the existence check is
            // what rejects such a path here.
            bool safe = IsDirectorySafe(directory) == PathSafetyEnum.SafeDirectory && _fileSystem.DirectoryExists(directory);
            error = safe ? null : $"{directory} is not a safe existing directory";
            return safe;
        }

        /// <summary>
        /// True only when a safe file was there and is gone.
        /// </summary>
        public bool SafeFileDelete(string path)
        {
            // The existence check is needed because IsFileSafe returns SafeFile for a missing
            // path, and FileDelete would report true for it.
            if (!_fileSystem.FileExists(path) || IsFileSafe(path) != PathSafetyEnum.SafeFile)
            {
                return false;
            }
            return _fileSystem.FileDelete(path);
        }

        private bool CreateDirectory(string rootDirectory, string directory, bool allAccess)
        {
            try
            {
                // The root must already exist; a missing root returns false rather than being
                // created with default permissions.
                if (!_fileSystem.DirectoryExists(rootDirectory) || IsDirectorySafe(rootDirectory) != PathSafetyEnum.SafeDirectory)
                {
                    return false;
                }
                string path = Path.Combine(rootDirectory, directory);
                if (IsDirectorySafe(path) != PathSafetyEnum.SafeDirectory)
                {
                    return false;
                }
                // Does nothing when the folder already exists, so verifying an existing tree
                // reuses its folders; the access list is still rewritten each time.
                Directory.CreateDirectory(path);
                if (Kernel32Wrapper.IsWindows)
                {
                    Directory.SetAccessControl(path, CreateDirectorySecurity(allAccess));
                }
                // Classified again after creation and permissioning, so the result reflects the
                // folder as it now stands.
                return IsDirectorySafe(path) == PathSafetyEnum.SafeDirectory;
            }
            catch (Exception ex)
            {
                Common.SafeLogError($"Failed to create {directory} in {rootDirectory}", ex, GetType());
                return false;
            }
        }

        private static DirectorySecurity CreateDirectorySecurity(bool allAccess)
        {
            DirectorySecurity security = new DirectorySecurity();
            // Blocks inheritance and drops inherited entries, so only the rules added below apply.
            security.SetAccessRuleProtection(true, false);
            AddRule(security, WellKnownSidType.LocalSystemSid, FileSystemRights.FullControl);
            AddRule(security, WellKnownSidType.BuiltinAdministratorsSid, FileSystemRights.FullControl);
            if (allAccess)
            {
                // Modify lets everyone read, write and delete, but not change permissions or take
                // ownership.
                AddRule(security, WellKnownSidType.WorldSid, FileSystemRights.Modify);
            }
            return security;
        }

        private static void AddRule(DirectorySecurity security, WellKnownSidType sid, FileSystemRights rights)
        {
            // Container and object inheritance with no propagation limit apply each rule to the
            // folder, its subfolders and its files.
            security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(sid, null), rights,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
        }
    }
}
