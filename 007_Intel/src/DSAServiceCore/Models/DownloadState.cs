/*
 * Defines download lifecycle states with explicit, non-contiguous values, so 4 and 6 to 8 have no
 * named member.
 */
namespace DSAServiceCore.Models
{
    public enum DownloadState
    {
        Unstarted = 0,
        Failed = 1,
        Queued = 2,
        Downloading = 3,
        Downloaded = 5,
        Cancelled = 9,
        Unavailable = 10,
        Timeout = 11,
        WriteError = 12
    }
}
