/*
 * Names the states a tray can be in, one value at a time.
 */
namespace DSATray.ViewModels
{
    public enum TrayState
    {
        /// <summary>
        /// First member, so it is the enum's default, zero.
        /// </summary>
        NoState,
        UpdatesAvailable,
        CriticalUpdatesAvailable,
        Downloading,
        Installing,
        RestartRequired,
        UpToDate
    }
}
