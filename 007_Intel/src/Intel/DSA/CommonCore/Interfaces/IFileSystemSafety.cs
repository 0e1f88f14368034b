namespace Intel.DSA.CommonCore.Interfaces
{
    using Intel.DSA.CommonCore.Models;

    /// <summary>
    /// Path safety checks and directory setup for the DSA working folders.
    /// </summary>
    public interface IFileSystemSafety
    {
        PathSafetyEnum IsFileSafe(string path);

        PathSafetyEnum IsDirectorySafe(string path);

        /// <summary>
        /// Builds the expected folder tree under a given root, returning false when it cannot be
        /// created or verified.
        /// </summary>
        bool CreateOrVerifyDsaDirectoriesAndFiles(string dsaDirectory);

        /// <summary>
        /// Resolves the root from settings, so it follows the fallback flag.
        /// </summary>
        bool CreateOrVerifyDsaDirectoriesAndFiles(ISettingsRead readOnlySettings);

        /// <summary>
        /// Sets up the folder tree under the fallback directory in the Windows Temp folder.
        /// </summary>
        bool CreateOrVerifyFallbackDsaDirectoriesAndFiles();

        /// <summary>
        /// Creates a directory with permissions for SYSTEM + administrators only.
        /// </summary>
        /// <param name="rootDirectory">The client path guaranteed to exist that we want to base off of.</param>
        /// <param name="directory">The path to the directory to create in [newPath] form.</param>
        bool CreateLocalSystemDirectory(string rootDirectory, string directory);

        /// <summary>
        /// Creates a directory with full SYSTEM write/read/execute.
        /// </summary>
        /// <param name="rootDirectory">The client path guaranteed to exist that we want to base off of.</param>
        /// <param name="directory">The path to the directory to create in [newPath] form.</param>
        bool CreateAllAccessDirectory(string rootDirectory, string directory);


        /// <summary>
        /// The error text is passed out for the caller to report when false is returned.
        /// </summary>
        bool IsValidDirectoryWriteAccess(string directory, out string error);

        bool IsValidDirectoryReadAccess(string directory, out string error);

        bool SafeFileDelete(string path);
    }
}
