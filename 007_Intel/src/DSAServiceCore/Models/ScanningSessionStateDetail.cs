/*
 * Names the scanning sub-states. Values are implicit, so reordering members changes their numbers.
 */
namespace DSAServiceCore.Models
{
    public enum ScanningSessionStateDetail
    {
        Populating,
        UpdatingAfterRestart,
        UpdatingAfterWaitingForRebootRestart,
        Updating
    }
}
