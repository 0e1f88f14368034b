/*
 * Exposes a WCF endpoint through which callers fetch install details and the last auto-detect
 * scan, report what happened in a folder picker, and set the system default language. Most calls
 * build fresh controllers and hand the work to them. A selected folder is checked, normalized,
 * created or verified, and saved as the new DSA directory. Logging in the service, tray and update
 * client is then restarted, and after a two-second delay on a background task the files in each
 * old subfolder are moved to the matching new one. Results go to the web client over a web socket
 * without waiting for delivery.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;

using DSAServiceCore.Controllers;
using DSAServiceCore.Controllers.Computer;
using DSAServiceCore.Controllers.DsaWebClient;
using DSAServiceCore.Controllers.Session;
using static DSAServiceCore.DsaApp;
using DSAServiceCore.Interfaces;
using DSAServiceCore.Models;
using DSAServiceCore.WcfModels;

using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;

using DSAUpdateCommunicationServiceProxy;


namespace DSACommunicationService
{
    /// <summary>
    /// Combines the three contracts so one service class and one endpoint expose every operation.
    /// </summary>
    [ServiceContract]
    public interface IDsa : IInstall, INotification, ISettings
    {
    }

    [ServiceContract]
    public interface IInstall
    {
        [OperationContract]
        InstallDetail GetInstallDetail(int recordId);
    }

    [ServiceContract]
    public interface INotification
    {
        [OperationContract]
        AutoDetectDetails GetLastScanDetails();
    }

    [ServiceContract]
    public interface ISettings
    {
        [OperationContract]
        void OpenFolderDialogResult(SelectFolderResult selectFolderResult, string selectedFolder);

        [OperationContract]
        void SetSystemDefaultLanguage(string currentCultureName);
    }

    /// <summary>
    /// Implements every operation of IDsa. It keeps no fields, so calls share no state here beyond
    /// whatever the controllers and settings they create hold.
    /// </summary>
    public class Dsa : IDsa
    {
        #region IInstall Members

        public InstallDetail GetInstallDetail(int recordId)
        {
            // Delegates to the shared PersistentSession instance, so every caller reads the same
            // session data for a given record id.
            return PersistentSession.GetInstance().GetInstallDetail(recordId);
        }
        #endregion

        #region ISettings Members
        /// <summary>
        /// Every outcome of the folder dialog is reported to the web client asynchronously and also
        /// logged. Only the FolderSelected case changes any settings.
        /// </summary>
        public void OpenFolderDialogResult(SelectFolderResult selectFolderResult, string selectedFolder)
        {
            try
            {
                // The switch has no default branch, so a value not listed here does nothing and is
                // not logged.
                switch (selectFolderResult)
                {
                    // User successfully selected folder
                    case SelectFolderResult.FolderSelected:
                        HandleFolderSelected(selectedFolder);
                        break;

                    // User chose invalid folder
                    case SelectFolderResult.InvalidFolderSelected:
                        // The send runs on the thread pool and is discarded, so the WCF call
                        // returns without waiting for the web client. The empty catch keeps a
                        // failed send from surfacing as an unobserved task fault.
                        _ = Task.Run(async () =>
                        {
                            try
                            {
                                await new WebSocketController().SendOpenDialogFolderResult(WebSocketErrorCode.OpenFolderDialog_InvalidDirectoryChosen,
                                    "User chose an invalid directory");
                            }
                            catch { }
                        });
                        Logging.TraceInformation("User selected invalid folder", GetType(),
                            nameof(OpenFolderDialogResult));
                        break;

                    // User cancelled dialog
                    case SelectFolderResult.Cancelled:
                        // Same fire-and-forget send as above, with the user-cancelled code.
                        _ = Task.Run(async () =>
                        {
                            try
                            {
                                await new WebSocketController().SendOpenDialogFolderResult(WebSocketErrorCode.OpenFolderDialog_UserCancelled,
                                    "User cancelled dialog");
                            }
                            catch { }
                        });
                        Logging.TraceInformation("User cancelled folder dialog", GetType(),
                            nameof(OpenFolderDialogResult));
                        break;

                    // Tray failed to open folder dialog or invalid folder selected when saved
                    case SelectFolderResult.ErrorDialogOpen:
                        // Tray-side and ServiceHelper-side failures both send the same
                        // ErrorOpeningDialog code and differ only in the message text and the log
                        // entry.
                        _ = Task.Run(async () =>
                        {
                            try
                            {
                                await new WebSocketController().SendOpenDialogFolderResult(WebSocketErrorCode.OpenFolderDialog_ErrorOpeningDialog,
                                    "Tray failed to open dialog");
                            }
                            catch { }
                        });
                        Logging.TraceError("Tray failed to open folder dialog", GetType(),
                            nameof(OpenFolderDialogResult));
                        break;

                    // ServiceHelper failed to call tray to open dialog
                    case SelectFolderResult.ErrorServiceHelper:
                        _ = Task.Run(async () =>
                        {
                            try
                            {
                                await new WebSocketController().SendOpenDialogFolderResult(WebSocketErrorCode.OpenFolderDialog_ErrorOpeningDialog,
                                    "SeviceHelper failed to open dialog");
                            }
                            catch { }
                        });
                        Logging.TraceError("ServiceHelper failed to call Tray to open folder dialog", GetType(),
                            nameof(OpenFolderDialogResult));
                        break;
                }
            }
            catch (Exception e)
            {
                // Any exception from the branches, including one thrown out of
                // HandleFolderSelected, is logged here and not rethrown, so the WCF caller sees a
                // normal return.
                Logging.TraceError(e, GetType(), nameof(OpenFolderDialogResult));
            }
        }

        public void SetSystemDefaultLanguage(string currentCultureName)
        {
            try
            {
                // The culture name is first mapped to a UserLanguage, then saved. A failure in
                // either step is logged and swallowed, so the caller gets no error.
                UserLanguage userLanguage = new LocalizationController().GetUserLanguageFromCultureName(currentCultureName);
                new SettingsController().SetSystemDefaultLanguage(userLanguage);
            }
            catch (Exception e)
            {
                Logging.TraceError(e, GetType(), nameof(SetSystemDefaultLanguage));
            }
        }

        /// <summary>
        /// Runs its checks in order and stops at the first failure, sending a result to the web
        /// client. Only a folder that passes every step is saved and triggers the logging restart
        /// and the file moves.
        /// </summary>
        private void HandleFolderSelected(string selectedFolder)
        {
            // Validate provided folder path
            if (string.IsNullOrWhiteSpace(selectedFolder) || selectedFolder.Length > 256)
            {
                // The length check runs on the raw input before normalization and before the DSA
                // folder is appended. A 300-character path, or an empty or whitespace-only one, is
                // rejected here.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await new WebSocketController().SendOpenDialogFolderResult(WebSocketErrorCode.OpenFolderDialog_InvalidDirectoryChosen,
                            "User chose an invalid directory");
                    }
                    catch { }
                });
                
                return;
            }

            // The original subfolder paths below are read before the new folder is saved, so the
            // old locations are still known when files are moved afterwards.
            Logging.TraceInformation("User selected new DSA folder", GetType(), nameof(HandleFolderSelected));

            // Verify folder is allowed
            ISettingsRead readOnlySettings = new SettingsReadController();

            string originalDataFolder = readOnlySettings.GetDsaDataDirectory();
            string originalDownloadFolder = readOnlySettings.GetDsaDownloadDirectory();
            string originalServiceLogFolder = readOnlySettings.GetDsaServiceLogDirectory();
            string originalLocalLogFolder = readOnlySettings.GetDsaLocalLogDirectory();
            string originalInstallsLogFolder = readOnlySettings.GetDsaInstallsLogDirectory();

            // Get the full path of the current DSA folder
            string currentDsaFolder = Path.GetFullPath(readOnlySettings.GetDsaDirectory());

            // Format path before creating folder
            string normalizedSelectedFolder = Path.GetFullPath(selectedFolder);

            // Append DSA folder to path if needed
            try
            {
                // Path.GetFullPath above sits outside any inner try, so an exception from it goes
                // up to the catch in OpenFolderDialogResult and is logged there. A failure while
                // appending the DSA folder is reported as an invalid directory.
                normalizedSelectedFolder = Common.AddDsaToPathIfNeeded(normalizedSelectedFolder);
            }
            catch
            {
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await new WebSocketController().SendOpenDialogFolderResult(WebSocketErrorCode.OpenFolderDialog_InvalidDirectoryChosen,
                            "User chose an invalid directory");
                    }
                    catch { }
                });

                return;
            }

            // Check if the selected folder is still the same as the current DSA folder path (unaltered)
            if(normalizedSelectedFolder.Equals(currentDsaFolder, StringComparison.OrdinalIgnoreCase))
            {
                // The comparison is ordinal and ignores case, so "C:\Data\DSA" matches
                // "c:\data\dsa". The method then returns without saving, restarting logging or
                // sending any result.
                return;
            }

            // Ensure folders exist (if they don't exist, they will be created) and verify they are not symlinks
            IFileSystemSafety fileSystemSafetyController = new FileSystemSafetyController(new FileSystemController());
            bool folderCreatedSuccessfully = false;

            try
            {
                // An exception here is logged and leaves the flag false, so it is reported to the
                // web client the same way as a false return.
                folderCreatedSuccessfully = fileSystemSafetyController.CreateOrVerifyDsaDirectoriesAndFiles(normalizedSelectedFolder);
            }
            catch (Exception e)
            {
                Logging.TraceError("Create DSA directory failed", e, GetType(), nameof(HandleFolderSelected));
            }

            if (!folderCreatedSuccessfully)
            {
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await new WebSocketController().SendOpenDialogFolderResult(WebSocketErrorCode.OpenFolderDialog_InvalidDirectoryChosen,
                            "User chose an invalid directory");
                    }
                    catch { }
                });

                return;
            }

            // Save new folder path
            try
            {
                // The full name is needed because this namespace declares its own ISettings WCF
                // contract.
                DSAServiceCore.Interfaces.ISettings settings = new SettingsController();

                // An ArgumentException from either setter is reported as an invalid directory, and
                // any other exception as a failed save. In both cases the method returns before
                // logging is restarted or files are moved.
                settings.SetDsaDirectory(normalizedSelectedFolder);
                settings.SetDsaDirectoryFallback(false);
            }
            catch (ArgumentException)
            {
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await new WebSocketController().SendOpenDialogFolderResult(WebSocketErrorCode.OpenFolderDialog_InvalidDirectoryChosen,
                            "User chose an invalid directory");
                    }
                    catch { }
                });

                return;
            }
            catch (Exception)
            {
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await new WebSocketController().SendOpenDialogFolderResult(WebSocketErrorCode.OpenFolderDialog_ErrorSavingSetting,
                            "New DSA folder not saved");
                    }
                    catch { }
                });

                return;
            }

            // Successfully saved folder
            _ = Task.Run(async () =>
            {
                try
                {
                    // This overload sends the saved path itself as the success result.
                    await new WebSocketController().SendOpenDialogFolderResult(normalizedSelectedFolder);
                }
                catch { }
            });

            // Restart logging within Service and Service Helper to begin logging to new location
            Logging.Initialize(readOnlySettings.GetDsaServiceLogDirectory(), null, false, true);
            // Both service loggers take the service log directory read after the save, and the
            // files are moved only after this switch.
            NetworkLogging.Initialize(readOnlySettings.GetDsaServiceLogDirectory(), "Network.log", true, true);

            // Restart Tray logging
            try
            {
                // The tray and the update client share one try, so if the tray restart throws, the
                // update client's logging is not restarted. Either failure is swallowed.
                ServiceHelper.RestartTrayLogging();

                // The using block disposes the update client right after the restart request.
                using (UpdateClient updateClient = new UpdateClient())
                {
                    updateClient.RestartLogging();
                }
            }
            catch { }

            // Move files to new location after Logger had enough time to switch to new location
            _ = Task.Run(async () =>
            {
                // HandleFolderSelected has already returned by now. The five moves run one after
                // another on this background task, old subfolder to the path the same getter
                // returns after the save.
                await Task.Delay(2000);

                MoveFilesToNewFolder(originalDataFolder, readOnlySettings.GetDsaDataDirectory());
                MoveFilesToNewFolder(originalDownloadFolder, readOnlySettings.GetDsaDownloadDirectory());
                MoveFilesToNewFolder(originalServiceLogFolder, readOnlySettings.GetDsaServiceLogDirectory());
                MoveFilesToNewFolder(originalLocalLogFolder, readOnlySettings.GetDsaLocalLogDirectory());
                MoveFilesToNewFolder(originalInstallsLogFolder, readOnlySettings.GetDsaInstallsLogDirectory());
            });
        }

        /// <summary>
        /// Moves only the top-level files of oldDirectory, since EnumerateFiles with no search
        /// option skips subdirectories. Each file is handled separately, so one failure doesn't
        /// stop the rest.
        /// </summary>
        private void MoveFilesToNewFolder(string oldDirectory, string newDirectory)
        {
            try
            {
                // Ensure directory used isn't a symlink
                IFileSystemSafety fileSystemSafetyController = new FileSystemSafetyController(new FileSystemController());
                
                // A directory that doesn't report SafeDirectory is skipped entirely, with none of
                // its files moved.
                if (fileSystemSafetyController.IsDirectorySafe(oldDirectory) != PathSafetyEnum.SafeDirectory)
                {
                    return;
                }

                foreach (string file in Directory.EnumerateFiles(oldDirectory))
                {
                    try
                    {
                        // Ensure files aren't symlinks
                        if (fileSystemSafetyController.IsFileSafe(file) != PathSafetyEnum.SafeFile)
                        {
                            continue;
                        }

                        // For example, "C:\Old\Logs\Service.log" with newDirectory "D:\DSA\Logs"
                        // gives "D:\DSA\Logs\Service.log". If that exists, the target becomes
                        // "Service.log.001".
                        string newFilePath = Path.Combine(newDirectory, Path.GetFileName(file));

                        // Ensure new directory isn't an existing file
                        if (File.Exists(newFilePath))
                        {
                            newFilePath += ".001";
                        }

                        // Ensure new file directory doesn't contain a symlink
                        if (fileSystemSafetyController.IsFileSafe(newFilePath) != PathSafetyEnum.SafeFile)
                        {
                            continue;
                        }

                        // File.Move throws if the target still exists, for example when
                        // "Service.log.001" is also taken. The inner catch then leaves that file
                        // where it is.
                        File.Move(file, newFilePath);
                    }
                    catch { }
                }
            }
            catch { }
        }
        #endregion

        public AutoDetectDetails GetLastScanDetails()
        {
            // Builds a new scan controller with a fresh SettingsController on every call and
            // returns its auto-detect details.
            return new AutoCheckScanController(new SettingsController()).GetAutoDetectDetails();
        }
    }
}
