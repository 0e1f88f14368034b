/*
 * Defines the enums used for messages and results: how a download or install was started, the
 * outcomes of opening a folder, the folder dialog and the ICIP dialog, web socket message and
 * error kinds, and self-update results. Every member has an explicit number, and each error-code
 * enum uses NoError = 0, so a value keeps its meaning when sent as an integer. SelectFolderResult
 * repeats the numbers of the service proxy enum of the same name, so an int cast between the two
 * lands on the same member.
 */
namespace DSAServiceCore.Models
{
    #region MessageTypes
    public enum DownloadInitiationType
    {
        Manual = 0,
        Automatic = 1,
        Api = 2
    }

    public enum InstallInitiationType
    {
        Manual = 0,
        Automatic = 1,
        Api = 2
    }

    public enum OpenFolderErrorCodes
    {
        NoError = 0,
        DirectoryNotFound = 1,
        OpenFailed = 2
    }

    
    public enum OpenFolderDialogErrorCodes
    {
        NoError = 0,
        TrayRequestFailed = 1
    }

    public enum OpenIcipErrorCodes
    {
        NoError = 0,
        OpenFailed = 1,
        NotInstalled = 2
    }

    public enum SelectFolderResult
    {
        Cancelled = 0,
        FolderSelected = 1,
        ErrorDialogOpen = 2,
        ErrorServiceHelper = 3,
        InvalidFolderSelected = 4
    }

    #endregion

    public enum WebSocketMessageType
    {
        Test = 0,
        OpenDialogFolderResult = 1,
        IcipDialogResult = 2
    }

    public enum WebSocketErrorCode
    {
        Test = 0,
        OpenFolderDialog_InvalidDirectoryChosen = 1,
        OpenFolderDialog_ErrorSavingSetting = 2,
        OpenFolderDialog_UserCancelled = 3,
        OpenFolderDialog_ErrorOpeningDialog = 4,
        OpenIcipDialog_ErrorGettingResult = 5
    }

    public enum SelfUpdateResult
    {
        Success = 0,

        NoUpdateNeeded = 1,

        FailedToGetServerVersion = 2,

        FailedToDownloadFile = 3,

        FailedToStartInstaller = 4,

        WrongInstallerVersion = 5
    }
}
