/*
 * Decides, for the self-update flow in Update.SelfUpdate, whether the installed version needs
 * replacing and whether a downloaded installer may be installed. Both static methods compare
 * System.Version values and absorb their own failures in opposite directions: the up-to-date check
 * answers true on error, so no update starts, while the installer check answers false, so nothing
 * gets installed.
 */
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;
using Intel.DSA.CommonCore.Models.Telemetry;
using System;
using System.Diagnostics;

namespace DSAServiceCore.Controllers.SelfUpdate
{
    public class DsaVersionController : LoggingBaseClass
    {
        public static bool IsUpToDate(Version latestVersion, Version currentVersion, ISettingsRead settings)
        {
            try
            {
                // A disabled auto-update setting returns before any comparison, so the versions
                // are not examined at all in that case.
                if (settings.GetDisableAutoUpdate())
                {
                    Global.Logging.TraceInformation("Auto updates are disabled.", typeof(DsaVersionController));
                    return true;
                }

                // CompareTo is positive when the released version is newer; latest 2.1 against
                // current 2.0 gives 1, which falls through to false and makes the caller download
                // an update.
                var compare = latestVersion.CompareTo(currentVersion);
                if (compare == 0)
                {
                    return true;
                }

                // Only dev builds may run ahead of the release; on other builds current 2.2
                // against latest 2.1 reaches the final false, so the caller treats it as out of
                // date.
                if (Common.BuildKind.IsDevBuild() && compare < 0)
                {
                    Common.SafeLogWarning("This version is newer than the latest released version.", typeof(DsaVersionController));
                    return true;
                }

                return false;
            }
            catch (Exception x)
            {
                Common.SafeLogWarning($"Error determining if IDSA is up-to-date. Defaulting to yes.", x, typeof(DsaVersionController));
                return true;
            }
        }

        public static bool IsDownloadedInstallerValidUpdate(string downloadedFilename, Version installedDsaVersion)
        {
            Version downloadedVersion = null;
            try
            {
                // ProductVersion must parse as a Version; a null or non-numeric string throws,
                // ends in the catch and yields false, with downloadedVersion still null in the
                // telemetry text.
                downloadedVersion = new Version(FileVersionInfo.GetVersionInfo(downloadedFilename).ProductVersion);
                var compare = downloadedVersion.CompareTo(installedDsaVersion);
                // Downloaded 3.1 against installed 3.0 is accepted and equal versions are
                // rejected. A downloaded 2.9 is accepted only on dev or beta builds.
                if (compare > 0)
                {
                    // Return true if downloaded version is greater
                    return true;
                }
                else if (compare == 0)
                {
                    // Return false if they're the same version
                    return false;
                }
                else
                {
                    // Return true if downloaded version is less in dev or beta
                    if (Common.IsDevBuild() || Common.IsBetaBuild())
                    {
                        if (compare < 0)
                        {
                            return true;
                        }
                    }
                    // Return false otherwise
                    return false;
                }
            }
            catch (Exception x)
            {
                Common.SafeLogError("Failed to compare downloaded installer version with installed DSA version", x, typeof(DsaVersionController));
                Global.Telemetry.RecordException(new FailedDownloadInstallerCompareException($"Downloaded: {downloadedVersion} Installed: {installedDsaVersion}"), typeof(DsaVersionController));
                return false;
            }
        }
    }
}
