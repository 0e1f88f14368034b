/*
 * Defines session states and their details, plus enums that describe how system information is
 * gathered, categorised and output as a report. The Ready state is refined by
 * ReadySessionStateDetail flags, which can combine so that downloading and installing are tracked
 * at the same time. The other enums hold one value at a time.
 */
namespace DSAServiceCore.Models
{
    using System;

    /// <summary>
    /// Flag values are powers of two, so Downloading | Installing is 3 and can be tested bit by
    /// bit. None (0) means that neither activity is active.
    /// </summary>
    [Flags]
    public enum ReadySessionStateDetail
    {
        None = 0,
        Downloading = 1, 
        Installing = 2,
    }

    public enum SelfUpdateSessionStateDetail
    {
        StartSelfUpdate,
        FailedToGetServerVersion,
        FailedToDownload,
        FailedToStartInstaller,
        FailedToStartPostInstaller,
        WrongInstallerVersion
    }

    /// <summary>
    /// Numbers 2 and 3 have no member, because downloading and installing are tracked as
    /// ReadySessionStateDetail flags under Ready. StartingUp uses -1, which leaves 0 for Ready.
    /// </summary>
    public enum SessionState
    {
        StartingUp = -1,
        Ready = 0,
        Scanning = 1,
        //Downloading is a subset of the Ready State
        //Installing is a subset of the Ready State
        WaitingForReboot = 4,
        SelfUpdating = 5,
        Error = 6, //Something went wrong
    }

    public enum SystemGatherNodeType
    {
        Default = 0,
        WmiClassCollapse = 1,
        WmiClassInstances = 2,
        ThunderboltControllers = 3,
        ThunderboltDevices = 4,
    }

    public enum SystemGatherNodeWmiFilterType
    {
        None = 0,
        LogicalDisk = 1
    }

    public enum SystemGatherQueryType
    {
        Unknown = 0, Resources = 1, WmiProperties = 2, WmiProperty = 3, WmiComputerSystem = 4,
        WmiDriverProperty = 5, RegistryValue = 6, RegistryDotNetFrameworkVersions = 7, RegistryInstalledInternetBrowsers = 8,
        ThunderboltControllerProperty = 9, ThunderboltDeviceProperties = 10
    }

    public enum SystemReportCategory
    {
        Unknown = 0,
        Computer = 1,
        OperatingSystem,
        Processor,
        Chipset,
        Graphics,
        Audio,
        NetworkingAndIo,
        Memory,
        Storage,
        Other
    }

    public enum SystemReportOutputType
    {
        Unknown = 0,
        Html
    }
}
