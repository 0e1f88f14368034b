/*
 * Defines the kinds of session request and the outcomes of checking a request before it runs. It
 * also defines how a gathered system query value is converted for display. Request kinds and
 * outcomes are numbered implicitly by their order.
 */
namespace DSAServiceCore.Models
{
    public enum SessionRequestKind
    {
        GetResults,
        GetResultsWrongLanguage,
        GetResultsRefresh,
        GetResultsAfterInstall,
        GetResultsAfterInstallWrongLanguage,
        BackgroundDataUpdate,
        StartDownloads,
        GetDownloadProgress,
        CancelDownload,
        StartInstalls,
        GetInstallProgress,
        CancelInstall,
        UpdateUserLanguage,
        UpdateSourceEnvironment,
        UpdateOverrideIntelDetection
    }

    public enum SessionRequestProcessingResult
    {
        NoResult,
        ReadyToRun,  // ready to run
        Skip,  // no longer valid
        Blocked, // another session is already running
        ProcessingError // error with the request
    }

    /// <summary>
    /// Conversion types carry explicit numbers, so a stored or transmitted value keeps its meaning
    /// even if members are reordered or new ones are inserted.
    /// </summary>
    public enum SystemGatherQueryValueConversionType
    {
        None = 0,
        Culture = 1,
        BytesToGbsRound = 2,
        BytesToGbs = 3,
        KbsToGbs = 4,
        MbsToGbs = 5,
        FixedWidthDate = 6,
        OnOff = 7,
        DeviceAvailability = 8,
        ConfigManagerErrorCode = 9,
        ProcessorArchitecture = 10,
        ProcessorVoltage = 11,
        SystemType = 12,
        ChipsetName = 13,
        IntelBios = 14,
        Revision = 15,
        ProcessorId = 16
    }
}
