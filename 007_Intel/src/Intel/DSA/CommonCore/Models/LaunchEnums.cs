/*
 * Declares enums for launch-time messages: message type, category and mapping, supported file
 * extensions, numbered message ids, and SSD firmware tool kinds and states. MessageIds groups ids
 * in blocks of a thousand: the 1000s for GPU compatibility checks, the 2000s for platform checks,
 * the 3000s for SSD toolbox messages and the 4000s for session configuration data.
 */
namespace Intel.DSA.CommonCore.Models
{
  public enum MessageTypes
  {
    None,
    Error,
    Warning,
    Success
  }

  public enum MessageCategories
  {
    None,              // No message category defined.
    ArcGraphicsCheck   // For Arc graphics check
  }

  public enum MessageMappingTypes
  {
    None,              // No mapping defined.
    Device,
    Application
  }

  public enum FileExtensionType
  {
    /// <summary>
    /// Unsupported is 0, so an unset FileExtensionType reads as unsupported.
    /// </summary>
    Unsupported,
    Exe,
    Zip,
    Msi,
    Xml
  }

  public enum MessageIds
  {
    None = 0,

    // Intel Arc GPU compatibility check
    ArcOsNotCompatible = 1000,
    ArcResizableBarNotSupported = 1001,
    ArcResizableBarNotEnabled = 1002,
    ArcCheckResizableBarError = 1003,
    ArcNotRunningInUefiMode = 1004,
    ArcCompatibilityPass = 1005,
    ArcDriverResizableBarNotSupported = 1006,
    ArcDriverResizableBarNotEnabled = 1007,

    // Check Platform,
    CheckPlatformError = 2000,
    CheckAmdPlatform = 2001,
    PlatformFwUpdateAvailable = 2002,
    PlatformFwWithoutReBar = 2003,
    PlatformFwOnOdm = 2004,
    PlatformLegacy = 2005,
    IntelArcReady = 2006,
    AlternateIntelProcessorRequired = 2007,
    ArcResizableBarNotSupported_12thGenChipset = 2008,
    ArcResizableBarPartiallySupported = 2009,
    ArcResizableBarRequired = 2010,
    ArcResizableBarSupported = 2011,

    // Solidigm SSD Toolbox
    InstallToolboxFirmwareSolidigm = 3000,
    ToolboxEolSolidigm = 3001,
    InstallSolidigm = 3002,
    InstallSolidigmFirmware = 3003,
    ImasEol = 3004,

    // Config Data messages
    SessionStartupNoConfigDataNoInternet = 4000,
    SessionStartupNoConfigDataNetworkError = 4001,
    SessionStartupNoConfigDataUnknown = 4002,
    SessionStartupInvalidConfigData = 4003,
    SessionStartupPopulateException = 4004,
    SessionBadRulesEngine = 4005,
    SessionForceRefreshNoConfigDataNoInternet = 4006,
    SessionForceRefreshNoConfigDataNetworkError = 4007,
    SessionForceRefreshInvalidConfigData = 4008,
    SessionForceRefreshPopulateException = 4009,
    SessionAfterInstallPopulateException = 4010,
    SessionStartupPersistentSessionNotStarted = 4011,
    SessionForceRefreshNoInternetFallbackData = 4012,
    SessionForceRefreshNetworkErrorFallbackData = 4013,
    SessionStartupStaleConfigDataNoInternet = 4014,
    SessionStartupStaleConfigDataNetworkError = 4015,
  }

  public enum LaunchMessages
  {
    /// <summary>
    /// The names shared with SsdFirmwareConfigurationType carry different numbers here (1 and 3
    /// versus 0 and 1), so the two enums don't convert by cast.
    /// </summary>
    SsdToolbox,
    Imas,
    Fut,
    Solidigm
  }

  public enum SsdFirmwareConfigurationType
  {
    Imas,
    Solidigm
  }

  public enum SsdFirmwareToolStatus
  {
    Active,
    Eol
  }
}
