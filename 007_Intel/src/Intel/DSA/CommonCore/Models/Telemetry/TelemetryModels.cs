/*
 * Declares telemetry event ids from 2000 to 2006, installer types and flush results; the second
 * namespace block places TelemetryFlushResult in the parent Models namespace.
 */
using System;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
  public enum TelemetryEventIds
  {
    AppInstall = 2000,
    AppUninstall = 2001,
    AppUpgrade = 2002,
    Exception = 2003,
    UpdateDownload = 2004,
    UpdateInstall = 2005,
    UpdateDetail = 2006
  }

  public enum TelemetryInstallerType
  {
    InitialInstaller,
    /// <summary>
    /// InitialInstaller is 0 and Uninstaller is 2, so the value 1 names no member.
    /// </summary>
    Uninstaller = 2
  }
}

namespace Intel.DSA.CommonCore.Models
{
  public enum TelemetryFlushResult
  {
    Success,
    FailureFlush,
    FailureNotInitialized,
    FailureOpenSessions,
    FailureException,
    OptedOut
  }
}
