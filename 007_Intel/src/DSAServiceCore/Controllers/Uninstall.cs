/*
 * Deletes the downloaded self-update installer, then every file directly in the download directory
 * that was last written more than seven days ago. Each deletion goes through the file-system
 * safety checks. Any exception ends the cleanup at that point and is logged instead of thrown.
 */
using System;
using System.IO;
using DSAUpdateCommunicationService;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;

namespace DSAServiceCore.Controllers
{
    /// <summary>
    /// Removes what installs leave behind: the self-update installer and
    /// downloaded update files older than a week.
    /// </summary>
    public class Uninstall
    {
        /// <summary>
        /// Age limit compared with each file's last write time in UTC.
        /// </summary>
        private const int DOWNLOAD_RETENTION_DAYS = 7;

        public void InstallCleanup()
        {
            try
            {
                IFileSystemSafety safety = new FileSystemSafetyController(new FileSystemController());
                string installer = Update.GetDownloadedInstallerFilename();
                if (safety.SafeFileDelete(installer))
                {
                    Common.SafeLogInfo($"Deleted {installer}", GetType());
                }

                string downloads = new SettingsReadController().GetDsaDownloadDirectory();
                // Stops when the directory is missing or is not judged a safe directory; the
                // installer has already been handled either way.
                if (!Directory.Exists(downloads) || safety.IsDirectorySafe(downloads) != Intel.DSA.CommonCore.Models.PathSafetyEnum.SafeDirectory)
                {
                    return;
                }
                // GetFiles lists only the top level, so subdirectories and their files are left
                // alone.
                foreach (string file in Directory.GetFiles(downloads))
                {
                    // A file last written eight days ago passes the age test; SafeFileDelete then
                    // decides whether it is deleted and reports the outcome.
                    if (File.GetLastWriteTimeUtc(file) < DateTime.UtcNow.AddDays(-DOWNLOAD_RETENTION_DAYS) && safety.SafeFileDelete(file))
                    {
                        Common.SafeLogInfo($"Deleted {file}", GetType());
                    }
                }
            }
            catch (Exception ex)
            {
                Common.SafeLogError("Install cleanup failed", ex, GetType());
            }
        }
    }
}
