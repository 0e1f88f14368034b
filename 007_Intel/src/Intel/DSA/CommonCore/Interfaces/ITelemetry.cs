/*
 * Declares telemetry recording for app install, uninstall and upgrade, update downloads and
 * installs, exceptions and snapshots, plus setting an OS id and reading the opt-in state.
 */
using Intel.DSA.CommonCore.Models;
using Intel.DSA.CommonCore.Models.Telemetry;
using System;
using System.Runtime.CompilerServices;

namespace Intel.DSA.CommonCore.Interfaces
{
  public interface ITelemetry
  {
    void RecordAppInstall(string installResult, TelemetryInstallerType source);
    void RecordAppUninstall(string uninstallResult, TelemetryInstallerType source);
    void RecordAppUpgrade(string upgradeResult, string previousVersion, TelemetryInstallerType source);
    void RecordDownload(TelemetryUpdateDetails details);
    void RecordInstall(TelemetryUpdateDetails details);
    /// <summary>
    /// The compiler fills callingMemberName with the caller's name when it is omitted;
    /// fromIntegrationBridge defaults to false.
    /// </summary>
    void RecordException(Exception ex, Type type, bool fromIntegrationBridge = false, [CallerMemberName] string callingMemberName = "");
    void RecordSnapshot(TelemetrySnapshot snapshot, bool secureDirectory);
    void SetOsId(string osId);
    bool GetOptIn();
  }
}
