/*
 * Implements the tray's service contracts. OpenFolderDialog and UpdateLanguage are called from
 * outside and run their UI work through the WPF dispatcher. OpenFolderDialog shows the picker
 * starting at the stored directory and reports the outcome back through
 * DsaClient.OpenFolderDialogResult. It skips the call while DirectorySelector.OpenForm is set.
 * UpdateLanguage reads the language settings, applies the resulting culture if it differs from the
 * app's current one, and returns the user language as an int. RestartLogging reinitializes the log
 * in the configured directory.
 */
using DSACommunicationServiceProxy;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using static Intel.DSA.CommonCore.Global;

namespace DSATray.TrayCommunicationService
{
    public class Tray : ITray, ITrayControl, ISettingsSupport
    {
        public void OpenFolderDialog()
        {
            // Guard against concurrent calls
            if (DirectorySelector.OpenForm != null)
            {
                // Nothing is reported to the service in this case.
                return;
            }
            // Invoke blocks the calling thread until the dialog closes and the result has been
            // sent, because the dialog must run on the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    ISettingsRead reader = new SettingsReadController();
                    var folderDialog = new DirectorySelector();
                    // The stored directory is only a starting point; GetDirectory ignores it when
                    // it is blank or does not exist.
                    string selectedFolder = folderDialog.GetDirectory(reader.GetDsaDirectory());
                    using (var client = new DsaClient())
                    {
                        if (selectedFolder != null)
                        {
                            // Paths over 256 characters and paths equal to a system special folder
                            // are both reported as InvalidFolderSelected, with no path sent.
                            if (selectedFolder.Length <= 256 && IsValidDirectoryChoice(selectedFolder))
                            {
                                client.OpenFolderDialogResult(SelectFolderResult.FolderSelected, selectedFolder);
                            }
                            else
                            {
                                client.OpenFolderDialogResult(SelectFolderResult.InvalidFolderSelected, null);
                            }
                        }
                        else
                        {
                            // A null path means the dialog was closed without OK.
                            client.OpenFolderDialogResult(SelectFolderResult.Cancelled, null);
                        }
                    }
                }
                catch (Exception exception)
                {
                    Logging.TraceError("Failed to open folder dialog", exception, GetType(), "OpenFolderDialog");
                    // Reporting ErrorDialogOpen is best effort. If the service cannot be reached either,
                    // that second failure is ignored.
                    try
                    {
                        using (var dsa = new DsaClient())
                        {
                            dsa.OpenFolderDialogResult(SelectFolderResult.ErrorDialogOpen, null);
                        }
                    }
                    catch
                    {
                    }
                }
            });
        }

        public int UpdateLanguage()
        {
            // These English defaults are kept if reading settings throws, so the culture step and
            // the return value still have values.
            string cultureSetting = "en-US";
            LanguageSetting languageSetting = LanguageSetting.En;
            UserLanguage defaultLanguage = UserLanguage.En;

            try
            {
                ISettingsRead settingsController = new SettingsReadController();
                languageSetting = settingsController.GetLanguageSetting();
                defaultLanguage = settingsController.GetSystemDefaultLanguage();
                cultureSetting = Intel.DSA.CommonCore.Global.Localization.GetCultureFromLanguageSetting(languageSetting, defaultLanguage);
            }
            catch (Exception ex)
            {
                Logging.TraceError("Failed to get user's language setting. Falling back to English", ex, GetType(), "UpdateLanguage");
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    // The culture is applied only when it differs from the stored one, so repeated
                    // calls with the same setting change nothing on the UI side.
                    if (((App)Application.Current).CultureSetting != cultureSetting)
                    {
                        CultureInfo.CurrentCulture.ClearCachedData();
                        // Setting the localization culture, recording it on App, flagging
                        // LanguageChanged and rebuilding the context menu run in this order. An
                        // exception partway leaves the later steps undone and is only logged.
                        WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture = CultureInfo.GetCultureInfo(cultureSetting);
                        ((App)Application.Current).CultureSetting = cultureSetting;
                        ((App)Application.Current).LanguageChanged = true;
                        ((App)Application.Current).UpdateContextMenu();
                    }
                }
                catch (Exception ex)
                {
                    Logging.TraceError("Setting language failed for " + cultureSetting, ex, GetType(), "UpdateLanguage");
                }
            });

            // The return value comes from the settings that were read, or from the English (En)
            // fallbacks, even if applying the culture failed.
            return (int)Intel.DSA.CommonCore.Global.Localization.GetUserLanguageFromLanguageSetting(languageSetting, defaultLanguage);
        }
        public void RestartLogging()
        {
            ISettingsRead settingsReadController = new SettingsReadController();
            // Reading the log directory is outside the try, so a failure there reaches the caller
            // instead of switching to NoLogging.
            var localLogDirectory = settingsReadController.GetDsaLocalLogDirectory();
            try
            {
                Logging.Initialize(localLogDirectory, "Tray.log", false, true);
            }
            catch
            {
                // If initialization throws, the shared Logging is replaced with a NoLogging
                // instance instead of keeping the logger that failed.
                Logging = new NoLogging();
            }
        }

        /// <summary>
        /// Returns false when the path equals the full path of any Environment.SpecialFolder,
        /// ignoring case, and true otherwise. For example, choosing the Desktop folder itself is
        /// rejected, while a subfolder of it is accepted, because only exact matches count.
        /// </summary>
        private bool IsValidDirectoryChoice(string normalizedSelectedPath)
        {
            foreach (Environment.SpecialFolder folder in Enum.GetValues(typeof(Environment.SpecialFolder)))
            {
                string folderPath;
                try
                {
                    // A folder that does not exist on this system returns an empty path, which
                    // GetFullPath rejects with an exception; such folders are skipped.
                    folderPath = Path.GetFullPath(Environment.GetFolderPath(folder));
                }
                catch
                {
                    continue;
                }

                if (normalizedSelectedPath.Equals(folderPath, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }

        public void Stop()
        {
            Application.Current.Shutdown();
        }
    }
}
