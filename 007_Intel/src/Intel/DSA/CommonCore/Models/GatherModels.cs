/*
 * Declares shared enums: error codes for hiding updates, hiding messages and setting settings,
 * user languages and language settings, node filter match modes, component categories, install
 * modes and states, path safety results and driver properties. LanguageSetting reuses
 * UserLanguage's numbers and adds SystemDefault at -1, so the named languages convert by cast.
 */
using Intel.DSA.CommonCore.Models.Telemetry;
using System;
using System.ComponentModel;

namespace Intel.DSA.CommonCore.Models
{
  public enum HideUpdatesErrorCodes
  {
    NoError,
    InvalidParameter,
    NoMatchingIdentifiers,
    UnsupportedDuration,
    HideError,
    SetFailed
  }

  /// <summary>
  /// Has the same members in the same order as HideUpdatesErrorCodes, so equal names carry equal
  /// numbers.
  /// </summary>
  public enum HideMessagesErrorCodes
  {
    NoError,
    InvalidParameter,
    NoMatchingIdentifiers,
    UnsupportedDuration,
    HideError,
    SetFailed
  }

  public enum SetSettingsErrorCodes
  {
    NoError,
    InvalidName,
    InvalidType,
    NoFlag,
    SetFailed
  }

  public enum UserLanguage
  {
    /// <summary>
    /// Pig is -2, then En restarts at 0 and the rest count up one by one, so Fr is 1 and Vi is 15.
    /// </summary>
    Pig = -2,
    En = 0,
    Fr,
    De,
    Es,
    It,
    PtBr,
    Ja,
    Ru,
    Ko,
    ZhCn,
    ZhTw,
    Id,
    Pl,
    Th,
    Tr,
    Vi
  }

  public enum LanguageSetting
  {
    Pig = UserLanguage.Pig,
    /// <summary>
    /// SystemDefault has no UserLanguage counterpart, so casting it gives the unnamed value -1; it
    /// must be resolved before any cast.
    /// </summary>
    SystemDefault = -1,
    En = UserLanguage.En,
    Fr = UserLanguage.Fr,
    De = UserLanguage.De,
    Es = UserLanguage.Es,
    It = UserLanguage.It,
    PtBr = UserLanguage.PtBr,
    Ja = UserLanguage.Ja,
    Ru = UserLanguage.Ru,
    Ko = UserLanguage.Ko,
    ZhCn = UserLanguage.ZhCn,
    ZhTw = UserLanguage.ZhTw,
    Id = UserLanguage.Id,
    Pl = UserLanguage.Pl,
    Th = UserLanguage.Th,
    Tr = UserLanguage.Tr,
    Vi = UserLanguage.Vi
  }

  public enum SystemGatherNodeFilterMatch
  {
    Exact,
    Contains
  }

  public enum ComponentCategory
  {
    /// <summary>
    /// Numbers start at 1, so the default value 0 names no category; the Description attributes
    /// hold display text for three members.
    /// </summary>
    Audio = 1,
    BIOS = 2,
    Bluetooth = 3,
    Chipset = 4,
    Graphics = 5,
    Infrared = 6,
    LAN = 7,
    ME = 8,
    [Description("RAID/Storage")]
    RAID = 9,
    USB = 10,
    Wireless = 11,
    [Description("Other Drivers")]
    OtherDrivers = 12,
    [Description("Other Downloads")]
    OtherDownloads = 13
  }

  public enum InstallMode
  {
    Default,
    Clean,
    Express,
    Custom
  }

  public enum InstallationStatus
  {
    Success,
    Failed,
    AwaitingReboot,
    Canceled,
    Unstarted,
    Installing,
    ImmediateReboot,
    CheckingYourSystem
  }

  public enum PathSafetyEnum
  {
    JunctionPoint,
    SafeDirectory,
    DirectorySymbolicLink,
    DirectoryReparsePoint,
    DirectoryIsFile,
    SafeFile,
    FileSymbolicLink,
    FileHardLink,
    FileReparsePoint,
    FileIsDirectory,
    Exception
  }

  public enum WmiDriverProperty
  {
    Unknown,
    DriverProviderName,
    DriverName,
    DriverVersion,
    DriverDate,
    DeviceLocation
  }
}
