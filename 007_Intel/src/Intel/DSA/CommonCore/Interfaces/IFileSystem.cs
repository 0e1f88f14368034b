namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// File system checks used to decide whether a path can be used for service data.
    /// </summary>
    public interface IFileSystem
    {
        /// <summary>
        /// Determines whether the given path is a junction point.
        /// </summary>
        /// <param name="path">The path to test.</param> 
        /// <returns>true if path refers to a junction point; otherwise, false.</returns>
        bool JunctionPointExists(string path);

        /// <summary>
        /// Determines whether the given path refers to an existing directory on disk.
        /// </summary>
        /// <param name="path">The path to test.</param>
        /// <returns>true if path refers to an existing directory; otherwise, false.</returns>
        bool DirectoryExists(string path);

        /// <summary>
        /// Checks if the given path refers to a symbolic link.
        /// </summary>
        /// <param name="path">The path to test.</param>
        /// <returns>true if the path refers to a symbolic link; otherwise, false.</returns>
        bool DirectoryIsSymbolicLink(string path);

        /// <summary>
        /// Determines whether the given path refers to a directory that has an absolute path.
        /// </summary>
        /// <param name="directory">The path to test.</param>
        /// <returns>true if the path refers to a directory (and has an absolute path) on disk; otherwise, false.</returns>
        bool DirectoryIsAbsolutePath(string directory);

        /// <summary>
        /// Determine whether the given path refers to a UNC location.
        /// </summary>
        /// <param name="directory">The path to test.</param>
        /// <returns>true if the path has a UNC; otherwise, false.</returns>
        bool DirectoryIsUnc(string directory);

        /// <summary>
        /// Determine whether the path has a reparse point.
        /// </summary>
        /// <param name="path">The path to test.</param>
        /// <returns>true if the path has a reparse point; otherwise, false.</returns>
        bool DirectoryHasReparsePoint(string path);

        /// <summary>
        /// Determine whether the directory is being monitored.
        /// </summary>
        /// <param name="directory">The directory to test.</param>
        /// <returns>true if the directory is being monitored; otherwise, false.</returns>
        bool DirectoryHasValidHandle(string directory);


        /// <summary>
        /// Machine-wide application data folder; SettingsReadController builds the default DSA
        /// directory under it.
        /// </summary>
        string GetCommonApplicationDataFolder();


        /// <summary>
        /// Determines whether the given path refers to an existing file on disk.
        /// </summary>
        /// <param name="path">The path to test.</param>
        /// <returns>true if path refers to an existing file; otherwise, false.</returns>
        bool FileExists(string path);

        /// <summary>
        /// Determines whether the given path is a symbolic link.
        /// </summary>
        /// <param name="path">The path to test.</param>
        /// <returns>true if path refers to a symbolic link; otherwise, false.</returns>
        bool FileIsSymbolicLink(string path);

        /// <summary>
        /// Determine whether the file has a reparse point.
        /// </summary>
        /// <param name="path">The file path to test.</param>
        /// <returns>true if the file has a reparse point; otherwise, false.</returns>
        bool FileHasReparsePoint(string path);

        /// <summary>
        /// Determines whether the file has a hard link to another file.
        /// </summary>
        /// <param name="path">The file path to test for hard links.</param>
        /// <returns>true if there is a hard link, otherwise false.</returns>
        bool FileHasHardLinks(string path);

        /// <summary>
        /// Deletes a file from the system.
        /// </summary>
        /// <param name="path">The file path to delete from the system.</param>
        /// <returns>true if the delete was successful, otherwise false</returns>
        bool FileDelete(string path);


        /// <summary>
        /// Determine whether the given directory has read ACL access.
        /// </summary>
        /// <param name="directory">The directory to test for read access.</param>
        /// <param name="error">The error message encountered</param>
        /// <returns>true if the read access is permitted, otherwise false.</returns>
        bool HasReadAccess(string directory, out string error);

        /// <summary>
        /// Determine whether the given directory has write ACL access.
        /// </summary>
        /// <param name="directory">The directory to test for write access.</param>
        /// <param name="error">The error message encountered</param>
        /// <returns>true if the write access is permitted, otherwise false.</returns>
        bool HasWriteAccess(string directory, out string error);

        /// <summary>
        /// Determines whether a given network share has write access.  This takes additional NTFS
        /// permissions into consideration.
        /// </summary>
        /// <param name="networkShare">The network share to test.</param>
        /// <param name="error">The error message encountered</param>
        /// <returns>true if safely has write access, otherwise false</returns>
        bool NetworkShareHasWriteAccess(string networkShare, out string error);
    }
}
